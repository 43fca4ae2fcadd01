/*
 * Manages Google Nearby Connections links to peer devices and also reads and writes Bluetooth
 * stream sockets. Client keeps one Connection record per user ID, and each record owns a
 * Connector. The Connector asks Nearby for the link, receives the lifecycle callbacks, and turns
 * each outcome into a ServerEventArgs sent through the redirect handlers given at construction.
 * RequestConnectionAsync polls the IsConnected flag, which OnConnectionResult sets on another
 * thread, and a 30-second timer disposes connectors that have seen no payload or request for more
 * than 180 seconds. Incoming byte payloads go through PayLoadCallback into PACKAGE,
 * DiscoveryCallback reports found and lost endpoints, and BtStreamServer pumps audio packets in
 * and out of Bluetooth sockets.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Xml;

using Android.Content;
using Android.App;
using Android.OS;

using Android.Media;
using Android.Util;
using Android.Runtime;
using Android.Locations;
using Android.Bluetooth;

using Android.Gms.Extensions;
using Android.Gms.Nearby;
using Android.Gms.Nearby.Connection;
using Android.Gms.Common;

using ca;

using static BluetoothChat.BluetoothChatService;
using Android.Net.Wifi;

using Debug = System.Diagnostics.Debug;
using OperationCanceledException = System.OperationCanceledException;

using EvleNia.android;

namespace EvleNia.android
{
    public partial class NearBy: INearBy
    {
        /// <summary>
        /// Holds the shared Nearby client and the two event handlers, and passes the same three to
        /// every Connector it creates. No connection is made until Connect is called.
        /// </summary>
        public class Client: IDisposable
        {
            private IConnectionsClient ApiClient;
            /// <summary>
            /// Passed unchanged to each Connector and, through it, to its payload callback, so
            /// Nearby and payload events from every peer reach the same listeners.
            /// </summary>
            private EventHandler<ServerEventArgs> OnServerEventRedirect;
            private EventHandler<SocketEventArgs> OnSocketEventRedirect;

            public Client(IConnectionsClient client, EventHandler<ServerEventArgs> onNearByEventRedirect, EventHandler<SocketEventArgs> onSocketEventtRedirect)
            {
                ApiClient = client;
                OnServerEventRedirect = onNearByEventRedirect;
                OnSocketEventRedirect = onSocketEventtRedirect;
            }

            private bool _disposed = false;
            /// <summary>
            /// Disconnects every connector in the list. A second call does nothing because of the
            /// _disposed flag.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            /// <summary>
            /// Only the disposing path does any work. Every exception from DisconnectAll is
            /// swallowed, so Dispose does not throw from it.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!_disposed)
                {
                    if (disposing)
                    {
                        // The flag is set before DisconnectAll runs, so a nested or repeated call
                        // skips the work.
                        _disposed = true;
                        try
                        {
                            DisconnectAll();
                        }
                        catch(Exception ex)
                        {
                        }
                    }
                }
            }

            /// <summary>
            /// One entry per user ID. This class only ever adds to the list; disconnecting leaves
            /// records in place so a later Connect can reuse their Connector.
            /// </summary>
            private List<Connection> Connections = new List<Connection>();
            /// <summary>
            /// Pairs a user ID with that user's current Nearby endpoint ID and the Connector that
            /// manages the link.
            /// </summary>
            public class Connection
            {
                public string UserID { get; set; } = dx.T();
                public string NBID { get; set; } = dx.T();
                public Connector Connector { get; set; } = null;
            }
            /// <summary>
            /// Guards Connections in DisconnectAll and GetConnection. Connect works on the returned
            /// record outside the lock.
            /// </summary>
            private object oLock = new object();

            /// <summary>
            /// Disconnects each connector that reports IsConnected and leaves the records in place.
            /// An exception from one connector is swallowed, so the rest are still disconnected.
            /// </summary>
            private void DisconnectAll()
            {
                lock (oLock)
                {
                    if (Connections.Count > 0)
                    {
                        foreach (var item in Connections)
                        {
                            try
                            {
                                if (item.Connector != null && item.Connector.IsConnected)
                                {
                                    item.Connector.Disconnect();
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Looks the record up by user ID alone, creates it if absent, and refreshes NBID when
            /// the endpoint has changed. Example: GetConnection("u1","E1") followed by
            /// GetConnection("u1","E2") returns the same record, now with NBID "E2".
            /// </summary>
            private Connection GetConnection(string userid, string nbid)
            {
                lock (oLock)
                {
                    var item = Connections.FirstOrDefault(o => o.UserID == userid);
                    if (item == null)
                    {
                        item = new Connection() { UserID = userid, NBID = nbid };
                        Connections.Add(item);
                    }
                    else
                        if (item.NBID != nbid)
                        item.NBID = nbid;

                    return item;
                }

            }
            /// <summary>
            /// Returns true at once if the user's connector is already connected. Otherwise it
            /// either reuses the existing Connector or creates one, and returns the result of its
            /// RequestConnectionAsync. Any exception gives false.
            /// </summary>
            public async Task<bool> Connect(string userid, string address)
            {
                var done = false;
                try
                {
                    var endpoint = GetConnection(userid, address);
                    if (endpoint.Connector != null)
                    {
                        if (endpoint.Connector.IsConnected)
                        {
                            done = true;
                            return done;
                        }
                        // Points the reused connector at the new endpoint, so a later Disconnect
                        // drops the right link.
                        endpoint.Connector.EndPointID = address;
                        return await endpoint.Connector.RequestConnectionAsync(userid, address);
                    }
                    else
                    {
                        endpoint.Connector = new Connector(ApiClient, userid, address, OnServerEventRedirect, OnSocketEventRedirect);
                        return await endpoint.Connector.RequestConnectionAsync(userid, address);
                    }
                }
                catch
                {
                    done = false;
                }
                return done;
            }

            /// <summary>
            /// Sends the bytes as one Bytes payload straight to endpoint nbid through the shared
            /// client, without looking at the Connection list. Returns true once the send task
            /// completes, and false on any exception.
            /// </summary>
            public async Task<bool> Write(string nbid, byte[] bytes)
            {
                var done = false;
                using (var cts = new System.Threading.CancellationTokenSource(10000))
                {
                    try
                    {
                        var payload = Payload.FromBytes(bytes);
                        await ApiClient.SendPayloadAsync(nbid, payload);
                        done = true;
                    }
                    catch (OperationCanceledException exception)
                    {
                        Debug.WriteLine(exception == null ? string.Empty : exception.Message);
                        done = false;
                    }
                    catch (Exception)
                    {
                        done = false;
                    }
                }
                return done;
            }

            /// <summary>
            /// States of the request loop in RequestConnectionAsync, which moves from Request to
            /// Connecting.
            /// </summary>
            private enum Status
            {
                Request = 0,
                Connecting,
                Error,
                Done
            }
            /// <summary>
            /// One per user. It is passed to Nearby as the connection lifecycle callback, so
            /// OnConnectionInitiated, OnConnectionResult and OnDisconnected arrive here.
            /// IsConnected is written by those callbacks and read by the polling loop.
            /// </summary>
            public class Connector : Android.Gms.Nearby.Connection.ConnectionLifecycleCallback, IDisposable
            {
                private IConnectionsClient ApiClient;
                private EventHandler<ServerEventArgs> OnServerEventRedirect;
                private EventHandler<SocketEventArgs> OnSocketEventRedirect;
                /// <summary>
                /// Set by the lifecycle callbacks and by the exception branches of the request
                /// loop. Disconnect calls the Nearby client only while this is true.
                /// </summary>
                public bool IsConnected { get; set; }

                /// <summary>
                /// True while RequestConnectionAsync runs, which stops the expiry timer from
                /// disposing the connector in the middle of a request.
                /// </summary>
                public bool IsRequesting { get; set; }

                public string UserID { get; set; } = dx.T();
                public string EndPointID { get; set; } = dx.T();

                private System.Timers.Timer ExpiryTimer;

                /// <summary>
                /// Builds the payload callback with the same handlers and starts the expiry timer
                /// straight away, so even a connector that never connects is eventually disposed.
                /// </summary>
                public Connector(IConnectionsClient client, string userID, string endPointID, EventHandler<ServerEventArgs> onServerEventRedirect, EventHandler<SocketEventArgs> onSocketEventtRedirect)
                {
                    ApiClient = client;
                    UserID = userID;
                    EndPointID = endPointID;
                    OnServerEventRedirect = onServerEventRedirect;
                    OnSocketEventRedirect = onSocketEventtRedirect;
                    cbPayloadCallBack = new PayLoadCallback(OnServerEventRedirect, OnSocketEventRedirect);

                    InitSettings();
                }

                private bool isDispose = false;
                /// <summary>
                /// Runs once. It stops the timer, then drops the link if it is connected.
                /// </summary>
                public void Dispose()
                {
                    if (!isDispose)
                    {
                        isDispose = true;
                        DestroyTimer();
                        Disconnect();
                        GC.SuppressFinalize(this);
                    }
                }
                /// <summary>
                /// Receives payloads for connections this connector accepts. Its LastReceive time
                /// is the idle clock the expiry timer checks.
                /// </summary>
                PayLoadCallback cbPayloadCallBack;
                /// <summary>
                /// Falls back to the current time when there is no payload callback, which makes
                /// the idle time zero.
                /// </summary>
                public DateTime LastReceived
                {
                    get
                    {
                        if (cbPayloadCallBack == null)
                            return DateTime.Now;
                        return cbPayloadCallBack.LastReceive;
                    }
                }
                /// <summary>
                /// Only resets the idle clock to now; nothing is sent over the network.
                /// </summary>
                private void SendHeartBeat()
                {
                    if (cbPayloadCallBack != null) cbPayloadCallBack.LastReceive = DateTime.Now;
                }

                /// <summary>
                /// Fires every 30 seconds and repeats, because AutoReset is true, until
                /// DestroyTimer stops it.
                /// </summary>
                private void InitSettings()
                {
                    ExpiryTimer = new System.Timers.Timer()
                    {
                        Interval = 30000,                 // milliseconds. ie 30 seconds
                        AutoReset = true
                    };
                    ExpiryTimer.Elapsed += (sender, args) => TimerExpiryCallback(sender, args);
                    ExpiryTimer.Enabled = true;
                    ExpiryTimer.Start();
                }
                /// <summary>
                /// Disposes the connector once more than 180 seconds have passed since the last
                /// payload or request and no request is running. Example: with the last activity at
                /// t, a tick at t+181 s disposes it, while a tick at exactly t+180 s does not. With
                /// ticks every 30 s, an idle connector goes away between about 180 and 210 seconds
                /// after its last activity.
                /// </summary>
                private void TimerExpiryCallback(object sender, System.Timers.ElapsedEventArgs args)
                {
                    if ((DateTime.Now - LastReceived).TotalSeconds > 180 && !IsRequesting)
                    {
                        DestroyTimer();
                        Dispose();
                    }
                }
                /// <summary>
                /// The null check makes repeat calls do nothing. This matters because both
                /// TimerExpiryCallback and Dispose call it.
                /// </summary>
                private void DestroyTimer()
                {
                    if (ExpiryTimer != null)
                    {
                        ExpiryTimer.Stop();
                        ExpiryTimer.Enabled = false;
                        ExpiryTimer.Dispose();
                        ExpiryTimer = null;
                    }
                }

                /// <summary>
                /// A loop with two states. In Request it asks Nearby for the link, passing this
                /// object as the lifecycle callback. On success it moves to Connecting, where it
                /// polls IsConnected every 25 ms until OnConnectionResult sets it. The method
                /// returns true when connected and false on a recognised failure, after 10000 ms of
                /// counted waits, or when the 10-second token is cancelled.
                /// </summary>
                public async Task<bool> RequestConnectionAsync(string userid, string endpointid)
                {
                    var done = false;
                    IsRequesting = true;
                    // Refreshes the idle clock so the expiry timer cannot see a stale time just as
                    // the request starts.
                    SendHeartBeat();
                    using (var cts = new System.Threading.CancellationTokenSource(10000))
                    {
                        Status processingState = Status.Request;
                        int ms = 0;
                        try
                        {
                            while (true)
                            {
                                // Checked once per pass. Cancellation raises
                                // OperationCanceledException, which the outer catch turns into
                                // false.
                                cts.Token.ThrowIfCancellationRequested();

                                switch (processingState)
                                {
                                    case Status.Request:
                                        try
                                        {
                                            // Passing this object makes Nearby report the outcome
                                            // to OnConnectionResult on this connector, which sets
                                            // IsConnected for the Connecting state.
                                            await ConnectionsClientExtensions.RequestConnectionAsync(this.ApiClient, userid, endpointid, this);
                                            // Restarts the wait counter, so the Connecting limit
                                            // is measured from the successful request.
                                            ms = 0;
                                            processingState = Status.Connecting;
                                            break;
                                        }
                                        catch (Exception request_ex)
                                        {
                                            // Sorts the failure by its message text. When it
                                            // contains the text from dx.Cb(), the link is treated
                                            // as already up: IsConnected is set and a true
                                            // NEARBY_CONNECTED_RESULT is raised without waiting
                                            // for the callback.
                                            if (request_ex.Message.IndexOf(dx.Cb()) >= 0)
                                            {
                                                IsConnected = true;
                                                OnServerEventRedirect?.Invoke(this, new ServerEventArgs()
                                                {
                                                    EventSource = ServerEventSource.NEARBY_CONNECTOR,
                                                    EventType = ServerEventTypes.NEARBY_CONNECTED_RESULT,
                                                    UserID = userid,
                                                    NBID = endpointid,
                                                    Value = true
                                                });
                                                return true;
                                            }
                                            else
                                            if (request_ex.Message.IndexOf(dx.CC()) >= 0)
                                            {
                                                IsConnected = false;
                                                OnServerEventRedirect?.Invoke(this, new ServerEventArgs()
                                                {
                                                    EventSource = ServerEventSource.NEARBY_CONNECTOR,
                                                    EventType = ServerEventTypes.NEARBY_CONNECTED_CONNECTION_TIMEOUT,
                                                    UserID = userid,
                                                    NBID = endpointid,
                                                    Value = false
                                                });
                                                return false;
                                            }
                                            else
                                            if (request_ex.Message.IndexOf(dx.Cc()) >= 0)
                                            {
                                                IsConnected = false;
                                                OnServerEventRedirect?.Invoke(this, new ServerEventArgs()
                                                {
                                                    EventSource = ServerEventSource.NEARBY_CONNECTOR,
                                                    EventType = ServerEventTypes.NEARBY_CONNECTED_CONNECTION_FAIL,
                                                    UserID = userid,
                                                    NBID = endpointid,
                                                    Value = false
                                                });
                                                return false;
                                            }
                                            // Any other failure asks again, after the same pause as a poll.
                                            await Task.Delay(25);
                                        }
                                        // This break leaves only the switch, so the while loop
                                        // runs the Request state again.
                                        break;
                                    case Status.Connecting:
                                        // Read on each pass because OnConnectionResult sets it on
                                        // another thread.
                                        if (IsConnected)
                                        {
                                            done = true;
                                            return done;
                                        }
                                        else
                                        {
                                            // Counts only the polling delays. Example: on the
                                            // 400th pass ms reaches 10000 and the method returns
                                            // false without a further delay, unless the 10-second
                                            // token has already cancelled the loop.
                                            ms = ms + 25;
                                            if (ms >= 10000)
                                            {
                                                return done;
                                            }
                                            else
                                            {
                                                await Task.Delay(25);
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            return false;
                        }
                        finally
                        {
                            // Runs on every exit path, so the expiry timer can act again once the
                            // request is over.
                            IsRequesting = false;
                            cts.Dispose();
                        }
                    }
                }

                /// <summary>
                /// Asks Nearby to drop EndPointID only while connected, and always leaves
                /// IsConnected false.
                /// </summary>
                public void Disconnect()
                {
                    if (IsConnected)
                    {
                        ApiClient.DisconnectFromEndpoint(EndPointID);
                    }
                    IsConnected = false;
                }

                /// <summary>
                /// Here p0 is the endpoint ID and p1 holds the endpoint name and direction. A
                /// notification is raised only when the name passes ClientDB.IsValidUserID, with
                /// the event source marking incoming and outgoing links apart. The connection is
                /// then accepted whether or not the name was valid, with cbPayloadCallBack
                /// receiving its payloads. An exception is only logged.
                /// </summary>
                public override void OnConnectionInitiated(string p0, ConnectionInfo p1)
                {
                    try
                    {
                        if (ClientDB.IsValidUserID(p1.EndpointName))
                        {
                            OnServerEventRedirect?.Invoke(this, new ServerEventArgs()
                            {
                                EventSource = p1.IsIncomingConnection ? ServerEventSource.NEARBY_CONNECTED : ServerEventSource.NEARBY_CONNECTOR,
                                EventType = ServerEventTypes.NEARBY_CONNECTED_NOTIFICATION,
                                UserID = p1.EndpointName,
                                NBID = p0,
                                Value = true
                            });
                        }

                        ApiClient.AcceptConnection(p0, cbPayloadCallBack);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                    }
                }

                /// <summary>
                /// Counts StatusOk and StatusAlreadyConnectedToEndpoint as connected and every
                /// other code as failed. The result event carries the endpoint ID but no user ID.
                /// On failure the connector disposes itself, which stops its timer. Exceptions are
                /// swallowed.
                /// </summary>
                public override void OnConnectionResult(string p0, ConnectionResolution p1)
                {
                    try
                    {
                        switch (p1.Status.StatusCode)
                        {
                            case Android.Gms.Nearby.Connection.ConnectionsStatusCodes.StatusOk:
                            case Android.Gms.Nearby.Connection.ConnectionsStatusCodes.StatusAlreadyConnectedToEndpoint:
                                IsConnected = true;
                                break;
                            default:
                                IsConnected = false;
                                break;
                        }
                        OnServerEventRedirect?.Invoke(this, new ServerEventArgs()
                        {
                            EventSource = ServerEventSource.NEARBY_CONNECTOR,
                            EventType = ServerEventTypes.NEARBY_CONNECTED_RESULT,
                            NBID = p0,
                            Value = IsConnected
                        });

                        if (!IsConnected)
                        {
                            Dispose();
                        }
                    }
                    catch
                    {

                    }
                }

                /// <summary>
                /// Reports the drop as a false result and then disposes the connector. Clearing
                /// IsConnected first means Dispose's Disconnect does not ask Nearby to drop an
                /// endpoint that is already gone.
                /// </summary>
                public override void OnDisconnected(string p0)
                {
                    try
                    {
                        OnServerEventRedirect?.Invoke(this, new ServerEventArgs()
                        {
                            EventSource = ServerEventSource.NEARBY_CONNECTOR,
                            EventType = ServerEventTypes.NEARBY_CONNECTED_RESULT,
                            NBID = p0,
                            Value = false
                        });
                        IsConnected = false;
                        Dispose();
                    }
                    catch
                    {

                    }
                }

                /// <summary>
                /// Feeds incoming Bytes payloads to PACKAGE together with the sending endpoint ID.
                /// Other payload types are ignored and do not refresh LastReceive.
                /// </summary>
                class PayLoadCallback : PayloadCallback
                {
                    PACKAGE Package;
                    /// <summary>
                    /// Starts at creation time, so a new connector gets the full 180 seconds before
                    /// the expiry timer can remove it.
                    /// </summary>
                    public DateTime LastReceive = DateTime.Now;

                    public PayLoadCallback(EventHandler<ServerEventArgs> serverEvent, EventHandler<SocketEventArgs> socketEvent)
                    {
                        Package = new PACKAGE(serverEvent, socketEvent);
                    }
                    public override void OnPayloadReceived(string endpointId, Payload p1)
                    {
                        if (p1.PayloadType == Android.Gms.Nearby.Connection.Payload.Type.Bytes)
                        {
                            LastReceive = DateTime.Now;
                            Package.ProcessPacket(endpointId, 255, p1.AsBytes(), NearBy.ServerEventSource.NEARBY_CONNECTED, false);
                        }
                    }
                    /// <summary>
                    /// Transfer progress is not tracked.
                    /// </summary>
                    public override void OnPayloadTransferUpdate(string endpointId, PayloadTransferUpdate p1)
                    {
                    }
                }
            }
        }
        public partial class DiscoveryCallback : EndpointDiscoveryCallback, IDisposable
        {
            /// <summary>
            /// Copied into Value2 of every event this callback raises.
            /// </summary>
            private string SID;
            private EventHandler<ServerEventArgs> Redirect;
            public DiscoveryCallback(string sid, EventHandler<ServerEventArgs> redirect)
            {
                SID = sid;
                Redirect = redirect;
            }
            /// <summary>
            /// Clearing Redirect makes any later found or lost callback raise nothing, because of
            /// the null-conditional invoke.
            /// </summary>
            public void Dispose()
            {
                Redirect = null;
            }
            /// <summary>
            /// Runs on the thread pool so the Nearby callback returns at once. Endpoint names that
            /// pass ClientDB.IsValidUserID are reported as NEARBY_CONNECTOR_FOUND_DESKTOP, and all
            /// others as NEARBY_CONNECTOR_FOUND. BTID carries the endpoint name and Value carries
            /// the endpoint ID p0.
            /// </summary>
            public void ConnectorFound(string p0, DiscoveredEndpointInfo p1)
            {
                Task.Run(() =>
                {
                    if (Xamarin.Forms.Xml.ClientDB.IsValidUserID(p1.EndpointName))
                    {
                        Debug.WriteLine($"OnEndpointFound {p1.EndpointName} {p0}: event {ServerEventTypes.NEARBY_CONNECTOR_FOUND_DESKTOP}");
                        Redirect?.Invoke(this, new ServerEventArgs()
                        {
                            EventSource = ServerEventSource.NEARBY,
                            EventType = ServerEventTypes.NEARBY_CONNECTOR_FOUND_DESKTOP,
                            BTID = p1.EndpointName,
                            Value = p0,
                            Value2 = SID
                        });
                    }
                    else
                    {
                        Debug.WriteLine($"OnEndpointFound {p1.EndpointName} {p0}: event {ServerEventTypes.NEARBY_CONNECTOR_FOUND}");
                        Redirect?.Invoke(this, new ServerEventArgs()
                        {
                            EventSource = ServerEventSource.NEARBY,
                            EventType = ServerEventTypes.NEARBY_CONNECTOR_FOUND,
                            BTID = p1.EndpointName,
                            Value = p0,
                            Value2 = SID
                        });
                    }
                });
            }

            /// <summary>
            /// Only the endpoint ID is known when an endpoint is lost, so the event has no BTID.
            /// </summary>
            public void ConnectorLost(string p0)
            {
                Task.Run(() =>
                {
                    Debug.WriteLine($"OnEndpointLost {p0}: event {ServerEventTypes.NEARBY_CONNECTOR_LOST}");
                    Redirect?.Invoke(this, new ServerEventArgs()
                    {
                        EventSource = ServerEventSource.NEARBY,
                        EventType = ServerEventTypes.NEARBY_CONNECTOR_LOST,
                        Value = p0,
                        Value2 = SID
                    });
                });
            }
        }

        public partial class BtStreamServer : Java.Lang.Object, IDisposable
        {
            /// <summary>
            /// Registers the socket, then reads packets of Xing.AudioStreamPacketSize bytes while
            /// KeepAlive is true and the socket is connected. Data is passed on only when
            /// SocketAddressEquals(socket) holds. Any exception ends the loop, and the finally
            /// block always unregisters the address and disposes the socket. Because the method is
            /// async void, callers cannot await it or see its exceptions.
            /// </summary>
            public async void ReceiveStream(object client)
            {
                var socket = (BluetoothSocket)client;
                var address = socket.RemoteDevice.Address;
                var name = socket.RemoteDevice.Name;
                AddIncomingSocket(socket);

                try
                {
                    // Starts 10 seconds in the past so the first packet raises STREAM_SPEAK at
                    // once. After that the event fires at most once every 10 seconds.
                    var nextSpeakEvent = DateTime.Now.AddSeconds(-10);
                    while (KeepAlive && socket.IsConnected)
                    {
                        var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromMinutes(1));
                        CancellationTokenRegistration ctr = cts.Token.Register(() => cts.Cancel());
                        var bytes = new byte[Xing.AudioStreamPacketSize];
                        try
                        {
                            var cts_read = new System.Threading.CancellationTokenSource(500);
                            // Each read gets its own 500 ms token. Whether the read fails or is
                            // cancelled, the exception reaches one of the catch blocks below, and
                            // each of them ends the loop.
                            var size = await socket.InputStream.ReadAsync(bytes, 0, bytes.Length, cts_read.Token).ConfigureAwait(false);
                            if (SocketAddressEquals(socket))
                            {
                                // The size read is passed along with the buffer, because a read
                                // can fill less than the whole packet.
                                RaiseStreamEvent(address, bytes, size);
                                if (DateTime.Now > nextSpeakEvent)
                                {
                                    nextSpeakEvent = DateTime.Now.AddSeconds(10);
                                    OnServerEventRedirect?.Invoke(this, new ServerEventArgs()
                                    {
                                        EventSource = ServerEventSource.BT_STREAM,
                                        EventType = ServerEventTypes.STREAM_SPEAK,
                                        UserID = name,
                                        BTID = address
                                    });
                                }
                            }
                        }
                        catch (TimeoutException ex)
                        {
                            Debug.WriteLine(ex.Message);
                            break;
                        }
                        catch (OperationCanceledException ex)
                        {
                            Debug.WriteLine(ex.Message);
                            break;
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine(ex.Message);
                            break;
                        }
                        finally
                        {
                            // A fresh buffer is allocated on every pass, so dropping this one does
                            // not affect the next read.
                            bytes = null;
                            ctr.Dispose();
                            cts.Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
                finally
                {
                    // Runs on every exit, including normal loop end, so the address does not
                    // remain registered after the socket closes.
                    RemoveIncomingConnection(address);
                    socket.Dispose();
                    socket = null;
                }
            }
            /// <summary>
            /// Does nothing when there is no outgoing socket for the address or it is not
            /// connected. Otherwise it writes the bytes and flushes them under one 500 ms token. On
            /// failure the error is logged. While CurrentSocketFailNotificationCount is below 3, a
            /// POOR_BT_NETWORK_CONNECTION event is raised and the socket is removed. Example:
            /// failures at counts 0, 1 and 2 notify and remove, and from count 3 on failures are
            /// only logged. This method never resets the count.
            /// </summary>
            public async Task WriteToOutgoingSocket(byte[] bytes, string address)
            {
                try
                {
                    var socket = GetOutgoingSocket(address);
                    if (socket != null && socket.IsConnected)
                    {
                        var cts_write = new System.Threading.CancellationTokenSource(500);
                        await socket.OutputStream.WriteAsync(bytes, 0, bytes.Length, cts_write.Token);
                        await socket.OutputStream.FlushAsync(cts_write.Token);
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                    if (CurrentSocketFailNotificationCount < 3)
                    {
                        CurrentSocketFailNotificationCount++;
                        OnServerEventRedirect?.Invoke(this, new ServerEventArgs()
                        {
                            EventSource = ServerEventSource.BT_STREAM,
                            EventType = ServerEventTypes.POOR_BT_NETWORK_CONNECTION,
                            UserID = CurrentUserID,
                            BTID = CurrentAddress,
                            Value = false
                        });
                        // Removal happens only inside the count check, so once the limit is
                        // reached a failing socket stays registered.
                        RemoveOutgoingSocket(address);
                    }
                }
            }
        }
    }
}
