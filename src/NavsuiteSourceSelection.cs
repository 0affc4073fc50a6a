/*
 * Connects SimNetDllImport's source-selection calls with a DefaultManager of verified NMEA 2000
 * devices, so callers can list devices, set or read the selected source per data type, and reset
 * or auto-run selection. Data types reach the native side through a static map to byte codes.
 * Progress and completion come from polling: each reset, auto run or matching network event starts
 * a 500 ms timer that reads the native selection mode, reports rising percentages and stops once
 * an end mode appears. Device verify and timeout events fan out to per-type change events. Every
 * event is guarded by one lock and raised from a snapshot of its receivers.
 */
using Welmelio.Helpers;
using Welmelio.Nmea2000;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Timers;

namespace Welmelio.SimNet
{
    public partial class NavsuiteSourceSelection : IDisposable, ISourceSelection
    {
        /// <summary>
        /// Polling interval for _eventCheckTimer_Elapsed; the timer repeats at this period until an
        /// end mode stops it.
        /// </summary>
        private const double EventCheckTimerPeriodInMilliseconds = 500;

        /// <summary>
        /// Single lock shared by all event accessors and by the receiver snapshots in FireEvent and
        /// FireProgressEvent, so a subscription change and a snapshot never interleave.
        /// </summary>
        private readonly object _eventLock;
        /// <summary>
        /// Backing delegates for the nine per-type change events, raised from
        /// _deviceManager_DeviceChanged when a device offering that type is verified or times out.
        /// </summary>
        private event EventHandler _dataSourcesChangedCompass;
        private event EventHandler _dataSourcesChangedWaterSpeed;
        private event EventHandler _dataSourcesChangedPosition;
        private event EventHandler _dataSourcesChangedWindApparent;
        private event EventHandler _dataSourcesChangedWindCalculated;
        private event EventHandler _dataSourcesChangedDepth;
        private event EventHandler _dataSourcesChangedTemperature;
        private event EventHandler _dataSourcesChangedEnvironment;
        private event EventHandler _dataSourcesChangedDistanceLog;
        /// <summary>
        /// Each accessor takes _eventLock so subscribers on different threads do not lose each
        /// other's changes to the backing delegate.
        /// </summary>
        public event EventHandler DataSourcesChangedCompass { add { lock (_eventLock) { _dataSourcesChangedCompass += value; } } remove { lock (_eventLock) { _dataSourcesChangedCompass -= value; } } }
        public event EventHandler DataSourcesChangedWaterSpeed { add { lock (_eventLock) { _dataSourcesChangedWaterSpeed += value; } } remove { lock (_eventLock) { _dataSourcesChangedWaterSpeed -= value; } } }
        public event EventHandler DataSourcesChangedPosition { add { lock (_eventLock) { _dataSourcesChangedPosition += value; } } remove { lock (_eventLock) { _dataSourcesChangedPosition -= value; } } }
        public event EventHandler DataSourcesChangedWindApparent { add { lock (_eventLock) { _dataSourcesChangedWindApparent += value; } } remove { lock (_eventLock) { _dataSourcesChangedWindApparent -= value; } } }
        public event EventHandler DataSourcesChangedWindCalculated { add { lock (_eventLock) { _dataSourcesChangedWindCalculated += value; } } remove { lock (_eventLock) { _dataSourcesChangedWindCalculated -= value; } } }
        public event EventHandler DataSourcesChangedDepth { add { lock (_eventLock) { _dataSourcesChangedDepth += value; } } remove { lock (_eventLock) { _dataSourcesChangedDepth -= value; } } }
        public event EventHandler DataSourcesChangedTemperature { add { lock (_eventLock) { _dataSourcesChangedTemperature += value; } } remove { lock (_eventLock) { _dataSourcesChangedTemperature -= value; } } }
        public event EventHandler DataSourcesChangedEnvironment { add { lock (_eventLock) { _dataSourcesChangedEnvironment += value; } } remove { lock (_eventLock) { _dataSourcesChangedEnvironment -= value; } } }
        public event EventHandler DataSourcesChangedDistanceLog { add { lock (_eventLock) { _dataSourcesChangedDistanceLog += value; } } remove { lock (_eventLock) { _dataSourcesChangedDistanceLog -= value; } } }

