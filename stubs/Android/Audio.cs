// Stand-in for Mono.Android's Android.Media audio capture and routing, and Android.Media.Audiofx:
// the audio manager keeps the mode, speakerphone and microphone mute; AudioRecord reads PCM from the
// device's microphone input (a WAV or raw PCM file StandIn.Device is given; silence after its end
// or without one), a full buffer per blocking read at the pace of real time, and needs the
// RECORD_AUDIO permission as Android does.
using System;
using System.IO;
using System.Threading;

namespace Android.Media
{
    public enum Mode
    {
        Normal = 0,
        Ringtone = 1,
        InCall = 2,
        InCommunication = 3,
    }

    public class AudioManager : Java.Lang.Object
    {
        public Mode Mode { get; set; }
        public bool SpeakerphoneOn { get; set; }
        public bool MicrophoneMute { get; set; }
    }

    public enum AudioSource
    {
        Default = 0,
        Mic = 1,
        VoiceCommunication = 7,
    }

    public enum ChannelIn
    {
        Default = 1,
        Stereo = 12,
        Mono = 16,
    }

    public enum Encoding
    {
        Default = 1,
        Pcm16bit = 2,
        Pcm8bit = 3,
    }

    public enum State
    {
        Uninitialized = 0,
        Initialized = 1,
    }

    public enum RecordState
    {
        Stopped = 1,
        Recording = 3,
    }

    public enum TrackStatus
    {
        Success = 0,
        Error = -1,
        ErrorBadValue = -2,
        ErrorInvalidOperation = -3,
        ErrorDeadObject = -6,
    }

    public class AudioRecord : Java.Lang.Object
    {
        const string RecordAudio = "android.permission.RECORD_AUDIO";

        readonly int sampleRate;
        readonly int frameSize;
        System.IO.Stream input;
        DateTime started;
        long delivered;

        public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
        {
            sampleRate = sampleRateInHz;
            AudioFormat = audioFormat;
            int min = GetMinBufferSize(sampleRateInHz, channelConfig, audioFormat);
            frameSize = min > 0 ? Channels(channelConfig) * (audioFormat == Encoding.Pcm8bit ? 1 : 2) : 1;
            bool granted = Android.App.Application.Context.CheckSelfPermission(RecordAudio) == Android.Content.PM.Permission.Granted;
            // A buffer smaller than the minimum size fails initialization, as Android's does.
            State = granted && min > 0 && bufferSizeInBytes >= min ? State.Initialized : State.Uninitialized;
            RecordingState = RecordState.Stopped;
        }

        public Encoding AudioFormat { get; }
        public State State { get; private set; }
        public RecordState RecordingState { get; private set; }

        static int Channels(ChannelIn config) => config == ChannelIn.Stereo ? 2 : config == ChannelIn.Mono || config == ChannelIn.Default ? 1 : 0;

        /// <summary>40 ms of audio in that format, or ErrorBadValue for a rate, layout or encoding the recorder refuses.</summary>
        public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat)
        {
            int channels = Channels(channelConfig);
            if (sampleRateInHz < 4000 || sampleRateInHz > 192000 || channels == 0 || (audioFormat != Encoding.Pcm8bit && audioFormat != Encoding.Pcm16bit && audioFormat != Encoding.Default))
                return (int)TrackStatus.ErrorBadValue;
            return sampleRateInHz / 25 * channels * (audioFormat == Encoding.Pcm8bit ? 1 : 2);
        }

        public void StartRecording()
        {
            if (State != State.Initialized)
                throw new Java.Lang.IllegalStateException("startRecording() called on an uninitialized AudioRecord.");
            input = OpenMicrophone();
            started = DateTime.UtcNow;
            delivered = 0;
            RecordingState = RecordState.Recording;
        }

        // The samples of the device's microphone input: the data chunk of a WAV file, or the whole file.
        static System.IO.Stream OpenMicrophone()
        {
            string path = StandIn.Device.Current.MicrophoneInput;
            if (path == null || !File.Exists(path))
                return System.IO.Stream.Null;
            var stream = File.OpenRead(path);
            var reader = new BinaryReader(stream);
            bool wav = stream.Length >= 12 && Ascii(reader.ReadBytes(4)) == "RIFF" && reader.ReadInt32() > 0 && Ascii(reader.ReadBytes(4)) == "WAVE";
            if (!wav)
            {
                stream.Position = 0;
                return stream;
            }
            while (stream.Position + 8 <= stream.Length)
            {
                string id = Ascii(reader.ReadBytes(4));
                int size = reader.ReadInt32();
                if (id == "data")
                    return stream;
                stream.Position += size + (size & 1);
            }
            return System.IO.Stream.Null;
        }

        static string Ascii(byte[] bytes) => System.Text.Encoding.ASCII.GetString(bytes);

        /// <summary>Blocks until sizeInBytes of audio were captured and returns them (silence past the input's end).</summary>
        public int Read(byte[] audioData, int offsetInBytes, int sizeInBytes, int readMode)
        {
            if (State != State.Initialized || RecordingState != RecordState.Recording)
                return (int)TrackStatus.ErrorInvalidOperation;
            if (audioData == null || offsetInBytes < 0 || sizeInBytes < 0 || offsetInBytes + sizeInBytes > audioData.Length)
                return (int)TrackStatus.ErrorBadValue;
            int size = sizeInBytes - sizeInBytes % frameSize;
            int read = 0;
            while (read < size)
            {
                int n = input.Read(audioData, offsetInBytes + read, size - read);
                if (n <= 0)
                    break;
                read += n;
            }
            Array.Clear(audioData, offsetInBytes + read, size - read);
            delivered += size;
            var due = started.AddSeconds((double)delivered / frameSize / sampleRate) - DateTime.UtcNow;
            if (due > TimeSpan.Zero)
                Thread.Sleep(due);
            return size;
        }

        public void Stop()
        {
            if (State != State.Initialized)
                throw new Java.Lang.IllegalStateException("stop() called on an uninitialized AudioRecord.");
            RecordingState = RecordState.Stopped;
        }

        public void Release()
        {
            RecordingState = RecordState.Stopped;
            State = State.Uninitialized;
            input?.Dispose();
        }
    }
}

namespace Android.Media.Audiofx
{
    /// <summary>The stand-in device has no echo canceler.</summary>
    public class AcousticEchoCanceler : Java.Lang.Object
    {
        public static bool IsAvailable => false;

        public static AcousticEchoCanceler Create(int audioSession) => null;
    }
}
