namespace EvleNia
{
    /// <summary>The framework's shared values.</summary>
    public class Xing : XingXing
    {
        /// <summary>Id and request code of the notifications the push service shows itself.</summary>
        public const int NOTIFICATION_ID = 1001;

        public const string NOTIFICATION_CHANNEL_ID = nameof(NOTIFICATION_CHANNEL_ID);

        /// <summary>Bytes of PCM the audio recorder reads and broadcasts at a time (40 ms at 8 kHz, 16-bit mono).</summary>
        public const int AudioStreamSampleSize = 640;

        /// <summary>Bits per sample the audio recorder records (16: signed PCM).</summary>
        public const int AudioBitPerSample = 16;
    }
}
