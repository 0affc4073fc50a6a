using System;
using System.Collections.Generic;
using System.Timers;
using Welmelio.Pgn;

namespace Welmelio.Nmea2000
{
    /// <summary>
    /// Finds the devices on the network through their ISO Address Claims, learns from the PGNs they
    /// send which kinds of data they supply, and drops those that fall silent.
    /// </summary>
    public class DefaultManager : INmea2000Manager
    {
        private const uint IsoRequestPgn = 59904;
        private const uint IsoAddressClaimPgn = 60928;
        private const byte GlobalAddress = 255;
        private const int NameBytes = 8;
        private const int WindReferenceByte = 5;
        private const byte WindReferenceApparent = 2;

        /// <summary>
        /// A verified device not heard from for this long is removed.
        /// </summary>
        private const double DeviceTimeoutInSeconds = 10;
        private const double TimeoutCheckPeriodInMilliseconds = 1000;

        /// <summary>
        /// Guards the device table; events are raised outside it.
        /// </summary>
        private readonly object _deviceLock;
        private readonly Dictionary<string, Nmea2000Device> _devices;
        private readonly INmea2000DataSource _dataSource;
        private readonly EventHandler<Nmea2000PgnEventArgs> _pgnReceived;
        private readonly Timer _timeoutTimer;
        private bool _disposed;

        /// <summary>
        /// Fired when a device claims an address, or is seen to send a kind of data it had not sent yet
        /// </summary>
        public event EventHandler<Nmea2000DeviceEventArgs> DeviceVerified;

        /// <summary>
        /// Fired when a verified device has not been heard from for too long and is removed
        /// </summary>
        public event EventHandler<Nmea2000DeviceEventArgs> DeviceTimeout;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataSource">The network connection the devices are followed on</param>
        public DefaultManager(INmea2000DataSource dataSource)
        {
            _deviceLock = new object();
            _devices = new Dictionary<string, Nmea2000Device>();
            _dataSource = dataSource;
            _pgnReceived = new EventHandler<Nmea2000PgnEventArgs>(_dataSource_PgnReceived);
            _timeoutTimer = new Timer(TimeoutCheckPeriodInMilliseconds);
            _timeoutTimer.Elapsed += new ElapsedEventHandler(_timeoutTimer_Elapsed);
        }

        /// <summary>
        /// Listens to the network and asks the devices on it to claim their addresses again.
        /// </summary>
        public void Connect()
        {
            _dataSource.SinglePacketReceived += _pgnReceived;
            _dataSource.FastPacketReceived += _pgnReceived;
            _dataSource.MultiPacketReceived += _pgnReceived;
            _timeoutTimer.Start();
            // The ISO Request names the requested PGN, 60928, in three little-endian bytes.
            _dataSource.SendPgn(PgnFactory.GetPgnAndParse(IsoRequestPgn, new byte[] { 0x00, 0xEE, 0x00 }), GlobalAddress);
        }

        /// <summary>
        /// The devices verified so far
        /// </summary>
        public INmea2000Device[] GetDevicesVerified()
        {
            lock (_deviceLock)
            {
                return new List<INmea2000Device>(_devices.Values).ToArray();
            }
        }

        /// <summary>
        /// Stops listening to the network and stops the timeout checks.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _dataSource.SinglePacketReceived -= _pgnReceived;
                _dataSource.FastPacketReceived -= _pgnReceived;
                _dataSource.MultiPacketReceived -= _pgnReceived;
                _timeoutTimer.Dispose();
            }
            _disposed = true;
        }

        /// <summary>
        /// The kind of data a PGN shows, or none for a PGN that shows no kind.
        /// </summary>
        private static DataSources GetDataSource(uint pgn, byte[] data)
        {
            switch (pgn)
            {
                case 127250:
                    return DataSources.Compass;
                case 128259:
                    return DataSources.WaterSpeed;
                case 129025:
                case 129029:
                    return DataSources.Position;
                case 130306:
                    if (data.Length <= WindReferenceByte)
                    {
                        return 0;
                    }
                    // The wind reference is the low three bits of the sixth byte.
                    return (data[WindReferenceByte] & 0x07) == WindReferenceApparent ? DataSources.WindApparent : DataSources.WindCalculated;
                case 128267:
                    return DataSources.Depth;
                case 130312:
                case 130316:
                    return DataSources.Temperature;
                case 130310:
                case 130311:
                    return DataSources.Environment;
                case 128275:
                    return DataSources.DistanceLog;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Verifies a device from its address claim, or notes what a verified device sends.
        /// </summary>
        private void _dataSource_PgnReceived(object sender, Nmea2000PgnEventArgs e)
        {
            uint pgn = e.Pgn.PgnData.Pgn;
            byte[] data = e.Pgn.PgnData.GetBuffer();
            byte address = e.Pgn.SourceAddress;
            Nmea2000Device verified = null;
            lock (_deviceLock)
            {
                if (pgn == IsoAddressClaimPgn)
                {
                    if (data.Length >= NameBytes)
                    {
                        verified = Claim(BitConverter.ToString(data, 0, NameBytes), address);
                    }
                }
                else
                {
                    Nmea2000Device device = FindByAddress(address);
                    if (device != null)
                    {
                        device.LastHeard = DateTime.UtcNow;
                        DataSources dataSource = GetDataSource(pgn, data);
                        if ((device.DataSource & dataSource) != dataSource)
                        {
                            device.DataSource |= dataSource;
                            verified = device;
                        }
                    }
                }
            }
            if (verified != null)
            {
                FireDeviceEvent(DeviceVerified, verified);
            }
        }

        /// <summary>
        /// Puts the device with that NAME at that address; a device that held the address under
        /// another NAME is dropped. Called under the lock.
        /// </summary>
        private Nmea2000Device Claim(string name, byte address)
        {
            Nmea2000Device holder = FindByAddress(address);
            if (holder != null && holder.Nmea2000Name != name)
            {
                _devices.Remove(holder.Nmea2000Name);
            }
            Nmea2000Device device;
            if (!_devices.TryGetValue(name, out device))
            {
                device = new Nmea2000Device(name, address);
                _devices.Add(name, device);
            }
            device.Nmea2000Address = address;
            device.LastHeard = DateTime.UtcNow;
            return device;
        }

        /// <summary>
        /// The verified device at that address, or null. Called under the lock.
        /// </summary>
        private Nmea2000Device FindByAddress(byte address)
        {
            foreach (Nmea2000Device device in _devices.Values)
            {
                if (device.Nmea2000Address == address)
                {
                    return device;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the devices not heard from within the timeout and reports each.
        /// </summary>
        private void _timeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            List<Nmea2000Device> timedOut = new List<Nmea2000Device>();
            lock (_deviceLock)
            {
                foreach (Nmea2000Device device in _devices.Values)
                {
                    if ((DateTime.UtcNow - device.LastHeard).TotalSeconds > DeviceTimeoutInSeconds)
                    {
                        timedOut.Add(device);
                    }
                }
                foreach (Nmea2000Device device in timedOut)
                {
                    _devices.Remove(device.Nmea2000Name);
                }
            }
            foreach (Nmea2000Device device in timedOut)
            {
                FireDeviceEvent(DeviceTimeout, device);
            }
        }

        private void FireDeviceEvent(EventHandler<Nmea2000DeviceEventArgs> eventToFire, INmea2000Device device)
        {
            if (eventToFire != null)
            {
                eventToFire(this, new Nmea2000DeviceEventArgs(device));
            }
        }
    }
}
