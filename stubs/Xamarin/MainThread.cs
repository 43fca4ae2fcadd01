// Stand-in for Xamarin.Essentials' MainThread, Permissions and PermissionStatus: work is posted to the device's
// main thread (StandIn.Device).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => StandIn.Device.Current.IsMainThread;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
                action();
            else
                StandIn.Device.Current.Post(action);
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            if (IsMainThread)
            {
                action();
                return Task.CompletedTask;
            }
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            StandIn.Device.Current.Post(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        public static async Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            T result = default;
            await InvokeOnMainThreadAsync(() => { result = func(); });
            return result;
        }
    }

    public static partial class Permissions
    {
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted,
        Limited,
    }
}
