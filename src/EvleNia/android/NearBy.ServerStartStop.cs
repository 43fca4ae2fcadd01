/*
 * Starts and stops a Nearby Connections advertiser and a Bluetooth file server together for the
 * Server callback class. StartServerAsync runs only when not already advertising and a service has
 * been requested. It prepares sockets, starts cluster advertising, and starts the Bluetooth file
 * server only if advertising succeeded and the adapter is enabled. StopServerAsync stops
 * discovery, then the file server, advertising and the socket, and releases the socket last.
 * IsAdvertising and IsBluetoothServerStarted are set before the first await, so a call made while
 * another start or stop is still pending returns without doing anything.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Gms.Extensions;
using Android.Gms.Nearby.Connection;
using Android.Runtime;
using Java.Util;
using Java.Util.Concurrent;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Resource = EvleNia.android.Resource;

namespace EvleNia.android
{
    public partial class NearBy
         : global::EvleNia.INearBy
    {

        #region *NearBy Asyn Server*
        public partial class Server
            : ConnectionLifecycleCallback, IDisposable
        {
            /// <summary>
            /// Start the server
            /// </summary>
            /// <returns></returns>
            private async Task StartServerAsync()
            {
                // IsAdvertising is set before any await, so a second call made while this one is
                // suspended skips everything.
                if (!IsAdvertising && IsServiceRequested)
                {
                    IsAdvertising = true;
                    try
                    {
                        try
                        {
                            CatchCase(string.Format(Xing.ADSNB, DateTime.Now));
                            SocketRequest();
                            StartBtSocket();
                            // SartClusterAdvertising reports failure as false rather than by
                            // throwing.
                            var adSuccess = await SartClusterAdvertising(UserID, Xing.NBSID);
                            if (adSuccess)
                            {
                                // Advertising can succeed while the adapter is off. The state
                                // event then reports true without a Bluetooth file server.
                                if (IsAdapterEnabled)
                                {
                                    await StartBluetoothFileServerAsync();
                                    CatchCase(Xing.NBSTD);
                                }
                                else
                                {
                                    CatchCase(Xing.NBABE);
                                }
                            }
                            else
                            {
                                // When advertising fails, the socket setup is undone and
                                // IsAdvertising is cleared, so the finally block reports false.
                                CatchCase(Xing.BTSTP);
                                SocketRelease();
                                StopBtSocket();
                                IsAdvertising = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception clears the flag, so the finally block reports false and
                            // a later call can retry.
                            IsAdvertising = false;
                            CatchCase(Xing.BTSE + ex.Message + Xing.BTSETP);
                        }
                    }
                    finally
                    {
                        // Runs on every path through the start and reports the final IsAdvertising
                        // value.
                        OnServerEventRedirect?.Invoke(this, new ServerEventArgs
                        {
                            EventSource = ServerEventSource.ServerTransfer,
                            EventType = ServerEventTypes.ExchangeServerState,
                            Value = IsAdvertising
                        });
                    }
                }
            }

            /// <summary>
            /// Start Advertising the Server
            /// </summary>
            /// <param name="userid"></param>
            /// <param name="serviceid"></param>
            /// <returns></returns>
            private async Task<bool> SartClusterAdvertising(string userid, string serviceid)
            {
                try
                {
                    // The P2pCluster strategy allows many-to-many connections, and
                    // SetLowPower(false) keeps full-power advertising.
                    var adOptions = new AdvertisingOptions.Builder()
                                .SetStrategy(Strategy.P2pCluster)
                                .SetLowPower(false)
                                .Build();
                    // This Server is passed as the ConnectionLifecycleCallback, so connection
                    // requests from discoverers arrive at its overrides.
                    await ApiClient.StartAdvertisingAsync(userid, serviceid, this, adOptions);
                    IsAdvertised = true;
                    CatchCase(Xing.NBSAR);
                }
                catch (Exception ex)
                {
                    IsAdvertised = false;
                    CatchCase(Xing.NBSAE + ex.Message);
                }
                // Returns the IsAdvertised field, which other members can also read.
                return IsAdvertised;
            }

            /// <summary>
            /// Stop the server 
            /// </summary>
            /// <returns></returns>
            private async Task StopServerAsync()
            {
                if (IsAdvertising)
                {
                    // The flag is cleared first, so a concurrent call that arrives while this one
                    // awaits does nothing.
                    IsAdvertising = false;
                    try
                    {
                        CatchCase(string.Format(Xing.ORITNB, DateTime.Now));
                        StopBluetoothDiscovery();
                        await StopBluetoothFileServerAsync();
                        StopAdvertising();
                        StopBtSocket();
                        SocketRelease();
                        // The false state is reported only when teardown completes; if it throws,
                        // only CatchCase records the error.
                        OnServerEventRedirect?.Invoke(this, new ServerEventArgs
                        {
                            EventSource = ServerEventSource.ServerTransfer,
                            EventType = ServerEventTypes.ExchangeServerState,
                            Value = false
                        });
                    }
                    catch (Exception ex)
                    {
                        CatchCase(Xing.BTSTE + ex.Message + Xing.BTSETP);
                    }
                }
            }

            /// <summary>
            /// start bl as file sync server
            /// </summary>
            /// <returns></returns>
            private async Task StartBluetoothFileServerAsync()
            {
                // The flag is set before awaiting, so overlapping calls do not start the file
                // server twice.
                if (!IsBluetoothServerStarted)
                {
                    IsBluetoothServerStarted = true;
                    try
                    {
                        // Waits 300 ms in total before StartBtFileServer, then 250 ms more before
                        // AdvertisingStart.
                        await Task.Delay(50).ConfigureAwait(false);
                        await Task.Delay(250).ConfigureAwait(false);
                        StartBtFileServer();
                        await Task.Delay(250).ConfigureAwait(false);
                        AdvertisingStart(UserID);
                    }
                    catch (Exception ex)
                    {
                        // Cleared on failure so that a later start can try again.
                        IsBluetoothServerStarted = false;
                        CatchCase(Xing.BTSRE + ex.Message);
                    }
                }
            }

            /// <summary>
            /// Stop bl file sync server
            /// </summary>
            /// <returns></returns>
            private async Task StopBluetoothFileServerAsync()
            {
                if (IsBluetoothServerStarted)
                {
                    // Cleared before teardown, so a later start is allowed even if a teardown step
                    // throws.
                    IsBluetoothServerStarted = false;
                    try
                    {
                        await Task.Delay(250).ConfigureAwait(false);
                        // Connected devices are cleared before StopBtFileServer, with a 250 ms
                        // wait on each side, and the socket is released last.
                        ClearConnectedDevice();
                        await Task.Delay(250).ConfigureAwait(false);
                        StopBtFileServer();
                        SocketRelease();
                    }
                    catch (Exception ex)
                    {
                        CatchCase(Xing.BTFSE + ex.Message);
                    }
                }
            }

        }
        #endregion
    }
}
