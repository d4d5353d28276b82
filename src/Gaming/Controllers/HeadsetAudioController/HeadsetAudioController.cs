/*
 * Exposes headset audio settings (master volume, chat mix, mic mute, mic gain and sidetone gain)
 * as calls that each build a command and send it through the gaming protocol with SendHelper. Each
 * call returns either a CommandResult or a SendError code. The controller also listens to protocol
 * events: when a mic-state event carries a mute state that differs from the cached one, it raises
 * "MuteChanged" on the shared Wrapper from a background task and then stores the new state. Once
 * system initialization finishes, the cache can be seeded from the system state's initial values.
 * Dispose removes the two subscriptions the constructor adds; until then the protocol and system
 * state keep calling into this object.
 */
#region Using Directives

using System;
using Gaming.API.Shared;
using Gaming.Controllers.Shared;
using Gaming.Device.Devices;
using Gaming.IPC.RpcServer;
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol;
using Gaming.Protocol.HeadsetProtocol.Commands;
using NLog;

#endregion

namespace Gaming.Controllers.HeadsetAudioController
{
    /// <summary>
    /// Acts both as a controller registered with the RPC server side and as the IHeadsetAudioCli
    /// implementation handed to the Wrapper, so the same sends serve both paths.
    /// </summary>
    public class HeadsetAudioController :
                                          IRpcServerController,
                                          IConnectionChanged,
                                          IGamingCommunication,
                                          IHeadsetAudioCli,
                                          IDisposable
    {
        #region --- DB:156959 change way for rpc client instance creation ---

        /// <summary>
        /// Process-wide instance taken from Wrapper.getInstance; every use goes through ?. so a
        /// null instance only suppresses registration and MuteChanged events.
        /// </summary>
        private Wrapper wrapper;

        #endregion

        #region Private Fields

        private static readonly Logger logger = LogManager.GetLogger("HeadsetAudioController");

        /// <summary>
        /// Last known mic state; its Value stays null until the initial value or the first
        /// mic-state event arrives.
        /// </summary>
        private readonly IInternalValue<MicState> internalMicState = new InternalValue<MicState>();

        #endregion

        #region Constructors

        /// <summary>
        /// Every step runs inside one try, so if any step throws, the remaining assignments or
        /// subscriptions are skipped, the error is only logged and the object is still returned.
        /// </summary>
        public HeadsetAudioController(string name, IGamingProtocol protocol, ISystemState systemState)
        {
            try
            {
                Name = name;
                Protocol = protocol;
                SystemState = systemState;

                //DB:156959 change way for rpc client instance creation
                wrapper = Wrapper.getInstance();
                // Hands this controller to the shared wrapper before the event subscriptions below
                // are made.
                wrapper?.SetHeadsetAudio(this);

                // Both handlers are detached again in Dispose.
                Protocol.GamingEventReceived += OnProtocolOnGamingEventReceived;
                systemState.InitializationDone += OnInitializationDone;
            }
            catch (Exception e)
            {
                logger.Error($"HeadsetAudioController ctor exception: {e.Message}.");
            }
        }

        #endregion

        #region Public Properties

        public IGamingProtocol Protocol { get; private set; }

        public IGamingDevice Device { get; private set; }

        public ISystemState SystemState { get; private set; }

        #endregion

        #region Event Handling Methods

        private void OnInitializationDone(object sender, EventArgs eventArgs)
        {
            try
            {
                // Only an initial value marked IsSet seeds the cache and raises
                // InitializationDone; an unset value leaves the cache empty and the event is not
                // raised.
                var initialValue = SystemState.InitialValues[ValueName.MicState];

                if (initialValue.IsSet)
                {
                    internalMicState.SetInitialValue(initialValue);
                    InitializationDone?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                logger.Error($"HeadsetAudioController.OnInitializationDone exception: {e.Message}.");
            }
        }

        private void OnProtocolOnGamingEventReceived(object sender, GamingEventReceivedEventArgs gamingEventReceivedEventArgs)
        {
            try
            {
                if (gamingEventReceivedEventArgs.GamingEvent.EventType == GamingEventType.MicState)
                {
                    if (gamingEventReceivedEventArgs.GamingEvent.Data is MicState state)
                    {
                        // A null cache counts as a change, so the first mic-state event always
                        // raises MuteChanged. Example: cached Muted and incoming Muted raise
                        // nothing, but the state is still stored below.
                        if ((internalMicState.Value == null) || (internalMicState.Value.MuteState != state.MuteState))
                        {
                            MuteChangedEvent(state.MuteState.ToString());
                        }

                        // Stored after the comparison so the next event is compared against this
                        // one; any other fields of MicState are also replaced even when the mute
                        // state is unchanged.
                        internalMicState.SetValue(state);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error($"HeadsetAudioController.OnProtocolOnGamingEventReceived exception: {e.Message}.");
            }
        }

        private void MuteChangedEvent(string muteState)
        {
            // Runs the RPC raise on a thread-pool task, so the protocol event thread does not wait
            // on it; events raised close together may therefore reach the wrapper out of order.
            System.Threading.Tasks.Task.Run(() =>
            {
                wrapper?.RaiseEvent("MuteChanged", muteState);
            }).ContinueWith(o =>
            {
                // Task.Exception is an AggregateException, so its InnerException carries the
                // message of the exception thrown inside the task.
                if (o.Exception != null)
                {
                    if (o.Exception.InnerException != null)
                    {
                        logger.Error($"HeadsetAudioController exception: {o.Exception.InnerException.Message}.");
                    }
                    else
                    {
                        logger.Error($"HeadsetAudioController exception: {o.Exception.Message}.");
                    }
                }
            }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Device is only stored; none of the commands in this class use it, they all go through
        /// Protocol.
        /// </summary>
        public void SetDevice(IGamingDevice device)
        {
            Device = device;
        }

        public void RemoveDevice()
        {
            Device = null;
        }

        public CommandResult GetHeadsetMasterVolume()
        {
            try
            {
                logger.Info("HeadsetAudioController.GetHeadsetMasterVolume SCM called.");
                // The type argument names the type the command's data is read back as, here a
                // single byte.
                return SendHelper.Send<byte>(new GetHeadsetMasterVolumeCommand(), Protocol);
            }
            catch (Exception e)
            {
                logger.Error($"HeadsetAudioController.GetHeadsetMasterVolume SCM exception: {e.Message}.");
                return CommandResult.CreateError(SendError.GeneralError);
            }
        }

        public CommandResult GetHeadsetChatMixLevel()
        {
            try
            {
                logger.Info("HeadsetAudioController.GetHeadsetChatMixLevel SCM called.");
                //DB:248158 fix for ResultHasError p != null && p.Data != null
                var result = SendHelper.Send<RegChatMixStatus>(new GetHeadsetChatMixStatusCommand(), Protocol);
                // Null data is reported as InvalidData; the returned result no longer carries the
                // original protocol error.
                if (result.Data == null)
                {
                    return CommandResult.CreateError(SendError.InvalidData);
                }
                var data = (RegChatMixStatus)result.Data;
                var chatMixLevel = data.ChatMixLevel;
                var inGameMixLevel = data.InGameMixLevel;
                // Each register byte becomes a whole dB value and then a percent, so ChatLevel and
                // InGameLevel replace the raw register data in the same result.
                var dbChatMixLevel = ConvertFromRegToDb(chatMixLevel);
                var dbInGameMixLevel = ConvertFromRegToDb(inGameMixLevel);
                var percentChatMixLevel = ConvertFromDbToPercent(dbChatMixLevel);
                var percentInGameMixLevel = ConvertFromDbToPercent(dbInGameMixLevel);

                // Create the result
                result.Data = new ChatMixLevel
                {
                    ChatLevel = percentChatMixLevel,
                    InGameLevel = percentInGameMixLevel
                };

                // Return the result
                return result;
            }
            catch (Exception e)
            {
                logger.Error($"HeadsetAudioController.GetHeadsetChatMixLevel SCM exception: {e.Message}.");
                return CommandResult.CreateError(SendError.GeneralError);
            }
        }

        /// <summary>
        /// Maps 0..255 to whole dB. For example, 255 gives 0 dB, 128 gives 20·log10(0.502) ≈ −5.99,
        /// rounded to −6, and 1 gives ≈ −48.13, rounded to −48.
        /// </summary>
        private int ConvertFromRegToDb(byte regValue)
        {
            // Zero has no logarithm, so it is pinned to −64 dB. That is the floor which
            // ConvertFromDbToPercent maps to 0%.
            if (regValue == 0)
            {
                return -64;
            }
            // Dividing natural logs by ln 10 yields log10, so this is the amplitude ratio to full
            // scale in dB.
            var db = 20 * (Math.Log(regValue / 255.0) / Math.Log(10));
            return (int)Math.Round(db);
        }

        /// <summary>
        /// Maps −64..0 dB linearly to 0..100%. For example, 0 dB gives 100%, −6 dB gives 58/64·100
        /// = 90.6, rounded to 91, and −48 dB gives 25%. So values from ConvertFromRegToDb give
        /// either 0% or 25..100%, and inputs below −64 dB would come out negative.
        /// </summary>
        private int ConvertFromDbToPercent(double valuedB)
        {
            // Calculate percent
            var valuePercent = valuedB + 64.0;

            // Avoid divide by 0
            if (valuePercent == 0)
            {
                return 0;
            }

            // Calculate the percent
            var percent = (valuePercent / 64.0) * 100.0;
            return (int) Math.Round(percent);
        }

        public CommandResult SetHeadsetMicMute(bool muted)
        {
            try
            {
                logger.Info("HeadsetAudioController.SetHeadsetMicMute SCM called.");
                return SendHelper.Send(new SetHeadsetMicMuteCommand(muted), Protocol);
            }
            catch (Exception e)
            {
                logger.Error($"HeadsetAudioController.SetHeadsetMicMute exception: {e.Message}.");
                return CommandResult.CreateError(SendError.GeneralError);
            }
        }

        /// <summary>
        /// Out-parameter form of the mute query; micMuteState is 0 on every failure path, and on
        /// success it holds the numeric value of the MicMuteState enum.
        /// </summary>
        public SendError GetHeadsetMicMute(out byte micMuteState)
        {
            try
            {
                micMuteState = 0;
                var result = SendHelper.Send<MicMuteState>(new GetHeadsetMicMuteCommand(), Protocol);
                if (result.ProtocolResult.HasError)
                {
                    return result.ProtocolResult.Error;
                }
                micMuteState = Convert.ToByte((MicMuteState)result.Data);
                return SendError.NoError;
            }
            catch (Exception e)
            {
                logger.Error($"HeadsetAudioController.GetHeadsetMicMute exception: {e.Message}.");
                micMuteState = 0;
                return SendError.GeneralError;
            }
        }

        #region REG_HEADSET_SIDETONE_GAIN

        /// <summary>
        /// Returns the SendError code as an int, 0 being whatever NoError's value is; every path,
        /// including exceptions, logs at Debug level.
        /// </summary>
        public int SetHeadsetSidetoneGain(int sidetoneGain)
        {
            try
            {
                var result = SendHelper.Send(new SetHeadsetSidetoneGainCommand(sidetoneGain), Protocol);

                if (result.ProtocolResult.HasError)
                {
                    logger.Debug($"HeadsetAudioController.SetHeadsetSidetoneGain error: {(int)result.ProtocolResult.Error}.");
                    return (int)result.ProtocolResult.Error;
                }
                logger.Debug($"HeadsetAudioController.SetHeadsetSidetoneGain return OK ({sidetoneGain}).");
                return (int)SendError.NoError;
            }
            catch (Exception e)
            {
                logger.Debug($"HeadsetAudioController.SetHeadsetSidetoneGain exception: {e.Message}.");
                return (int)SendError.GeneralError;
            }
        }

        /// <summary>
        /// sidetoneGain is 0 whenever the method does not return NoError.
        /// </summary>
        public SendError GetHeadsetSidetoneGain(out int sidetoneGain)
        {
            try
            {
                sidetoneGain = 0;
                var result = SendHelper.Send<int>(new GetHeadsetSidetoneGainCommand(), Protocol);
                if (result.ProtocolResult.HasError)
                {
                    logger.Debug($"HeadsetAudioController.GetHeadsetSidetoneGain error: {(int)result.ProtocolResult.Error}.");
                    return result.ProtocolResult.Error;
                }
                sidetoneGain = (int)result.Data;
                logger.Debug($"HeadsetAudioController.GetHeadsetSidetoneGain return: {sidetoneGain}.");
                return SendError.NoError;
            }
            catch (Exception e)
            {
                logger.Debug($"HeadsetAudioController.GetHeadsetSidetoneGain exception: {e.Message}.");
                sidetoneGain = 0;
                return SendError.GeneralError;
            }
        }
        #endregion

        #region Remove up

        /// <summary>
        /// Overload told apart from the out-parameter version by its parameter list; it returns the
        /// whole CommandResult with MicMuteState data instead of a byte.
        /// </summary>
        public CommandResult GetHeadsetMicMute()
        {
            try
            {
                logger.Info("HeadsetAudioController.GetHeadsetMicMute SCM called.");
                return SendHelper.Send<MicMuteState>(new GetHeadsetMicMuteCommand(), Protocol);
            }
            catch (Exception e)
            {
                logger.Error($"HeadsetAudioController.GetHeadsetMicMute SCM exception: {e.Message}.");
                return CommandResult.CreateError(SendError.GeneralError);
            }
        }

        #region --- from: DB:156959 change way for rpc client instance creation ---

        /// <summary>
        /// Explicit interface implementation, reachable only through an IHeadsetAudioCli reference;
        /// it sends the same command as the public SetHeadsetMicMute but reduces the result to its
        /// SendError and does not log the call.
        /// </summary>
        SendError IHeadsetAudioCli.SetHeadsetMicMute(bool mute)
        {
            try
            {
                CommandResult result = SendHelper.Send(new SetHeadsetMicMuteCommand(mute), Protocol);
                if (result.ProtocolResult.HasError)
                {
                    return result.ProtocolResult.Error;
                }
                return SendError.NoError;
            }
            catch (Exception e)
            {
                logger.Error($"HeadsetAudioController.SetHeadsetMicMute exception: {e.Message}.");
                return SendError.GeneralError;
            }
        }

        public CommandResult SetHeadsetMicGain(int microphoneGain)
        {
            try
            {
                logger.Info("HeadsetAudioController.SetHeadsetMicGain SCM called.");
                return SendHelper.Send(new SetHeadsetMicGainCommand(microphoneGain), Protocol);
            }
            catch (Exception e)
            {
                logger.Error($"HeadsetAudioController.SetHeadsetMicGain SCM exception: {e.Message}.");
                return CommandResult.CreateError(SendError.GeneralError);
            }
        }

        /// <summary>
        /// The result's data is read back as an int, the same as the sidetone gain query.
        /// </summary>
        public CommandResult GetHeadsetMicGain()
        {
            try
            {
                logger.Info("HeadsetAudioController.GetHeadsetMicGain SCM called.");
                return SendHelper.Send<int>(new GetHeadsetMicGainCommand(), Protocol);
            }
            catch (Exception e)
            {
                logger.Error($"HeadsetAudioController.GetHeadsetMicGain SCM exception: {e.Message}.");
                return CommandResult.CreateError(SendError.GeneralError);
            }
        }

        #endregion
        #endregion

        public string Name { get; }

        public event EventHandler InitializationDone;

        public event EventHandler<bool> ConnectionChanged;

        /// <summary>
        /// The constructor already does the event wiring, so Start and Stop have no work.
        /// </summary>
        public void Start()
        {
            // DO NOTHING BECAUSE NOT NEEDED
        }
        #endregion

        public void Stop()
        {
            // DO NOTHING BECAUSE NOT NEEDED
        }

        #region IDisposable implementation

        /// <summary>
        /// Removing handlers that are not attached is a no-op for standard events, so calling
        /// Dispose twice does not throw here; the Wrapper registration made in the constructor is
        /// not undone.
        /// </summary>
        public void Dispose()
        {
            Protocol.GamingEventReceived -= OnProtocolOnGamingEventReceived;
            SystemState.InitializationDone -= OnInitializationDone;
        }

        #endregion
    }
}
