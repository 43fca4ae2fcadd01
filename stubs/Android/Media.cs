// Stand-in for Mono.Android's Android.Media, Android.Net and Android.Provider: URIs, audio
// attributes, the default ringtone, and a SoundPool that hands out sample ids in load order and
// stream ids, and keeps what plays, loops, at what volume, and stops.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Media
{
    public enum AudioContentType
    {
        Unknown = 0,
        Speech = 1,
        Music = 2,
        Movie = 3,
        Sonification = 4,
    }

    public enum AudioUsageKind
    {
        Unknown = 0,
        Media = 1,
        VoiceCommunication = 2,
        Alarm = 4,
        Notification = 5,
    }

    public enum Stream
    {
        VoiceCall = 0,
        System = 1,
        Ring = 2,
        Music = 3,
        Alarm = 4,
        Notification = 5,
    }

    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4,
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
            => Android.Net.Uri.Parse("content://settings/system/" + (type == RingtoneType.Notification ? "notification_sound" : type.ToString().ToLowerInvariant()));
    }

    public sealed class AudioAttributes : Java.Lang.Object
    {
        public AudioContentType ContentType { get; private set; }
        public AudioUsageKind Usage { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly AudioAttributes a = new AudioAttributes();

            public Builder SetContentType(AudioContentType contentType) { a.ContentType = contentType; return this; }
            public Builder SetUsage(AudioUsageKind usage) { a.Usage = usage; return this; }
            public AudioAttributes Build() => a;
        }
    }

    public class SoundPool : Java.Lang.Object
    {
        readonly int maxStreams;
        readonly List<string> samples = new List<string>();
        // Stream id → (sample id, loop, volume): what is playing now.
        readonly Dictionary<int, (int SampleId, int Loop, float Volume)> playing = new Dictionary<int, (int, int, float)>();
        int nextStreamId = 1;
        bool released;

        public SoundPool(int maxStreams, Stream streamType, int srcQuality)
        {
            this.maxStreams = maxStreams;
            StandIn.Device.Current.SoundPools.Add(this);
        }

        /// <summary>Every play, in order: the sample's file and the loop count.</summary>
        internal List<(string Sound, int Loop)> Played { get; } = new List<(string, int)>();

        public sealed class Builder : Java.Lang.Object
        {
            int maxStreams = 1;

            public Builder SetMaxStreams(int maxStreams) { this.maxStreams = maxStreams; return this; }
            /// <summary>
            /// The attributes are dropped and Build always passes Stream.Music, while Android's
            /// SoundPool plays with the attributes given.
            /// </summary>
            public Builder SetAudioAttributes(AudioAttributes attributes) => this;
            public SoundPool Build() => new SoundPool(maxStreams, Stream.Music, 0);
        }

        public sealed class LoadCompleteEventArgs : EventArgs
        {
            internal LoadCompleteEventArgs(int sampleId, int status) { SampleId = sampleId; Status = status; }

            public int SampleId { get; }
            public int Status { get; }
        }

        public event EventHandler<LoadCompleteEventArgs> LoadComplete;

        /// <summary>Sample ids start at 1, in the order the files are loaded.</summary>
        public int Load(Java.IO.FileDescriptor fd, long offset, long length, int priority)
        {
            // Offset and length are ignored and the whole file at the descriptor's path is taken,
            // while Android loads only that byte range.
            if (!File.Exists(fd.Path))
                return 0;
            int id;
            lock (samples)
            {
                samples.Add(fd.Path);
                id = samples.Count;
            }
            // LoadComplete is raised before Load returns, with status 0, while Android decodes in
            // the background and raises it later.
            LoadComplete?.Invoke(this, new LoadCompleteEventArgs(id, 0));
            return id;
        }

        /// <summary>Returns the new stream id, or 0 when the sample is not loaded.</summary>
        public int Play(int soundID, float leftVolume, float rightVolume, int priority, int loop, float rate)
        {
            lock (samples)
            {
                if (released || soundID < 1 || soundID > samples.Count)
                    return 0;
                // Past the stream limit the oldest stream is stopped to make room.
                while (playing.Count >= maxStreams)
                {
                    // Priority is ignored and the lowest stream id goes, while Android stops the
                    // lowest-priority stream first.
                    var oldest = int.MaxValue;
                    foreach (var k in playing.Keys)
                        oldest = Math.Min(oldest, k);
                    playing.Remove(oldest);
                }
                int stream = nextStreamId++;
                // Only the left volume is kept, and a stream stays until Stop or Release, while on
                // Android a stream with loop 0 ends after one play.
                playing[stream] = (soundID, loop, leftVolume);
                Played.Add((Path.GetFileName(samples[soundID - 1]), loop));
                return stream;
            }
        }

        public void Stop(int streamID)
        {
            lock (samples)
                playing.Remove(streamID);
        }

        public void SetVolume(int streamID, float leftVolume, float rightVolume)
        {
            lock (samples)
                if (playing.TryGetValue(streamID, out var p))
                    playing[streamID] = (p.SampleId, p.Loop, leftVolume);
        }

        /// <summary>The volume of each stream that plays now.</summary>
        internal float[] Volumes
        {
            get { lock (samples) return new List<(int SampleId, int Loop, float Volume)>(playing.Values).ConvertAll(p => p.Volume).ToArray(); }
        }

        public void Release()
        {
            lock (samples)
            {
                released = true;
                playing.Clear();
                samples.Clear();
            }
        }

        /// <summary>The files of the loaded samples, by sample id from 1.</summary>
        internal string[] Samples
        {
            get { lock (samples) return samples.ConvertAll(Path.GetFileName).ToArray(); }
        }

        /// <summary>What plays now: the sample's file and the loop count of each stream.</summary>
        internal (string Sound, int Loop)[] Playing
        {
            get
            {
                lock (samples)
                {
                    var now = new List<(string, int)>();
                    foreach (var p in playing.Values)
                        now.Add((Path.GetFileName(samples[p.SampleId - 1]), p.Loop));
                    return now.ToArray();
                }
            }
        }
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri WithAppendedPath(Uri baseUri, string pathSegment)
            => new Uri(baseUri.text.TrimEnd('/') + "/" + System.Uri.EscapeDataString(pathSegment));

        public string Path => System.Uri.TryCreate(text, System.UriKind.Absolute, out var u) ? u.AbsolutePath : text;

        public string Scheme => System.Uri.TryCreate(text, System.UriKind.Absolute, out var u) ? u.Scheme : null;

        public string Host => System.Uri.TryCreate(text, System.UriKind.Absolute, out var u) ? u.Host : null;

        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public static class Audio
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/audio/media");
            }
        }
    }
}
