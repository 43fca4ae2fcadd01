using Android.Media;
using System;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(EvleNia.android.AudioRecorder))]

namespace EvleNia.android
{
    public class AudioRecorder : IAudioRecorder
    {
        public event EventHandler<byte[]> OnBroadcast;
        private event EventHandler<bool> OnActiveChanged;
        private event EventHandler<Exception> OnException;

        private AudioRecord audioRecord;
        private bool _disposed;
        private bool isStarted;

        private int _BitsPerSample {
            //   8 bits per sample -> unsigned
            //  16 bits per sampel -> signed
            get {
                // Needs audioRecord; any format other than Pcm16bit reports 8.
                if (audioRecord.AudioFormat == Encoding.Pcm16bit) return 16;
                else return 8;
            }
        }

        // android doesn't report if recording... this is the next best thing.
        private bool Active {
            get {
                // Reads the field once so a concurrent Dispose that nulls it cannot slip in
                // between the null check and the state read.
                AudioRecord localAudioRecord = this.audioRecord;
                if (localAudioRecord == null) return false;
                return (localAudioRecord.RecordingState == Android.Media.RecordState.Recording);
            }
        }

        public IntPtr Handle { get { throw new NotImplementedException(); } }

        /// <summary>
        /// Each read requests this many bytes, independent of _BufferSize.
        /// </summary>
        int PollSize = Xing.AudioStreamSampleSize;
        private bool IsRecording { get; set; }
        private bool IsMute { get; set; }
        private float Gain { get; set; } = 1.0f;
        private int _BufferSize { get; set; } = Xing.AudioStreamSampleSize;
        private int _SampleRate { get; set; } = 8000;
        private int _ChannelCount { get; set; } = 1;
        private ChannelIn channels = ChannelIn.Mono;
        /// <summary>
        /// Fixed at construction: 16 selects Pcm16bit, any other value selects Pcm8bit.
        /// </summary>
        private Encoding audioFormat = (EvleNia.Xing.AudioBitPerSample == 16) ? Encoding.Pcm16bit : Encoding.Pcm8bit;


        public AudioRecorder()
        {
            _BufferSize = AudioRecord.GetMinBufferSize(_SampleRate, channels, audioFormat);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // Release managed resources; a running recorder is stopped and released first.
                Stop();
                if (audioRecord != null)
                {
                    audioRecord.Dispose();
                    audioRecord = null;
                }
            }

            _disposed = true;
        }

        private int[] mSampleRates = new int[] { 8000, 11025, 22050, 44100 };
        private int[] mSamplSize = new int[] { 128, 256, 512, 1024, 2048, 4096 };
        private Encoding[] mEncodings = new Encoding[] { Encoding.Pcm8bit, Encoding.Pcm16bit };
        private ChannelIn[] mChannelIn = new ChannelIn[] { ChannelIn.Mono, ChannelIn.Stereo, ChannelIn.Default };
        public bool IsVoipSupported(int channelCount, int sampleRate, out int bufferSize)
        {
            ChannelIn previous = channels;
            try
            {
                // Any count other than 2 is checked as mono, but a successful check still stores
                // the requested count, e.g. 6.
                switch (channelCount)
                {
                    case 1:
                        channels = ChannelIn.Mono;
                        break;
                    case 2:
                        channels = ChannelIn.Stereo;
                        break;
                    default:
                        channels = ChannelIn.Mono;
                        break;
                }
                // Unsupported combinations give a non-positive size, so settings are stored for
                // the next Init only on a positive result; on false the channels are put back.
                bufferSize = AudioRecord.GetMinBufferSize(sampleRate, channels, audioFormat);
                if (bufferSize > 0)
                {
                    _ChannelCount = channelCount;
                    _SampleRate = sampleRate;
                    _BufferSize = bufferSize;
                    return true;
                }
                channels = previous;
                return false;
            }
            catch 
            {
            }
            channels = previous;
            bufferSize = 0;
            return false;
        }

        private bool Init()
        {
            if (audioRecord != null)
                Stop();

            //need to store required parameters as some chipset require certain rates
            audioRecord = new AudioRecord(
                    AudioSource.VoiceCommunication,
                    _SampleRate,
                    channels,
                    audioFormat,
                    _BufferSize);
            // Bad parameters can leave the recorder uninitialized without throwing, so State is
            // checked.
            if (audioRecord.State == Android.Media.State.Initialized) return true;
            audioRecord.Release();
            return false;
        }