        private event EventHandler _autoSourceSelectionStarted;
        public event EventHandler AutoSourceSelectionStarted { add { lock (_eventLock) { _autoSourceSelectionStarted += value; } } remove { lock (_eventLock) { _autoSourceSelectionStarted -= value; } } }

        private event EventHandler _globalReset;
        public event EventHandler GlobalReset { add { lock (_eventLock) { _globalReset += value; } } remove { lock (_eventLock) { _globalReset -= value; } } }

        private event EventHandler _sourceSelectionCompleted;
        public event EventHandler SourceSelectionCompleted { add { lock (_eventLock) { _sourceSelectionCompleted += value; } } remove { lock (_eventLock) { _sourceSelectionCompleted -= value; } } }

        private event EventHandler<ProgressChangedEventArgs> _autoSelectProgressChanged;
        public event EventHandler<ProgressChangedEventArgs> AutoSourceSelectionProgressChanged { add { lock (_eventLock) { _autoSelectProgressChanged += value; } } remove { lock (_eventLock) { _autoSelectProgressChanged -= value; } } }

        private bool _disposed;
        private Nmea2000SimNetDllDataSource _dataSource;
        private DefaultManager _deviceManager;
        /// <summary>
        /// Highest percentage reported in the current run; zeroed at the start of each run and
        /// advanced only through Interlocked.CompareExchange because timer ticks can overlap.
        /// </summary>
        private int _autoSelectPercentDone;
        /// <summary>
        /// Fully qualified because System.Threading, also imported, has its own Timer type.
        /// </summary>
        private System.Timers.Timer _eventCheckTimer;
        /// <summary>
        /// Maps each supported DataSources value to its native byte code; a type absent from this
        /// map makes the selection setter and getters throw ArgumentOutOfRangeException.
        /// </summary>
        private static readonly Dictionary<DataSources, byte> _dataSourceToSimnetDataSource = new Dictionary<DataSources, byte>();
        /// <summary>
        /// Held in fields so the same delegate instances can be detached in Dispose, and so the
        /// delegate handed to the native callback stays referenced by this object.
        /// </summary>
        private EventHandler<Nmea2000DeviceEventArgs> _deviceChanged;
        private EventFromNetCallback _networkEvents;

        /// <summary>
        /// Builds the data source and a manager over it, subscribes one handler to both verify and
        /// timeout events, registers the network callback, and only then calls Connect, so every
        /// handler is in place before connecting.
        /// </summary>
        public NavsuiteSourceSelection()
        {
            _eventLock = new object();
            _dataSource = new Nmea2000SimNetDllDataSource();
            _deviceManager = new DefaultManager(_dataSource);
            _eventCheckTimer = new System.Timers.Timer(EventCheckTimerPeriodInMilliseconds);
            // A System.Timers.Timer created this way starts disabled; only
            // StartMonitoringSourceSelectEvents enables it.
            _eventCheckTimer.Elapsed += new ElapsedEventHandler(_eventCheckTimer_Elapsed);
            _deviceChanged = new EventHandler<Nmea2000DeviceEventArgs>(_deviceManager_DeviceChanged);
            _networkEvents = new EventFromNetCallback(_simnetDll_NetworkEvent);
            _deviceManager.DeviceVerified += _deviceChanged;
            _deviceManager.DeviceTimeout += _deviceChanged;
            SimNetDllImport.SetEventFromNetCallback(_networkEvents);
            _deviceManager.Connect();
        }

