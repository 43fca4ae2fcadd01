// Stand-in for Xamarin.GooglePlayServices.Nearby (Android.Gms.Nearby, .Connection) with the parts of
// Play services it uses (Android.Gms.Common.Apis statuses, Android.Gms.Tasks tasks, the
// Android.Gms.Extensions task bridge). Nearby Connections runs in-process: every client sits in
// the air the phones share (StandIn.Device), advertises and discovers by service id and strategy,
// requests, accepts and rejects connections and sends payloads to the other side's callbacks.
// The callbacks run on the device's main thread, in order, as Play services delivers them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Gms.Common.Apis;

namespace Android.Gms.Common.Apis
{
    public class Statuses : Java.Lang.Object
    {
        public Statuses(int statusCode) { StatusCode = statusCode; }

        public int StatusCode { get; }
        /// <summary>
        /// Only code 0 counts as success here, while Play services' Status also treats negative
        /// codes, such as SUCCESS_CACHE, as success.
        /// </summary>
        public bool IsSuccess => StatusCode == 0;
    }

    /// <summary>A failed Play services call; the message is "code: name", as Play services words it.</summary>
    public class ApiException : Java.Lang.Exception
    {
        public ApiException(Statuses status, string message) : base(status.StatusCode + ": " + message) { Status = status; }

        public Statuses Status { get; }
        public int StatusCode => Status.StatusCode;
    }
}

namespace Android.Gms.Tasks
{
    public partial class Task
    {
        internal Exception Failure { get; private set; }

        internal static Task Failing(Exception e) => new Task(null) { Failure = e };
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        /// <summary>
        /// The task as a .NET task: it completes on the device's main thread, where Play services
        /// calls a task's listeners, and throws the task's exception when the task failed.
        /// </summary>
        public static System.Threading.Tasks.Task AsAsync(this Android.Gms.Tasks.Task task)
        {
            var done = new System.Threading.Tasks.TaskCompletionSource();
            StandIn.Device.Current.Post(() => { if (task.Failure != null) done.SetException(task.Failure); else done.SetResult(); });
            return done.Task;
        }
    }
}

namespace Android.Gms.Nearby
{
    using Android.Gms.Nearby.Connection;

    public static class NearbyClass
    {
        /// <summary>A new client in the air, with an endpoint id of its own; its callbacks run on the device's main thread.</summary>
        public static IConnectionsClient GetConnectionsClient(Context context) => new Client();

        sealed class Pending
        {
            public ConnectionLifecycleCallback Lifecycle;
            public bool Accepted;
            public PayloadCallback Payloads;
        }

        sealed class Client : Java.Lang.Object, IConnectionsClient
        {
            const int StatusAlreadyAdvertising = 8001, StatusAlreadyDiscovering = 8002, StatusEndpointUnknown = 8011;
            static readonly Random random = new Random();

            // The phone the app runs on now: a client kept by a service outlives the phone it was made on.
            static StandIn.Device device => StandIn.Device.Current;
            readonly List<IConnectionsClient> air;
            string name, advertisedService, discoveredService;
            Strategy advertisedStrategy, discoveredStrategy;
            ConnectionLifecycleCallback advertising;
            EndpointDiscoveryCallback discovery;
            readonly HashSet<string> found = new HashSet<string>();
            readonly Dictionary<string, Pending> pending = new Dictionary<string, Pending>();
            readonly Dictionary<string, Pending> connected = new Dictionary<string, Pending>();

            public Client()
            {
                air = StandIn.Device.NearbyAir;
                lock (air)
                {
                    do
                        Id = new string(Enumerable.Range(0, 4).Select(_ => "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789"[random.Next(36)]).ToArray());
                    while (air.Cast<Client>().Any(c => c.Id == Id));
                    air.Add(this);
                }
            }

            string Id { get; }

            Client Other(string endpointId) => air.Cast<Client>().FirstOrDefault(c => c.Id == endpointId);

            static Android.Gms.Tasks.Task Fail(int code, string status)
                => Android.Gms.Tasks.Task.Failing(new ApiException(new Statuses(code), status));

            static Android.Gms.Tasks.Task Done() => Android.Gms.Tasks.Task.Completing(null);

            bool Finds(Client advertiser)
                => advertiser != this && advertiser.advertising != null && discovery != null
                   && advertiser.advertisedService == discoveredService && advertiser.advertisedStrategy == discoveredStrategy;

