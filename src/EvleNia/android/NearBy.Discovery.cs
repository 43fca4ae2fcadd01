/*
 * Turns nearby-peer sightings from two sources into ServerEventArgs for a redirect handler: Google
 * Nearby Connections endpoint callbacks, and Android classic Bluetooth broadcasts.
 * DiscoveryCallback reports found and lost Nearby endpoints. ReceiverCallBack listens for adapter
 * state, device-found and UUID broadcasts, pulls a user ID out of a device name where it can, and
 * drops devices whose client type is STRANGER. StartDiscovery starts Nearby discovery on a worker
 * thread, with a DiscoveryCallback wired to ServerEventRedirect. The remaining methods connect and
 * write over NBServer's BTStream and BtFile, retrying a connect once on a broken pipe. Most
 * failures are swallowed, so callers see false or no event rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using Android.Gms.Nearby.Connection;
using Android.OS;
using Xamarin.Essentials;

namespace EvleNia.android
{
    public partial class NearBy : INearBy
    {
        public partial class DiscoveryCallback : EndpointDiscoveryCallback, IDisposable
        {
            /// <summary>
            /// The event work is queued to the thread pool, but ConnectorFound runs right away on
            /// the calling thread. So ConnectorFound can run before the redirect event is raised,
            /// and it runs even for endpoints whose ServiceId does not match SID.
            /// </summary>
            public override void OnEndpointFound(string endpointId, DiscoveredEndpointInfo info)
            {
                ThreadPool.QueueUserWorkItem(delegate
                {
                    try
                    {
                        // Computed before the ServiceId check because both branches use it in
                        // their log line, and the second branch also slices it.
                        var hex = Utility.ByteToHexString(info.GetEndpointInfo());

                        if (info.ServiceId == SID)
                        {
                            // If the advertised endpoint name is already a valid user ID, it is
                            // reported as is, with an empty BTID.
                            if (Xamarin.Forms.Xml.ClientDB.IsValidUserID(info.EndpointName))
                            {
                                Console.WriteLine(tag + "NearBy.DiscoveryCallback.OnEndpointFound : " + endpointId + " userid=[" + info.EndpointName + "] ServiceId=[" + info.ServiceId + "] " + hex);
                                Redirect?.Invoke(this, new ServerEventArgs() { EventSource = ServerEventSource.NEARBY, EventType = ServerEventTypes.NEARBY_PEER, UserID = info.EndpointName, NBID = endpointId, BTID = string.Empty, SID = info.ServiceId, Value = true });
                            }
                            else
                            {
                                // Otherwise the peer is identified by six colon-joined hex pairs
                                // taken from the endpoint info. With two hex characters per byte,
                                // offsets 30 to 41 are bytes 15 to 20; bytes 0A 1B 2C 3D 4E 5F
                                // there give "0A:1B:2C:3D:4E:5F". Shorter info makes Substring
                                // throw, and the empty catch below then drops the event.
                                var btid = hex.Substring( 30, 2) + ":" + hex.Substring(32, 2) + ":" + hex.Substring( 34, 2) + ":" + hex.Substring( 36, 2) + ":" + hex.Substring( 38, 2) + ":" + hex.Substring( 40, 2);
                                Console.WriteLine(tag + "NearBy.DiscoveryCallback.OnEndpointFound : " + endpointId + " btid=[" + btid + "] ServiceId=[" + info.ServiceId + "] " + hex);

                                Redirect?.Invoke(this, new ServerEventArgs() { EventSource = ServerEventSource.NEARBY, EventType = ServerEventTypes.NEARBY_PEER, UserID = string.Empty,  NBID = endpointId, BTID = btid, SID = info.ServiceId, Value = true });
                            }
                        }
                    }
                    catch
                    {

                    }

                });
                ConnectorFound(endpointId, info);
            }

            /// <summary>
            /// Mirrors OnEndpointFound: the lost event carries only NBID and Value false, and
            /// ConnectorLost runs synchronously before the queued event.
            /// </summary>
            public override void OnEndpointLost(string endpointId)
            {
                ThreadPool.QueueUserWorkItem(delegate
                {
                    try
                    {
                        Console.WriteLine(tag + "NearBy.DiscoveryCallback.OnEndpointLost : " + endpointId);
                        Redirect?.Invoke(this, new ServerEventArgs() { EventSource = ServerEventSource.NEARBY, EventType = ServerEventTypes.NEARBY_LOST, NBID = endpointId, Value = false });
                    }
                    catch
                    {

                    }
                });
                ConnectorLost(endpointId);
            }
        }


        /// <summary>
        /// Receives classic Bluetooth broadcasts for the current activity and forwards the results
        /// as ServerEventArgs. It registers itself in the constructor and stays registered until
        /// Dispose.
        /// </summary>
        public class ReceiverCallBack : BroadcastReceiver, IDisposable
        {
            /// <summary>
            /// Captured once, so that unregistering uses the same activity the receiver was
            /// registered with.
            /// </summary>
            private Android.App.Activity activity;
            private EventHandler<ServerEventArgs> Redirect;

            /// <summary>
            /// Checked by address and resolved name before a found device is handled;
            /// ClearScanDevices empties it.
            /// </summary>
            private List<ScanDevice> ScanDevices = new();
            private class ScanDevice
            {
                public string Address { get; set; } = string.Empty;
                public string Name { get; set; } = string.Empty;
            }

            public ReceiverCallBack(EventHandler<ServerEventArgs> redirect)
            {
                activity = Xamarin.Essentials.Platform.CurrentActivity;
                Redirect = redirect;
                RegisterReceiver();

            }

            /// <summary>
            /// The handler is cleared before unregistering. A broadcast that still arrives then
            /// fails inside OnReceive's catch instead of reaching the old handler.
            /// </summary>
            public new void Dispose()
            {
                Redirect = null;
                UnRegisterReceiver();
            }
            public void ClearScanDevices() { ScanDevices.Clear(); }

            /// <summary>
            /// Registration failures are discarded, leaving the receiver silently unregistered.
            /// </summary>
            private void RegisterReceiver()
            {
                try
                {
                    var filter = new IntentFilter();
                    filter.AddAction(BluetoothAdapter.ActionStateChanged);
                    filter.AddAction(BluetoothDevice.ActionFound);
                    filter.AddAction(BluetoothDevice.ActionUuid);

                    activity.RegisterReceiver(this, filter);
                }
                catch (System.Exception)
                {
                }
            }

            private void UnRegisterReceiver()
            {
                try
                {
                    activity.UnregisterReceiver(this);
                }
                catch
                {

                }
            }

            /// <summary>
            /// Exceptions anywhere in handling, including a null handler, are discarded, so one bad
            /// broadcast produces no event.
            /// </summary>
            public override void OnReceive(Context context, Intent intent)
            {
                try
                {

                    // Android 13 added the typed GetParcelableExtra overloads, so the major
                    // release picks which overload is called.
                    var release = DeviceInfo.Version.Major;

                    switch (intent.Action)
                    {
                        case BluetoothDevice.ActionFound:

                            BluetoothDevice device = null;
                            if (release >= 13)
                            {
                                device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice, Java.Lang.Class.FromType(typeof(BluetoothDevice)));
                            }
                            else
                            {
                                device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                            }
                            if (device == null)
                            {
                                break;
                            }

                            // Falls back to the address when the name is empty, so name is usually
                            // non-empty below.
                            var name = string.IsNullOrEmpty(device.Name) ? device.Address : device.Name;
                            var scandev = ScanDevices.FirstOrDefault(x => x.Address == device.Address && x.Name == name);
                            if (scandev != null)
                            {
                                break;
                            }

                            // Only Classic and Dual devices are handled; LE-only and unknown types
                            // produce no event.
                            switch (device.Type)
                            {
                                case BluetoothDeviceType.Classic:
                                case BluetoothDeviceType.Dual:

                                    if (!string.IsNullOrEmpty(name))
                                    {

                                        // A name containing the prefix carries encoded data, and
                                        // this branch always ends with break whether or not
                                        // decoding succeeds.
                                        var idx = name.IndexOf(Xing.AS_ANDROID_BT8_PREFIX);
                                        if (idx >= 0)
                                        {
                                            try
                                            {
                                                byte[] bt = null;
                                                var id = string.Empty;
                                                var newuserid = string.Empty;
                                                try
                                                {
                                                    // First format: the whole name decodes to bytes.
                                                    // Bytes 1 to 4 are read as the id, and byte 16 to
                                                    // the end as the user ID; a 20-byte buffer gives a
                                                    // 4-character ASCII user ID. A buffer under 16
                                                    // bytes, or an undecodable name, throws and moves to
                                                    // the second format.
                                                    bt = Xing.Base64StringToByte(name);
                                                    id = System.Text.Encoding.UTF8.GetString(bt, 1, 4);
                                                    newuserid = System.Text.Encoding.UTF8.GetString(bt, 16, bt.Length - 16);
                                                }
                                                catch (System.Exception)
                                                {
                                                    // Second format: decodes only the text after the
                                                    // first 9 characters from the prefix start, and
                                                    // takes the user ID from the delimiter position
                                                    // onward. No delimiter leaves the user ID empty.
                                                    bt = Xing.Base64StringToByte(name.Substring(idx + 9));
                                                    var text = System.Text.Encoding.UTF8.GetString(bt, 0, bt.Length);
                                                    var delimiter = text.IndexOf(Xing.DATA_DELIMITER);
                                                    if (delimiter >= 0)
                                                    {
                                                        newuserid = text.Substring(delimiter);
                                                    }
                                                }

                                                // Reported only when the decoded user ID is valid,
                                                // and it carries the decoded id as NBID; otherwise
                                                // nothing is sent.
                                                if (Xamarin.Forms.Xml.ClientDB.IsValidUserID(newuserid))
                                                {
                                                    Redirect(this, new ServerEventArgs() { EventSource = ServerEventSource.NEARBY_BLUETOOTH_CLASSIC, EventType = ServerEventTypes.NEARBY_PEER, UserID = newuserid, BTID = device.Address, NBID = id, Value = true });
                                                }
                                            }
                                            catch (System.Exception)
                                            {
                                            }
                                            break;
                                        }


                                        // Plain names that fail the length check are ignored.
                                        if (Xing.IsValidNameLength(name) == false)
                                        {
                                            break;
                                        }

                                        // A name that is not already a user ID is treated as
                                        // Base64 and decoded into one.
                                        if (Xamarin.Forms.Xml.ClientDB.IsValidUserID(name) == false)
                                        {
                                            name = Xing.UserIDFromBase64(name);
                                        }

                                        var userid = name;
                                        // Dropped if the result still is not a valid user ID, or
                                        // if the client type for that ID is STRANGER.
                                        if ((Xamarin.Forms.Xml.ClientDB.IsValidUserID(userid) == false) || (IsPairingDevice(userid, device.Address) == true))
                                        {
                                            break;
                                        }

                                        Redirect(this, new ServerEventArgs() { EventSource = ServerEventSource.NEARBY_BLUETOOTH_CLASSIC, EventType = ServerEventTypes.NEARBY_PEER, UserID = userid, BTID = device.Address, NBID = string.Empty, Value = true });
                                        break;
                                    }
                                    // Reached only when name is null or empty, because every path
                                    // inside the block above breaks. The event then uses
                                    // HOSAYOH_LOGO as the user ID unless the name validates.
                                    Redirect(this, new ServerEventArgs() { EventSource = ServerEventSource.NEARBY_BLUETOOTH_CLASSIC, EventType = ServerEventTypes.NEARBY_PEER, UserID = Xamarin.Forms.Xml.ClientDB.IsValidUserID(name) ? name : Xing.HOSAYOH_LOGO, BTID = device.Address, NBID = string.Empty, Value = true });
                                    break;
                            }
                            break;

                        // Reports one UUID event per UUID of the device whose upper-cased text
                        // contains HOSAYOH_ADVERTISE_RADIO, with the device address as BTID.
                        case BluetoothDevice.ActionUuid:

                            BluetoothDevice btdevice = null;
                            if (release >= 13)
                            {
                                btdevice = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice, Java.Lang.Class.FromType(typeof(BluetoothDevice)));
                            }
                            else
                            {
                                btdevice = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                            }


                            IParcelable[] uuids = null;
                            if (release >= 13)
                            {
                                // Same release split as for the device extra, applied to the UUID
                                // array: the typed call takes the class of an element.
                                uuids = intent.GetParcelableArrayExtra(BluetoothDevice.ExtraUuid, Java.Lang.Class.FromType(typeof(ParcelUuid)))?.Cast<IParcelable>().ToArray();
                            }
                            else
                            {
                                // A missing UUID extra yields null on either path and ends
                                // handling with no event.
                                uuids = intent.GetParcelableArrayExtra(BluetoothDevice.ExtraUuid);
                            }

                            if (uuids == null)
                            {
                                break;
                            }

                            for (int i = 0; i < uuids.Length; i++)
                            {
                                // Upper-cased before the substring match, so lowercase UUID text
                                // can still match.
                                string uuid = uuids[i].ToString().ToUpper();

                                if (uuid.Contains(Xing.HOSAYOH_ADVERTISE_RADIO))
                                {
                                    Redirect(this, new ServerEventArgs() { EventSource = ServerEventSource.NEARBY_BLUETOOTH_CLASSIC, EventType = ServerEventTypes.UUID, BTID = btdevice.Address, SID = uuid });
                                }
                            }

                            break;



                        case BluetoothAdapter.ActionDiscoveryFinished:
                            break;

                        case BluetoothAdapter.ActionStateChanged:
                            // A missing extra reads as int.MinValue, which falls to the default
                            // case and reports Bluetooth as off.
                            var state = (State)intent.GetIntExtra(BluetoothAdapter.ExtraState, int.MinValue);
                            bool toggle = true;
                            switch (state)
                            {
                                // Connected and Connecting count as on together with On; every
                                // other state, including turning on or off, counts as off.
                                case State.On:
                                case State.Connected:
                                case State.Connecting:
                                    toggle = true;
                                    break;
                                default:
                                    toggle = false;
                                    break;
                            }
                            Redirect(this, new ServerEventArgs() { EventSource = ServerEventSource.NEARBY_BLUETOOTH_CLASSIC, EventType = ServerEventTypes.BT_STATE, Value = toggle });
                            break;
                    }


                }
                catch (System.Exception)
                {
                }
            }

            /// <summary>
            /// Returns true only for IDs whose client type is STRANGER, and that is the case in
            /// which the caller skips the device.
            /// </summary>
            private bool IsPairingDevice(string userid, string btid)
            {
                var type = Xamarin.Forms.Xml.ClientDB.ClientTypeByID(userid);
                switch (type)
                {
                    case Xamarin.Forms.Xml.CLIENT_TYPE.STRANGER:
                        return true;
                }
                return false;
            }
        }

        public class LEPacket
        {
            public static void UpdateConnection(string userid, string shortid, string username, string leid, BluetoothDevice device, bool isConfirm, bool isEvleNia, bool updateHost = true)
            {


            }

            public static void UpdateConnection(string leid, bool state)
            {

            }

            public static void UpdateConnection(string leid, int mtu)
            {

            }
        }

        /// <summary>
        /// Runs on a worker thread, so the call returns before discovery has started, and the
        /// outcome shows only in IsInDiscovery or an error event.
        /// </summary>
        public void StartDiscovery(string serviceid)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    // Uses the P2pCluster strategy with low-power mode off.
                    var options = new DiscoveryOptions.Builder().SetStrategy(Strategy.P2pCluster).SetLowPower(false).Build();
                    // A new callback is built for each start, carrying the service id it compares
                    // endpoints against and the handler it forwards events to.
                    var discoveryCallback = new DiscoveryCallback(serviceid, ServerEventRedirect);
                    ApiClient.StartDiscovery(serviceid, discoveryCallback, options);
                    // Set only when StartDiscovery returns without throwing.
                    IsInDiscovery = true;

                }
                catch (System.Exception ex)
                {
                    IsInDiscovery = false;
                    // Only these two message texts raise the account error event; any other
                    // failure just clears IsInDiscovery.
                    if (ex.Message.IndexOf("Default account is null.") >= 0 || ex.Message.IndexOf("DEVELOPER_ERROR") >= 0)
                    {
                        OnServerEvent?.Invoke(this, new ServerEventArgs() { EventSource = ServerEventSource.NEARBY_ACCOUNT_IS_NULL, EventType = ServerEventTypes.NEARBY_ERROR, Value = false });
                    }
                }
            });
        }



        /// <summary>
        /// Returns false without trying to connect when no BTStream is available.
        /// </summary>
        public async Task<bool> BTStream_Connect(string address)
        {
            try
            {
                if (hasBTStream == false)
                {
                    return false;
                }

                BTCONNECTION.RESULT result = await NBServer.BTStream.Connect(address);
                // A BrokenPipe result gets exactly one more attempt; any other failure is returned
                // as false without a retry.
                if (result == BTCONNECTION.RESULT.BrokenPipe)
                {
                    result = await NBServer.BTStream.Connect(address);
                }

                // True only for Success; every other result, including a second BrokenPipe, maps
                // to false.
                return result == BTCONNECTION.RESULT.Success;

            }
            catch (Android.OS.OperationCanceledException ex)
            {
                return false;
            }
            catch
            {
                return false;
            }
        }



        /// <summary>
        /// Same flow as BTStream_Connect, but over BtFile, and failures are logged with the address
        /// before returning false.
        /// </summary>
        public async Task<bool> BtFile_Connect_2(string address)
        {
            try
            {
                if (hasBtFile == false)
                {
                    return false;
                }


                BTCONNECTION.RESULT result = await NBServer.BtFile.Connect(address);
                if (result == BTCONNECTION.RESULT.BrokenPipe)
                {
                    result = await NBServer.BtFile.Connect(address);
                }

                return result == BTCONNECTION.RESULT.Success;

            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(tag + "BtFile_Connect : " + address);
                return false;
            }
        }

        /// <summary>
        /// Returns the write result from BtFile, or false when BtFile is unavailable or the write
        /// throws, cancellation included.
        /// </summary>
        public async Task<bool> BtFile_WriteAsync(byte[] bytes, int timeout)
        {
            if (hasBtFile == false)
            {
                return false;
            }

            try
            {
                if (hasBtFile == true)
                {
                    return await NBServer.BtFile.WriteAsync(bytes, timeout);
                }


            }
            catch (System.OperationCanceledException)
            {
            }
            catch
            {
            }


            return false;
        }


    }
}
