/*
 * Binds a native SimNet test library through P/Invoke and supplies the structs, constants, enums
 * and callback fields its exports expect. Most members are extern declarations called straight
 * through, and a few managed methods at the end wrap them. The parameterless InitTasks fills a
 * fixed product description and device name and hands both by reference to the native InitTasks.
 * Outgoing messages are copied into unmanaged memory by MarshalNmeaMessage, sent by one of the
 * SendArbitrary imports and freed in a finally block. Incoming native messages are turned back
 * into managed copies by MarshalNMEA_MSG_T, and the static callback fields give callers one shared
 * place to hold the delegates handed to native code.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;


namespace Welmelio.SimNet
{
    /// <summary>
    /// Static holder for the bindings; every DllImport here names SimNetDll, so pointing them all
    /// at another library takes a change to that one constant.
    /// </summary>
    public static class SimNetDllImport
    {
        #region marshalled structs

        /// <summary>
        /// Selection record passed by ref to CheckReprMessage and bCorrectSelDevice, so native code
        /// reads it and the caller sees any change it makes. It has no StructLayout attribute, and
        /// C# structs default to sequential layout, so the field order here is the order native
        /// code sees; moving or resizing a field shifts every later one.
        /// </summary>
        public struct SelectedDeviceData
        {
            public byte ubDataTypeId;
            public byte ubAddress; /* native network address of found device */
            public byte ubMsgInst; /* message instance of found device       */
            /// <summary>
            /// Kept as a byte, as is bSelDevice: a bool field would marshal as four bytes by
            /// default and shift every field after it.
            /// </summary>
            public byte bDataValid;
            public byte bSelDevice; /* if TRUE selection of device message    */
            public ushort uwMsgId; /* message ID of found device             */
            public ushort uwNetworkId;
        }

        /// <summary>
        /// Fixed-size device description filled by GetSelDevInfo and GetFoundDevInfo. Pack = 1
        /// removes all padding and each array or string is inlined at its declared size, so the
        /// native block is 1 + 1 + 8 + 7 + 23 + 6 + 9 = 55 bytes; changing any of the size
        /// constants changes that layout. Strings travel as ANSI bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct DeviceData
        {
            public byte ubNetworkAddr;

            public byte ubMsgInstNum;

            /// <summary>
            /// Inline array of DEV_ID_BYTES (8) bytes; the constructor allocates an array of
            /// exactly that length.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = SimNetDllImport.DEV_ID_BYTES)]
            public byte[] rgubDevId;

            /// <summary>
            /// ByValTStr sizes count the terminating null, so the tag holds at most 6 characters
            /// and longer strings are cut when marshalled; the same rule leaves 22, 5 and 8
            /// characters for the three string fields below.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SimNetDllImport.DEV_TAG_CHARS)]
            public string rgchDevTag;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SimNetDllImport.PROD_NAME_CHARS)]
            public string rgchProdName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SimNetDllImport.SERIAL_NUM_CHARS)]
            public string rgchSerialNum;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SimNetDllImport.SW_VER_NUM_CHARS)]
            public string rgchSwVerNum;


            /**
             * Parameter Constructor taking values of variables.
             * 
             * This constructor will set the initial string values of the "C" strings
             * to empty strings.
             * 
*/
            public DeviceData(byte ubInitNetAddr, byte ubInitInstNum)
            {
                ubNetworkAddr = ubInitNetAddr;
                ubMsgInstNum = ubInitInstNum;
                // A DeviceData made with default or new DeviceData() leaves this array and the
                // strings null; this constructor gives every field a value of the declared kind
                // before the struct is passed to native code.
                rgubDevId = new byte[SimNetDllImport.DEV_ID_BYTES];
                rgchDevTag = "";
                rgchProdName = "";
                rgchSerialNum = "";
                rgchSwVerNum = "";

            }
        }

        /// <summary>
        /// Product description passed by ref to the native InitTasks. With no StructLayout
        /// attribute it is sequential with default packing and ANSI strings, so each of the four
        /// strings is an inline field of MODEL_ID_CHARS (32) bytes holding at most 31 characters
        /// before the null, placed between the two ushort fields and the two trailing bytes.
        /// </summary>
        public struct ProductInformation
        {
            public ushort NMEA_version;
            public ushort NMEA_product_code;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SimNetDllImport.MODEL_ID_CHARS)]
            public string modelID;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SimNetDllImport.MODEL_ID_CHARS)]
            public string software_version;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SimNetDllImport.MODEL_ID_CHARS)]
            public string model_version;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SimNetDllImport.MODEL_ID_CHARS)]
            public string model_serial_code;

            public byte certification_level;
            public byte load_equivalency;

            /**
            * Parameter Constructor taking values of variables.
            * 
            */
            public ProductInformation( ushort usNMEA_version,
                                        ushort usNMEA_product_code,
                                        string strModelID,
                                        string strSoftware_version,
                                        string strModel_version,
                                        string strModel_serial_code,
                                        byte bCertification_level,
                                        byte bLoad_equivalency)
            {
                NMEA_version = usNMEA_version;
                NMEA_product_code = usNMEA_product_code;
                modelID = strModelID;
                software_version = strSoftware_version;
                model_version = strModel_version;
                model_serial_code = strModel_serial_code;
                certification_level = bCertification_level;
                load_equivalency = bLoad_equivalency;
            }
        }

        /// <summary>
        /// Eight single bytes passed by ref to InitTasks and LoadSimNetDevId; native code receives
        /// byte0 first and byte7 last, and the constructor copies its eight arguments in that same
        /// order.
        /// </summary>
        public struct DeviceName
        {

            public byte byte0; // Reserved
            public byte byte1; // Industry Group
            public byte byte2; // Device Class
            public byte byte3; // Device Class Instance
            public byte byte4; // Device function
            public byte byte5; // Device function instance
            public byte byte6; // ECU instance
            public byte byte7; // Device Manufacturer code (M S bits)

            /**
            * Parameter Constructor taking values of variables.
            * 
            */
            public DeviceName(byte b0,
                                byte b1,
                                byte b2,
                                byte b3,
                                byte b4,
                                byte b5,
                                byte b6,
                                byte b7)
            {
                byte0 = b0;
                byte1 = b1;
                byte2 = b2;
                byte3 = b3;
                byte4 = b4;
                byte5 = b5;
                byte6 = b6;
                byte7 = b7;
            }
        }

        #endregion

        #region constants
        /// <summary>
        /// Library name shared by every import; the runtime looks it up through the normal DLL
        /// search at the first call to any import, so a missing library shows up as
        /// DllNotFoundException at that call, not at startup.
        /// </summary>
        private const string SimNetDll = "DllSimNetTest.dll";
