/*
 * Passes each new Firebase push token to Messenger.SendMessage as a LogSavedInCloud message, with
 * two C_EMPTY values before it.
 */
namespace landenex.Droid
{
    using Android.App;

    using EvleNia;

    using Xamarin.Forms.Xml;
    using Firebase.Messaging;

    [Service(Name = "uno.landenex.zme.MyFirebaseIIDService", Enabled = true, Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MyFirebaseIIDService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseIIDService";

        public override void OnNewToken(string token)
        {
            Messenger.SendMessage(MessageType.LogSavedInCloud, PublicConst.C_EMPTY, PublicConst.C_EMPTY, token);
        }
    }
}