            void Found(Client advertiser)
            {
                found.Add(advertiser.Id);
                var callback = discovery;
                var info = new DiscoveredEndpointInfo(advertiser.name, advertiser.advertisedService);
                device.Post(() => callback.OnEndpointFound(advertiser.Id, info));
            }

            public Android.Gms.Tasks.Task StartAdvertising(string name, string serviceId, ConnectionLifecycleCallback callback, AdvertisingOptions options)
            {
                lock (air)
                {
                    if (advertising != null)
                        return Fail(StatusAlreadyAdvertising, "STATUS_ALREADY_ADVERTISING");
                    this.name = name;
                    advertisedService = serviceId;
                    advertisedStrategy = options.Strategy;
                    advertising = callback;
                    foreach (Client c in air)
                        if (c.Finds(this))
                            c.Found(this);
                }
                return Done();
            }

            public void StopAdvertising()
            {
                lock (air)
                {
                    if (advertising == null)
                        return;
                    advertising = null;
                    foreach (Client c in air)
                        if (c.found.Remove(Id))
                        {
                            var callback = c.discovery;
                            device.Post(() => callback.OnEndpointLost(Id));
                        }
                }
            }

            public Android.Gms.Tasks.Task StartDiscovery(string serviceId, EndpointDiscoveryCallback callback, DiscoveryOptions options)
            {
                lock (air)
                {
                    if (discovery != null)
                        return Fail(StatusAlreadyDiscovering, "STATUS_ALREADY_DISCOVERING");
                    discoveredService = serviceId;
                    discoveredStrategy = options.Strategy;
                    discovery = callback;
                    foreach (Client c in air)
                        if (Finds(c))
                            Found(c);
                }
                return Done();
            }

            public void StopDiscovery()
            {
                lock (air)
                {
                    discovery = null;
                    found.Clear();
                }
            }

            public Android.Gms.Tasks.Task RequestConnection(string name, string endpointId, ConnectionLifecycleCallback callback)
            {
                lock (air)
                {
                    var other = Other(endpointId);
                    // Only an endpoint found by discovery can be asked, while it advertises.
                    if (other == null || !found.Contains(endpointId) || other.advertising == null)
                        return Fail(StatusEndpointUnknown, "STATUS_ENDPOINT_UNKNOWN");
                    if (connected.ContainsKey(endpointId))
                        return Fail(ConnectionsStatusCodes.StatusAlreadyConnectedToEndpoint, "STATUS_ALREADY_CONNECTED_TO_ENDPOINT");
                    if (pending.ContainsKey(endpointId))
                        return Fail(ConnectionsStatusCodes.StatusOutOfOrderApiCall, "STATUS_OUT_OF_ORDER_API_CALL");
                    var mine = pending[endpointId] = new Pending { Lifecycle = callback };
                    var theirs = other.pending[Id] = new Pending { Lifecycle = other.advertising };
                    var otherName = other.name;
                    device.Post(() => mine.Lifecycle.OnConnectionInitiated(endpointId, new ConnectionInfo(otherName, false)));
                    device.Post(() => theirs.Lifecycle.OnConnectionInitiated(Id, new ConnectionInfo(name, true)));
                }
                return Done();
            }

            public Android.Gms.Tasks.Task AcceptConnection(string endpointId, PayloadCallback callback)
            {
                lock (air)
                {
                    if (!pending.TryGetValue(endpointId, out var mine))
                        return Fail(StatusEndpointUnknown, "STATUS_ENDPOINT_UNKNOWN");
                    mine.Accepted = true;
                    mine.Payloads = callback;
                    var other = Other(endpointId);
                    if (other.pending.TryGetValue(Id, out var theirs) && theirs.Accepted)
                    {
                        pending.Remove(endpointId);
                        other.pending.Remove(Id);
                        connected[endpointId] = mine;
                        other.connected[Id] = theirs;
                        Resolve(mine, endpointId, theirs, Id, ConnectionsStatusCodes.StatusOk);
                    }
                }
                return Done();
            }

            public Android.Gms.Tasks.Task RejectConnection(string endpointId)
            {
                lock (air)
                {
                    if (!pending.Remove(endpointId, out var mine))
                        return Fail(StatusEndpointUnknown, "STATUS_ENDPOINT_UNKNOWN");
                    var other = Other(endpointId);
                    other.pending.Remove(Id, out var theirs);
                    Resolve(mine, endpointId, theirs, Id, ConnectionsStatusCodes.StatusConnectionRejected);
                }
                return Done();
            }

