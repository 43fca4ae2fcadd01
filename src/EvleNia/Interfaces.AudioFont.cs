using System;

namespace EvleNia
{
    /// <summary>Microphone capture for voice over IP: buffers of PCM come through OnBroadcast.</summary>
    public interface IAudioRecorder : IDisposable
    {
        event EventHandler<byte[]> OnBroadcast;
        IntPtr Handle { get; }
        bool IsVoipSupported(int channelCount, int sampleRate, out int bufferSize);
        bool Start();
        bool Stop();
        bool GetProximity();
        void Mute();
        void UnMute();
        void SetGain(byte data);
        float CalculateLevel(byte[] buffer, int readPoint = 0, int leftOver = 0, bool use16Bit = true, bool signed = true, bool bigEndian = false);
    }

    /// <summary>The two icon fonts of the app.</summary>
    public enum TrueType
    {
        Regular,
        Solid,
    }

    /// <summary>Glyphs of a font as pictures, and the height of a text.</summary>
    public interface IFontConvertor
    {
        byte[] FontToByteArray(TrueType trueType, string fontIcon, Xamarin.Forms.Color color, int size = 32);
        double MeasureTextSize(string text, double width, double fontSize, string fontName = null);
    }
}
