using EvleNia;

using Xamarin.Forms;
using Xamarin.Forms.Xml;

namespace landenex
{
    public class App : Application
    {
        /// <summary>Whether the back button may leave the current page; set by the shared pages.</summary>
        public static bool CanGoBack { get; set; }

        /// <summary>The platform services the app talks to; null until the app starts them.</summary>
        public static Communicator Communicator { get; private set; }

        public CLIENT_TYPE ClientType { get; }

        public App(CLIENT_TYPE clientType, bool startServices)
        {
            ClientType = clientType;
            MainPage = new ContentPage();
            if (startServices)
                Communicator = new Communicator();
        }

        /// <summary>Stops the platform services and lets them go.</summary>
        public static void StopAllServices()
        {
            Communicator?.BackgroundTask?.StopSyncronizeService();
            Communicator = null;
        }
    }

    /// <summary>The platform services, as the platform registered them with DependencyService.</summary>
    public class Communicator
    {
        public IBackgroundTask BackgroundTask { get; } = DependencyService.Get<IBackgroundTask>();
    }
}