            void Resolve(Pending mine, string endpointId, Pending theirs, string myId, int status)
            {
                device.Post(() => mine.Lifecycle.OnConnectionResult(endpointId, new ConnectionResolution(new Statuses(status))));
                if (theirs != null)
                    device.Post(() => theirs.Lifecycle.OnConnectionResult(myId, new ConnectionResolution(new Statuses(status))));
            }

            public Android.Gms.Tasks.Task SendPayload(string endpointId, Payload payload)
            {
                lock (air)
                {
                    if (!connected.ContainsKey(endpointId))
                        return Fail(ConnectionsStatusCodes.StatusNotConnectedToEndpoint, "STATUS_NOT_CONNECTED_TO_ENDPOINT");
                    var theirs = Other(endpointId).connected[Id];
                    // Only OnPayloadReceived is called here; Nearby Connections also reports every
                    // transfer, bytes payloads included, through OnPayloadTransferUpdate on both
                    // sides, which this stub never calls.
                    device.Post(() => theirs.Payloads.OnPayloadReceived(Id, payload));
                }
                return Done();
            }

            public void DisconnectFromEndpoint(string endpointId)
            {
                lock (air)
                {
                    if (!connected.Remove(endpointId))
                        return;
                    // The other side is told; the side that disconnects is not.
                    if (Other(endpointId).connected.Remove(Id, out var theirs))
                        device.Post(() => theirs.Lifecycle.OnDisconnected(Id));
                }
            }

            /// <summary>Disconnects every endpoint, drops pending requests, and stops advertising and discovery.</summary>
            public void StopAllEndpoints()
            {
                lock (air)
                {
                    foreach (var endpointId in connected.Keys.ToList())
                        DisconnectFromEndpoint(endpointId);
                    foreach (var endpointId in pending.Keys.ToList())
                        RejectConnection(endpointId);
                    StopAdvertising();
                    StopDiscovery();
                }
            }
        }
    }
}

namespace Android.Gms.Nearby.Connection
{
    using Android.Gms.Extensions;

    public interface IConnectionsClient
    {
        Android.Gms.Tasks.Task StartAdvertising(string name, string serviceId, ConnectionLifecycleCallback callback, AdvertisingOptions options);
        void StopAdvertising();
        Android.Gms.Tasks.Task StartDiscovery(string serviceId, EndpointDiscoveryCallback callback, DiscoveryOptions options);
        void StopDiscovery();
        Android.Gms.Tasks.Task RequestConnection(string name, string endpointId, ConnectionLifecycleCallback callback);
        Android.Gms.Tasks.Task AcceptConnection(string endpointId, PayloadCallback callback);
        Android.Gms.Tasks.Task RejectConnection(string endpointId);
        Android.Gms.Tasks.Task SendPayload(string endpointId, Payload payload);
        void DisconnectFromEndpoint(string endpointId);
        void StopAllEndpoints();
    }

    public static class ConnectionsClientExtensions
    {
        public static System.Threading.Tasks.Task StartAdvertisingAsync(this IConnectionsClient client, string name, string serviceId, ConnectionLifecycleCallback callback, AdvertisingOptions options)
            => client.StartAdvertising(name, serviceId, callback, options).AsAsync();

        public static System.Threading.Tasks.Task StartDiscoveryAsync(this IConnectionsClient client, string serviceId, EndpointDiscoveryCallback callback, DiscoveryOptions options)
            => client.StartDiscovery(serviceId, callback, options).AsAsync();

        public static System.Threading.Tasks.Task RequestConnectionAsync(this IConnectionsClient client, string name, string endpointId, ConnectionLifecycleCallback callback)
            => client.RequestConnection(name, endpointId, callback).AsAsync();

        public static System.Threading.Tasks.Task SendPayloadAsync(this IConnectionsClient client, string endpointId, Payload payload)
            => client.SendPayload(endpointId, payload).AsAsync();
    }

    public static class ConnectionsStatusCodes
    {
        public const int StatusOk = 0;
        public const int StatusAlreadyConnectedToEndpoint = 8003;
        public const int StatusConnectionRejected = 8004;
        public const int StatusNotConnectedToEndpoint = 8005;
        public const int StatusOutOfOrderApiCall = 8009;
    }

