namespace Xamarin.Forms.Xml
{
    public enum MessageType
    {
        EVENT_HYBRID_CAMERA,
        EVENT_HYBRID_CROP,
        EVENT_HYBRID_VIDEO,
        EVENT_HYBRID_GALLERY,
        EVENT_SAVE_TO_FILES,
        EVENT_HYBRID_BULK,
        EVENT_APP_RESUME,
        EVENT_APP_PAUSE,
        EVENT_APP_STOP,
        EVENT_APP_DESTROY,
        EVENT_APP_KILL,
        EVENT_TOUCH_EVENT,
        EVENT_SCREEN_ON_OFF,
        LogSavedInCloud,
        UpdateLocation,
    }

    /// <summary>
    /// A message from the platform to the shared app. It is delivered through MessagingCenter
    /// under the name of its type, with the message itself as the sender.
    /// </summary>
    public sealed class Messenger
    {
        Messenger(MessageType type, string from, string key, string value)
        {
            Type = type;
            From = from;
            Key = key;
            Value = value;
        }

        public MessageType Type { get; }
        public string From { get; }
        public string Key { get; }
        public string Value { get; }

        public static void SendMessage(MessageType type, string from, string key, string value)
        {
            MessagingCenter.Send(new Messenger(type, from, key, value), type.ToString());
        }
    }
}
