/*
 * Tracks a headset's battery status, presence and firmware versions, and exposes them as RPC
 * methods that return CommandResult and as plain methods that return int codes, strings or
 * FwVersion. The constructor registers with the Wrapper singleton and subscribes to system-state
 * and protocol events. A battery event from the protocol is turned into a percentage through the
 * attached device, cached in _internalBatteryStatus and pushed to SystemState. It is then sent on
 * as notices on background tasks, both through the wrapper and through RaiseEventDelegate. Getters
 * answer from a cache first and send a protocol command only on a miss; version results are stored
 * in SystemState.InitialValues. SetDevice must be called before the device-dependent getters can
 * succeed, and Dispose removes the constructor's four subscriptions.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Gaming.API.Shared;
using Gaming.Controllers.Shared;
using Gaming.Controllers.Utils;
using Gaming.Device.Devices;
using Gaming.IPC.Constants;
using Gaming.IPC.Message;
using Gaming.IPC.RpcServer;
using Gaming.IPC.Shared;
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol;
using Gaming.Protocol.HeadsetProtocol.Commands;

namespace Gaming.Controllers.HeadsetStateController
{
    public class HeadsetStateController : IRpcServerController, IPipeServerController
        ,IConnectionChanged, IDisposable, IGamingCommunication, IHeadsetStateCli
    {
        /// <summary>
        /// Every message from this class goes to the logger named "Battery", including firmware and
        /// presence errors, so filtering by that name shows all of them.
        /// </summary>
        private static NLog.Logger logger = NLog.LogManager.GetLogger("Battery");
        
        /// <summary>
        /// Set by the host. Each notice below invokes it from a thread-pool task rather than on the
        /// thread that raised the source event, and a null value simply skips this channel.
        /// </summary>
        public Action<String, Gaming.IPC.Message.MessageDatas> RaiseEventDelegate { get; set; }

        public IGamingProtocol Protocol { get; private set; }
        public IGamingDevice Device { get; private set; }
        public ISystemState SystemState { get; private set; }

        /// <summary>
        /// Becomes true only when OnInitializationDone finds a stored battery value. Either
        /// presence handler sets it back to false, and nothing else in this class sets it true
        /// again.
        /// </summary>
        public bool Initialized { get; private set; }

        public string Name { get; }

        /// <summary>
        /// Read once in the constructor and possibly null; every use goes through ?. so that
        /// notices then travel only through RaiseEventDelegate.
        /// </summary>
        private readonly Wrapper wrapper; // singleton

        public HeadsetStateController(string name, IGamingProtocol protocol, ISystemState systemState)
        {

            // Any exception here is logged and swallowed, so the object is still built, but the
            // steps after the failing one, such as the later event subscriptions, are not made.
            try
            {
                Name = name;
                Protocol = protocol;
                SystemState = systemState;

                wrapper = Wrapper.getInstance();
                if (wrapper != null)
                {
                    wrapper.SetHeadsetState(this);
                }

                // The field initializer of _internalBatteryStatus runs before this constructor
                // body, so the handlers subscribed here never find the cache null on first use.
                SystemState.DonglePresenceChanged += OnDonglePresenceChanged;
                SystemState.HeadsetPresenceChanged += OnHeadsetPresenceChanged;
                Protocol.GamingEventReceived += OnProtocolOnGamingEventReceived;
                systemState.InitializationDone += OnInitializationDone;
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController ctor exception: {exception.Message}.");
            }
        }

        /// <summary>
        /// The controller works as soon as the constructor's subscriptions are in place, so Start
        /// and Stop do nothing; only Dispose detaches it.
        /// </summary>
        public void Start()
        {
        }

        public void Stop()
        {
        }

        private void OnInitializationDone(object sender, EventArgs eventArgs)
        {
            try
            {
                // A battery value seeded during system initialization, if present, primes the
                // cache so the first getter call needs no device command.
                var headsetBatteryInfo = SystemState.InitialValues[ValueName.HeadsetBatteryState];
                if (headsetBatteryInfo.IsSet)
                {
                    // The conversion needs Device; if none is attached yet, the helper returns an
                    // Error status with level 0, and that is what gets cached here.
                    var batteryStatus = GetHeadsetBatteryStatusFromHeadsetBatteryInfo(headsetBatteryInfo.GetValue<HeadsetBatteryInfo>());
                    _internalBatteryStatus.SetValue(batteryStatus);
                    Initialized = true;
                }
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController.OnInitializationDone exception: {exception.Message}.");
            }
        }

        private void OnProtocolOnGamingEventReceived(object sender, GamingEventReceivedEventArgs gamingEventReceivedEventArgs)
        {
            try
            {
                // Only battery events are handled. Every other event type, and any battery event
                // whose Data is not a HeadsetBatteryInfo, is ignored.
                if (gamingEventReceivedEventArgs.GamingEvent.EventType == GamingEventType.Battery)
                {
                    if (gamingEventReceivedEventArgs.GamingEvent.Data is HeadsetBatteryInfo battery)
                    {
                        var batteryStatus = GetHeadsetBatteryStatusFromHeadsetBatteryInfo(battery);
                        
                        // Both flags are computed from the old cached value before SetValue below
                        // overwrites it; computed afterwards they would always be false. An empty
                        // cache counts as a change, so the first report always raises a change
                        // notice. For example, cached level 40 and new level 38 with the same
                        // status gives levelchanged true and statuschanged false.
                        var levelchanged = !_internalBatteryStatus.IsSet || _internalBatteryStatus.Value.Level != batteryStatus.Level;
                        var statuschanged = !_internalBatteryStatus.IsSet || _internalBatteryStatus.Value.BatteryStatus != batteryStatus.BatteryStatus;
                        
                        // SystemState receives only the status enum; the percentage lives in the
                        // cache alone.
                        SystemState.SetBatteryStatus(batteryStatus.BatteryStatus);
                        _internalBatteryStatus.SetValue(batteryStatus);

                        // The low notice is raised on every Low report, not only on the switch
                        // into Low, so repeated Low reports produce repeated notices.
                        if (batteryStatus.BatteryStatus == BatteryStatus.Low)
                        {
                            // fire lowbatt event async
                            System.Threading.Tasks.Task.Run(() =>
                            {
                                // wrapper can be null when the singleton was not available at
                                // construction. In that case no notice goes through it.
                                wrapper?.RaiseEvent("HeadsetBatteryLow", batteryStatus.ToString());
                                // The low task and the change task are started separately, so
                                // listeners may receive the two notices in either order.
                                RaiseEventDelegate?.Invoke(HeadsetStateEvents.HeadsetBatteryLow, new MessageDatas { batteryStatus });
                            }).ContinueWith(
                                o =>
                                {
                                    // OnlyOnFaulted runs this continuation only when the task
                                    // threw. Task.Exception is then an AggregateException, so its
                                    // inner exception carries the message that was actually
                                    // thrown.
                                    if (o.Exception != null)
                                    {
                                        logger.Error(o.Exception.InnerException != null
                                            ? $"HeadsetStateController.OnProtocolOnGamingEventReceived lowbat task exception: {o.Exception.InnerException.Message}."
                                            : $"HeadsetStateController.OnProtocolOnGamingEventReceived lowbat task exception: {o.Exception.Message}.");
                                    }
                                }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
                        }

                        // A level change alone, for example 41 to 40 with the same status, is
                        // enough to fire the change notice carrying the whole new status.
                        if (levelchanged || statuschanged)
                        {
                            // fire battery changed event async
                            System.Threading.Tasks.Task.Run(() =>
                            {
                                wrapper?.RaiseEvent("HeadsetBatteryStateChanged", batteryStatus.ToString());
                                RaiseEventDelegate?.Invoke(HeadsetStateEvents.BatteryStateChanged, new MessageDatas { batteryStatus });
                            }).ContinueWith(
                                o =>
                                {
                                    if (o.Exception != null)
                                    {
                                        logger.Error(o.Exception.InnerException != null
                                            ? $"HeadsetStateController.OnProtocolOnGamingEventReceived level task exception: {o.Exception.InnerException.Message}."
                                            : $"HeadsetStateController.OnProtocolOnGamingEventReceived level task exception: {o.Exception.Message}.");
                                    }
                                }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController.OnProtocolOnGamingEventReceived exception: {exception.Message}.");
            }
        }

        private void OnHeadsetPresenceChanged(object sender, HeadsetPresenceChangedEventArgs eventArgs)
        {
            try
            {
                // Only the flag is cleared; the cached battery status is kept, so getters can
                // still return the last value after a presence change.
                Initialized = false;
                // fire event async
                System.Threading.Tasks.Task.Run(() =>
                {
                    // The presence value goes to the wrapper as its string form and to
                    // RaiseEventDelegate as the raw value inside MessageDatas.
                    wrapper?.RaiseEvent("HeadsetPresenceChanged", eventArgs.Pressence.ToString());
                    RaiseEventDelegate?.Invoke(HeadsetStateEvents.HeadsetPresenceChanged, new MessageDatas { eventArgs.Pressence });
                }).ContinueWith(
                    o =>
                    {
                        if (o.Exception != null)
                        {
                            logger.Error(o.Exception.InnerException != null
                                ? $"HeadsetStateController.OnHeadsetPressenceChanged task exception: {o.Exception.InnerException.Message}."
                                : $"HeadsetStateController.OnHeadsetPressenceChanged task exception: {o.Exception.Message}.");
                        }
                    }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController.OnHeadsetPressenceChanged exception: {exception.Message}.");
            }
        }

        private void OnDonglePresenceChanged(object sender, DonglePresenceChangedEventArgs eventArgs)
        {
            try
            {
                // This follows the headset presence handler: the flag is cleared synchronously,
                // then the notice is sent on a background task whose faults are only logged.
                Initialized = false;
                // fire event async
                System.Threading.Tasks.Task.Run(() =>
                {
                    wrapper?.RaiseEvent("DonglePresenceChanged", eventArgs.Pressence.ToString());
                    RaiseEventDelegate?.Invoke(HeadsetStateEvents.DonglePresenceChanged, new MessageDatas { eventArgs.Pressence });
                }).ContinueWith(
                    o =>
                    {
                        if (o.Exception != null)
                        {
                            logger.Error(o.Exception.InnerException != null
                                ? $"HeadsetStateController.OnDonglePresenceChanged task exception: {o.Exception.InnerException.Message}."
                                : $"HeadsetStateController.OnDonglePresenceChanged task exception: {o.Exception.Message}.");
                        }
                    }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController.OnDonglePresenceChanged exception: {exception.Message}.");
            }
        }
        
        #region initialization
        /// <summary>
        /// Device gates most getters: while it is null they answer DeviceNotConnected, and the
        /// battery conversion cannot compute a level.
        /// </summary>
        public void SetDevice(IGamingDevice device)
        {
            Device = device;
        }

        /// <summary>
        /// Cached battery and version values stay in place, but the getters that check Device stop
        /// reaching them until a device is set again.
        /// </summary>
        public void RemoveDevice()
        {
            Device = null;
        }
        #endregion
        
        #region Server Controller Methods
        [ServerControllerMethodAttribute("GetDeviceDescription")]
        public CommandResult GetDeviceDescription()
        {
            try
            {
                logger.Info("HeadsetControlRpcController.GetDeviceDescription SCM called.");
                // The order of the checks decides the error: without a device the answer is
                // DeviceNotConnected even if the headset is also absent. Only NotPresent blocks;
                // Unknown or any other presence value goes on.
                if (Device == null)
                {
                    return CommandResult.CreateError(SendError.DeviceNotConnected);
                }
                if (SystemState.HeadsetPresence == HeadsetPresence.NotPresent)
                {
                    return CommandResult.CreateError(SendError.HeadsetNotPresent);
                }
                return CommandResult.CreateSuccess(Device.AFX10.DeviceDescription);
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController.GetDeviceDescription exception: {exception.Message}.");
                return CommandResult.CreateError(SendError.InternalError);
            }
        }
      
        /// <summary>
        /// Exposed under the attribute name "GetBatteryState", which differs from the method name.
        /// </summary>
        [ServerControllerMethodAttribute("GetBatteryState")]
        public CommandResult GetHeadsetBatteryStatus()
        {
            try
            {
                if (Device == null)
                {
                    return CommandResult.CreateError(SendError.DeviceNotConnected);
                }
                if (SystemState.HeadsetPresence == HeadsetPresence.NotPresent)
                {
                    return CommandResult.CreateError(SendError.HeadsetNotPresent);
                }
                // A null cache is replaced by an empty one so that IsSet can be read below.
                if (_internalBatteryStatus == null)
                {
                    _internalBatteryStatus = new InternalValue<HeadsetBatteryStatus>();
                }
                // A set cache is returned without contacting the device; it is refreshed only by
                // battery events, initialization or a miss here.
                if (_internalBatteryStatus.IsSet)
                {
                    return CommandResult.CreateSuccess(_internalBatteryStatus.Value);
                }
                // On a miss the battery is queried once through the protocol. SystemState and the
                // cache are then both updated, so later calls hit the cache.
                var headsetBatteryInfo = 
                    SendHelper.Send<HeadsetBatteryInfo>(new GetHeadsetBatteryInfoCommand(), Protocol).Data as HeadsetBatteryInfo;
                var status = GetHeadsetBatteryStatusFromHeadsetBatteryInfo(headsetBatteryInfo);
                SystemState.SetBatteryStatus(headsetBatteryInfo.BatteryStatus);
                _internalBatteryStatus.SetValue(status);
                return CommandResult.CreateSuccess(status);
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController.GetHeadsetBatteryStatus SCM exception: {exception.Message}.");
                return CommandResult.CreateError(SendError.InternalError);
            }
        }
        #endregion
        
        #region API
        /// <summary>
        /// Both out parameters get defaults first so that every early return leaves them assigned;
        /// the int result is a SendError value cast to int.
        /// </summary>
        public int GetHeadsetBatteryStatusString2(out BatteryStatus batteryStatus, out int level)
        {
            try
            {
                batteryStatus = BatteryStatus.Unknown;
                level = 0;
                if (Device == null)
                {
                    return (int)SendError.DeviceNotConnected;
                }
                if (SystemState.HeadsetPresence == HeadsetPresence.NotPresent)
                {
                    return (int)SendError.HeadsetNotPresent;
                }
                if (_internalBatteryStatus == null)
                {
                    _internalBatteryStatus = new InternalValue<HeadsetBatteryStatus>();
                }
                if (_internalBatteryStatus.IsSet)
                {
                    batteryStatus = _internalBatteryStatus.Value.BatteryStatus;
                    level = _internalBatteryStatus.Value.Level;
                    return (int)SendError.Success;
                }
                var headsetBatteryInfo = 
                    SendHelper.Send<HeadsetBatteryInfo>(new GetHeadsetBatteryInfoCommand(), Protocol).Data as HeadsetBatteryInfo;
                var status = GetHeadsetBatteryStatusFromHeadsetBatteryInfo(headsetBatteryInfo);
                // When the reply carries no HeadsetBatteryInfo, the method still returns Success
                // with Unknown and level 0, and nothing is cached, so the next call sends the
                // command again.
                if (headsetBatteryInfo != null)
                {
                    SystemState.SetBatteryStatus(headsetBatteryInfo.BatteryStatus);
                    _internalBatteryStatus.SetValue(status);
                    batteryStatus = headsetBatteryInfo.BatteryStatus;
                    level = status.Level;
                }
                return (int)SendError.Success;
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController.GetHeadsetBatteryStatusString2 exception: {exception.Message}.");
                level = 0;
                batteryStatus = BatteryStatus.Unknown;
                return (int)SendError.InternalError;
            }
        }
        
        /// <summary>
        /// The gate failures come back as SendError names in the same string channel as battery
        /// text, so callers must tell the two apart by value.
        /// </summary>
        public string GetHeadsetBatteryStatusString()
        {
            try
            {
                if (Device == null)
                {
                    return SendError.DeviceNotConnected.ToString();
                }
                if (SystemState.HeadsetPresence == HeadsetPresence.NotPresent)
                {
                    return SendError.HeadsetNotPresent.ToString();
                }
                if (_internalBatteryStatus == null)
                {
                    _internalBatteryStatus = new InternalValue<HeadsetBatteryStatus>();
                }
                if (_internalBatteryStatus.IsSet)
                {
                    return _internalBatteryStatus.Value.ToString();
                }
                var headsetBatteryInfo =
                    SendHelper.Send<HeadsetBatteryInfo>(new GetHeadsetBatteryInfoCommand(), Protocol).Data as HeadsetBatteryInfo;
                var status = GetHeadsetBatteryStatusFromHeadsetBatteryInfo(headsetBatteryInfo);
                if (headsetBatteryInfo != null)
                {
                    SystemState.SetBatteryStatus(headsetBatteryInfo.BatteryStatus);
                    _internalBatteryStatus.SetValue(status);
                    return headsetBatteryInfo.BatteryStatus.ToString();
                }
                // Reached when the reply carried no HeadsetBatteryInfo; nothing is cached, so the
                // next call queries again.
                return BatteryStatus.Error.ToString();
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController.GetHeadsetBatteryStatusString exception: {exception.Message}.");
                return BatteryStatus.Error.ToString();
            }
        }

        /// <summary>
        /// Used by the event handler, by initialization and by all three battery getters. The
        /// voltage arrives in millivolts and is turned into volts for the device's percent
        /// calculation: 3850 mV becomes 3.85.
        /// </summary>
        private HeadsetBatteryStatus GetHeadsetBatteryStatusFromHeadsetBatteryInfo(HeadsetBatteryInfo headsetBatteryInfo)
        {
            try
            {
                var voltage = (double)headsetBatteryInfo.Voltage/1000;
                // The device's result is cast to byte before it is stored as Level, together with
                // the status the headset reported.
                var level = (byte)Device.CalculateRemainingBatteryInPercent(voltage, headsetBatteryInfo.BatteryStatus);
                var status = new HeadsetBatteryStatus
                {
                    BatteryStatus = headsetBatteryInfo.BatteryStatus,
                    Level = level,
                };
                logger.Info($"Status:{headsetBatteryInfo.BatteryStatus}, voltage {headsetBatteryInfo.Voltage}mV, level {level}%");
                return status;
            }
            catch (Exception exception)
            {
                // Any failure, such as no Device attached or a null info, yields Error with level
                // 0 instead of throwing, so callers always receive a status object.
                logger.Error($"HeadsetStateController.GetHeadsetBatteryStatusFromHeadsetBatteryInfo exception: {exception.Message}.");
                return new HeadsetBatteryStatus
                {
                    BatteryStatus = BatteryStatus.Error,
                    Level = 0,
                };
            }
        }
        #endregion
        
        #region Server Controller Methods
        [ServerControllerMethodAttribute("GetHeadsetFwVersion")]
        public CommandResult GetHeadsetFwVersion()
        {
            try
            {
                if (Device == null)
                {
                    return CommandResult.CreateError(SendError.DeviceNotConnected);
                }
                if (SystemState.HeadsetPresence == HeadsetPresence.NotPresent)
                {
                    return CommandResult.CreateError(SendError.HeadsetNotPresent);
                }
                // Firmware versions are shared through SystemState.InitialValues; once any caller
                // has stored one, it is returned without a device command.
                var fwVersionState = SystemState.InitialValues[ValueName.HeadsetFwVersion];
                if (fwVersionState.IsSet)
                {
                    return CommandResult.CreateSuccess(fwVersionState.GetValue());
                }
                var res = SendHelper.Send<FwVersion>(new GetHeadsetFwVersionCommand(), Protocol);
                var version = (FwVersion)res.Data;
                // The raw command result is returned to the client after its payload has been
                // cached; a failed send has no version to keep, so the next call asks again.
                if (!res.ProtocolResult.HasError)
                {
                    SystemState.InitialValues[ValueName.HeadsetFwVersion].SetValue(version);
                }
                return res;
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController.GetHeadsetFwVersion SCM exception: {exception.Message}.");
                return CommandResult.CreateError(SendError.InternalError);
            }
        }
        
        /// <summary>
        /// Gate and protocol failures return null with res set, but an exception returns
        /// FwVersion(0,0,0) with InternalError, so callers should test res rather than the returned
        /// object.
        /// </summary>
        public FwVersion GetHeadsetFwVersionString(out int res)
        {
            try
            {
                res = (int)SendError.Success;
                if (Device == null)
                {
                    res = (int)SendError.DeviceNotConnected;
                    return null;
                }
                if (SystemState.HeadsetPresence == HeadsetPresence.NotPresent)
                {
                    res = (int)SendError.HeadsetNotPresent;
                    return null;
                }
                var fwVersionState = SystemState.InitialValues[ValueName.HeadsetFwVersion];
                if (fwVersionState.IsSet)
                {
                    res = (int)SendError.Success;
                    return (FwVersion)fwVersionState.GetValue();
                }
                var result = SendHelper.Send<FwVersion>(new GetHeadsetFwVersionCommand(), Protocol);
                if (result.ProtocolResult.HasError)
                {
                    // The protocol's own error code is passed through as res, so res can hold
                    // codes other than the gate codes above.
                    res = (int)result.ProtocolResult.Error;
                    return null;
                }
                var version = (FwVersion)result.Data;
                SystemState.InitialValues[ValueName.HeadsetFwVersion].SetValue(version);
                res = (int)SendError.Success;
                return version;
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController.GetHeadsetFwVersionString exception: {exception.Message}.");
                res = (int)SendError.InternalError;
                return new FwVersion(0,0,0);
            }
        }
        #endregion

        #region Server Controller Methods
        /// <summary>
        /// Unlike the headset and LED versions, this has no Device or headset-presence check, so
        /// the dongle query runs whenever it is asked; it is sent with SendCheck.BulkResponse.
        /// </summary>
        [ServerControllerMethodAttribute("GetDongleFwVersion")]
        public CommandResult GetDongleFwVersion()
        {
            try
            {
                var fwVersionState = SystemState.InitialValues[ValueName.DongleFwVersion];
                if (fwVersionState.IsSet)
                {
                    return CommandResult.CreateSuccess(fwVersionState.GetValue());
                }
                var res = SendHelper.Send<FwVersion>(new GetDongleFwVersionCommand(), Protocol, SendCheck.BulkResponse);
                var version = (FwVersion)res.Data;
                // A failed send has no version to keep, so the next call asks again.
                if (!res.ProtocolResult.HasError)
                {
                    SystemState.InitialValues[ValueName.DongleFwVersion].SetValue(version);
                }
                return res;
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController.GetDongleFwVersion SCM exception: {exception.Message}.");
                return CommandResult.CreateError(SendError.InternalError);
            }
        }
        
        /// <summary>
        /// The same cache-then-query rules as GetHeadsetFwVersionString, without the device and
        /// presence gates, and using the DongleFwVersion slot.
        /// </summary>
        public FwVersion GetDongleFwVersionString(out int res)
        {
            try
            {
                res = (int)SendError.Success;
                var fwVersionState = SystemState.InitialValues[ValueName.DongleFwVersion];
                if (fwVersionState.IsSet)
                {
                    res = (int)SendError.Success;
                    return (FwVersion)fwVersionState.GetValue();
                }
                var result = SendHelper.Send<FwVersion>(new GetDongleFwVersionCommand(), Protocol, SendCheck.BulkResponse);
                if (result.ProtocolResult.HasError)
                {
                    res = (int)result.ProtocolResult.Error;
                    return null;
                }
                var version = (FwVersion)result.Data;
                SystemState.InitialValues[ValueName.DongleFwVersion].SetValue(version);
                res = (int)SendError.Success;
                return version;
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController.GetDongleFwVersionString exception: {exception.Message}.");
                res = (int)SendError.InternalError;
                return  new FwVersion(0,0,0);
            }
        }
        #endregion

        #region Server Controller Methods
        /// <summary>
        /// The API version comes from ApiInformation rather than the device, so no device or
        /// presence check applies.
        /// </summary>
        [ExcludeFromCodeCoverage]
        [ServerControllerMethodAttribute("GetApiVersion")]
        public CommandResult GetApiVersion()
        {
            try
            {
                var fwVersionState = SystemState.InitialValues[ValueName.ApiVersion];
                if (fwVersionState.IsSet)
                {
                    return CommandResult.CreateSuccess(fwVersionState.GetValue());
                }
                var version = ApiInformation.GetApiVersion();
                // Once stored, every later call, including GetApiVersionString, returns this
                // cached value.
                SystemState.InitialValues[ValueName.ApiVersion].SetValue(version);
                return CommandResult.CreateSuccess(version);
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController.GetApiVersion SCM exception: {exception.Message}.");
                return CommandResult.CreateError(SendError.InternalError);
            }
        }

        /// <summary>
        /// Shares the ApiVersion slot with GetApiVersion, so whichever method runs first fills it
        /// for the other.
        /// </summary>
        public FwVersion GetApiVersionString(out int res)
        {
            try
            {
                res = (int)SendError.Success;
                var fwVersionState = SystemState.InitialValues[ValueName.ApiVersion];
                if (fwVersionState.IsSet)
                {
                    res = (int)SendError.Success;
                    return (FwVersion)fwVersionState.GetValue();
                }
                var version = ApiInformation.GetApiVersion();
                SystemState.InitialValues[ValueName.ApiVersion].SetValue(version);
                res = (int)SendError.Success;
                return version;
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController.GetApiVersionString exception: {exception.Message}.");
                res = (int)SendError.InternalError;
                return new FwVersion(0, 0, 0);
            }
        }

        #endregion

        #region Server Controller Methods
        /// <summary>
        /// The same cache-then-query flow as GetHeadsetFwVersion, with both gates, for the
        /// LedEngineFwVersion slot.
        /// </summary>
        [ServerControllerMethodAttribute("GetLedEngineFwVersion")]
        public CommandResult GetLedEngineFwVersion()
        {
            try
            {
                if (Device == null)
                {
                    return CommandResult.CreateError(SendError.DeviceNotConnected);
                }
                if (SystemState.HeadsetPresence == HeadsetPresence.NotPresent)
                {
                    return CommandResult.CreateError(SendError.HeadsetNotPresent);
                }
                var fwVersionState = SystemState.InitialValues[ValueName.LedEngineFwVersion];
                if (fwVersionState.IsSet)
                {
                    return CommandResult.CreateSuccess(fwVersionState.GetValue());
                }
                var res = SendHelper.Send<FwVersion>(new GetLedEngineFwVersionCommand(), Protocol);
                var version = (FwVersion)res.Data;
                // A failed send has no version to keep, so the next call asks again.
                if (!res.ProtocolResult.HasError)
                {
                    SystemState.InitialValues[ValueName.LedEngineFwVersion].SetValue(version);
                }
                return res;
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController.GetLedEngineFwVersion SCM exception: {exception.Message}.");
                return CommandResult.CreateError(SendError.InternalError);
            }
        }
        
        /// <summary>
        /// The same result rules as GetHeadsetFwVersionString: null on a gate or protocol error,
        /// and 0.0.0 only after an exception.
        /// </summary>
        public FwVersion GetLedEngineFwVersionString(out int res)
        {
            try
            {
                res = (int)SendError.Success;
                if (Device == null)
                {
                    res = (int)SendError.DeviceNotConnected;
                    return null;
                }
                if (SystemState.HeadsetPresence == HeadsetPresence.NotPresent)
                {
                    res = (int)SendError.HeadsetNotPresent;
                    return null;
                }
                var fwVersionState = SystemState.InitialValues[ValueName.LedEngineFwVersion];
                if (fwVersionState.IsSet)
                {
                    res = (int)SendError.Success;
                    return (FwVersion)fwVersionState.GetValue();
                }
                var result = SendHelper.Send<FwVersion>(new GetLedEngineFwVersionCommand(), Protocol);
                if (result.ProtocolResult.HasError)
                {
                    res = (int)result.ProtocolResult.Error;
                    return null;
                }
                var version = (FwVersion)result.Data;
                SystemState.InitialValues[ValueName.LedEngineFwVersion].SetValue(version);
                res = (int)SendError.Success;
                return version;
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController.GetLedEngineFwVersionString exception: {exception.Message}.");
                res = (int)SendError.InternalError;
                return new FwVersion(0,0,0);
            }
        }
        #endregion

        #region Server Controller Methods
        /// <summary>
        /// Reads SystemState.DonglePresence directly, with no cache and no device command, so it
        /// answers even when no device is attached.
        /// </summary>
        [ServerControllerMethodAttribute("GetDonglePresence")]
        public CommandResult GetDonglePressence()
        {
            try
            {
                return CommandResult.CreateSuccess(SystemState.DonglePresence);
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController.GetDonglePressence exception: {exception.Message}.");
                return CommandResult.CreateError(SendError.InternalError);
            }
        }
        
        /// <summary>
        /// On an exception NotPresent is returned, which callers cannot tell apart from a real
        /// absence.
        /// </summary>
        public DonglePresence GetDonglePressenceString()
        {
            try
            {
                return SystemState.DonglePresence;
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController.GetDonglePressenceString exception: {exception.Message}.");
                return DonglePresence.NotPresent;
            }
        }
        #endregion

        #region Server Controller Methods
        [ServerControllerMethodAttribute("GetHeadsetPresence")]
        public CommandResult GetHeadsetPressence()
        {
            try
            {
                return CommandResult.CreateSuccess(SystemState.HeadsetPresence);
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController.GetHeadsetPressence SCM exception: {exception.Message}.");
                return CommandResult.CreateError(SendError.InternalError);
            }
        }

        /// <summary>
        /// Returns the presence name as text; on an exception the name of Unknown is returned
        /// instead.
        /// </summary>
        public string GetHeadsetPressenceString()
        {
            try
            {
                return SystemState.HeadsetPresence.ToString();
            }
            catch (Exception exception)
            {
                logger.Error($"HeadsetStateController.GetHeadsetPressenceString exception: {exception.Message}.");
                return HeadsetPresence.Unknown.ToString();
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// Removes exactly the four subscriptions made in the constructor. Tasks already started
        /// may still call the wrapper and RaiseEventDelegate afterwards, and Device and the caches
        /// are left untouched.
        /// </summary>
        public void Dispose()
        {
            SystemState.DonglePresenceChanged -= OnDonglePresenceChanged;
            SystemState.HeadsetPresenceChanged -= OnHeadsetPresenceChanged;
            Protocol.GamingEventReceived -= OnProtocolOnGamingEventReceived;
            SystemState.InitializationDone -= OnInitializationDone;
        }
        #endregion

        public event EventHandler<bool> ConnectionChanged;
        
        /// <summary>
        /// The last known battery status. It is written by initialization, by battery events and by
        /// getter misses, and it is read by the three battery getters.
        /// </summary>
        private IInternalValue<HeadsetBatteryStatus> _internalBatteryStatus = new InternalValue<HeadsetBatteryStatus>();
    }
}
