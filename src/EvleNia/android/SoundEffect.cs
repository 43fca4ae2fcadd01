/*
 * Plays the app's sound effects on Android through one SoundPool, and registers the class as the
 * Xamarin.Forms dependency for IMediaPlayers. The constructor builds the pool and loads one asset
 * for each SoundType except none. Play later finds each sample by the enum value plus one. A
 * looping sound started by PlayUntilStop keeps its stream ID in CurrentStreamID, which SetVolume
 * and StopPlaying act on; one-shot sounds are not tracked. Dispose detaches the load handler and
 * releases the pool, and the finalizer calls it if it has not run yet.
 */
using System;
using Android.Content.Res;
using Android.Media;
using Android.OS;
using Android.Provider;
using Xamarin.Forms;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(EvleNia.android.SoundEffect))]

namespace EvleNia.android
{
    public class SoundEffect : IMediaPlayers, IDisposable
    {
        #region Variables
        private Android.Content.Context _Context;

        /// <summary>
        /// Created once in LoadSoundPool; every play, volume and stop call goes through it until
        /// Dispose releases it.
        /// </summary>
        SoundPool soundPool;

        /// <summary>
        /// Set true by SoundPool_LoadComplete once the last sample reports that it has loaded.
        /// </summary>
        bool isSoundPoolLoaded { get; set; }
        /// <summary>
        /// Set at the start of Dispose so the finalizer does not release the pool a second time.
        /// </summary>
        bool isDispose { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Stream ID of the looping sound from PlayUntilStop; -1 means no stream is tracked, and
        /// StopPlaying resets it to -1.
        /// </summary>
        int CurrentStreamID { get; set; } = -1;


        public SoundEffect()
        {
            LoadSoundPool();
        }

        /// <summary>
        /// The finalizer disposes only if Dispose has not already been called.
        /// </summary>
        ~SoundEffect()
        {
            if (isDispose == false)
                this.Dispose();

        }

        /// <summary>
        /// Release all media in media player.
        /// </summary>
        public void Dispose()
        {
            isDispose = true;
            try
            {
                if (soundPool != null)
                {
                    soundPool.LoadComplete -= SoundPool_LoadComplete;
                }

                if (soundPool != null)
                {
                    soundPool.Release();
                }
            }
            catch
            {

            }
        }

        #endregion


        #region Implementation
        private void LoadSoundPool()
        {
            _Context = Xamarin.Essentials.Platform.AppContext;
            // Lollipop and later build the pool with AudioAttributes; older versions use the
            // stream-type constructor, which allows three simultaneous streams here instead of
            // one.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                var attributes = new AudioAttributes.Builder()
                    .SetContentType(AudioContentType.Music)
                    .SetUsage(AudioUsageKind.Notification)
                    .Build();

                // With a single stream, starting a new sound while another is playing makes
                // SoundPool stop one of them, so only one effect is heard at a time.
                int maxStreams = 1;
                soundPool = new SoundPool.Builder()
                    .SetMaxStreams(maxStreams)
                    .SetAudioAttributes(attributes)
                    .Build();
            }
            else
            {
                soundPool = new SoundPool(3, Stream.Music, 1);
            }

            // The handler is attached before load so that completion events for the first samples
            // are not missed.
            soundPool.LoadComplete += SoundPool_LoadComplete;
            load();
        }

        private void SoundPool_LoadComplete(object sender, SoundPool.LoadCompleteEventArgs e)
        {
            // The pool is marked loaded when the last sample finishes loading: its ID is the enum
            // name count less none, which has no file.
            int soundsCount = Enum.GetNames(typeof(Media.SoundType)).Length - 1;
            if (e.SampleId == soundsCount)
            {
                isSoundPoolLoaded = true;
            }
        }

        private void load()
        {


            Array values = Enum.GetValues(typeof(Media.SoundType));
            foreach (Media.SoundType soundType in values)
            {
                // none has no file and is skipped; the other types load in enum order, and Play
                // relies on each sample ID being the enum value plus one.
                if (soundType == Media.SoundType.none)
                    continue;
                try
                {
                    string filename = Media.GetSoundFile(soundType);
                    AssetFileDescriptor afd = _Context.Assets.OpenFd(filename);

                    // Load reads the sample from the descriptor at the asset's offset and length,
                    // and afd is closed right after.
                    soundPool.Load(afd.FileDescriptor, afd.StartOffset, afd.Length, 1);
                    afd.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns SoundPool's stream ID, or -1 when stype is none or the call throws. A loop of 0
        /// plays once and -1 repeats until stopped; volume is applied to both the left and right
        /// channels.
        /// </summary>
        private int Play(Media.SoundType stype, float volume = 1f, int loop = 0)
        {
            int streamID = -1;
            try
            {
                if (stype != Media.SoundType.none)
                    streamID = soundPool.Play((int)stype + 1, volume, volume, 1, loop, 1f);
            }
            catch
            {
            }

            return streamID;
        }

        #endregion




        #region playing Sound
        public void PlaySound(Media.SoundType es, float vol = 1.0f)
        {
            Play(es, vol, 0);
        }

        public void PlaySound(string sound, float volume = 1.0f)
        {
            // If the name maps to none, Play does nothing and returns -1.
            var st = Media.GetSoundType(sound);
            Play(st, volume, 0);
        }

        public void PlayUntilStop(Media.SoundType stype, float volume)
        {
            // Keeping the ID lets StopPlaying and SetVolume reach this looping stream later.
            CurrentStreamID = Play(stype, volume, loop: -1);
        }
        public void PlayUntilStop(string sname, float volume)
        {
            var stype = Media.GetSoundType(sname);
            CurrentStreamID = Play(stype, volume, loop: -1);
        }

        public void SetVolume(float volume)
        {
            // SoundPool.SetVolume takes a stream ID: the stream PlayUntilStop started is the one
            // that keeps playing; a sound played once keeps the volume it was played at.
            if (CurrentStreamID >= 0)
                soundPool.SetVolume(CurrentStreamID, volume, volume);
        }


        public void StopPlaying()
        {

            if (CurrentStreamID >= 0)
            {
                soundPool.Stop(CurrentStreamID);

                CurrentStreamID = -1;
            }
        }


        //not supported
        public void StopAlarm() { }


        #endregion



        #region Not Supported
        public void SetBackgroundSound(bool isOn)
        {
            //nop
        }

        public void ContinueInBackground(bool yes)
        {
            //nOP
        }

        public void ToggleLight(bool active)
        {
            //nop
        }

        public void ToggleLED(int duration = 2000)
        {
            //nOP
        }
        /// <summary>
        /// Builds an external-media content URI whose last segment is the sound type's integer
        /// value; for example, the value 3 appends /3 to the base URI.
        /// </summary>
        public Android.Net.Uri Uri(string sound)
        {
            var soundType = Media.GetSoundType(sound);
            return Android.Net.Uri.WithAppendedPath(
            Android.Provider.MediaStore.Audio.Media.ExternalContentUri, ((int)soundType).ToString());
        }

        #endregion
    }
}
