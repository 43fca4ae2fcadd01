namespace EvleNia
{
    /// <summary>The framework's shared values.</summary>
    public class Xing : XingXing
    {
        /// <summary>Id and request code of the notifications the push service shows itself.</summary>
        public const int NOTIFICATION_ID = 1001;

        public const string NOTIFICATION_CHANNEL_ID = nameof(NOTIFICATION_CHANNEL_ID);
    }
}