        /// <summary>
        /// Runs once before the type is first used; its 18 entries fix which DataSources values the
        /// public selection methods accept. Some names differ between the enums, e.g. WindApparent
        /// maps to WindSpeedAppAngle.
        /// </summary>
        static NavsuiteSourceSelection()
        {
            _dataSourceToSimnetDataSource.Add(DataSources.Compass, (byte)SimNetDllImport.DeviceDataSource.Compass);
            _dataSourceToSimnetDataSource.Add(DataSources.CompassSyncedWind, (byte)SimNetDllImport.DeviceDataSource.CompassSyncedWind);
            _dataSourceToSimnetDataSource.Add(DataSources.Position, (byte)SimNetDllImport.DeviceDataSource.Position);
            _dataSourceToSimnetDataSource.Add(DataSources.WindApparent, (byte)SimNetDllImport.DeviceDataSource.WindSpeedAppAngle);
            _dataSourceToSimnetDataSource.Add(DataSources.WindCalculated, (byte)SimNetDllImport.DeviceDataSource.WindSpeedAndAngle);
            _dataSourceToSimnetDataSource.Add(DataSources.WaterSpeed, (byte)SimNetDllImport.DeviceDataSource.WaterSpeed);
            _dataSourceToSimnetDataSource.Add(DataSources.Temperature, (byte)SimNetDllImport.DeviceDataSource.Temperature);
            _dataSourceToSimnetDataSource.Add(DataSources.DistanceLog, (byte)SimNetDllImport.DeviceDataSource.DistanceLog);
            _dataSourceToSimnetDataSource.Add(DataSources.Depth, (byte)SimNetDllImport.DeviceDataSource.Depth);
            _dataSourceToSimnetDataSource.Add(DataSources.BspSteeringMode, (byte)SimNetDllImport.DeviceDataSource.BspSte);
            _dataSourceToSimnetDataSource.Add(DataSources.BspBowThrustMode, (byte)SimNetDllImport.DeviceDataSource.BspBowThr);
            _dataSourceToSimnetDataSource.Add(DataSources.Environment, (byte)SimNetDllImport.DeviceDataSource.Environment);
            _dataSourceToSimnetDataSource.Add(DataSources.BspRudderFeedBackMode, (byte)SimNetDllImport.DeviceDataSource.BspRudFedBck);
            _dataSourceToSimnetDataSource.Add(DataSources.BspMotorGenEngGeneralMode, (byte)SimNetDllImport.DeviceDataSource.BspMotorMode);
            _dataSourceToSimnetDataSource.Add(DataSources.BspMotorGenEngGeneralMonitorMode, (byte)SimNetDllImport.DeviceDataSource.BspMotorMon);
            _dataSourceToSimnetDataSource.Add(DataSources.AisStaticDataMode, (byte)SimNetDllImport.DeviceDataSource.AisStatData);
            _dataSourceToSimnetDataSource.Add(DataSources.BspSupplyCirctMode, (byte)SimNetDllImport.DeviceDataSource.BspSuppyCrt);
            _dataSourceToSimnetDataSource.Add(DataSources.BspContProtectMode, (byte)SimNetDllImport.DeviceDataSource.BspContPro);
        }

        /// <summary>
        /// Returns null after Dispose, which clears _deviceManager.
        /// </summary>
        public Welmelio.Nmea2000.INmea2000Manager DeviceManager
        {
            get { return _deviceManager; }
        }

        /// <summary>
        /// The nine getters cover the same types as the nine DataSourcesChanged events.
        /// </summary>
        public string[,] GetDevicesCompass() { return BuildNavsuiteDeviceList(DataSources.Compass); }
        public string[,] GetDevicesWaterSpeed() { return BuildNavsuiteDeviceList(DataSources.WaterSpeed); }
        public string[,] GetDevicesPosition() { return BuildNavsuiteDeviceList(DataSources.Position); }
        public string[,] GetDevicesWindApparent() { return BuildNavsuiteDeviceList(DataSources.WindApparent); }
        public string[,] GetDevicesWindCalculated() { return BuildNavsuiteDeviceList(DataSources.WindCalculated); }
        public string[,] GetDevicesDepth() { return BuildNavsuiteDeviceList(DataSources.Depth); }
        public string[,] GetDevicesTemperature() { return BuildNavsuiteDeviceList(DataSources.Temperature); }
        public string[,] GetDevicesEnvironment() { return BuildNavsuiteDeviceList(DataSources.Environment); }
        public string[,] GetDevicesDistanceLog() { return BuildNavsuiteDeviceList(DataSources.DistanceLog); }

