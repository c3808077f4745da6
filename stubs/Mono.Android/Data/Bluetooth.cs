// Stand-in for Android's Bluetooth: the device's adapter, its bonded and nearby devices (DataDir/bluetooth.json) and the printers' RFCOMM sockets.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Android.Bluetooth
{
    public enum Bond { None = 10, Bonding = 11, Bonded = 12 }

    public class BluetoothManager : Java.Lang.Object
    {
        public static readonly BluetoothManager Instance = new BluetoothManager();
        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
    }

    public class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();
        static List<BluetoothDevice> devices;
        public bool IsDiscovering { get; private set; }
        public ICollection<BluetoothDevice> BondedDevices => Devices.Where(d => d.BondState == Bond.Bonded).ToList();

        internal static void Reset()
        {
            lock (DefaultAdapter)
            {
                devices = null;
                DefaultAdapter.IsDiscovering = false;
            }
        }

        internal static List<BluetoothDevice> Devices
        {
            get
            {
                lock (DefaultAdapter)
                {
                    var file = Path.Combine(Device.DataDir, "bluetooth.json");
                    return devices = devices ?? (File.Exists(file) ? JsonConvert.DeserializeObject<List<BluetoothDevice>>(File.ReadAllText(file)) : new List<BluetoothDevice>());
                }
            }
        }

        internal static void Save()
        {
            lock (DefaultAdapter)
            {
                File.WriteAllText(Path.Combine(Device.DataDir, "bluetooth.json"), JsonConvert.SerializeObject(Devices, Formatting.Indented));
            }
        }

        public static void DeviceNearby(string address, string name)
        {
            var dev = Devices.FirstOrDefault(d => d.Address == address);
            if (dev == null)
            {
                Devices.Add(dev = new BluetoothDevice { Address = address });
            }
            dev.Name = name;
            dev.Nearby = true;
            Save();
        }

        public bool StartDiscovery()
        {
            // No discovery-started broadcast is sent here, unlike Android, which broadcasts
            // ACTION_DISCOVERY_STARTED when discovery begins.
            IsDiscovering = true;
            foreach (var dev in Devices.Where(d => d.Nearby && d.BondState != Bond.Bonded).ToList())
            {
                Send(BluetoothDevice.ActionFound, dev);
            }
            // Discovery ends at the next posted step, unlike Android, where it keeps scanning for
            // a while and Found broadcasts can come at any time during it.
            Device.Post(() => CancelDiscovery());
            return true;
        }

        public bool CancelDiscovery()
        {
            if (IsDiscovering)
            {
                IsDiscovering = false;
                Send(ActionDiscoveryFinished, null);
            }
            return true;
        }

        internal static void Send(string action, BluetoothDevice dev)
        {
            var intent = new Intent(action);
            if (dev != null)
            {
                intent.PutExtra(BluetoothDevice.ExtraDevice, dev);
            }
            Device.SendBroadcast(intent);
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class BluetoothDevice : Java.Lang.Object
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ActionClassChanged = "android.bluetooth.device.action.CLASS_CHANGED";
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        [JsonProperty("address")] public string Address { get; internal set; }
        [JsonProperty("name")] public string Name { get; internal set; }
        [JsonProperty("bond"), JsonConverter(typeof(StringEnumConverter))] public Bond BondState { get; internal set; } = Bond.None;
        [JsonProperty("nearby")] internal bool Nearby { get; set; }

        public bool CreateBond()
        {
            if (BondState != Bond.None || !Nearby)
            {
                return false;
            }
            SetBond(Bond.Bonding);
            Device.Post(() => SetBond(Bond.Bonded));
            return true;
        }

        [Register("removeBond")]
        bool RemoveBond()
        {
            if (BondState == Bond.None)
            {
                return false;
            }
            Device.Post(() => SetBond(Bond.None));
            return true;
        }

        void SetBond(Bond state)
        {
            BondState = state;
            BluetoothAdapter.Save();
            BluetoothAdapter.Send(ActionBondStateChanged, this);
        }

        /// <summary>
        /// The uuid is ignored in this stub, unlike Android, which uses it to look up the service's
        /// channel on the remote device.
        /// </summary>
        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid)
        {
            return new BluetoothSocket(this);
        }

        public override string ToString() => Address;
    }

    public class BluetoothSocket : Java.Lang.Object
    {
        readonly BluetoothDevice device;
        Stream stream;
        long start;
        internal BluetoothSocket(BluetoothDevice device) { this.device = device; }
        public Stream OutputStream => stream ?? throw new IOException("socket not connected");

        public void Connect()
        {
            if (device.BondState != Bond.Bonded || !device.Nearby)
            {
                throw new IOException("read failed, socket might closed or timeout, read ret: -1");
            }
            var dir = Directory.CreateDirectory(Path.Combine(Device.DataDir, "printers")).FullName;
            stream = new FileStream(Path.Combine(dir, device.Address.Replace(":", "") + ".bin"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            start = stream.Position;
        }

        public void Close()
        {
            if (stream != null)
            {
                Device.Print($"[bluetooth] {stream.Position - start} bytes -> {device.Address}");
                stream.Dispose();
                stream = null;
            }
        }
    }
}