#pragma warning disable 169 // ReSharper disable UnusedPrivateField

        /// <summary>
        /// Inline size of each ProductInformation string, null included.
        /// </summary>
        public const int MODEL_ID_CHARS = 32;
        /// <summary>
        /// Also the value of DataSourceselectionReset.Factory, so a factory reset can be passed to
        /// the int reset parameters.
        /// </summary>
        public const int RESET_PARAMETERS_FACTORY = 4;
        /// <summary>
        /// These byte constants and DEV_ID_BYTES set the inline sizes of DeviceData; MarshalAs
        /// takes an int SizeConst, and the bytes widen to it implicitly.
        /// </summary>
        public const byte PROD_NAME_CHARS = 23;
        public const byte SERIAL_NUM_CHARS = 6;
        public const byte SW_VER_NUM_CHARS = 9;
        public const byte DEV_TAG_CHARS = 7;
        public const byte DEV_ID_BYTES = 8;

        // --From devsel.h
        public const byte THREAD_FOREG = 0;

        public const byte TX_TYPE_SOURCE_SIMNET = 0;

        public const byte NO_ADDRESS = 0;
        public const byte HAS_ADDRESS = 1;

        // NMEA 2000 address macros

        public const byte NMEA_GLOBAL = 255;
        /// <summary>
        /// NULLADDR (254) and NMEA_GLOBAL (255) are bytes, while GLOBAL is an int with value 0, so
        /// GLOBAL and NMEA_GLOBAL are not interchangeable despite the similar names.
        /// </summary>
        public const byte NULLADDR = 254;
        public const int GLOBAL = 0; //NMEA GLOBAL

        // --From simnet_codes.h
        
        public const byte DT_S_COMPASS = 0;
        /// <summary>
        /// The DT_S_ sensor types run 0 to 18 and the DT_F_ and DT_C_ types that follow run 19 to
        /// 36.
        /// </summary>
        public const byte DT_S_SPEED_WATER = 1;
        public const byte DT_S_POSITION = 2;

        public const byte DT_S_WIND_APP = 3;
        public const byte DT_S_DEPTH = 4;

        public const byte DT_S_TEMPERATURE = 5;
        public const byte DT_S_ENVIRONMENT = 6;

        public const byte DT_S_ENGINE = 7;

        public const byte DT_S_BATTERY = 8; // DT_DC_VOLTAGE

        public const byte DT_S_FUEL_FLOW = 9;

        public const byte DT_S_FUEL_LEVEL = 10;

        public const byte DT_S_WATER_LEVEL = 11;

        public const byte DT_S_RUDDER = 12;

        public const byte DT_S_TRIM_TAB = 13;

        public const byte DT_S_WIND_CALC = 14;

        public const byte DT_S_DIST_LOG = 15;

        public const byte DT_S_NAVIGATION = 16;

        public const byte DT_S_AUTOPILOT = 17;

        public const byte DT_S_VHF = 18;

        public const byte DT_F_MENU = 19;

        public const byte DT_C_MENU = 20;

        public const byte DT_F_MENU_TEXT = 21;

        public const byte DT_C_MENU_TEXT = 22;

        public const byte DT_F_DATA_PAGES = 23;

        public const byte DT_C_DATA_PAGES = 24;

        public const byte DT_F_NAVIGATION = 25;

        public const byte DT_C_NAVIGATION = 26;

        public const byte DT_F_RUDDER = 27;

        public const byte DT_C_RUDDER = 28;

        public const byte DT_F_THRUST = 29; // DT_F_THRUSTER

        public const byte DT_C_THRUST = 30; // DT_C_THRUSTER

        public const byte DT_F_THROTTLE = 31;

        public const byte DT_C_THROTTLE = 32;

        public const byte DT_F_MANOEUVRE = 33;

        public const byte DT_C_MANOEUVRE = 34;

        public const byte DT_F_AUTOPILOT = 35;

        public const byte DT_C_AUTOPILOT = 36;

        /// <summary>
        /// Counts the sensor types 0 to 18, so a sensor id is any value below 19.
        /// </summary>
        public const byte NUM_OF_SENSOR_DATA_TYPES = 19;

        /// <summary>
        /// Counts every data type 0 to 36; DeviceDataSource starts its extra members at this value
        /// so they sit above all of them.
        /// </summary>
        public const byte NUM_OF_DATA_TYPES = 37;

        /// <summary>
        /// The MSG_DT_ values start at 50, outside the 0 to 36 data type range, with
        /// MSG_DT_NOT_AVAIL at the byte maximum 255.
        /// </summary>
        public const byte MSG_DT_F_MENU = 50;

        public const byte MSG_DT_F_MENU_TEXT = 51;

        public const byte MSG_DT_F_DATA_PAGES = 52;

        public const byte MSG_DT_F_NAVIGATION = 53;

        public const byte MSG_DT_F_AUTOPILOT = 54;

        public const byte MSG_DT_F_MANOEUVRE = 55;

        public const byte MSG_DT_F_RUDDER = 56;

        public const byte MSG_DT_F_THRUSTER = 57;

        public const byte MSG_DT_F_THROTTLE = 58;

        public const byte MSG_DT_NOT_AVAIL = 255;

        //Source Selection Define Modes
        public const ushort SEL_MODE_LOAD_PARAMS = 0;
        /// <summary>
        /// The modes run 0 to 7; DevSelMode names only 1, 6 and 7.
        /// </summary>
        public const ushort SEL_MODE_NO_SOURCES = 1;
        public const ushort SEL_MODE_CHK_ADDRESSES = 2;
        public const ushort SEL_MODE_CHK_SELECTIONS = 3;
        public const ushort SEL_MODE_WAIT_EXT_SELECT = 4;
        public const ushort SEL_MODE_WAIT_AUTO_SEL = 5;
        public const ushort SEL_MODE_DEV_SELECTED = 6;
        public const ushort SEL_MODE_AUTO_SELECT = 7;
        public const byte CHG_STAMP_INVALID = 255;
        public const int NUM_OF_POSS_DEV = 20;
        public const int NUM_OF_ALL_DEV = 50;
        public const byte MSG_ID_INTERNAL = 33;
        public const byte VAR_STATUS_VALID = 1;

        // NMEA 2000 device name fields
        private const byte NAME_FUNCTION = 0;
        private const byte DC_SYSTEM_TOOLS = 10;
        private const byte NAME_CLASS_CODE = 10;
        private const ushort LORNEVIA = 1857;
        private const byte NAME_SELF_CONFIG = 1;
        private const byte NAME_INDUSTRY_GROUP = 4;
        private const byte NAME_DEVICE_CLASS_INSTANCE = 0;
        private const byte NAME_RESERVED = 0;
        private const byte NAME_FUNCTION_INSTANCE = 0;
        private const byte NAME_ECU_INSTANCE = 0;
        private const ushort NAME_MANUFACTURER_CODE = 1857;
        private const byte NAME_IDENTITY_NUMBER = 0;

        /// <summary>
        /// Members start at 0 and count up by one in declaration order, so the 92 events take 0 to
        /// 91 and NumberOfEvents is 92. The ushort base matches the uwEventId parameters of the
        /// event imports, and inserting or removing a member renumbers every member after it.
        /// </summary>
        public enum EventFromNetId : ushort
        {
            StartFluxgateCalibration,
            StopFluxgateCalibration,
            ConfirmFluxgateCalibration,
            StartCalibrationRateLinearity,
            StopCalibrationRateLinearity,
            ResetCompass,
            StartOffsetCalibration,
            ConfirmOffsetCalibration,
            StartAutotuning,
            StopAutotuning,
            ConfirmAutotuning,
            InitiliseStandbyMode,
            InitiliseAutoSteering,
            CancelConfirmMode,
            InitiliseNavagationSteering,
            InitiliseNoDriftSteering,
            InitiliseWindSteering,
            InitiliseWindNavagationSteering,
            InitiliseTackOrGybe,
            ChangeCourseToSteer,
            SelectControlForAutopilot,
            AutopilotUserReset,
            InitiliseStandbyRudder,
            InitiliseNonFollowUpRudder,
            InitiliseFollowUpRudder,
            StartRudderTest,
            StopRudderTest,
            ConfirmRudderTest,
            SelectControlForRudder,
            UserResetRudder,
            ChangeRudderCommand,
            ReinitiliseNavToWaypoint,
            SelectNavigatorControlDevice,
            StartWindCalibration,
            StopWindCalibration,
            KeyMenuEnter,
            KeyMenuCancel,
            KeyMenuUp,
            KeyMenuDown,
            KeyMenuRight,
            KeyMenuTextEnter,
            KeyMenuTextCancel,
            KeyMenuTextUp,
            KeyMenuTextDown,
            KeyMenuTextRight,
            KeyPagesEnter,
            KeyPagesCancel,
            KeyPagesUp,
            KeyPagesDown,
            KeyPagesRight,
            AutoSourceSelectionInitiliseWait,
            AutoSourceSelectionResetWait,
            AutoSourceSelectionContinueWait,
            AutoSourceSelectionContinueOrStop,
            GlobalReset,
            EnableCompassTest,
            DisableCompassTest,
            EnableAutopilotTest,
            DisableAutopilotTest,
            FactoryReset,
            AlarmActivate,
            AlarmDeactivate,
            AlarmAcknowledge,
            AlarmExternal,
            AlarmReminder,
            InitiliseSquareTurnPattern,
            InitiliseCTurnPattern,
            InitiliseUTurnPattern,
            InitiliseSpiralTurnPattern,
            InitiliseZigzagTurnPattern,
            InitiliseLazySTurnPattern,
            InitiliseDepthContourSteering,
            EnableTestMessage,
            DisableTestMessage,
            SetRudderzero,
            MenuTextInitilise,
            HeartBeat,
            RecallAutotuned,
            InitiliseHiParams,
            InitiliseLoParams,
            InitiliseMaintenanceMode,
            ExitMaintenanceMode,
            PowerRestart,
            StopWatchdog,
            ConfirmSourceSelect,
            AlarmSilence,
            DisplayTestStart,
            DisplayTestStop,
            StartMotorTest,
            StopMotorTest,
            EngageClutch,
            Releaseclutch,
            NumberOfEvents
        }

        public enum DataSourceselectionReset
        {
            /// <summary>
            /// Global is 0, GlobalFromNet 1, Local 2, LocalFromNet 3 and Factory is pinned to 4.
            /// Global borrows SEL_MODE_LOAD_PARAMS, so changing that constant would shift the first
            /// four together. The int base matches the int wResetType of ResetParametersApp and
            /// ResetDevSel.
            /// </summary>
            Global = SEL_MODE_LOAD_PARAMS, GlobalFromNet, Local, LocalFromNet, Factory = RESET_PARAMETERS_FACTORY
        }

        /// <summary>
        /// The native data type of each selectable source; the ones without a DT_S_ constant count
        /// on from NUM_OF_DATA_TYPES.
        /// </summary>
        public enum DeviceDataSource : byte
        {
            /// <summary>
            /// Members reuse the DT_S_ numbers, so a cast to byte gives the same value as the
            /// matching constant. The values jump from 6 to 14 because DT_S_ENGINE to DT_S_TRIM_TAB
            /// (7 to 13) have no member.
            /// </summary>
            Compass = DT_S_COMPASS,
            WaterSpeed = DT_S_SPEED_WATER,
            Position = DT_S_POSITION,
            WindSpeedAppAngle = DT_S_WIND_APP,
            Depth = DT_S_DEPTH,
            Temperature = DT_S_TEMPERATURE,
            Environment = DT_S_ENVIRONMENT,
            WindSpeedAndAngle = DT_S_WIND_CALC,
            DistanceLog = DT_S_DIST_LOG,
            /// <summary>
            /// CompassSyncedWind is 37, so the members after it run 38 to 45, all above
            /// DT_C_AUTOPILOT (36).
            /// </summary>
            CompassSyncedWind = NUM_OF_DATA_TYPES,
            BspSte,
            BspBowThr,
            BspRudFedBck,
            BspMotorMode,
            BspMotorMon,
            AisStatData,
            BspSuppyCrt,
            BspContPro
        }

        /// <summary>
        /// The source selection modes that uwGetDevSelMode reports and the managed side acts on.
        /// </summary>
        public enum DevSelMode : ushort
        {
            /// <summary>
            /// Only three of the eight SEL_MODE_ values are named; casting any other
            /// uwGetDevSelMode result to DevSelMode still succeeds but yields an unnamed value, so
            /// a switch over it needs a default branch.
            /// </summary>
            MonitorModeEnd = SEL_MODE_NO_SOURCES,
            ModeAutoEnd = SEL_MODE_DEV_SELECTED,
            MonitorModeActiveProgressUpdate = SEL_MODE_AUTO_SELECT
        }

        /// <summary>
        /// The resets that ResetParametersApp is called with by the source selection.
        /// </summary>
        public enum SourceManagerReset
        {
            /// <summary>
            /// Values 0 and 2, taken from DataSourceselectionReset so both enums give the same int
            /// for the same reset.
            /// </summary>
            ResetGlobalSelectionsOnly = DataSourceselectionReset.Global,
            ResetAndReinitialiseLocalSelections = DataSourceselectionReset.Local
        }

