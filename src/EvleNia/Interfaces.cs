/*
 * Declares three platform services that shared code calls: background workers and the synchronizer
 * service, push notifications with badges and toasts, and sound playback together with the light
 * and LED.
 */
using System.Threading.Tasks;

namespace EvleNia
{
    public interface IBackgroundTask
    {
        bool IsSyncronizerStarted { get; }
        void StartPeriodicWorker();
        void StartOneTimeWorker();
        void StartOneTimeWorker(string title, string body);
        void CancellAllWorker();
        void StartSyncronizeService();
        void StopSyncronizeService();
    }

    public interface IPushNotification
    {
        bool IsNotificationServicesAvailable { get; }
        Task<string> GetToken();
        void RegisterNotification();
        Task<bool> Subscribe(string group);
        void CreateNotification(string title, string desc, int count, string soundFile);
        void SetBadgeNumber(int number);
        void ClearBadgeNumber();
        void ShowLongToast(string message);
        void ShowShortTost(string message);
    }

    public interface IMediaPlayers
    {
        void PlaySound(Media.SoundType es, float vol = 1.0f);
        /// <summary>
        /// Media.GetSoundType turns such a name into a SoundType, ignoring case and giving none for
        /// an unknown name.
        /// </summary>
        void PlaySound(string sound, float volume = 1.0f);
        void PlayUntilStop(Media.SoundType stype, float volume);
        void PlayUntilStop(string sname, float volume);
        void SetVolume(float volume);
        void StopPlaying();
        void StopAlarm();
        void SetBackgroundSound(bool isOn);
        void ContinueInBackground(bool yes);
        void ToggleLight(bool active);
        /// <summary>
        /// duration defaults to 2000 when it is left out.
        /// </summary>
        void ToggleLED(int duration = 2000);
    }
}