    public abstract class ConnectionLifecycleCallback : Java.Lang.Object
    {
        public abstract void OnConnectionInitiated(string p0, ConnectionInfo p1);
        public abstract void OnConnectionResult(string p0, ConnectionResolution p1);
        public abstract void OnDisconnected(string p0);
    }

    public abstract class EndpointDiscoveryCallback : Java.Lang.Object
    {
        public abstract void OnEndpointFound(string p0, DiscoveredEndpointInfo p1);
        public abstract void OnEndpointLost(string p0);
    }

    public abstract class PayloadCallback : Java.Lang.Object
    {
        public abstract void OnPayloadReceived(string p0, Payload p1);
        public abstract void OnPayloadTransferUpdate(string p0, PayloadTransferUpdate p1);
    }

    public sealed class PayloadTransferUpdate : Java.Lang.Object
    {
    }

    public sealed class Payload : Java.Lang.Object
    {
        readonly byte[] bytes;

        Payload(byte[] bytes) { this.bytes = bytes; }

        /// <summary>
        /// Payloads here carry no id, unlike Play services, where each payload gets a unique id.
        /// </summary>
        public static Payload FromBytes(byte[] bytes) => new Payload(bytes);

        public int PayloadType => Type.Bytes;

        public byte[] AsBytes() => bytes;

        public static class Type
        {
            public const int Bytes = 1;
        }
    }

    /// <summary>
    /// This stub gives no authentication token, unlike Play services' ConnectionInfo, which carries
    /// one that both sides can compare before accepting.
    /// </summary>
    public sealed class ConnectionInfo : Java.Lang.Object
    {
        internal ConnectionInfo(string endpointName, bool isIncomingConnection)
        {
            EndpointName = endpointName;
            IsIncomingConnection = isIncomingConnection;
        }

        public string EndpointName { get; }
        public bool IsIncomingConnection { get; }
    }

    public sealed class ConnectionResolution : Java.Lang.Object
    {
        internal ConnectionResolution(Statuses status) { Status = status; }

        public Statuses Status { get; }
    }

    public sealed class DiscoveredEndpointInfo : Java.Lang.Object
    {
        internal DiscoveredEndpointInfo(string endpointName, string serviceId)
        {
            EndpointName = endpointName;
            ServiceId = serviceId;
        }

        public string EndpointName { get; }
        public string ServiceId { get; }

        /// <summary>An endpoint advertised under a name has the name's UTF-8 bytes as its info.</summary>
        public byte[] GetEndpointInfo() => Encoding.UTF8.GetBytes(EndpointName);
    }

    public sealed class Strategy : Java.Lang.Object
    {
        Strategy() { }

        public static Strategy P2pCluster { get; } = new Strategy();
        public static Strategy P2pStar { get; } = new Strategy();
        public static Strategy P2pPointToPoint { get; } = new Strategy();
    }

    public static class ConnectionType
    {
        public const int Balanced = 0;
        public const int Disruptive = 1;
        public const int NonDisruptive = 2;
    }

    public sealed class AdvertisingOptions : Java.Lang.Object
    {
        public Strategy Strategy { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly AdvertisingOptions options = new AdvertisingOptions();

            public Builder SetStrategy(Strategy strategy) { options.Strategy = strategy; return this; }
            /// <summary>
            /// SetDisruptiveUpgrade, SetLowPower and SetConnectionType ignore their argument in
            /// this stub, so unlike Play services they change nothing about how the endpoint
            /// advertises or connects.
            /// </summary>
            public Builder SetDisruptiveUpgrade(bool disruptiveUpgrade) => this;
            public Builder SetLowPower(bool lowPower) => this;
            public Builder SetConnectionType(int connectionType) => this;
            public AdvertisingOptions Build() => options;
        }
    }

    public sealed class DiscoveryOptions : Java.Lang.Object
    {
        public Strategy Strategy { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly DiscoveryOptions options = new DiscoveryOptions();

            public Builder SetStrategy(Strategy strategy) { options.Strategy = strategy; return this; }
            /// <summary>
            /// The argument is ignored here, unlike Play services, where low-power discovery
            /// changes how the device scans.
            /// </summary>
            public Builder SetLowPower(bool lowPower) => this;
            public DiscoveryOptions Build() => options;
        }
    }
}
