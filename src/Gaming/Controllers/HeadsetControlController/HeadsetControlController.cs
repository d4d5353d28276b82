/*
 * Exposes headset settings (power savings mode and a factory reset) in two forms: methods marked
 * as IPC server controller methods that return a CommandResult, and explicit IHeadsetControlCli
 * methods that call or mirror them and reduce the outcome to a SendError. Every command is sent
 * through SendHelper.Send with the Protocol given to the constructor and SendCheck.Device. The
 * constructor registers the instance with the shared Wrapper singleton. SetDevice and RemoveDevice
 * only swap the Device property, and Start, Stop and Dispose do nothing. Exceptions are caught,
 * logged and returned as SendError.Exception rather than thrown to the caller.
 */
using System;
using System.Threading.Tasks;
using Protocol = Gaming.Protocol.HeadsetProtocol;

using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol;
using Gaming.Protocol.HeadsetProtocol.Commands;
using NLog;
using Gaming.Device.Devices;
using Gaming.API.Shared;


namespace Gaming.Controllers.HeadsetControlController
{
    using Controllers.Shared;
    using Gaming.IPC.RpcServer;
    using IPC = Gaming.IPC.Shared;

    public class HeadsetControlController : IRpcServerController, IConnectionChanged, IDisposable, IGamingCommunication, IHeadsetControlCli
    {
        /// <summary>
        /// Static, so all instances share it, and it logs under the name "MainController" rather
        /// than this class's name.
        /// </summary>
        private static Logger logger = LogManager.GetLogger("MainController");
        private Wrapper wrapper;
        public Action<string, Gaming.IPC.Message.MessageDatas> RaiseEventDelegate { get; set; }
        public IGamingProtocol Protocol { get; private set; }
        public IGamingDevice Device { get; private set; }
        public ISystemState SystemState { get; private set; }
        public string Name { get; }
        public event EventHandler<bool> ConnectionChanged;

        /// <summary>
        /// Name, Protocol and SystemState are assigned before the Wrapper lookup. If getInstance or
        /// SetHeadsetControl throws, the fields are already set, the error is only logged, and the
        /// controller exists without being registered.
        /// </summary>
        public HeadsetControlController(string name, IGamingProtocol protocol, ISystemState systemState)
        {
            try
            {
                this.Name = name;
                this.Protocol = protocol;
                this.SystemState = systemState;
                
                wrapper = Wrapper.getInstance();
                // When getInstance returns null, registration is skipped without any log entry.
                wrapper?.SetHeadsetControl(this);
            }
            catch (Exception ex)
            {
                HeadsetControlController.logger.Error(string.Format("HeadsetControlController ctor exception: {0}.", ex.Message));
            }
        }

        /// <summary>
        /// Start and Stop are empty; the commands below need no setup or teardown here.
        /// </summary>
        public void Start()
        {
        }

        public void Stop()
        {
        }

        /// <summary>
        /// The commands in this class send through Protocol and never read Device, so setting or
        /// clearing it does not change how they are sent.
        /// </summary>
        public void SetDevice(IGamingDevice device)
        {
            this.Device = device;
        }

        public void RemoveDevice()
        {
            this.Device = null;
        }

        /// <summary>
        /// Sends the byte as given in a SetPowerSavingsModeCommand and returns the raw
        /// CommandResult to the IPC caller.
        /// </summary>
        [IPC.ServerControllerMethod("SetPowerSavingsMode")]
        public CommandResult SetPowerSavingsMode(byte powerSavingsMode)
        {
            try
            {
                HeadsetControlController.logger.Info("HeadsetControlController.SetPowerSavingsMode SCM called.");
                return SendHelper.Send(new SetPowerSavingsModeCommand(powerSavingsMode), this.Protocol, SendCheck.Device);
            }
            catch (Exception ex)
            {
                HeadsetControlController.logger.Error(string.Format("HeadsetControlController.SetPowerSavingsMode SCM exception: {0}.", ex.Message));
                return CommandResult.CreateError(SendError.Exception);
            }
        }

        /// <summary>
        /// This API sets the power savings mode setting.
        /// </summary>
        /// <param name="powerSavingsMode">power savings mode in station</param>
        /// <returns>Returns the send command result.</returns>
        public SendError SetPowerSavingsMode(int powerSavingsMode)
        {
            // The int argument is narrowed by the (byte) cast, so in the default unchecked context
            // only its low 8 bits are sent: 300 becomes 44 (300 - 256). Because the argument is
            // now a byte, the byte overload above is the one called.
            try
            {
                // Set headset power savings mode setting
                CommandResult commandResult = this.SetPowerSavingsMode((byte)powerSavingsMode);

                // A result without an error maps to NoError; otherwise the protocol's own error
                // code is passed through unchanged.
                return commandResult.ProtocolResult.HasError == false ? SendError.NoError : commandResult.ProtocolResult.Error;
            }
            catch (Exception ex)
            {
                HeadsetControlController.logger.Error(string.Format("HeadsetControlController.SetPowerSavingsMode exception: {0}.", ex.Message));
                return SendError.Exception;
            }
        }

