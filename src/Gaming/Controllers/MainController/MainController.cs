/*
 * Runs the headset service. It builds a layered command protocol, registers controllers on named
 * pipe servers and on a remote-call server, and watches a USB scanner for HID devices whose vendor
 * and product ids are known to the device factory. At most one device is attached at a time: a
 * matching device is wrapped, handed to every controller and to the protocol, and on removal it is
 * detached and the next matching device is taken. System power and session events, headset link
 * setup and a repeating 30-second multiple-dongle warning share the same state object. Initialize
 * attaches every handler before the first scan, and the servers start only after it.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Gaming.API.GameSettings;
using Gaming.API.Shared;
using Gaming.Controllers.RenreRaController;
using Gaming.Controllers.GalraLixController;
using Gaming.Controllers.GameSettingsController;
using Gaming.Controllers.HeadsetAudioController;
using Gaming.Controllers.HeadsetControlController;
using Gaming.Controllers.HeadsetEqualizerController;
using Gaming.Controllers.HeadsetLightingController;
using Gaming.Controllers.HeadsetStateController;
using Gaming.Controllers.RpcServerController;
using Gaming.Controllers.Shared;
using Gaming.Controllers.Utils;
using Gaming.Device.DeviceFactory;
using Gaming.Device.Devices;
using Gaming.IPC.Constants;
using Gaming.IPC.PipeServer;
using Gaming.IPC.Server;
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol;
using Gaming.Protocol.HeadsetProtocol.Commands;
using Gaming.Protocol.HidGamingProtocol;
using Gaming.USB.GamingUsbDeviceScanner;
using Gaming.USB.GamingUsbDeviceScannerInterface;
using Gaming.USB.GamingUsbHidDevice;
using Microsoft.Win32;
using NLog;
using UsbDeviceInfo;
using UsbHidDeviceInterface;

namespace Gaming.Controllers.MainController
{
    /// <summary>
    /// Owns the HID wrapper, the protocol, the servers and the scanner, and releases them in
    /// Dispose. The parameterless constructor builds everything itself. The other constructor takes
    /// injected parts and leaves RpcServerController null, which is why every use of that property
    /// is null-conditional.
    /// </summary>
    public class MainController : IDisposable
    {
        /// <summary>
        /// Initialize writes the same startup line to all four loggers, so each log target records
        /// which build is running.
        /// </summary>
        private static Logger logger = LogManager.GetLogger("MainController");
        private static Logger communicationLogger = LogManager.GetLogger("Communication");
        private static Logger commandLogger = LogManager.GetLogger("Command");
        protected static Logger clientServerLogger = LogManager.GetLogger("ClientServer");

        /// <summary>
        /// Serializes OnPowerModeChanged. A nested call on a thread that already holds the lock
        /// returns at once instead of entering again.
        /// </summary>
        private readonly object powerModeLock = new object();
        /// <summary>
        /// Created by the field initializer, so it exists before either constructor body runs. It
        /// supplies the known ids and creates the device objects.
        /// </summary>
        private readonly GamingDeviceFactory deviceFactory = new GamingDeviceFactory();
        /// <summary>
        /// Started only in the parameterless constructor and stopped in OnInitializationDone. In
        /// the injected path it never starts, so the logged startup time reads 0 ms.
        /// </summary>
        private Stopwatch startupStopwatch = new Stopwatch();

        /// <summary>
        /// Non-null exactly while a device is attached. HandleDevices and InitializeDevice check
        /// this field to refuse a second device.
        /// </summary>
        private IUsbHidDevice hidDevice;
        private IGamingProtocol protocol;
        /// <summary>
        /// Not cleared on removal, because RemoveDevice still calls OnDisconnectedOff on it after
        /// the controllers have dropped it. OnHeadsetPresenceChanged can therefore still reach a
        /// removed device.
        /// </summary>
        private IGamingDevice gamingDevice;
        private ISystemState systemState;
        private IGamingSystemInformation gamingSystemInformation;
        private IServerCollection serverCollection;
        private IUsbDeviceScanner scanner;
        private IMethodHandler methodHandler;
        private IInitialValues initialValues;
        /// <summary>
        /// Kept so that Dispose can detach the connection handler it was given.
        /// </summary>
        private IConnectionChanged eqServer;

        /// <summary>
        /// Becomes false as soon as RemoveHidDevice clears hidDevice, even though gamingDevice
        /// keeps its last value.
        /// </summary>
        public bool HasDevice => hidDevice != null && gamingDevice != null;
        /// <summary>
        /// The parameterless constructor sets this, and Initialize then overwrites it with its
        /// eqControl argument. In that path both values are the same controller object.
        /// </summary>
        private IEqualizerControl equalizerControl;

        /// <summary>
        /// Every match tests the vendor id and the product id against these arrays separately. Any
        /// known vendor id paired with any known product id therefore counts as a device. For
        /// example, with vendor ids {A} and product ids {1, 2}, a device reporting A/2 matches.
        /// </summary>
        private int[] knownPids;
        private int[] knownVids;
        private string[] knownSerialNumbers;
        private readonly object multipleDongleWarningLock = new object();
        /// <summary>
        /// Used as a one-shot due time with an infinite period, so the callback re-arms the timer
        /// by hand after each run.
        /// </summary>
        private const int TIME_INTERVAL_IN_MILLISECONDS = 1000 * 30; // 30 sec
        /// <summary>
        /// Null means no warning timer is pending. It is created, re-armed and disposed only under
        /// multipleDongleWarningLock, apart from Dispose.
        /// </summary>
        private volatile Timer timer;
        /// <summary>
        /// Set once by Dispose. The timer code reads it under the warning lock so that it neither
        /// creates nor re-arms a timer after shutdown.
        /// </summary>
        private volatile bool disposing = false;

        /// <summary>
        /// Assigned only by the parameterless constructor. It stays null when the parts are
        /// injected.
        /// </summary>
        public Gaming.Controllers.RpcServerController.RpcServerController RpcServerController { get; }

        [ExcludeFromCodeCoverage]
        public MainController()
        {
            try
            {
                startupStopwatch.Start();
                // The command queue and the reply waits block pool threads; with as few threads as
                // cores the pool grows too slowly and a first reply times out.
                ThreadPool.SetMinThreads(64, 64);

                // The link setup delegate is assigned here and again in Initialize. The injected
                // constructor relies on the second assignment.
                var systemState = new SystemState();
                systemState.HeadsetLinkInitialization = HeadsetLinkInitialization;
                var gamingSystemInformation = new GamingSystemInformation();
                // The protocol is layered. The raw HID protocol is given to the command queue, the
                // flow-controlled layer sends through both of them, and the state-handled layer on
                // top is the one every controller and Initialize receive.
                var hidProtocol = new HidGamingProtocol(systemState, null);
                var queue = new CommandQueue(hidProtocol);
                var flowControlledProtocol = new FlowControlledGamingProtocol(hidProtocol, queue);
                var protocol = new StateHandledGamingProtocol(flowControlledProtocol, systemState);
                var methodHandler = new MethodHandler();
                // The scanner receives only the known vendor ids. Product ids are filtered later
                // by this class.
                var scanner = new UsbDeviceScanner(deviceFactory.KnownVids);
                var serverCollection = new ServerCollection();

                // The remote-call server is created before the controllers, so that they can be
                // registered on it as they are built.
                RpcServerController = new Gaming.Controllers.RpcServerController.RpcServerController();
                IGalraLixController galraLixController = new GalraLixPipeServerController(protocol, systemState);
                // Each pipe controller gets its own PipeServer under a separate pipe name. All of
                // these servers share one methodHandler.
                serverCollection.RegisterController(
                    new PipeServer(methodHandler, PipeNames.GalraLix),
                    galraLixController);

                IGameSettingsController gameSettingsController = new GameSettingsPipeServerController(protocol,
                    systemState,
                    gamingSystemInformation);
                serverCollection.RegisterController(
                    new PipeServer(methodHandler, PipeNames.GameSettings), gameSettingsController);

                // The audio and control controllers are registered only on the remote-call server,
                // not as pipe servers.
                var headsetAudioController = new Gaming.Controllers.HeadsetAudioController.HeadsetAudioController(
                    PipeNames.HeadsetAudio, protocol, systemState);
                RpcServerController.RegisterController(headsetAudioController);

                var headsetControlController =
                    new Gaming.Controllers.HeadsetControlController.HeadsetControlController(
                        PipeNames.HeadsetControl, protocol, systemState);
                RpcServerController.RegisterController(headsetControlController);

                IHeadsetLightingController headsetLightingController = new HeadsetLightingPipeServerController(protocol,
                    systemState);
                serverCollection.RegisterController(new PipeServer(methodHandler, PipeNames.HeadsetLighting),
                    headsetLightingController);

                IPipeServerController renreRaController = new RenreRaPipeServerController(protocol, systemState);
                serverCollection.RegisterController(
                    new PipeServer(methodHandler, PipeNames.RenreRa),
                    renreRaController);

                var headsetStateController = new Gaming.Controllers.HeadsetStateController.HeadsetStateController(
                    PipeNames.HeadsetState, protocol, systemState);
                // The headset state controller is served both ways. Its pipe server takes the name
                // from the controller's Name, and the next registration adds it to the remote-call
                // server.
                serverCollection.RegisterController(
                    new PipeServer(methodHandler, headsetStateController.Name), headsetStateController);

                RpcServerController.RegisterController(headsetStateController);

                // It is registered under PipeNames.HeadsetEqualizerNative. Initialize looks the
                // server up by that same id to attach the connection handler.
                var headsetEqController = new Gaming.Controllers.HeadsetEqualizerController.HeadsetEqualizerController(
                    PipeNames.HeadsetEqualizerNative,
                    protocol,
                    systemState);
                RpcServerController.RegisterController(headsetEqController);

                this.equalizerControl = headsetEqController;

                // The locals are passed on, and Initialize copies them into the fields. The fields
                // stay unset until this call runs.
                Initialize(protocol, systemState, gamingSystemInformation, scanner, serverCollection, methodHandler,
                    headsetEqController);
            }
            catch (Exception e)
            {
                logger.Error($"Main controller exception: {e.Message}.");
            }
        }

        /// <summary>
        /// The injected path registers no servers itself. RpcServerController stays null, so the
        /// equalizer connection handler is never attached and the remote-call start is skipped.
        /// </summary>
        public MainController(IGamingProtocol protocol,
            ISystemState systemState,
            IGamingSystemInformation gamingSystemInformation,
            IUsbDeviceScanner scanner, IServerCollection serverCollection,
            IMethodHandler methodHandler, IEqualizerControl eqControl)
        {
            try
            {
                Initialize(protocol, systemState, gamingSystemInformation, scanner, serverCollection, methodHandler,
                    eqControl);
            }
            catch (Exception e)
            {
                logger.Error($"Main controller exception: {e.Message}.");
            }
        }
        
        /// <summary>
        /// The steps run in this order: record state, attach handlers, start the scanner, scan the
        /// attached devices, then start the pipe and remote-call servers. A device found by the
        /// scan is therefore already set on the controllers when clients can first connect.
        /// </summary>
        private void Initialize(
            IGamingProtocol protocol,
            ISystemState systemState,
            IGamingSystemInformation gamingSystemInformation,
            IUsbDeviceScanner scanner,
            IServerCollection serverCollection,
            IMethodHandler methodHandler,
            IEqualizerControl eqControl)
        {
            // The version is read from the file of the executing assembly.
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            logger.Info($"Main controller {fileVersionInfo.ProductVersion} starting");
            communicationLogger.Info($"Main controller {fileVersionInfo.ProductVersion} starting");
            commandLogger.Info($"Main controller {fileVersionInfo.ProductVersion} starting");
            clientServerLogger.Info($"Main controller {fileVersionInfo.ProductVersion} starting");

            // This is a static member, so every SendHelper caller in the process sees the state of
            // the most recently initialized controller.
            SendHelper.DeviceState = systemState;

            // These are copied from the factory once. Later changes to the factory lists do not
            // reach these arrays.
            knownPids = deviceFactory.KnownPids;
            knownVids = deviceFactory.KnownVids;
            knownSerialNumbers = deviceFactory.KnownSerialNumbers;

            this.methodHandler = methodHandler;
            this.systemState = systemState;
            this.gamingSystemInformation = gamingSystemInformation;
            this.protocol = protocol;
            this.scanner = scanner;
            this.serverCollection = serverCollection;

            // Hands the link setup routine to the state object. The parameterless path already
            // assigned it, and this repeat covers the injected path.
            systemState.HeadsetLinkInitialization = HeadsetLinkInitialization;

            // The equalizer server is looked up by the same id it was registered under. The
            // handler only logs connection changes. A controller built with injected parts has no
            // remote-call service.
            if (RpcServerController?.ContainsServer(PipeNames.HeadsetEqualizerNative) == true)
            {
                eqServer = RpcServerController[PipeNames.HeadsetEqualizerNative];
                eqServer.ConnectionChanged += EqServerOnConnectionChanged;
            }
            
            // SystemEvents events are static, so this instance stays referenced until the handlers
            // are removed. Dispose removes only SessionEnded.
            SystemEvents.SessionEnded += OnSessionEnded;
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
            protocol.GamingEventReceived += OnProtocolOnGamingEventReceived;

            // The add and remove handlers are attached before scanner.Start and before the first
            // scan. A device that arrives during the scan goes to HandleDevices, which refuses a
            // second device while hidDevice is set.
            scanner.UsbHidDeviceAdded += OnUsbHidDeviceAdded;
            scanner.UsbHidDeviceRemoved += OnUsbHidDeviceRemoved;

            systemState.InitializationDone += OnInitializationDone;
            systemState.Reconnect += OnReconnect;

            equalizerControl = eqControl;
            systemState.HeadsetPresenceChanged += OnHeadsetPresenceChanged;

            scanner.Start();
            // Attaches a device already present at startup. With none present it marks the dongle
            // as not present.
            ScanForDevices();
            serverCollection.Start();
            logger.Info(" serverCollection.Start() returned.");
            RpcServerController?.Start();
        }

        private void EqServerOnConnectionChanged(object sender, bool connected)
        {
            // The handler only logs. Connection changes do not alter any state here.
            var status = connected ? "connected" : "disconnected";
            logger.Info($"Equalizer API is {status}");
        }

        private void OnReconnect(object sender, EventArgs eventArgs)
        {
            // After a reconnect the equalizer setting is resent only when control is set to
            // Headset. Other control values are left unchanged.
            if (systemState.EqualizerControl == EqualizerControl.Headset)
            {
                RefreshEqualizerControl();
            }
        }

        /// <summary>
        /// Sends the current EqualizerControl value with the flag set to true. Link setup,
        /// reconnect and resume all call this, so each of them pushes the same stored value.
        /// </summary>
        private void RefreshEqualizerControl()
        {
            logger.Info($"Setting EqualizerControl {systemState.EqualizerControl}");
            equalizerControl.SendSetEqualizerControl(systemState.EqualizerControl, true);
        }

        [ExcludeFromCodeCoverage]
        private void OnInitializationDone(object sender, EventArgs eventArgs)
        {
            // Logs the values gathered by HeadsetLinkInitialization, with IsSet shown next to each
            // one so that an unanswered query can be told apart from a real value.
            var value = systemState.EqualizerControl;
            logger.Info($"EQ Control: {value}");
            communicationLogger.Info($"EQ Control: {value}");
            commandLogger.Info($"EQ Control: {value}");

            var apiVersion = systemState.InitialValues[ValueName.ApiVersion];
            logger.Info($"API version: {apiVersion} ({apiVersion.IsSet})");
            communicationLogger.Info($"API version: {apiVersion} ({apiVersion.IsSet})");
            commandLogger.Info($"API version: {apiVersion} ({apiVersion.IsSet})");

            var headsetFwVersion = systemState.InitialValues[ValueName.HeadsetFwVersion];
            logger.Info($"Headset FW version: {headsetFwVersion} ({headsetFwVersion.IsSet})");
            communicationLogger.Info($"Headset FW version: {headsetFwVersion} ({headsetFwVersion.IsSet})");
            commandLogger.Info($"Headset FW version: {headsetFwVersion} ({headsetFwVersion.IsSet})");

            var dongleFwVersion = systemState.InitialValues[ValueName.DongleFwVersion];
            logger.Info($"Dongle FW version: {dongleFwVersion} ({dongleFwVersion.IsSet})");
            communicationLogger.Info($"Dongle FW version: {dongleFwVersion} ({dongleFwVersion.IsSet})");
            commandLogger.Info($"Dongle FW version: {dongleFwVersion} ({dongleFwVersion.IsSet})");

            var ledEngineFwVersion = systemState.InitialValues[ValueName.LedEngineFwVersion];
            logger.Info($"LED Engine FW version: {ledEngineFwVersion} ({ledEngineFwVersion.IsSet})");
            communicationLogger.Info($"LED Engine FW version: {ledEngineFwVersion} ({ledEngineFwVersion.IsSet})");
            commandLogger.Info($"LED Engine FW version: {ledEngineFwVersion} ({ledEngineFwVersion.IsSet})");

            var settings = systemState.InitialValues[ValueName.Settings];
            // Reads as false unless the settings value exists, is set and has LedsEnabled. When
            // settings is null, settings?.IsSet formats as an empty string in the log line.
            var ledEnabled = settings != null && settings.IsSet &&
                             settings.GetValue<HeadsetSettings>().LedsEnabled;

            logger.Info($"LED enabled {ledEnabled} ({settings?.IsSet})");
            communicationLogger.Info($"LED enabled {ledEnabled}  ({settings?.IsSet})");
            commandLogger.Info($"LED enabled {ledEnabled}  ({settings?.IsSet})");

            // Stopping an already stopped watch does not change it. A later InitializationDone
            // logs the same elapsed time again.
            startupStopwatch.Stop();
            logger.Info($"MainController startup time {startupStopwatch.ElapsedMilliseconds}ms");
        }

        [ExcludeFromCodeCoverage]
        public void OnPowerModeChanged(object sender, PowerModeChangedEventArgs powerModeChangedEventArgs)
        {
            // Monitor.IsEntered is true only on a thread that already holds the lock. A call from
            // another thread skips this check and waits at the lock below.
            if (Monitor.IsEntered(powerModeLock))
            {
                return;
            }

            lock (powerModeLock)
            {
                logger.Info($"Power mode changed ({powerModeChangedEventArgs.Mode})");
                // On Resume the saved state is restored, and the equalizer is refreshed only if
                // RestoreState reports success. Suspend saves the state. Every other mode is only
                // logged.
                if (powerModeChangedEventArgs.Mode == PowerModes.Resume)
                {
                    if (systemState.RestoreState())
                    {
                        // The refresh runs on a pool thread, so the power event thread is not held
                        // by a device round trip. The continuation runs only when that task
                        // faults.
                        Task.Run(() => { RefreshEqualizerControl(); }).ContinueWith(o =>
                        {
                            if (o.Exception != null)
                            {
                                // The faulted task's exception is an AggregateException, so the
                                // inner message is preferred because it holds the actual error.
                                logger.Error(o.Exception.InnerException != null
                                    ? $"OnPowerModeChanged exception: {o.Exception.InnerException.Message}."
                                    : $"OnPowerModeChanged exception: {o.Exception.Message}.");
                            }
                        }, TaskContinuationOptions.OnlyOnFaulted);
                    }
                }
                else if (powerModeChangedEventArgs.Mode == PowerModes.Suspend)
                {
                    systemState.SaveState();
                }
            }
        }

        /// <summary>
        /// Logs that a session is being ended (mainly logoff/shutdown).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="sessionEndedEventArgs"></param>
        [ExcludeFromCodeCoverage]
        private void OnSessionEnded(object sender, SessionEndedEventArgs sessionEndedEventArgs)
        {
            // Only logs the event. No device or saved state changes when a session ends.
            logger.Info($"Session ended ({sessionEndedEventArgs.Reason})");
            communicationLogger.Info($"Session ended ({sessionEndedEventArgs.Reason})");
        }

        /// <summary>
        /// Initializes the headset link
        /// </summary>
        private void HeadsetLinkInitialization()
        {
            // Holding HasLinkLock serializes the whole query sequence with any other code that
            // takes the same lock.
            lock (systemState.HasLinkLock)
            {
                try
                {
                    var stopwatch = new Stopwatch();
                    stopwatch.Start();

                    var initialValues = systemState.InitialValues;

                    logger.Info("Starting controller initialization");
                    communicationLogger.Info("Starting controller initialization");

                    logger.Info("-- API version");
                    // The API version comes from this process, not from the device, so it is set
                    // even when the device does not answer.
                    initialValues.SetValue(ValueName.ApiVersion, ApiInformation.GetApiVersion());

                    logger.Info("-- MicState");
                    // Each query stores its result through SetResult in a fixed order: mic state,
                    // three firmware versions, settings, then battery.
                    var micResult = SendHelper.SendSystem<MicState>(new GetHeadsetMicStateCommand(), protocol);
                    initialValues.SetResult(ValueName.MicState, micResult);

                    logger.Info("-- HeadsetFwVersion");
                    var headsetFwVersion =
                        SendHelper.SendSystem<FwVersion>(new GetHeadsetFwVersionCommand(), protocol);
                    initialValues.SetResult(ValueName.HeadsetFwVersion, headsetFwVersion);

                    logger.Info("-- DongleFwVersion");
                    var dongleFwVersion =
                        SendHelper.SendSystem<FwVersion>(new GetDongleFwVersionCommand(), protocol);
                    initialValues.SetResult(ValueName.DongleFwVersion, dongleFwVersion);

                    logger.Info("-- LedEngineFwVersion");
                    var ledEngineFwVersion =
                        SendHelper.SendSystem<FwVersion>(new GetLedEngineFwVersionCommand(), protocol);
                    initialValues.SetResult(ValueName.LedEngineFwVersion, ledEngineFwVersion);

                    logger.Info("-- Settings");
                    var settingsResult =
                        SendHelper.SendSystem<HeadsetSettings>(new GetSettingsCommand(), protocol);
                    initialValues.SetResult(ValueName.Settings, settingsResult);

                    logger.Info("-- HeadsetBatteryState");
                    var batteryResult =
                        SendHelper.SendSystem<HeadsetBatteryInfo>(new GetHeadsetBatteryInfoCommand(), protocol);
                    initialValues.SetResult(ValueName.HeadsetBatteryState, batteryResult);

                    // A value that was queued before the link came up is taken out of the queue
                    // and copied into systemState. The refresh below then sends it.
                    if (initialValues[ValueName.EqualizerControl].IsQueued)
                    {
                        logger.Info("-- EqualizerControl");
                        initialValues[ValueName.EqualizerControl].DequeuedValue();
                        systemState.EqualizerControl = initialValues[ValueName.EqualizerControl]
                            .GetValue<EqualizerControl>();
                    }

                    // This runs whether or not a queued value existed, so the device always
                    // receives the current control setting.
                    RefreshEqualizerControl();
                    stopwatch.Stop();

                    logger.Info($"Controller initialization - done ({stopwatch.ElapsedMilliseconds}ms)");
                    communicationLogger.Info($"Controller initialization - done ({stopwatch.ElapsedMilliseconds}ms)");
                }
                catch (Exception e)
                {
                    // An exception stops the remaining queries and skips the done log. The values
                    // stored before the failure are kept.
                    logger.Error(e, "Could not initialize");
                }
            }
        }

        [ExcludeFromCodeCoverage]
        private void OnProtocolOnGamingEventReceived(object sender, GamingEventReceivedEventArgs gamingEventReceivedEventArgs)
        {
            // Gaming events are only traced here. This class takes no action on them.
            logger.Debug(gamingEventReceivedEventArgs.GamingEvent);
        }

        private void OnUsbHidDeviceRemoved(UsbHidDeviceInfo info)
        {
            // Passes straight to RemoveDevice, which ignores unknown ids and devices other than
            // the current one.
            RemoveDevice(info);
        }

        private void OnUsbHidDeviceAdded(UsbHidDeviceInfo usbHidDeviceInfo)
        {
            // Passes straight to HandleDevices.
            HandleDevices(usbHidDeviceInfo);
        }
        
        /// <summary>
        /// Looks for compatible devices and initializes a matching device if not done already
        /// </summary>
        /// <param name="usbHidDeviceInfo">A connected device (can be null)</param>
        private void HandleDevices(UsbHidDeviceInfo usbHidDeviceInfo = null)
        {
            // With a device already attached, a new device with known ids means there may now be
            // two. ShowMultipleDongleWarning counts them again before warning. The method returns
            // either way, so the new device is not attached.
            if (hidDevice != null)
            {
                if (knownVids.Contains(usbHidDeviceInfo.VendorId) &&
                    knownPids.Contains(usbHidDeviceInfo.ProductId))
                {
                    logger.Info("A device is already connected");
                    ShowMultipleDongleWarning();
                }

                return;
            }

            // With no device attached, a null or unknown device is ignored.
            if (usbHidDeviceInfo != null &&
                knownVids.Contains(usbHidDeviceInfo.VendorId) &&
                knownPids.Contains(usbHidDeviceInfo.ProductId))
            {
                logger.Info(
                    $"Single device added (0x{usbHidDeviceInfo.VendorId:X4}/0x{usbHidDeviceInfo.ProductId:X4})");
                InitializeDevice(usbHidDeviceInfo);
                // Attaching can happen while another matching device is present, so the count is
                // checked right after attaching, and the warning timer is started or stopped to
                // match.
                ShowMultipleDongleWarning();
            }
        }

        /// <summary>
        /// Scans for compatible devices and assigns it if find it
        /// </summary>
        private void ScanForDevices()
        {
            // Takes the scanner's attached devices whose ids match. The branches handle zero, one,
            // or more than one.
            var devices = scanner.AttachedHidDevices.Where(x =>
                knownVids.Contains(x.VendorId) && knownPids.Contains(x.ProductId)).ToList();

            var count = devices.Count();

            if (count == 0)
            {
                logger.Info($"No devices found");
                // With no matching device the dongle is marked not present. No warning timer is
                // started.
                systemState.SetDonglePresence(DonglePresence.NotPresent);
            }
            else if (count == 1)
            {
                // There is exactly one item in the list at this point, so SingleOrDefault returns
                // it.
                var foundDevice = devices.SingleOrDefault(x =>
                    knownVids.Contains(x.VendorId) && knownPids.Contains(x.ProductId));
                logger.Info(
                    $"Single device found (0x{foundDevice.VendorId:X4}/0x{foundDevice.ProductId:X4})");
                if (foundDevice != null)
                {
                    InitializeDevice(foundDevice);
                }
            }
            else // count > 1
            {
                // For example, with two dongles attached the warning is shown, the 30-second timer
                // is armed, and the first device in scanner order is attached.
                logger.Info("Multiple devices found");
                ShowMultipleDongleWarning();
                var foundDevice = devices.FirstOrDefault(x =>
                    knownVids.Contains(x.VendorId) && knownPids.Contains(x.ProductId));

                if (foundDevice != null)
                {
                    InitializeDevice(foundDevice);
                }
            }
        }

        /// <summary>
        /// Counts matching devices in the scanner's current list. The timer uses it to decide
        /// whether the warning is still needed.
        /// </summary>
        private bool MultipleDevicesExist()
        {
            return scanner.AttachedHidDevices.Where(x =>
                       knownVids.Contains(x.VendorId) && knownPids.Contains(x.ProductId)).ToList()
                       .Count() > 1;
        }

        /// <summary>
        /// The lock makes the count check and the creation or disposal of the timer a single step.
        /// A timer callback and a device event cannot both create a timer. While two or more
        /// matching devices are attached, the warning is shown on every call, but only one timer
        /// exists at a time.
        /// </summary>
        private void ShowMultipleDongleWarning()
        {
            try
            {
                lock (multipleDongleWarningLock)
                {
                    if (MultipleDevicesExist())
                    {
                        RpcServerController?.ShowMultipleDongleWarning();
                        if (!disposing && timer == null)
                        {
                            timer = new Timer(new TimerCallback(OnMultipleDongleWarningTimer), null, TIME_INTERVAL_IN_MILLISECONDS, Timeout.Infinite);
                        }
                    }
                    else
                    {
                        // Once the count drops to one or zero, the timer is disposed and cleared.
                        // For example, unplugging the second dongle stops the warning at the next
                        // tick.
                        if (!disposing)
                        {
                            timer?.Dispose();
                            timer = null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// Runs the warning check first, which may clear the timer. The null-conditional Change
        /// below then leaves it unarmed, so the warning repeats every 30 seconds only while extra
        /// devices remain.
        /// </summary>
        private void OnMultipleDongleWarningTimer(object state)
        {
            try
            {
                ShowMultipleDongleWarning();
                lock (multipleDongleWarningLock)
                {
                    if (!disposing)
                    {
                        timer?.Change(TIME_INTERVAL_IN_MILLISECONDS, Timeout.Infinite);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        private void OnHeadsetPresenceChanged(object sender, HeadsetPresenceChangedEventArgs e)
        {
            // Presence events that arrive before any device was created are ignored.
            if (gamingDevice == null)
            {
                return;
            }

            // Only Connected and NotConnected are acted on. Any other presence value is ignored.
            if (e.Pressence == HeadsetPresence.Connected)
            {
                gamingDevice.OnConnectedOn();
            }
            else if (e.Pressence == HeadsetPresence.NotConnected)
            {
                gamingDevice.OnDisconnectedOff();
            }
        }

        /// <summary>
        /// Initializes a device that matches the supplied info and creates a new GamingDevice.
        /// </summary>
        private void InitializeDevice(UsbHidDeviceInfo usbHidDeviceInfo)
        {
            // Refuses a second device while one is attached, which keeps the single-device rule
            // for every caller.
            if (hidDevice != null)
            {
                return;
            }

            try
            {
                // The device object is created from the vendor id, product id and serial number.
                // The controllers receive it before the HID wrapper is opened and handed to the
                // protocol. The device is told it is connected only after both steps.
                gamingDevice = deviceFactory.CreateDevice(
                    usbHidDeviceInfo.VendorId,
                    usbHidDeviceInfo.ProductId,
                    usbHidDeviceInfo.SerialNumber);
                logger.Info($"Device initialized ({gamingDevice.Name} - {gamingDevice.Description})");

                SetGamingDevice(gamingDevice);
                SetHidDevice(usbHidDeviceInfo);

                gamingDevice.OnConnectedOn();
            }
            catch (Exception e)
            {
                // Any failure while creating or attaching is logged, and the dongle is marked not
                // present.
                systemState.SetDonglePresence(DonglePresence.NotPresent);
                logger.Error(e);
            }
        }

        /// <summary>
        /// Removes device if matching current device and switches to another compatible device (if exists).
        /// </summary>
        private void RemoveDevice(UsbHidDeviceInfo usbHidDeviceInfo)
        {
            try
            {
                // Devices with unknown ids are ignored, and so is a null info.
                if (usbHidDeviceInfo == null ||
                    !knownVids.Contains(usbHidDeviceInfo.VendorId) ||
                    !knownPids.Contains(usbHidDeviceInfo.ProductId))
                {
                    return;
                }

                // With nothing attached, a removal of a known device still tries to attach another
                // matching device, if one is listed.
                if (hidDevice == null)
                {
                    SwitchToNextDevice();
                }
                else if (usbHidDeviceInfo.SerialNumber == hidDevice.SerialNumber)
                {
                    // Clears every stored initial value, so values read from the removed device do
                    // not carry over to the next one.
                    systemState.InitialValues.ClearAll();
                    
                    RemoveHidDevice();
                    RemoveGamingDevice();
                    // The gamingDevice field still holds the removed device here, so it receives
                    // the disconnect call after the controllers have dropped it.
                    gamingDevice.OnDisconnectedOff();

                    SwitchToNextDevice();
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// Initializes another device of matching type (if exists).
        /// </summary>
        private void SwitchToNextDevice()
        {
            // Picks the first device with matching ids in the scanner's list and attaches it
            // through InitializeDevice. Nothing happens when no match is listed.
            var devices = scanner.AttachedHidDevices.Where(x =>
                knownVids.Contains(x.VendorId) && knownPids.Contains(x.ProductId));

            var foundDevice = devices.FirstOrDefault(x =>
                knownVids.Contains(x.VendorId) && knownPids.Contains(x.ProductId));

            if (foundDevice != null)
            {
                InitializeDevice(foundDevice);
            }
        }

        private void SetGamingDevice(IGamingDevice device)
        {
            // The state flag is raised first. Then every pipe controller receives the device, then
            // the remote-call controllers.
            systemState.SetHasGamingDevice(true);

            if (serverCollection?.Count > 0)
            {
                foreach (var server in serverCollection.Values)
                {
                    server.Controller?.SetDevice(device);
                }
            }

            RpcServerController?.SetDevice(device);
        }

        private void RemoveGamingDevice()
        {
            // Mirrors SetGamingDevice in the same order: the flag, every pipe controller, then the
            // remote-call controllers.
            systemState.SetHasGamingDevice(false);

            if (serverCollection?.Count > 0)
            {
                foreach (var server in serverCollection.Values)
                {
                    server.Controller?.RemoveDevice();
                }
            }

            RpcServerController?.RemoveDevice();
        }

        private void SetHidDevice(UsbHidDeviceInfo device)
        {
            // The flag is raised before the wrapper is created and handed to the protocol.
            systemState.SetHasHidDevice(true);
            // The HID wrapper is owned here and disposed on removal or in Dispose.
            hidDevice = new GamingUsbHidDevice(device);
            protocol.SetHidDevice(hidDevice);
        }

        private void RemoveHidDevice()
        {
            // The order matters. The wrapper is disposed and cleared before the protocol is told
            // to drop it, and clearing hidDevice is what lets InitializeDevice accept the next
            // device.
            systemState.SetHasHidDevice(false);
            hidDevice?.Dispose();
            hidDevice = null;
            protocol.RemoveHidDevice();
        }

        public void Dispose()
        {
            try
            {
                // A second Dispose call returns at once. The flag is set before the timer goes, so
                // ShowMultipleDongleWarning and OnMultipleDongleWarningTimer stop creating or re-arming it.
                if (disposing)
                {
                    return;
                }
                disposing = true;

                // The warning timer is disposed before anything else is released, so no late
                // callback starts while the remaining parts are being disposed.
                timer?.Dispose();
                timer = null;

                SystemEvents.SessionEnded -= OnSessionEnded;
                if (protocol != null)
                {
                    protocol.GamingEventReceived -= OnProtocolOnGamingEventReceived;
                }

                if (scanner != null)
                {
                    scanner.UsbHidDeviceAdded -= OnUsbHidDeviceAdded;
                    scanner.UsbHidDeviceRemoved -= OnUsbHidDeviceRemoved;
                }

                // HeadsetPresenceChanged, Reconnect and the power handler are not detached here.
                systemState.InitializationDone -= OnInitializationDone;
                if (eqServer != null)
                {
                    eqServer.ConnectionChanged -= EqServerOnConnectionChanged;
                }

                // The resources are released in this order: the HID wrapper, the protocol, the
                // pipe servers, the remote-call server, then the scanner. An exception stops the
                // rest of the sequence and is only logged.
                hidDevice?.Dispose();
                protocol?.Dispose();
                serverCollection?.Dispose();
                RpcServerController?.Dispose();
                scanner?.Dispose();
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
    }
}
