/*
 * Tests the Nearby transport behind INearBy against other simulated phones that share the device's
 * Nearby medium. OtherPhone wraps a second connections client that records each callback as a line
 * of text in Events and each payload's bytes in Payloads. Each test's server and sockets lists
 * collect what NearBy reports through the two handlers passed to Initialize. Callbacks come from
 * other threads, so tests wait with Arrivals.Wait for a matching item and use short sleeps only to
 * show that nothing more arrives. Most tests end by cancelling discovery and running an empty
 * action on phone.Device, so work already posted to the device is handled before the phone is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Nearby;
using Android.Gms.Nearby.Connection;
using EvleNia;
using EvleNia.android;
using Xamarin.Forms;
using Xamarin.Forms.Xml;
using Xunit;

namespace Tests
{
    /// <summary>What arrives from another thread, kept in order, and waited for.</summary>
    sealed class Arrivals<T>
    {
        /// <summary>
        /// All access goes through this list's lock, because Add is called from callback threads
        /// while the test thread reads.
        /// </summary>
        readonly List<T> items = new List<T>();

        public void Add(T item)
        {
            lock (items)
                items.Add(item);
        }

        public List<T> Where(Func<T, bool> match)
        {
            // Returns a copy, so the caller can enumerate it after the lock is released while more
            // items arrive.
            lock (items)
                return items.Where(match).ToList();
        }

        /// <summary>The first item that matches, waiting up to five seconds for it.</summary>
        public T Wait(Func<T, bool> match)
        {
            // 500 tries with 10 ms sleeps make up the five seconds. The check runs before each
            // sleep, so an item already present is returned at once.
            for (int i = 0; i < 500; i++)
            {
                var found = Where(match);
                if (found.Count > 0)
                    return found[0];
                Thread.Sleep(10);
            }
            // A timeout throws, so the test stops at the wait that found nothing instead of going
            // on with a default value.
            throw new TimeoutException("nothing arrived that matches");
        }
    }

    /// <summary>Another phone near the device: a Nearby client of its own in the same air.</summary>
    sealed class OtherPhone : IDisposable
    {
        /// <summary>
        /// The client is made on its own ContextWrapper, apart from the device's NearBy client, so
        /// the two can find and connect to each other.
        /// </summary>
        public readonly IConnectionsClient Client = NearbyClass.GetConnectionsClient(new ContextWrapper(Android.App.Application.Context));
        /// <summary>
        /// Each callback adds one line of space-separated words with the endpoint id second: found,
        /// lost, initiated, result, disconnected or payload.
        /// </summary>
        public readonly Arrivals<string> Events = new Arrivals<string>();
        public readonly List<byte[]> Payloads = new List<byte[]>();
        /// <summary>Drops every link when a payload arrives.</summary>
        public bool DropOnPayload;
        /// <summary>
        /// One Lifecycle serves both advertising and outgoing requests, so it accepts every
        /// connection in either direction.
        /// </summary>
        readonly Lifecycle lifecycle;

        public OtherPhone() { lifecycle = new Lifecycle(this); }

        public void Advertise(string name, string serviceId, Strategy strategy)
            => Client.StartAdvertising(name, serviceId, lifecycle, new AdvertisingOptions.Builder().SetStrategy(strategy).Build());

        public void Discover(string serviceId, Strategy strategy)
            => Client.StartDiscovery(serviceId, new Discovery(this), new DiscoveryOptions.Builder().SetStrategy(strategy).Build());

        /// <summary>
        /// The name given here is what the device sees as the requester's name, as the Incoming
        /// event's UserID shows.
        /// </summary>
        public void Request(string name, string endpointId) => Client.RequestConnection(name, endpointId, lifecycle);

        /// <summary>Waits for the endpoint found under the name and gives its id.</summary>
        public string Found(string name) => Events.Wait(e => e.StartsWith("found ") && e.EndsWith(" " + name)).Split(' ')[1];

        /// <summary>Drops its links and stops; what that tells the device is handled before the next test starts.</summary>
        public void Dispose()
        {
            // StopAllEndpoints ends this client's advertising, discovery and every link.
            Client.StopAllEndpoints();
            StandIn.Device.Current.Run(() => { });
        }

        sealed class Lifecycle : ConnectionLifecycleCallback
        {
            readonly OtherPhone phone;

            public Lifecycle(OtherPhone phone) { this.phone = phone; }

            // The other phone accepts every connection.
            public override void OnConnectionInitiated(string p0, ConnectionInfo p1)
            {
                // Records the name the other side gave and whether the connection came in; a
                // request from the device gives initiated, its id, me and True.
                phone.Events.Add($"initiated {p0} {p1.EndpointName} {p1.IsIncomingConnection}");
                // Each connection gets a new PayloadSink, and every sink writes to this phone's
                // lists.
                phone.Client.AcceptConnection(p0, new PayloadSink(phone));
            }

            /// <summary>
            /// Status code 0 means success; a rejected request gives
            /// ConnectionsStatusCodes.StatusConnectionRejected.
            /// </summary>
            public override void OnConnectionResult(string p0, ConnectionResolution p1) => phone.Events.Add($"result {p0} {p1.Status.StatusCode}");

            public override void OnDisconnected(string p0) => phone.Events.Add($"disconnected {p0}");
        }

        sealed class PayloadSink : PayloadCallback
        {
            readonly OtherPhone phone;

            public PayloadSink(OtherPhone phone) { this.phone = phone; }

            public override void OnPayloadReceived(string p0, Payload p1)
            {
                // The bytes are stored before the event line is added, so a test that has waited
                // for the payload line finds the payload already in the list.
                lock (phone.Payloads)
                    phone.Payloads.Add(p1.AsBytes());
                phone.Events.Add($"payload {p0} {p1.AsBytes().Length}");
                // With DropOnPayload set, the first payload that arrives ends every link.
                if (phone.DropOnPayload)
                    phone.Client.StopAllEndpoints();
            }

            public override void OnPayloadTransferUpdate(string p0, PayloadTransferUpdate p1) { }
        }

        sealed class Discovery : EndpointDiscoveryCallback
        {
            readonly OtherPhone phone;

            public Discovery(OtherPhone phone) { this.phone = phone; }

            /// <summary>
            /// Lines such as found, an id and alice are what Found parses.
            /// </summary>
            public override void OnEndpointFound(string p0, DiscoveredEndpointInfo p1) => phone.Events.Add($"found {p0} {p1.EndpointName}");

            public override void OnEndpointLost(string p0) => phone.Events.Add($"lost {p0}");
        }
    }

    public class NearByTests
    {
        /// <summary>
        /// xUnit creates a new instance of the test class for each test, so these lists start empty
        /// in every test.
        /// </summary>
        readonly Arrivals<ServerEventArgs> server = new Arrivals<ServerEventArgs>();
        readonly Arrivals<SocketEventArgs> sockets = new Arrivals<SocketEventArgs>();

        INearBy Start()
        {
            // Unlike the other test classes here, this gets the shared instance. Initialize routes
            // server events and received packets into the lists above.
            var nearBy = DependencyService.Get<INearBy>();
            nearBy.Initialize((s, e) => server.Add(e), (s, e) => sockets.Add(e));
            // The sending user me is registered as a direct client before any test sends as me.
            ClientDB.Add("me", CLIENT_TYPE.DIRECT);
            return nearBy;
        }

        /// <summary>A packet as PACKET frames it: UInt16 id, UInt16 type, Int32 length, the content.</summary>
        static byte[] Framed(ushort id, PT type, byte[] content)
            => BitConverter.GetBytes(id).Concat(BitConverter.GetBytes((ushort)type)).Concat(BitConverter.GetBytes(content.Length)).Concat(content).ToArray();

        /// <summary>NearBy discovers the other phone on its own service and gives the phone's endpoint id.</summary>
        string Discovered(INearBy nearBy, OtherPhone other, string name)
        {
            // StartDiscovery with no argument is expected to find a PointToPoint advertisement on
            // Xing.NBSID; the wait matches the peer by its advertised name.
            other.Advertise(name, Xing.NBSID, Strategy.P2pPointToPoint);
            nearBy.StartDiscovery();
            return server.Wait(e => e.EventType == ServerEventTypes.NEARBY_PEER && e.UserID == name).NBID;
        }

        [Fact]
        public void DiscoveryReportsAPhoneAdvertisingTheServiceUntilItStops()
        {
            using var phone = new Phone();
            using var other = new OtherPhone();
            var nearBy = Start();
            // alice is known to ClientDB, so the found peer is reported with UserID alice.
            ClientDB.Add("alice", CLIENT_TYPE.DIRECT);

            string endpoint = Discovered(nearBy, other, "alice");

            Assert.True(nearBy.IsInDiscovery);
            // Endpoint ids here are four characters long.
            Assert.Equal(4, endpoint.Length);
            var desktop = server.Wait(e => e.EventType == ServerEventTypes.NEARBY_CONNECTOR_FOUND_DESKTOP);
            // A known peer also gives NEARBY_CONNECTOR_FOUND_DESKTOP, with the name in BTID, the
            // endpoint in Value and the service id in Value2.
            Assert.Equal(("alice", endpoint, Xing.NBSID), (desktop.BTID, (string)desktop.Value, (string)desktop.Value2));

            // Stopping the advertisement must be reported as NEARBY_LOST for the same endpoint.
            other.Client.StopAdvertising();
            Assert.Equal(endpoint, server.Wait(e => e.EventType == ServerEventTypes.NEARBY_LOST).NBID);

            nearBy.CancelDiscovery();
            Assert.False(nearBy.IsInDiscovery);
            // Running an empty action lets work already posted to the device be handled. After
            // that, advertising again for 200 ms must add no second NEARBY_PEER.
            phone.Device.Run(() => { });
            other.Advertise("alice", Xing.NBSID, Strategy.P2pPointToPoint);
            Thread.Sleep(200);
            Assert.Single(server.Where(e => e.EventType == ServerEventTypes.NEARBY_PEER));
        }

        [Fact]
        public void DiscoveryOfAServiceIdFindsOnlyThatServiceAndStrategyAndNamesUnknownPeersByTheirInfo()
        {
            using var phone = new Phone();
            using var stranger = new OtherPhone();
            using var otherStrategy = new OtherPhone();
            using var otherService = new OtherPhone();
            var nearBy = Start();
            ClientDB.Add("alice", CLIENT_TYPE.DIRECT);
            // Only the stranger advertises svc with P2pCluster. The other two differ in strategy
            // or in service, and neither may be reported.
            stranger.Advertise("unknown-device-ABCDEF", "svc", Strategy.P2pCluster);
            otherStrategy.Advertise("alice", "svc", Strategy.P2pPointToPoint);
            otherService.Advertise("alice", "other", Strategy.P2pCluster);

            nearBy.StartDiscovery("svc");

            var peer = server.Wait(e => e.EventType == ServerEventTypes.NEARBY_PEER);
            // The stranger is not in ClientDB, so UserID is empty. BTID holds 41 to 46, which are
            // the hex ASCII codes of ABCDEF, the last six letters of the advertised name.
            Assert.Equal(("", "41:42:43:44:45:46", "svc"), (peer.UserID, peer.BTID, peer.SID));
            var connector = server.Wait(e => e.EventType == ServerEventTypes.NEARBY_CONNECTOR_FOUND);
            // An unknown peer gives NEARBY_CONNECTOR_FOUND rather than the desktop event, with the
            // full advertised name in BTID.
            Assert.Equal(("unknown-device-ABCDEF", peer.NBID), (connector.BTID, (string)connector.Value));
            Thread.Sleep(200);
            // After 200 ms exactly two NEARBY events exist, the peer and the connector, so neither
            // of the other phones was found.
            Assert.Equal(2, server.Where(e => e.EventSource == NearBy.ServerEventSource.NEARBY).Count);
            Assert.True(nearBy.IsInDiscovery);
            nearBy.CancelDiscovery();
            phone.Device.Run(() => { });
        }

        [Fact]
        public async Task SendAsyncConnectsAndSendsThePacketInPayloadsOfAtMost30000Bytes()
        {
            using var phone = new Phone();
            using var other = new OtherPhone();
            var nearBy = Start();
            ClientDB.Add("bob", CLIENT_TYPE.DIRECT);
            string endpoint = Discovered(nearBy, other, "bob");
            // Framed, the 70000 bytes become 70008, which are expected to arrive as payloads of
            // 30000, 30000 and 10008 bytes.
            var message = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();

            // Nothing is connected yet, so SendAsync must open the connection itself and still
            // return true.
            Assert.True(await nearBy.SendAsync("me", endpoint, PT.JSON, message));

            string me = other.Events.Wait(e => e.StartsWith("initiated ")).Split(' ')[1];
            // The other phone sees an incoming connection named after the sending user, me.
            Assert.Equal($"initiated {me} me True", other.Events.Wait(e => e.StartsWith("initiated ")));
            other.Events.Wait(e => e == $"result {me} 0");
            // The wait ends once the third payload has been stored.
            other.Events.Wait(e => e.StartsWith("payload ") && other.Payloads.Count == 3);
            Assert.Equal(new[] { 30000, 30000, 10008 }, other.Payloads.Select(p => p.Length));
            // Joined in order, the payloads must equal the framed packet with id 0.
            Assert.Equal(Framed(0, PT.JSON, message), other.Payloads.SelectMany(p => p));
            Assert.Contains(server.Where(e => e.EventType == ServerEventTypes.NEARBY_CONNECTED_RESULT), e => (bool)e.Value);
            nearBy.CancelDiscovery();
            phone.Device.Run(() => { });
        }

        [Fact]
        public async Task SendAsyncIsFalseWhenThePhoneDropsTheLinkBeforeTheLastPayload()
        {
            using var phone = new Phone();
            using var other = new OtherPhone { DropOnPayload = true };
            var nearBy = Start();
            ClientDB.Add("bob", CLIENT_TYPE.DIRECT);
            string endpoint = Discovered(nearBy, other, "bob");

            // The other phone drops every link after the first 30000-byte payload, so SendAsync
            // must return false and only that payload arrives.
            Assert.False(await nearBy.SendAsync("me", endpoint, PT.JSON, new byte[70_000]));

            Assert.Equal(30_000, Assert.Single(other.Payloads).Length);
            server.Wait(e => e.EventType == ServerEventTypes.NEARBY_LOST && e.NBID == endpoint);
            nearBy.CancelDiscovery();
            phone.Device.Run(() => { });
        }

        [Fact]
        public async Task AdvertisingThatFailedToStartStartsOnTheNextCall()
        {
            using var phone = new Phone();
            var client = NearbyClass.GetConnectionsClient(new ContextWrapper(Android.App.Application.Context));
            // A Server built directly on a client that is already advertising Xing.NBSID, with
            // null for the other arguments.
            var server = new NearBy.Server(client, null, null, null, null);
            var options = new AdvertisingOptions.Builder().SetStrategy(Strategy.P2pPointToPoint).Build();
            client.StartAdvertising("me", Xing.NBSID, server, options);

            // The first call fails while the client is still advertising. After StopAdvertising
            // the next call succeeds and sets IsAdvertised.
            Assert.False(await server.SartAdvertising("me", Xing.NBSID));
            client.StopAdvertising();
            Assert.True(await server.SartAdvertising("me", Xing.NBSID));
            Assert.True(server.IsAdvertised);
            // Ends the advertising this test started.
            client.StopAllEndpoints();
        }

        [Fact]
        public async Task SendingRefusesAnEmptyUserOrAddressAndWriteNBSocketAsyncSendsTheSameWay()
        {
            using var phone = new Phone();
            using var other = new OtherPhone();
            var nearBy = Start();
            ClientDB.Add("bob", CLIENT_TYPE.DIRECT);
            string endpoint = Discovered(nearBy, other, "bob");

            // An empty user or a null address fails before any connection is made.
            Assert.False(await nearBy.SendAsync("", endpoint, PT.JSON, new byte[] { 1 }));
            Assert.False(await nearBy.SendAsync("me", null, PT.JSON, new byte[] { 1 }));
            // Null content returns true yet connects to nothing, as the absence of an initiated
            // line shows.
            Assert.True(await nearBy.WriteNBSocketAsync("me", endpoint, PT.JSON, null));
            Assert.Empty(other.Events.Where(e => e.StartsWith("initiated ")));

            // Real content is sent as one framed payload with id 0.
            Assert.True(await nearBy.WriteNBSocketAsync("me", endpoint, PT.JSON, Encoding.UTF8.GetBytes("{\"a\":1}")));
            other.Events.Wait(e => e.StartsWith("payload "));
            Assert.Equal(Framed(0, PT.JSON, Encoding.UTF8.GetBytes("{\"a\":1}")), Assert.Single(other.Payloads));
            nearBy.CancelDiscovery();
            phone.Device.Run(() => { });
        }

        [Fact]
        public async Task BytesThePhoneSendsOverTheConnectionReachTheSocketHandler()
        {
            using var phone = new Phone();
            using var other = new OtherPhone();
            var nearBy = Start();
            ClientDB.Add("bob", CLIENT_TYPE.DIRECT);
            string endpoint = Discovered(nearBy, other, "bob");
            // This first send opens the connection that the other phone then sends back over.
            Assert.True(await nearBy.SendAsync("me", endpoint, PT.JSON, new byte[] { 1 }));
            string me = other.Events.Wait(e => e.StartsWith("initiated ")).Split(' ')[1];

            // One packet in two payloads, then a second one: each arrives whole, in order.
            var first = Framed(7, PT.JSON, Encoding.UTF8.GetBytes("hello"));
            // The first payload is the 8-byte header plus "he", and NearBy must join it with "llo"
            // before reporting the packet.
            other.Client.SendPayload(me, Payload.FromBytes(first.Take(10).ToArray()));
            other.Client.SendPayload(me, Payload.FromBytes(first.Skip(10).ToArray()));
            other.Client.SendPayload(me, Payload.FromBytes(Framed(8, (PT)3, new byte[] { 9, 9 })));

            // The two-byte packet is the second one sent; the check that follows expects exactly
            // two events, in sending order.
            sockets.Wait(e => e.PacketObject.Length == 2);
            var received = sockets.Where(e => true);
            Assert.Equal(2, received.Count);
            // SenderIP carries the endpoint id and SenderPort is 255. PacketLength counts only the
            // content, 5 for hello.
            Assert.Equal((endpoint, 255, PT.JSON, 5, "hello"), (received[0].SenderIP, received[0].SenderPort, received[0].TypeOfEvent, received[0].PacketLength, Encoding.UTF8.GetString(received[0].PacketObject)));
            Assert.Equal((PT)3, received[1].TypeOfEvent);
            Assert.Equal(new byte[] { 9, 9 }, received[1].PacketObject);
            nearBy.CancelDiscovery();
            phone.Device.Run(() => { });
        }

        [Fact]
        public void ListeningAdvertisesAcceptsKnownUsersRejectsOthersAndStopsAgain()
        {
            using var phone = new Phone();
            using var carol = new OtherPhone();
            using var mallory = new OtherPhone();
            var nearBy = Start();
            ClientDB.Add("carol", CLIENT_TYPE.DIRECT);

            // Listening advertises and reports ExchangeServerState with true.
            nearBy.StartListen("me");

            Assert.True((bool)server.Wait(e => e.EventType == ServerEventTypes.ExchangeServerState).Value);
            Assert.True(nearBy.IsAdvertised);
            // carol discovers with P2pCluster, so the listener is expected to advertise with that
            // strategy.
            carol.Discover(Xing.NBSID, Strategy.P2pCluster);
            string me = carol.Found("me");
            // carol is known to ClientDB, so the request is reported as Incoming and accepted.
            // carol then gets status 0 and the device reports Connected as true.
            carol.Request("carol", me);
            var incoming = server.Wait(e => e.EventType == ServerEventTypes.Incoming);
            Assert.Equal(("carol", NearBy.ServerEventSource.ApiServerIncoming), (incoming.UserID, incoming.EventSource));
            carol.Events.Wait(e => e == $"result {me} 0");
            Assert.True((bool)server.Wait(e => e.EventType == ServerEventTypes.Connected && e.NBID == incoming.NBID).Value);

            carol.Client.SendPayload(me, Payload.FromBytes(Framed(1, PT.JSON, new byte[] { 42 })));
            var packet = sockets.Wait(e => true);
            // Packets from an accepted connection carry its endpoint id as SenderIP and 255 as
            // SenderPort.
            Assert.Equal((incoming.NBID, 255), (packet.SenderIP, packet.SenderPort));
            Assert.Equal(new byte[] { 42 }, packet.PacketObject);

            mallory.Discover(Xing.NBSID, Strategy.P2pCluster);
            // mallory is not in ClientDB, so the request is rejected and no second Incoming is
            // reported.
            mallory.Request("mallory", mallory.Found("me"));
            mallory.Events.Wait(e => e == $"result {me} {ConnectionsStatusCodes.StatusConnectionRejected}");
            Assert.Single(server.Where(e => e.EventType == ServerEventTypes.Incoming));

            // StopListen reports false, stops advertising and drops carol's connection, which
            // carol sees as lost and then disconnected.
            nearBy.StopListen();
            Assert.False((bool)server.Wait(e => e.EventType == ServerEventTypes.ExchangeServerState && !(bool)e.Value).Value);
            Assert.False(nearBy.IsAdvertised);
            carol.Events.Wait(e => e == $"lost {me}");
            carol.Events.Wait(e => e == $"disconnected {me}");
        }

        [Fact]
        public async Task TheBluetoothServersAreNotMadeWhileTheBluetoothServiceNameIsHidden()
        {
            using var phone = new Phone();
            var nearBy = Start();
            nearBy.StartListen("me");
            server.Wait(e => e.EventType == ServerEventTypes.ExchangeServerState);

            // No Bluetooth server comes up here: IsEnabled and the sync state stay false, and the
            // connect and write calls fail.
            nearBy.StartBtFileServer();
            nearBy.StartBTStreamServer();
            Assert.False(nearBy.IsEnabled);
            Assert.False(nearBy.IsSyncFileServerConnected);
            Assert.False(await nearBy.SyncFileClientConnect("00:11:22:33:44:55"));
            Assert.False(await nearBy.WriteBTSocketAsync("00:11:22:33:44:55", PT.JSON, new byte[] { 1 }));
            // A write with null content still returns true, as WriteNBSocketAsync does.
            Assert.True(await nearBy.WriteBTSocketAsync("00:11:22:33:44:55", PT.JSON, null));
            Assert.False(await nearBy.ConnectBTStreamServer("00:11:22:33:44:55"));
            // Advertising goes on; the adapter is reported off.
            Assert.True(nearBy.IsAdvertised);

            nearBy.StopListen();
            server.Wait(e => e.EventType == ServerEventTypes.ExchangeServerState && !(bool)e.Value);
        }

        [Fact]
        public async Task TheLEMembersAnswerAsTheyDo()
        {
            using var phone = new Phone();
            var nearBy = Start();

            // For the address 00:11 the LE members give verified, T, false, false, null and an
            // empty list.
            Assert.True(nearBy.LeIsVerified("00:11"));
            Assert.Equal("T", nearBy.LeGetNotVerify());
            Assert.False(await nearBy.ConnectLESocketAsync("00:11"));
            Assert.False(await nearBy.WriteLESocketAsync("00:11", new byte[] { 1 }));
            Assert.Null(await nearBy.GetLESocketAsync("00:11"));
            Assert.Empty(nearBy.GetUnknownLEConnection());
        }
    }
}