        public bool Start()
        {
            // A repeated Start while running does nothing and reports true.
            if (isStarted) { return isStarted; }
            try
            {
                if (this.Init() == false) { return isStarted; }
                IsRecording = true;
                IsMute = false;
                audioRecord.StartRecording();
                OnActiveChanged?.Invoke(this, true);

                AudioRecord recorder = audioRecord;
                Task.Run(() => this.ReadAudio(recorder));
                // Set only after recording and the reader task have started; an exception on the
                // way leaves it false.
                isStarted = true;
            }
            catch (Exception)
            {
            }
            return isStarted;
        }

        public bool Stop()
        {
            if (isStarted)
            {
                try
                {
                    if (this.Active)
                    {
                        // Cleared before stopping so the reader stops broadcasting immediately.
                        this.IsRecording = false;
                        audioRecord.Stop();
                        audioRecord.Release();
                        OnActiveChanged?.Invoke(this, false);
                    }
                    else
                    {
                        // A recorder that is not recording is released without Stop, and no
                        // inactive event is raised.
                        audioRecord.Release();
                    }
                }
                catch {
                }
                finally
                {
                    // Reset even if Stop or Release throws, so a later Start can try again.
                    isStarted = false;
                }
            }
            return isStarted;
        }

        public bool GetProximity()
        {
            return false;
        }

        void ReadAudio(AudioRecord recorder, int bufferSize)
        {
            byte[] buffer = new byte[bufferSize];
            int errCount = 0;
            int ret = 0;
            // The loop ends once Stop takes this reader's own recorder out of the Recording state; a
            // later Start's recorder has a reader of its own.
            while (recorder.RecordingState == Android.Media.RecordState.Recording)
            {
                try
                {
                    // Two failures in a row (errCount reaches 2) end the reader; any positive read
                    // resets the count.
                    if (errCount > 1) { break; }
                    ret = recorder.Read(buffer, 0, bufferSize, 0);
                    if (ret > 0)
                    {
                        errCount = 0;
                        // A read that Stop ended is not broadcast.
                        if (IsMute == false && IsRecording == true && recorder.RecordingState == Android.Media.RecordState.Recording)
                        {
                            Amplify(buffer, ret);
                            // The same array is reused for every read and handed over whole,
                            // whatever ret is; a listener that keeps the data must copy it before
                            // the next pass overwrites it.
                            OnBroadcast?.Invoke(this, buffer);
                        }
                    }
                    else
                    {
                        switch (ret)
                        {
                            // A dead recorder counts toward the error limit. The next two codes
                            // continue the while loop directly, so they retry at once and never count.
                            case ((int)TrackStatus.ErrorDeadObject): break;
                            case ((int)TrackStatus.ErrorInvalidOperation): continue;
                            case ((int)TrackStatus.ErrorBadValue): continue;
                            case ((int)TrackStatus.Error): break;
                        }
                        // Reached for TrackStatus.Error, ErrorDeadObject, any other negative code and a
                        // zero-byte read.
                        errCount++;
                    }
                }
                catch (Exception e)
                {
                    errCount++;
                    OnException?.Invoke(this, e);
                }
            }
        }

        public void Mute()
        {
            IsMute = true;
        }

        public void UnMute()
        {
            IsMute = false;
        }

        /// <summary>
        /// The factor each broadcast 16-bit sample is multiplied by, clipped at the sample's
        /// limits: 1 leaves the audio as recorded, 2 doubles it.
        /// </summary>
        public void SetGain(byte data)
        {
            Gain = data;
        }

        private void Amplify(byte[] buffer, int count)
        {
            if (Gain == 1.0f || audioFormat != Encoding.Pcm16bit) return;
            for (int i = 0; i + 1 < count; i += 2)
            {
                int value = (int)(BitConverter.ToInt16(buffer, i) * Gain);
                BitConverter.TryWriteBytes(new Span<byte>(buffer, i, 2), (short)System.Math.Clamp(value, Int16.MinValue, Int16.MaxValue));
            }
        }