        /// <summary>
        /// Checks run in order: the type must be in the map, the id must equal a verified device's
        /// Nmea2000Name, and the device's DataSource flags must share a bit with the type; e.g. a
        /// Compass|Depth device passes for Compass but throws DataSourceMismatchException for
        /// Position.
        /// </summary>
        public void SetSelectedDataSource(string id, DataSources dataSourceType)
        {
            if (!_dataSourceToSimnetDataSource.ContainsKey(dataSourceType))
            {
                throw new ArgumentOutOfRangeException("dataSourceType");
            }

            // Rebuilt on every call, so the check uses the manager's verified list as it is at
            // that moment.
            Dictionary<string, INmea2000Device> deviceLookup = GetCurrentDeviceToIdLookup();
            if (!deviceLookup.ContainsKey(id))
            {
                throw new DataSourceNotFoundException();
            }
            INmea2000Device device = deviceLookup[id];
            if ((device.DataSource & dataSourceType) == 0)
            {
                throw new DataSourceMismatchException();
            }
            SimNetDllImport.bSelectDevFromAddr(_dataSourceToSimnetDataSource[dataSourceType], device.Nmea2000Address, 0);
        }

        /// <summary>
        /// Returns the id of the device the native side reports as selected, or an empty string
        /// when nothing is selected or that device is not in the verified list.
        /// </summary>
        public string GetSelectedDataSource(DataSources dataSourceType)
        {
            if (!_dataSourceToSimnetDataSource.ContainsKey(dataSourceType))
            {
                throw new ArgumentOutOfRangeException("dataSourceType");
            }
            // Seeded with NULLADDR so that, if the native call leaves it unchanged, the check
            // below reads it as "no selection".
            SimNetDllImport.DeviceData selectedDevice = new SimNetDllImport.DeviceData(SimNetDllImport.NULLADDR, 0);
            SimNetDllImport.GetSelDevInfo(out selectedDevice, _dataSourceToSimnetDataSource[dataSourceType]);
            // Only addresses below NULLADDR count as a real selection.
            if (selectedDevice.ubNetworkAddr < SimNetDllImport.NULLADDR)
            {
                Dictionary<string, INmea2000Device> deviceLookup = GetCurrentDeviceToIdLookup();
                // BitConverter.ToString gives hyphenated upper-case hex, e.g. bytes 0x0A and 0xFF
                // become "0A-FF"; this string is matched as is against the Nmea2000Name keys.
                string id = BitConverter.ToString(selectedDevice.rgubDevId);
                if (deviceLookup.ContainsKey(id))
                {
                    return id;
                }
                else
                {
                    return "";
                }
            }
            return "";
        }

        /// <summary>
        /// Same native query as GetSelectedDataSource, but returns the device tag text and does not
        /// consult the verified device list.
        /// </summary>
        public string GetSelectedDataSourceTag(DataSources dataSourceType)
        {
            if (!_dataSourceToSimnetDataSource.ContainsKey(dataSourceType))
            {
                throw new ArgumentOutOfRangeException("dataSourceType");
            }
            SimNetDllImport.DeviceData selectedDevice = new SimNetDllImport.DeviceData(SimNetDllImport.NULLADDR, 0);
            SimNetDllImport.GetSelDevInfo(out selectedDevice, _dataSourceToSimnetDataSource[dataSourceType]);
            if (selectedDevice.ubNetworkAddr < SimNetDllImport.NULLADDR)
            {
                // Null characters are removed and whitespace trimmed, so a tag padded with nulls
                // comes back as just its text.
                return selectedDevice.rgchDevTag.Replace("\0", "").Trim();
            }
            return "";
        }

