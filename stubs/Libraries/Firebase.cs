// Stand-in for Xamarin.Firebase.Messaging, Xamarin.Firebase.Common and Xamarin.GooglePlayServices
// (Tasks, Basement): the messaging service the device hands pushes and new tokens to, the message
// it hands, the token made for this install and the topics subscribed, the tasks that complete on
// the main thread, and Play services availability.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Firebase
{
    public sealed class FirebaseApp : Java.Lang.Object
    {
        static readonly FirebaseApp instance = new FirebaseApp();

        public static FirebaseApp InitializeApp(Android.Content.Context context) => instance;
    }
}

namespace Firebase.Messaging
{
    /// <summary>The messaging client of the app install on the current device.</summary>
    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        internal string Token { get; private set; }
        internal ISet<string> Topics { get; } = new HashSet<string>();

        public static FirebaseMessaging Instance => StandIn.Device.Current.Messaging;

        /// <summary>A token made once for this install: its id and a random key.</summary>
        public Android.Gms.Tasks.Task GetToken()
        {
            lock (Topics)
                Token ??= Guid.NewGuid().ToString("N").Substring(0, 11) + ":" + Convert.ToBase64String(RandomNumberGenerator.GetBytes(105)).Replace('+', '-').Replace('/', '_');
            return Android.Gms.Tasks.Task.Completing(new Java.Lang.String(Token));
        }

        public Android.Gms.Tasks.Task SubscribeToTopic(string topic)
        {
            lock (Topics)
                Topics.Add(topic);
            return Android.Gms.Tasks.Task.Completing(null);
        }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }

        public virtual void OnNewToken(string token) { }
    }

    public sealed class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        internal RemoteMessage(Notification notification, IDictionary<string, string> data)
        {
            this.notification = notification;
            Data = data;
        }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => notification;

        public sealed class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }
            public string Body { get; }
        }
    }
}

namespace Android.Gms.Tasks
{
    /// <summary>A task whose result is handed to its listeners on the main thread.</summary>
    public partial class Task : Java.Lang.Object
    {
        readonly Java.Lang.Object result;

        Task(Java.Lang.Object result) { this.result = result; }

        internal static Task Completing(Java.Lang.Object result) => new Task(result);

        public Task AddOnSuccessListener(IOnSuccessListener listener) => AddOnSuccessListener(null, listener);

        /// <summary>A listener scoped to an activity is dropped once that activity has stopped.</summary>
        public Task AddOnSuccessListener(Android.App.Activity activity, IOnSuccessListener listener)
        {
            var device = StandIn.Device.Current;
            device.Post(() =>
            {
                if (activity == null || !device.IsStopped(activity))
                    listener.OnSuccess(result);
            });
            return this;
        }
    }

    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public interface IOnFailureListener
    {
        void OnFailure(Java.Lang.Exception e);
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Android.Content.Context context)
            => StandIn.Device.Current.HasPlayServices ? ConnectionResult.Success : ConnectionResult.ServiceMissing;

        public bool IsUserResolvableError(int errorCode) => errorCode == ConnectionResult.ServiceMissing;
    }
}