        private AudioRecord findAudioRecord()
        {
            foreach (int sampleRate in mSampleRates)
            {
                foreach (Encoding format in mEncodings)
                {
                    foreach (ChannelIn channelConfig in mChannelIn)
                    {
                        try
                        {
                            int bufferSize = AudioRecord.GetMinBufferSize(sampleRate, channelConfig, format);

                            //check if we can instantiate and have a success
                            AudioRecord recorder = new AudioRecord(AudioSource.Mic, sampleRate, channelConfig, format, bufferSize);

                            if (recorder.State == Android.Media.State.Initialized)
                            {
                                _SampleRate = sampleRate;
                                _BufferSize = bufferSize;
                                _ChannelCount = (int)channelConfig;  // <-- this may or may not be correct
                                return recorder;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            return null;
        }
        //value used to estimate audio loudness
        //127 for 8 bit PCM (signed around 0, unsigned around 128)
        //------
        //32767 for 16 bit PCM   signed
        //65535 for 16 bit PCM   non-signed
        //
        //so we have variations based on bits per sample, and ignore whether or not it's signed.
        private static float MAX_8_BITS_SIGNED = SByte.MaxValue;
        private static float MAX_8_BITS_UNSIGNED = SByte.MaxValue;
        private static float MAX_16_BITS_SIGNED = Int16.MaxValue;
        private static float MAX_16_BITS_UNSIGNED = UInt16.MaxValue;

        /**
         * Calculates a percentage value that represents how loud the input is.  This method is quite
         * useful for displaying a UI element like a sound meter/level meter.
         * @param buffer input PCM data
         * @param readPoint where in the array to start reading
         * @param leftOver how much of the array to ignore at the end
         * @param use16Bit whether or not to treat the input as 8 or 16 bit
         * @param signed should we treat the data as signed or non signed
         * @param bigEndian are we little endian or big endian? (only applies to 16 bit audio)
         * @return
         */
        public float CalculateLevel(byte[] buffer, int readPoint = 0, int leftOver = 0, bool use16Bit = true, bool signed = true, bool bigEndian = false)
        {
            float rms;
            int max = 0;
            if (use16Bit)
            {
                // The span from readPoint to Length - leftOver must hold whole 2-byte samples, or
                // buffer[i + 1] runs past the end.
                for (int i = readPoint; i < buffer.Length - leftOver; i += 2)
                {
                    int value = 0;
                    //両エンディアンサポートしている
                    int curr = (bigEndian) ? buffer[i]     : buffer[i + 1];
                    int next = (bigEndian) ? buffer[i + 1] : buffer[i];

                    if (signed)
                    {
                        short buf1stByte = (short) curr;
                        // The high byte lands in the sign bit once cast to short, e.g. curr 0xFF,
                        // next 0xFE gives -2. Bytes 0x00,0x40 little-endian give 16384, level
                        // 16384 / 32767 ≈ 0.5.
                        buf1stByte = (short)((buf1stByte << 8) | (byte)next);
                        value = buf1stByte;
                    }
                    else
                    {
                        // Without the short cast the value stays positive, e.g. 0xFF,0xFF gives
                        // 65535, level 1.0.
                        value = (curr << 8) | next;
                    }
                    max = System.Math.Max(max, value);
                }
            }
            else
            {
                for (int i = readPoint; i < buffer.Length - leftOver; i++)
                {
                    int value = 0;
                    if (signed)
                    {
                        // A C# byte is 0 to 255: signed 8-bit PCM reads it as sbyte.
                        value = (sbyte)buffer[i];
                    }
                    else
                    {
                        short tempShort = 0;
                        tempShort |= buffer[i];
                        // Unsigned 8-bit PCM is centred at 128, its silence.
                        value = tempShort - 128;
                    }
                    max = System.Math.Max(max, value);
                }
            }
            if (signed)
            {
                if (use16Bit)
                {
                    rms = max / MAX_16_BITS_SIGNED;
                }
                else
                {
                    rms = max / MAX_8_BITS_SIGNED;
                }
            }
            else
            {
                if (use16Bit)
                {
                    rms = max / MAX_16_BITS_UNSIGNED;
                }
                else
                {
                    rms = max / MAX_8_BITS_UNSIGNED;
                }
            }
            return rms;
        }

        // Task.Run用
        void ReadAudio(AudioRecord recorder) => this.ReadAudio(recorder, PollSize);
    }
}