        /// <summary>
        /// True only while the native mode equals MonitorModeEnd; every other mode, ModeAutoEnd
        /// included, reads as false.
        /// </summary>
        public bool NoSources
        {
            get
            {
                ushort devSelMode = SimNetDllImport.uwGetDevSelMode();
                if (devSelMode == (ushort) SimNetDllImport.DevSelMode.MonitorModeEnd)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Resets and reinitialises local selections natively, then polls until an end mode raises
        /// SourceSelectionCompleted.
        /// </summary>
        public void ClearAndResetLocalSourceSelections()
        {
            SimNetDllImport.ResetParametersApp((ushort)SimNetDllImport.SourceManagerReset.ResetAndReinitialiseLocalSelections);
            StartMonitoringSourceSelectEvents();
        }

        /// <summary>
        /// Unlike the local reset, this also raises GlobalReset directly, after polling has
        /// started.
        /// </summary>
        public void ClearGlobalSourceSelections()
        {
            SimNetDllImport.ResetParametersApp((ushort)SimNetDllImport.SourceManagerReset.ResetGlobalSelectionsOnly);
            StartMonitoringSourceSelectEvents();
            FireEvent(_globalReset);
        }

        /// <summary>
        /// Polling starts before AutoSourceSelectionStarted is raised, so the timer is already
        /// running when handlers are called.
        /// </summary>
        public void StartAutoSourceSelection()
        {
            SimNetDllImport.InitAutoSearchAndSelect(255);
            StartMonitoringSourceSelectEvents();
            FireEvent(_autoSourceSelectionStarted);
        }

        /// <summary>
        /// Zeroes the progress mark before enabling the timer so the first tick of a new run can
        /// report any value above 0; if the timer is already running, only the mark is reset.
        /// </summary>
        private void StartMonitoringSourceSelectEvents()
        {
            _autoSelectPercentDone = 0;
            _eventCheckTimer.Start();
        }

        /// <summary>
        /// Keys are Nmea2000Name values; Dictionary.Add throws ArgumentException if two verified
        /// devices share a name, and an empty verified list gives an empty map.
        /// </summary>
        private Dictionary<string, INmea2000Device> GetCurrentDeviceToIdLookup()
        {
            Dictionary<string, INmea2000Device> lookup = new Dictionary<string, INmea2000Device>();
            INmea2000Device[] devices = _deviceManager.GetDevicesVerified();
            foreach (INmea2000Device device in devices)
            {
                lookup.Add(device.Nmea2000Name, device);
            }
            return lookup;
        }

        /// <summary>
        /// Takes the receiver list under the lock, then calls each receiver outside it through
        /// ThreadHelper.FireAndWait with this as sender and EventArgs.Empty, in subscription order;
        /// a null delegate means no subscribers, so nothing is called.
        /// </summary>
        private void FireEvent(EventHandler eventToFire)
        {
            Delegate[] receivers = null;
            lock (_eventLock)
            {
                if (eventToFire != null)
                {
                    receivers = eventToFire.GetInvocationList();
                }
            }
            if (receivers != null)
            {
                // Invoking outside the lock keeps _eventLock free while handlers run.
                foreach (EventHandler receiver in receivers)
                {
                    ThreadHelper.FireAndWait(receiver, this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Same snapshot-then-call pattern as FireEvent, but reads _autoSelectProgressChanged
        /// inside the lock and passes every receiver one ProgressChangedEventArgs with no user
        /// state.
        /// </summary>
        private void FireProgressEvent(int percentDone)
        {
            Delegate[] receivers = null;
            lock (_eventLock)
            {
                if (_autoSelectProgressChanged != null)
                {
                    receivers = _autoSelectProgressChanged.GetInvocationList();
                }
            }
            ProgressChangedEventArgs e = new ProgressChangedEventArgs(percentDone, null);
            if (receivers != null)
            {
                foreach (EventHandler<ProgressChangedEventArgs> receiver in receivers)
                {
                    ThreadHelper.FireAndWait(receiver, this, e);
                }
            }
        }

        /// <summary>
        /// Ids not defined in EventFromNetId are ignored. An initialise-wait or reset-wait event
        /// raises AutoSourceSelectionStarted and restarts polling; a continue-or-stop event
        /// restarts polling unless the native mode already reads ModeAutoEnd.
        /// </summary>
        private void _simnetDll_NetworkEvent(ref NetEventData eventInfo)
        {
            if (Enum.IsDefined(typeof(SimNetDllImport.EventFromNetId), eventInfo.uwEventId))
            {
                switch ((SimNetDllImport.EventFromNetId)eventInfo.uwEventId)
                {
                    case SimNetDllImport.EventFromNetId.GlobalReset:
                        FireEvent(_globalReset);
                        break;
                    case SimNetDllImport.EventFromNetId.AutoSourceSelectionInitiliseWait:
                    case SimNetDllImport.EventFromNetId.AutoSourceSelectionResetWait:
                        FireEvent(_autoSourceSelectionStarted);
                        StartMonitoringSourceSelectEvents();
                        break;
                    case SimNetDllImport.EventFromNetId.AutoSourceSelectionContinueOrStop:
                        if ((SimNetDllImport.DevSelMode)SimNetDllImport.uwGetDevSelMode() != SimNetDllImport.DevSelMode.ModeAutoEnd)
                        {
                            StartMonitoringSourceSelectEvents();
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Handles both verified and timed-out devices. Each flag set in DataSource raises its own
        /// event in the order below; e.g. a Position|WindApparent device raises the position event
        /// and then the apparent-wind event. Flags without a matching event raise nothing.
        /// </summary>
        private void _deviceManager_DeviceChanged(object sender, Nmea2000DeviceEventArgs e)
        {
            if ((e.Device.DataSource & DataSources.Compass) != 0)
            {
                FireEvent(_dataSourcesChangedCompass);
            }
            if ((e.Device.DataSource & DataSources.WaterSpeed) != 0)
            {
                FireEvent(_dataSourcesChangedWaterSpeed);
            }
            if ((e.Device.DataSource & DataSources.Position) != 0)
            {
                FireEvent(_dataSourcesChangedPosition);
            }
            if ((e.Device.DataSource & DataSources.WindApparent) != 0)
            {
                FireEvent(_dataSourcesChangedWindApparent);
            }
            if ((e.Device.DataSource & DataSources.WindCalculated) != 0)
            {
                FireEvent(_dataSourcesChangedWindCalculated);
            }
            if ((e.Device.DataSource & DataSources.Depth) != 0)
            {
                FireEvent(_dataSourcesChangedDepth);
            }
            if ((e.Device.DataSource & DataSources.Temperature) != 0)
            {
                FireEvent(_dataSourcesChangedTemperature);
            }
            if ((e.Device.DataSource & DataSources.Environment) != 0)
            {
                FireEvent(_dataSourcesChangedEnvironment);
            }
            if ((e.Device.DataSource & DataSources.DistanceLog) != 0)
            {
                FireEvent(_dataSourcesChangedDistanceLog);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every period while the timer is enabled, so ticks can
        /// overlap; the native mode is read once and that value serves both checks below.
        /// </summary>
        private void _eventCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            SimNetDllImport.DevSelMode devSelMode = (SimNetDllImport.DevSelMode)SimNetDllImport.uwGetDevSelMode();

            if (devSelMode == SimNetDllImport.DevSelMode.MonitorModeActiveProgressUpdate)
            {
                // Progress is the active data type index out of the 19 sensor types, e.g. index 10
                // gives 10 * 100 / 19 = 52 percent with integer division.
                int percentDone = (SimNetDllImport.ubGetActiveDataType() * 100) / SimNetDllImport.NUM_OF_SENSOR_DATA_TYPES;
                // Progress only ever rises within one run; a lower or equal value is not reported
                // again, and a value that a new run's reset overtook is left to the next tick.
                int reportedPercentDone = _autoSelectPercentDone;
                if (reportedPercentDone < percentDone && Interlocked.CompareExchange(ref _autoSelectPercentDone, percentDone, reportedPercentDone) == reportedPercentDone)
                {
                    FireProgressEvent(percentDone);
                }
            }

            // Either end mode stops polling; Stop comes before SourceSelectionCompleted so no
            // further tick is scheduled while its handlers run, though a tick already under way
            // may still finish.
            if (devSelMode == SimNetDllImport.DevSelMode.ModeAutoEnd || devSelMode == SimNetDllImport.DevSelMode.MonitorModeEnd)
            {
                _eventCheckTimer.Stop();
                FireEvent(_sourceSelectionCompleted);
            } 
        }

        /// <summary>
        /// With disposing true, the native callback is cleared first so no network event reaches
        /// this object; then the timer is disposed, both manager handlers are detached before the
        /// manager is disposed, and the data source is disposed last. Repeat calls skip all of this
        /// and only set _disposed again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    SimNetDllImport.SetEventFromNetCallback(null);
                    _eventCheckTimer.Dispose();
                    if (_deviceManager != null)
                    {
                        _deviceManager.DeviceTimeout -= _deviceChanged;
                        _deviceManager.DeviceVerified -= _deviceChanged;
                        _deviceManager.Dispose();
                        _deviceManager = null;
                    }
                    if (_dataSource != null)
                    {
                        _dataSource.Dispose();
                        _dataSource = null;
                    }
                }
            }
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
