// Stand-in for Mono.Android's Android.Bluetooth: the manager, adapter, devices and RFCOMM sockets.
// Plain: the device's Bluetooth manager (under the real service name) has no adapter, and the code
// asks for it under a hidden name; each keeps what it is given and gives it back.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Android.Bluetooth
{
    public enum State
    {
        Off = 10,
        TurningOn = 11,
        On = 12,
        TurningOff = 13,
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3,
    }

    public enum ProfileType
    {
        Headset = 1,
        A2dp = 2,
        Health = 3,
        Gatt = 7,
        GattServer = 8,
        Sap = 10,
        HidDevice = 19,
    }

    public enum BluetoothDeviceType
    {
        Unknown = 0,
        Classic = 1,
        Le = 2,
        Dual = 3,
    }

    public class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter { get; set; }

        /// <summary>
        /// Every profile gives an empty list in this stub, whereas Android's manager answers only
        /// for Gatt and GattServer and throws IllegalArgumentException for any other profile.
        /// </summary>
        public IList<BluetoothDevice> GetConnectedDevices(ProfileType profile) => new List<BluetoothDevice>();
    }

    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionDiscoveryStarted = "android.bluetooth.adapter.action.DISCOVERY_STARTED";
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";

        public string Name { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsDiscovering { get; private set; }
        public ICollection<BluetoothDevice> BondedDevices { get; } = new List<BluetoothDevice>();

        /// <summary>
        /// Discovery starts even while IsEnabled is false, and no found or finished broadcast
        /// follows; Android returns false when the adapter is off.
        /// </summary>
        public bool StartDiscovery() => IsDiscovering = true;

        public bool CancelDiscovery() => !(IsDiscovering = false);

        public BluetoothDevice GetRemoteDevice(string address) => new BluetoothDevice { Address = address };

        public BluetoothServerSocket ListenUsingInsecureRfcommWithServiceRecord(string name, Java.Util.UUID uuid) => new BluetoothServerSocket();
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ActionUuid = "android.bluetooth.device.action.UUID";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        public const string ExtraUuid = "android.bluetooth.device.extra.UUID";

        public string Name { get; set; }
        public string Address { get; set; }
        public BluetoothDeviceType Type { get; set; }

        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket { RemoteDevice = this };
    }

    public class BluetoothSocket : Java.Lang.Object
    {
        public BluetoothDevice RemoteDevice { get; set; }
        public bool IsConnected { get; private set; }
        public Stream InputStream { get; set; } = Stream.Null;
        public Stream OutputStream { get; set; } = Stream.Null;

        /// <summary>
        /// Every connect fails with this IOException, so IsConnected never turns true.
        /// </summary>
        public Task ConnectAsync() => throw new Java.IO.IOException("read failed, socket might closed or timeout");

        public void Close() => IsConnected = false;
    }

    public class BluetoothServerSocket : Java.Lang.Object
    {
        public BluetoothSocket Accept() => throw new Java.IO.IOException("Try again");

        public void Close()
        {
        }
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly System.Guid value;

        UUID(System.Guid value) { this.value = value; }

        public static UUID FromString(string name)
        {
            if (!System.Guid.TryParseExact(name, "D", out var g))
                throw new Java.Lang.IllegalArgumentException("Invalid UUID string: " + name);
            return new UUID(g);
        }

        public override string ToString() => value.ToString();
    }
}