#pragma warning restore 169

        // ReSharper restore UnusedPrivateField

        #endregion

        // +++++++++++++++++++++++++++++++++ Initilisation Routines ++++++++++++++++++++++++++++++++++++++++++

        #region NMEACallBackDeligates

        // All the callbacks are passed by value, so these attributes are necessary for anything 
        // outside this class. This also controls the calling convention necessary for callback to work.  
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public static NmeaMsgCallback FrameReceivedCallback;

        /// <summary>
        /// Each Set...Callback import hands native code a function pointer to a delegate; keeping
        /// that same delegate in the matching field here keeps it reachable by the garbage
        /// collector for as long as the field holds it.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public static NmeaMsgCallback FrameSentCallback;

        [MarshalAs(UnmanagedType.FunctionPtr)]
        public static NmeaMsgCallback FastPacketReceivedCallback;

        [MarshalAs(UnmanagedType.FunctionPtr)]
        public static NmeaMsgCallback FastPacketSentCallback;

        [MarshalAs(UnmanagedType.FunctionPtr)]
        public static NmeaMsgCallback MultiPacketReceivedCallback;

        [MarshalAs(UnmanagedType.FunctionPtr)]
        public static NmeaMsgCallback MultiPacketSentCallback;

        [MarshalAs(UnmanagedType.FunctionPtr)]
        public static NmeaMsgCallback SingleFrameReceivedCallback;

        [MarshalAs(UnmanagedType.FunctionPtr)]
        public static NmeaMsgCallback SingleFrameSentCallback;

        /// <summary>
        /// Holds the delegate given to SetAddressChangedCallback, in the same role as the message
        /// callback fields above.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public static AddressChangedCallback AddressChangedCallback;

        #endregion
        
        /// <summary>
        /// Returns a byte flag; uwEventId is a ushort, the underlying type of EventFromNetId, so an
        /// enum member goes in with a cast.
        /// </summary>
        [DllImport(SimNetDll, EntryPoint = "bIsEventEnabled")]
        public static extern byte bIsEventEnabled(ushort uwEventId);

        /// <summary>
        /// Two SetEventFromApp overloads bind the same native symbol, this one with (ushort, byte,
        /// byte) and a later one with (ushort, int); the overload C# picks from the argument types
        /// decides which argument list native code receives.
        /// </summary>
        [DllImport(SimNetDll, EntryPoint = "SetEventFromApp")]
        public static extern void SetEventFromApp(ushort uwEventId, byte ubTargAddr,
                                                    byte ubTargInst);

        [DllImport(SimNetDll, EntryPoint = "EnableSysEvent")]
        public static extern void EnableSysEvent(ushort uwEventId,
                                                byte bEnable);

        // --From syslog.h  
        // --if event from app -> return eventid
        // --if event from net -> return (0x8000 | eventid)
        // --else return 0xffff 
        [DllImport(SimNetDll, EntryPoint = "wLogAppEventFromNet")]
        public static extern short wLogAppEventFromNet();

        [DllImport(SimNetDll, EntryPoint = "SetAppEventFromNet")]
        public static extern void SetAppEventFromNet(ushort uwEventId);

        // -- From initsim.h
        [DllImport(SimNetDll, EntryPoint = "InitTasks")]
        public static extern void InitTasks(ref DeviceName name, ref ProductInformation pProdInfo);

        [DllImport(SimNetDll, EntryPoint = "LoadSimNetAddress")]
        public static extern void LoadSimNetAddress(byte ubNewAddress);

        // -- From initsim.c
        [DllImport(SimNetDll, EntryPoint = "Timer_25ms")]
        public static extern void Timer_25ms();

        // --From simnetx.h
        //The communication function (simnetcom.c)
        [DllImport(SimNetDll, EntryPoint = "RunBackgroundTasks")]
        public static extern void RunBackgroundTasks(byte ubRunCont);

        [DllImport(SimNetDll, EntryPoint = "SimNetComm_1Ms")]
        public static extern void SimNetComm_1Ms();

        // +++++++++++++++++++++++  Simnet parameter handling +++++++++++++++++++++++++++++++++++++++

        [DllImport(SimNetDll, EntryPoint = "ParameterLoadingComplete")]
        public static extern byte ParameterLoadingComplete();

        // -- From param.h
        [DllImport(SimNetDll, EntryPoint = "LoadSimNetDevId")]
        public static extern void LoadSimNetDevId(ref DeviceName ROM_name);

        /// <summary>
        /// Native code writes ANSI text into a buffer sized by the StringBuilder's capacity, and no
        /// length is passed, so the caller has to supply enough capacity for what native code
        /// writes. GetSelDevTag and GetCanStatus follow the same rule.
        /// </summary>
        [DllImport(SimNetDll, EntryPoint = "GetEepromBuf")]
        public static extern void GetEepromBuf([Out] StringBuilder s);

        /// <summary>
        /// The string is passed as an ANSI, null-terminated copy, the inverse direction of
        /// GetEepromBuf.
        /// </summary>
        [DllImport(SimNetDll, EntryPoint = "SetEepromBuf")]
        public static extern void SetEepromBuf(string s);

        /// <summary>
        /// Takes an int, the underlying type of DataSourceselectionReset and SourceManagerReset, so
        /// their members go in with a cast.
        /// </summary>
        [DllImport(SimNetDll, EntryPoint = "ResetParametersApp")]
        public static extern void ResetParametersApp(int wResetType);

        [DllImport(SimNetDll, EntryPoint = "ulGetSimNetIdentityNumber")]
        public static extern uint ulGetSimNetIdentityNumber();

        [DllImport(SimNetDll, EntryPoint = "SetSimNetParameter")]
        public static extern void SetSimNetParameter(ushort uwParamId, byte ubDestAddr,
                                                        byte ubDestInst);

        [DllImport(SimNetDll, EntryPoint = "bChgSysParamFromApp")]
        public static extern byte bChgSysParamFromApp(ushort uwParamId, byte ubTargAddr,
                                                        byte ubTargInst);

        // +++++++++++++++++++++++ From var.h - SimNet registered variables handling +++++++++++++++++++++++

        [DllImport(SimNetDll, EntryPoint = "SetBitParamVar")]
        public static extern void SetBitParamVar(byte ubThread, ushort uwVarId, int lVarValue);

        // +++++++++++++++++++++++ From devsel.h functions +++++++++++++++++++++++
        [DllImport(SimNetDll, EntryPoint = "SetSysParamSelDevFromApp")]
        public static extern void SetSysParamSelDevFromApp(ushort uwParamId, byte ubTxMsgType);

        /// <summary>
        /// These getters take a one-byte data type, the same width as the DT_ constants and
        /// DeviceDataSource.
        /// </summary>
        [DllImport(SimNetDll, EntryPoint = "ubGetSelDevOwner")]
        public static extern byte ubGetSelDevOwner(byte ubDataType);

        [DllImport(SimNetDll, EntryPoint = "ubGetSelDevChgStamp")]
        public static extern byte ubGetSelDevChgStamp(byte ubDataType);

        /// <summary>
        /// A capacity of DEV_TAG_CHARS (7) matches the tag field of DeviceData, six characters plus
        /// the null.
        /// </summary>
        [DllImport(SimNetDll, EntryPoint = "GetSelDevTag")]
        public static extern void GetSelDevTag(byte ubDataType, [Out] StringBuilder pDevTag);

        [DllImport(SimNetDll, EntryPoint = "ubGetSelDevMsgInst")]
        public static extern byte ubGetSelDevMsgInst(byte ubDataType);

        [DllImport(SimNetDll, EntryPoint = "ubGetSelDevNetAddr")]
        public static extern byte ubGetSelDevNetAddr(byte ubDataType);

        /// <summary>
        /// With out, nothing is sent in; after the call the marshaller builds the byte array and
        /// strings of the result from the 55-byte native block.
        /// </summary>
        [DllImport(SimNetDll, EntryPoint = "GetSelDevInfo")]
        public static extern void GetSelDevInfo(out DeviceData deviceData, byte ubDataType);

        /// <summary>
        /// The result can be compared with the SEL_MODE_ constants or cast to DevSelMode.
        /// </summary>
        [DllImport(SimNetDll, EntryPoint = "uwGetDevSelMode")]
        public static extern ushort uwGetDevSelMode();

        [DllImport(SimNetDll, EntryPoint = "InitAutoSearchAndSelect")]
        public static extern void InitAutoSearchAndSelect(byte bOnlySources);

        [DllImport(SimNetDll, EntryPoint = "ubGetActiveDataType")]
        public static extern byte ubGetActiveDataType();

        [DllImport(SimNetDll, EntryPoint = "uwGetNumOfDevFound")]
        public static extern ushort uwGetNumOfDevFound();

        /// <summary>
        /// The found-device index is a ushort here but a byte in bSelectDevFromApp, so only indexes
        /// 0 to 255 can be selected through that call.
        /// </summary>
        [DllImport(SimNetDll, EntryPoint = "GetFoundDevInfo")]
        public static extern void GetFoundDevInfo(ref DeviceData pGetDevInfo,
                                                    ushort uwFoundIndex);

        [DllImport(SimNetDll, EntryPoint = "InitManualSearchDevices")]
        public static extern void InitManualSearchDevices(byte ubDataType);

        // -- From devsel.c - used in sensor tasks to select from NMEA thread
        [DllImport(SimNetDll, EntryPoint = "bSelectDevFromApp")]
        public static extern byte bSelectDevFromApp(byte ubFoundIndex);

        [DllImport(SimNetDll, EntryPoint = "bSelectDevFromAddr")]
        public static extern byte bSelectDevFromAddr(byte ubDataType, byte ubDataAddr,
                                                        byte ubDataInst);

        [DllImport(SimNetDll, EntryPoint = "SetSimNetEventsAvailable")]
        public static extern void SetSimNetEventsAvailable(byte ubDataTypeId);


        [DllImport(SimNetDll, EntryPoint = "SetDataOwnerFromApp")]
        public static extern void SetDataOwnerFromApp(byte ubDataType, byte bSet);

        [DllImport(SimNetDll, EntryPoint = "bCheckDevSelChange")]
        public static extern byte bCheckDevSelChange();

        [DllImport(SimNetDll, EntryPoint = "ResetDevSel")]
        public static extern void ResetDevSel(int wResetType);

        // +++++++++++++++++++++++ From devsel.c Data send/receipt handling functions +++++++++++++++++++++++

        [DllImport(SimNetDll, EntryPoint = "CheckReprMessage")]
        public static extern void CheckReprMessage(ref SelectedDeviceData pDevData);

        [DllImport(SimNetDll, EntryPoint = "bCorrectSelDevice")]
        public static extern byte bCorrectSelDevice(ref SelectedDeviceData pDevData);

        // +++++++++++++++++++++++ From var.c +++++++++++++++++++++++

        [DllImport(SimNetDll, EntryPoint = "SetForegBitVar")]
        public static extern void SetForegBitVar(ushort uwVarId, int lVarValue);

        [DllImport(SimNetDll, EntryPoint = "lGetForegBitVar")]
        public static extern int lGetForegBitVar(ushort uwVarId);

        /// <summary>
        /// The data type is a ushort here, unlike the byte data types elsewhere; byte DT_ constants
        /// widen to it implicitly.
        /// </summary>
        [DllImport(SimNetDll, EntryPoint = "EnableSource")]
        public static extern void EnableSource(ushort ubDataType, byte bEnable);

        [DllImport(SimNetDll, EntryPoint = "RequestParamFromNet")]
        public static extern void RequestParamFromNet(ushort uwParamId, byte ubDestAddress);

        // +++++++++++++++++++++++ From var.c +++++++++++++++++++++++
        [DllImport(SimNetDll, EntryPoint = "ubGetForegStatusVar")]
        public static extern byte ubGetForegStatusVar(ushort uwVarId);

        [DllImport(SimNetDll, EntryPoint = "ResetStatusVarForeg")]
        public static extern void ResetStatusVarForeg(ushort uwVarId, byte ubStatusFlag);

        /// <summary>
        /// The caller supplies the array and native code writes the value into it, so it should
        /// hold at least the 8 bytes named by SizeConst.
        /// </summary>
        [DllImport(SimNetDll, EntryPoint = "GetForegByteVar")]
        public static extern void GetForegByteVar(ushort uwVarId,
                                                    [Out] [MarshalAs(UnmanagedType.LPArray, SizeConst = 8)] byte[] pubVarValue);

        [DllImport(SimNetDll, EntryPoint = "ResetStatusVarBackg")]
        public static extern void ResetStatusVarBackg(ushort uwVarId, byte ubStatusFlag);

        /// <summary>
        /// Second overload on the same SetEventFromApp symbol, taking one int of event data instead
        /// of a target address and instance.
        /// </summary>
        [DllImport(SimNetDll, EntryPoint = "SetEventFromApp")]
        public static extern void SetEventFromApp(ushort uwEventId, int lEventData);

        // +++++++++++++++++++++++ CAN communication +++++++++++++++++++++++

        [DllImport(SimNetDll, EntryPoint = "wGetCanFramesRead")]
        public static extern short wGetCanFramesRead(uint[] prgulGetIds);

        [DllImport(SimNetDll, EntryPoint = "GetCanStatus")]
        public static extern void GetCanStatus([Out] StringBuilder szStatString);

        [DllImport(SimNetDll, EntryPoint = "wGetCanFramesTransmitted")]
        public static extern short wGetCanFramesTransmitted();

        [DllImport(SimNetDll, EntryPoint = "GetCanReceiveErrorCounter")]
        public static extern short GetCanReceiveErrorCounter();

        [DllImport(SimNetDll, EntryPoint = "GetCanTransmitErrorCounter")]
        public static extern short GetCanTransmitErrorCounter();

        [DllImport(SimNetDll, EntryPoint = "GetCanOverrunErrorCounter")]
        public static extern uint GetCanOverrunErrorCounter();

        [DllImport(SimNetDll, EntryPoint = "ubGetSimNetMode")]
        public static extern byte ubGetSimNetMode();

        [DllImport(SimNetDll, EntryPoint = "ubGetSimNetAddress")]
        public static extern byte ubGetSimNetAddress();

        [DllImport(SimNetDll, EntryPoint = "lGetSimNetTestData")]
        public static extern int lGetSimNetTestData(ushort uwTestDataId);

        [DllImport(SimNetDll, EntryPoint = "bIsMsgReceived")]
        public static extern byte bIsMsgReceived(ushort uwMsgId);

        /// <summary>
        /// No CallingConvention is given, so this import uses the platform default (StdCall on
        /// 32-bit Windows), unlike the Cdecl imports that follow.
        /// </summary>
        [DllImport(SimNetDll, EntryPoint = "SetEventFromNetCallback")]
        public static extern void SetEventFromNetCallback(EventFromNetCallback callback);

        /// <summary>
        /// From here on no EntryPoint is set, so each import binds the export named like the method
        /// itself, using the Cdecl convention.
        /// </summary>
        [DllImport(SimNetDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetFrameReceivedCallback(NmeaMsgCallback frameReceivedCallback);

        [DllImport(SimNetDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetFrameSentCallback(NmeaMsgCallback frameSentCallback);

        /// <summary>
        /// The frame's pData has to point at unmanaged memory holding the payload; SendFrame builds
        /// that buffer and frees it around this call.
        /// </summary>
        [DllImport(SimNetDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern byte SendArbitraryFrame(ref NMEA_MSG_T frame);

        [DllImport(SimNetDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetFastPacketReceivedCallback(
                                                                NmeaMsgCallback frameReceivedCallback);

        [DllImport(SimNetDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetFastPacketSentCallback(NmeaMsgCallback frameSentCallback);

        [DllImport(SimNetDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern byte SendArbitraryFastPacket(ref NMEA_MSG_T frame);

        [DllImport(SimNetDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetMultiPacketReceivedCallback(
                                                                NmeaMsgCallback frameReceivedCallback);

        [DllImport(SimNetDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetMultiPacketSentCallback(NmeaMsgCallback frameSentCallback);

        [DllImport(SimNetDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern byte SendArbitraryMultiPacket(ref NMEA_MSG_T frame);

        [DllImport(SimNetDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetSingleFrameReceivedCallback(
                                                                NmeaMsgCallback frameReceivedCallback);

        [DllImport(SimNetDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetSingleFrameSentCallback(NmeaMsgCallback frameSentCallback);

        [DllImport(SimNetDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetAddressChangedCallback(AddressChangedCallback addressChangedCallback);

        /// <summary>
        ///   Initialise the Simnet sensor subsystem.  This should be called once at start up to load parameters from flash.
        /// </summary>
        public static void InitTasks()
        {
            // The product and device values are fixed here; anything native code writes back
            // through the ref parameters lands in these locals and is dropped when the method
            // returns.
            var pProdInfo = new ProductInformation {
                /*** Fill in Product Information Manually for this example Value 1200 represents 2012 software version 0 ***/
                NMEA_version = 1200,
                /*** Product code assigned by Simnet, Generated code does this Automatically using assigned product code and unique serial number ***/
                /*** for this product we have been assigned product code 48441, value 1515 ***/
                NMEA_product_code = 1515,
                modelID = "TEST     SimNet Test            ",
                software_version = "01001_E                         ",
                model_version = "                                ",
                model_serial_code = "000003#                         ",
                /** Certification Level **/
                certification_level = 1,
                /** Load Equivalency **/
                load_equivalency = 1,
            };
            DeviceName deviceName = new DeviceName
            {
                byte0 = 0x00,
                byte1 = 0x00,
                byte2 = 32,
                byte3 = 0xE8,
                byte4 = 0x00,
                byte5 = 0x00,
                byte6 = 20,
                byte7 = 0xC0,
            };

            InitTasks(ref deviceName, ref pProdInfo);
        }

        /// <summary>
        /// Copies length bytes out of unmanaged memory one Marshal.ReadByte at a time, so data must
        /// point at least length readable bytes. A length of 0 returns an empty array without
        /// reading, and a negative length throws OverflowException at the array allocation.
        /// </summary>
        public static byte[] MarshalUnmanagedArray(IntPtr data, int length)
        {
            var managedArray = new byte[length];
            for(var i = 0; i < length; ++i)
            {
                managedArray[i] = Marshal.ReadByte(data, i);
            }
            return managedArray;
        }

        /// <summary>
        /// Builds a managed copy of a native message: header fields copy across, and size decides
        /// how many bytes are read from pData, so a size of 8 yields an eight-byte data array. The
        /// returned message no longer depends on the native buffer.
        /// </summary>
        public static NmeaMessage MarshalNMEA_MSG_T(NMEA_MSG_T nmeaMessageT)
        {
            var message = new NmeaMessage
                {
                    PGN = nmeaMessageT.PGN,
                    size = nmeaMessageT.size,
                    priority = nmeaMessageT.priority,
                    SourceAddr = nmeaMessageT.SourceAddr,
                    DestAddr = nmeaMessageT.DestAddr
                };
            message.data = MarshalUnmanagedArray(nmeaMessageT.pData, message.size);
            return message;
        }

        /// <summary>
        /// Inverse of MarshalNMEA_MSG_T: allocates data.Length bytes with AllocHGlobal and copies
        /// the payload in. The caller owns that memory and must free pData, as the Send methods do.
        /// size comes from message.size, not data.Length, so the two can differ, and a null data
        /// throws before anything is allocated.
        /// </summary>
        public static NMEA_MSG_T MarshalNmeaMessage(NmeaMessage nmeaMessage)
        {
            var message = new NMEA_MSG_T
                {
                    PGN = nmeaMessage.PGN,
                    size = nmeaMessage.size,
                    priority = nmeaMessage.priority,
                    SourceAddr = nmeaMessage.SourceAddr,
                    DestAddr = nmeaMessage.DestAddr,
                    pData = Marshal.AllocHGlobal(nmeaMessage.data.Length)
                };
            Marshal.Copy(nmeaMessage.data, 0, message.pData, nmeaMessage.data.Length);
            return message;
        }

        /// <summary>
        /// Converts, sends and frees; the finally block releases the unmanaged buffer even when the
        /// native call throws, so native code must not hold on to pData after it returns. The byte
        /// result comes straight from SendArbitraryFrame.
        /// </summary>
        public static Byte SendFrame(NmeaMessage message)
        {
            var frame = MarshalNmeaMessage(message);
            try
            {
                return SendArbitraryFrame(ref frame);
            }
            finally
            {
                Marshal.FreeHGlobal(frame.pData);
            }
        }

        /// <summary>
        /// Same convert, send and free pattern as SendFrame, sending through
        /// SendArbitraryFastPacket.
        /// </summary>
        public static Byte SendFastPacket(NmeaMessage message)
        {
            var frame = MarshalNmeaMessage(message);
            try
            {
                return SendArbitraryFastPacket(ref frame);
            }
            finally
            {
                Marshal.FreeHGlobal(frame.pData);
            }
        }

        /// <summary>
        /// Same pattern again, sending through SendArbitraryMultiPacket.
        /// </summary>
        public static byte SendMultiPacket(NmeaMessage message)
        {
            var frame = MarshalNmeaMessage(message);
            try
            {
                return SendArbitraryMultiPacket(ref frame);
            }
            finally
            {
                Marshal.FreeHGlobal(frame.pData);
            }
        }
    }
}
