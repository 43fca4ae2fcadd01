/*
 * Tests the microphone recorder, the sound players and the font converter that DependencyService
 * resolves on a simulated phone. The recorder tests write a WAV file with Wav, point
 * phone.Device.MicrophoneInput at it and grant the record-audio permission. They then collect
 * every broadcast buffer with Listen. Buffers arrive while the test thread runs, so counts are
 * read under the list's lock, and the tests poll with WaitUntil or sleep before comparing counts.
 * Each test fetches its recorder or player with DependencyFetchTarget.NewInstance, and the font
 * tests decode the returned PNG with SkiaSharp or compare measured heights.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EvleNia;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    public class AudioFontTests
    {
        const string RecordAudio = "android.permission.RECORD_AUDIO";

        /// <summary>A 16-bit mono 8 kHz WAV file of the samples.</summary>
        static string Wav(Phone phone, short[] samples)
        {
            // The 44-byte header is written by hand. It holds a RIFF size of 36 plus the data
            // bytes, a 16-byte fmt chunk for PCM (1), one channel, 8000 Hz, a byte rate of 16000
            // and a block align of 2, then the data chunk. For Ramp's 4000 samples the data is
            // 8000 bytes and the RIFF size is 8036. BinaryWriter writes the ints little-endian and
            // each ASCII char as one byte.
            string path = Path.Combine(phone.Device.StorageFolder, "mic.wav");
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + samples.Length * 2); w.Write("WAVEfmt ".ToCharArray());
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(samples.Length * 2);
                foreach (var s in samples) w.Write(s);
            }
            return path;
        }

        /// <summary>
        /// 4000 distinct samples run from -9000 up to 18993 (i * 7 - 9000), all inside the short
        /// range, so each broadcast buffer can be matched to its place in the input. 4000 samples
        /// last half a second at 8 kHz.
        /// </summary>
        static readonly short[] Ramp = Enumerable.Range(0, 4000).Select(i => (short)(i * 7 - 9000)).ToArray();

        /// <summary>The buffers the recorder broadcasts, copied as they come.</summary>
        static List<byte[]> Listen(IAudioRecorder recorder)
        {
            var buffers = new List<byte[]>();
            // Each array is cloned, so a buffer kept in the list stays as it was broadcast even if
            // the recorder reuses the array. The lock pairs with the one in Count, because the
            // handler may run on a thread other than the test's.
            recorder.OnBroadcast += (s, b) => { lock (buffers) buffers.Add((byte[])b.Clone()); };
            return buffers;
        }

        static int Count(List<byte[]> buffers) { lock (buffers) return buffers.Count; }

        static void WaitUntil(Func<bool> condition)
        {
            // Polls every 10 ms for up to five seconds and returns quietly on timeout, leaving the
            // assertion that follows to fail.
            var until = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < until)
                Thread.Sleep(10);
        }

        [Fact]
        public void MicrophoneBroadcastsTheInputUntilMutedAndStopped()
        {
            using var phone = new Phone();
            phone.Device.GrantedPermissions.Add(RecordAudio);
            phone.Device.MicrophoneInput = Wav(phone, Ramp);
            var input = Ramp.SelectMany(BitConverter.GetBytes).ToArray();
            var recorder = DependencyService.Get<IAudioRecorder>(DependencyFetchTarget.NewInstance);
            var buffers = Listen(recorder);
            int Count() => AudioFontTests.Count(buffers);

            // 640 bytes is 320 16-bit samples, which is 40 ms of mono audio at 8 kHz; every buffer
            // below is expected to be Xing.AudioStreamSampleSize long and to line up with these
            // 640-byte steps.
            Assert.True(recorder.IsVoipSupported(1, 8000, out int size));
            Assert.Equal(640, size);
            Assert.True(recorder.Start());
            WaitUntil(() => Count() >= 2);
            // Sleeping 60 ms before taking the count lets a buffer that is already under way
            // arrive; after that, 200 ms of mute must add none.
            recorder.Mute();
            Thread.Sleep(60);
            int muted = Count();
            Thread.Sleep(200);
            Assert.Equal(muted, Count());
            recorder.UnMute();
            WaitUntil(() => Count() > muted);
            // Stop is expected to return false here and in the refusal test, even after a
            // successful start.
            Assert.False(recorder.Stop());
            Thread.Sleep(60);
            int stopped = Count();
            Thread.Sleep(150);

            Assert.Equal(stopped, Count());
            Assert.All(buffers, b => Assert.Equal(Xing.AudioStreamSampleSize, b.Length));
            // The first two buffers must be the input's first 1280 bytes in order, so recording
            // starts at the file's first sample.
            Assert.Equal(input.Take(640), buffers[0]);
            Assert.Equal(input.Skip(640).Take(640), buffers[1]);
        }

        [Fact]
        public void ARestartBroadcastsOnlyTheNewRecordingAndDisposeEndsIt()
        {
            using var phone = new Phone();
            phone.Device.GrantedPermissions.Add(RecordAudio);
            phone.Device.MicrophoneInput = Wav(phone, Ramp);
            var recorder = DependencyService.Get<IAudioRecorder>(DependencyFetchTarget.NewInstance);
            var buffers = Listen(recorder);

            Assert.True(recorder.Start());
            WaitUntil(() => Count(buffers) >= 2);
            recorder.Stop();
            // The list is cleared under the lock, so the buffers that follow come only from the
            // second Start.
            lock (buffers) buffers.Clear();
            Assert.True(recorder.Start());
            WaitUntil(() => Count(buffers) >= 3);
            recorder.Dispose();
            Thread.Sleep(60);
            int disposed = Count(buffers);
            Thread.Sleep(150);

            Assert.Equal(disposed, Count(buffers));
            // Three buffers hold 960 samples. Matching them to the start of Ramp shows that the
            // restart reads the input from its beginning again.
            Assert.Equal(Ramp.Take(3 * 320).SelectMany(BitConverter.GetBytes), buffers.Take(3).SelectMany(b => b));
        }

        [Fact]
        public void GainMultipliesTheBroadcastSamplesUpToTheirLimits()
        {
            using var phone = new Phone();
            phone.Device.GrantedPermissions.Add(RecordAudio);
            phone.Device.MicrophoneInput = Wav(phone, new short[] { 1000, -1000, 20000, -20000 });
            var recorder = DependencyService.Get<IAudioRecorder>(DependencyFetchTarget.NewInstance);
            var buffers = Listen(recorder);

            recorder.SetGain(2);
            Assert.True(recorder.Start());
            WaitUntil(() => Count(buffers) >= 1);
            recorder.Stop();

            // With gain 2, 1000 and -1000 double exactly, while 20000 and -20000 would reach 40000
            // and -40000 and are clamped to 32767 and -32768. The fifth sample lies beyond the
            // four in the file and must read 0.
            Assert.Equal(new short[] { 2000, -2000, 32767, -32768, 0 }, Enumerable.Range(0, 5).Select(i => BitConverter.ToInt16(buffers[0], 2 * i)));
        }

        [Fact]
        public void RecorderRefusesUnsupportedRatesAndStartsOnlyWithThePermission()
        {
            using var phone = new Phone();
            var recorder = DependencyService.Get<IAudioRecorder>(DependencyFetchTarget.NewInstance);

            // 1000 Hz is refused for both one and two channels.
            Assert.False(recorder.IsVoipSupported(1, 1000, out _));
            Assert.False(recorder.IsVoipSupported(2, 1000, out _));
            // Without RECORD_AUDIO, Start fails. Once the permission is granted, a second Start on
            // a running recorder still returns true.
            Assert.False(recorder.Start());
            phone.Device.GrantedPermissions.Add(RecordAudio);
            Assert.True(recorder.Start());
            Assert.True(recorder.Start());
            Assert.False(recorder.Stop());
        }

        [Fact]
        public void LevelIsTheLoudestSampleOverTheFormatsMaximum()
        {
            using var phone = new Phone();
            var recorder = DependencyService.Get<IAudioRecorder>(DependencyFetchTarget.NewInstance);

            // 0x00 0x40 read little-endian is 0x4000, or 16384, which is half the 16-bit range to
            // three places. The same bytes swapped need bigEndian to give that value.
            Assert.Equal(0.5f, recorder.CalculateLevel(new byte[] { 0x00, 0x40 }), 3);
            Assert.Equal(0.5f, recorder.CalculateLevel(new byte[] { 0x40, 0x00 }, bigEndian: true), 3);
            // As a signed sample 0xFE 0xFF is -2, and the level must be exactly 0, so a negative
            // sample does not raise the level.
            Assert.Equal(0f, recorder.CalculateLevel(new byte[] { 0xFE, 0xFF }));
            // Read as unsigned, 0xFFFF is the format's maximum and gives 1.
            Assert.Equal(1f, recorder.CalculateLevel(new byte[] { 0xFF, 0xFF }, signed: false));
            // For the 8-bit unsigned samples 128, 64 and 192 the expected level is 64/127, about
            // 0.504.
            Assert.Equal(64 / 127f, recorder.CalculateLevel(new byte[] { 128, 64, 192 }, use16Bit: false, signed: false), 3);
        }

        [Fact]
        public void VolumeReachesTheSoundThatPlaysUntilStopped()
        {
            using var phone = new Phone();
            var sounds = DependencyService.Get<IMediaPlayers>(DependencyFetchTarget.NewInstance);

            // Two one-shot sounds play first. Only the last sound pool is checked, and its single
            // recorded volume must be the 0.25 from SetVolume rather than the 1f passed to
            // PlayUntilStop.
            sounds.PlaySound(Media.SoundType.notification);
            sounds.PlaySound(Media.SoundType.alarm);
            sounds.PlayUntilStop(Media.SoundType.alarm, 1f);
            sounds.SetVolume(0.25f);

            Assert.Equal(new[] { 0.25f }, phone.Device.SoundPools.Last().Volumes);
        }

        [Fact]
        public void GlyphBecomesATransparentPngWithTheGlyphDrawnDark()
        {
            using var phone = new Phone();

            byte[] png = DependencyService.Get<IFontConvertor>().FontToByteArray(TrueType.Regular, "A", Color.Black, 32);

            // Every PNG file opens with the bytes 0x89, P, N and G.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
            var bitmap = SKBitmap.Decode(png);
            Assert.Equal((32, 32), (bitmap.Width, bitmap.Height));
            // The corner pixel must be fully transparent, and some pixel must be nearly opaque
            // with little red, as a black glyph gives. The glyph must also cross row 16, which is
            // pixels 512 to 543 in the row-major array.
            Assert.Equal(0, bitmap.GetPixel(0, 0).Alpha);
            Assert.Contains(bitmap.Pixels, p => p.Alpha > 200 && p.Red < 50);
            Assert.Contains(bitmap.Pixels.Skip(16 * 32).Take(32), p => p.Alpha > 200);
        }

        [Fact]
        public void TextHeightGrowsWithTheLinesItWrapsInto()
        {
            using var phone = new Phone();
            var fonts = DependencyService.Get<IFontConvertor>();
            string text = string.Join(" ", Enumerable.Repeat("landenex words", 12));

            // A short word fits on one line at either width, so its height is the line height. The
            // long text must wrap into more lines at 100 than at 400, and each height must be a
            // whole number of lines, as the 2 × line of the newline case shows.
            double line = fonts.MeasureTextSize("Hi", 400, 20);
            double narrow = fonts.MeasureTextSize(text, 100, 20);
            double wide = fonts.MeasureTextSize(text, 400, 20);

            Assert.True(line > 0);
            Assert.Equal(line, fonts.MeasureTextSize("Hi", 100, 20));
            Assert.True(narrow > wide && wide > line, $"{narrow} {wide} {line}");
            Assert.Equal(0, narrow % line);
            Assert.Equal(2 * line, fonts.MeasureTextSize("Hi\nthere", 400, 20));
        }
    }
}