        /// <summary>
        /// This API gets the power savings mode setting.
        /// </summary>
        /// <param name="powerSavingsMode">power savings mode in station</param>
        /// <returns>Returns the send command result.</returns>
        SendError IHeadsetControlCli.GetPowerSavingsMode(out int powerSavingsMode)
        {
            try
            {
                // An out parameter must be assigned on every return path, so it is set to 0 first
                // and stays 0 when the command reports an error.
                powerSavingsMode = 0;
                // Get headset power savings mode setting
                var commandResult = this.GetPowerSavingsMode();

                if (true == commandResult.ProtocolResult.HasError)
                {
                    return commandResult.ProtocolResult.Error;
                }

                //return result
                powerSavingsMode = (int)commandResult.Data;
                return SendError.NoError;
            }
            catch (Exception ex)
            {
                HeadsetControlController.logger.Error(string.Format("HeadsetControlController.GetPowerSavingsMode exception: {0}.", ex.Message));
                // Assigned again here because the compiler cannot assume the assignment inside the
                // try block ran before the exception.
                powerSavingsMode = 0;
                return SendError.Exception;
            }
        }

        /// <summary>
        /// Resets the headset to factory defaults.
        /// </summary>
        /// <returns>Returns the send command result.</returns>
        SendError IHeadsetControlCli.ResetUserSettings()
        {
            try
            {
                // Local state is set to defaults before any command is sent, and it stays at
                // defaults even if both sends fail.
                this.SystemState.SetDefault();

                // Both commands are always sent, reset first and then reload, whatever the first
                // result was.
                var resetResult = SendHelper.Send(new ResetUserSettingsCommand(), this.Protocol, SendCheck.Device);
                var reloadResult = SendHelper.Send(new ReloadDefaultSettingsCommand(), this.Protocol, SendCheck.Device);
                // Blocks the calling thread for 1500 ms after both sends, before either result is
                // examined, so this method takes at least that long even on failure.
                Task.Delay(1500).Wait();

                // When both sends fail, the reset error is the one returned.
                if (true == resetResult.ProtocolResult.HasError)
                {
                    logger.Info("Headset reset failed");
                    return resetResult.ProtocolResult.Error;
                }

                else if (true == reloadResult.ProtocolResult.HasError)
                {
                    logger.Info("Headset reset failed");
                    return reloadResult.ProtocolResult.Error;
                }
                else
                {
                    logger.Info("Headset reset success");
                    return SendError.NoError;
                }
            }
            catch (Exception ex)
            {
                HeadsetControlController.logger.Error(string.Format("HeadsetControlController.ResetUserSettings exception: {0}.", ex.Message));
                return SendError.Exception;
            }
        }


        /// <summary>
        /// Send&lt;int&gt; types the reply so that the CLI getter above can cast Data to int.
        /// </summary>
        [IPC.ServerControllerMethod("GetPowerSavingsMode")]
        public CommandResult GetPowerSavingsMode()
        {
            try
            {
                HeadsetControlController.logger.Info("HeadsetControlController.GetPowerSavingsMode SCM called.");
                return SendHelper.Send<int>(new GetPowerSavingsModeCommand(), this.Protocol, SendCheck.Device);
            }
            catch (Exception ex)
            {
                HeadsetControlController.logger.Error(string.Format("HeadsetControlController.GetPowerSavingsMode SCM exception: {0}.", ex.Message));
                return CommandResult.CreateError(SendError.Exception);
            }
        }

        /// <summary>
        /// Performs the same steps as the CLI reset above, but returns the failing CommandResult
        /// itself, and on success returns a result with null data.
        /// </summary>
        [IPC.ServerControllerMethod("ResetUserSettings")]
        public CommandResult ResetUserSettings()
        {
            try
            {
                HeadsetControlController.logger.Info("HeadsetControlController.ResetUserSettings SCM called.");
                this.SystemState.SetDefault();

                var resetResult = SendHelper.Send(new ResetUserSettingsCommand(), this.Protocol, SendCheck.Device);
                var reloadResult = SendHelper.Send(new ReloadDefaultSettingsCommand(), this.Protocol, SendCheck.Device);
                Task.Delay(1500).Wait();

                if (true == resetResult.ProtocolResult.HasError)
                {
                    logger.Info("Headset reset failed");
                    return resetResult;
                }

                else if (true == reloadResult.ProtocolResult.HasError)
                {
                    logger.Info("Headset reset failed");
                    return reloadResult;
                }
                else
                {
                    logger.Info("Headset reset success");
                    return CommandResult.CreateSuccess(null);
                }
            }
            catch (Exception ex)
            {
                HeadsetControlController.logger.Error(string.Format("HeadsetControlController.ResetUserSettings SCM exception: {0}.", ex.Message));
                return CommandResult.CreateError(SendError.Exception);
            }
        }

        /// <summary>
        /// Dispose has nothing to release and is excluded from code coverage.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void Dispose()
        {
        }
    }
}
