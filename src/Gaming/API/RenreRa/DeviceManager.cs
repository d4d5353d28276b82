using SOLRATRA.FX.Core.Common;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Lighting;
using SOLRATRA.FX.Core.Macro;
using SOLRATRA.FX.Core.Settings;
using Gaming.API.Shared;
using Gaming.API.Shared.RenreRa;
using Gaming.IPC.Constants;
using Gaming.IPC.Message;
using Gaming.IPC.PipeClient;
using Gaming.IPC.Shared;
using NLog;
using System;
using System.Collections.Generic;

namespace Gaming.API.RenreRa
{
    /// <summary>
    /// The plug-in's entry point for the host lighting program. It talks to the background service
    /// over the RenreRa pipe, reads the device metadata from it and follows the headset's presence.
    /// </summary>
    public class DeviceManager : IDeviceManager
    {
        private static Logger logger = LogManager.GetLogger("DeviceManager");

        /// <summary>
        /// Which lighting block of the metadata is in use: Secondary reads LigthingInfo2.
        /// </summary>
        internal enum ConfigurationType
        {
            Primary,
            Secondary
        }

        /// <summary>
        /// The client is created, and tries to connect, here; if the service is not running yet,
        /// the first request connects.
        /// </summary>
        public DeviceManager()
        {
            logger.Trace("Starting DeviceManager");
            ApiClient = new PipeClientMessages(PipeNames.RenreRa);
            ApiClient.EventReceived += ApiClient_EventReceived;
        }

        internal PipeClientMessages ApiClient { get; }

        /// <summary>
        /// Null until Initialize has read it from the service.
        /// </summary>
        internal DeviceMetadata MetaData { get; private set; }

        internal ConfigurationType CurrentConfiguration { get; } = ConfigurationType.Primary;

        public string Model => MetaData?.DeviceInfo?.Model;
        public string VID => MetaData?.DeviceInfo?.VID;
        public string PID => MetaData?.DeviceInfo?.PID;
        public string Name => MetaData?.DeviceInfo?.Name;
        public DeviceType DeviceType => (DeviceType)(MetaData?.DeviceInfo?.DeviceType ?? 0);
        public KeyboardLayout SupportedKeyboardLayout => (KeyboardLayout)(MetaData?.DeviceInfo?.SupportedKeyboardLayout ?? 0);
        public SupportedInterfaces SupportedInterfaces => (SupportedInterfaces)(MetaData?.DeviceInfo?.SupportedInterfaces ?? 0);
        public bool ConvertPredefinedAnimation => MetaData?.DeviceInfo?.ConvertPredefinedAnimation ?? false;

        /// <summary>
        /// The service serves one headset, so there is one instance.
        /// </summary>
        public int Instance => 0;

        /// <summary>
        /// True while the service reports the headset present.
        /// </summary>
        public bool IsConnected { get; private set; }

        public IMacroModeProvider MacroModeProvider { get; private set; }
        public ILightingManager LightingManager { get; private set; }
        public IMacroManager MacroManager { get; private set; }
        public ISettingsManager SettingsManager { get; private set; }

        /// <summary>
        /// The headset's firmware is not upgraded through the plug-in.
        /// </summary>
        public IFWUpgradeManager FWUpgradeManager => null;

        public event OnNotificationEvent Connected;
        public event OnNotificationEvent Disconnected;
        public event OnConfigurationChangedEvent ConfigurationChanged;
        public event OnSendMessageEvent SendMessage;

        /// <summary>
        /// Reads the metadata (GetStaticInfo), creates the four managers over it and takes the
        /// headset's presence. Fails while the service is not running or has no dongle.
        /// </summary>
        public Result Initialize()
        {
            try
            {
                MetaData = ApiClient.SendMessage<DeviceMetadata>(new RequestMessage(RenreRaMethods.GetStaticInfo));

                LightingManager = new LightingManager(this);
                MacroManager = new MacroManager(this);
                MacroModeProvider = new MacroModeProvider(this);
                SettingsManager = new SettingsManager(this);

                OnHeadsetPresence(ApiClient.SendMessage<HeadsetPresence>(new RequestMessage("GetHeadsetPresenceAfx2")));
            }
            catch (Exception ex)
            {
                logger.Error($"Initialize failed: {ex.Message}");
                return Result.Failure;
            }

            return Result.Success;
        }

        /// <summary>
        /// Closes the pipes; a later request opens them again.
        /// </summary>
        public Result Release()
        {
            ApiClient.Stop();
            return Result.Success;
        }

        public Result GetPredefinedAnimations(out IList<PredefinedAnimation> animations)
        {
            animations = null;

            if (LightingManager != null)
            {
                return LightingManager.GetPredefinedAnimations(out animations);
            }

            return Result.ErrorNoInit;
        }

        /// <summary>
        /// The headset takes no messages from the host; they are ignored.
        /// </summary>
        public void MessageRecived(string message)
        {
        }

        private void ApiClient_EventReceived(object sender, EventReceivedEventArgs e)
        {
            if (e.EventName == "HeadsetPresenceChanged" && e.HasData<HeadsetPresence>())
            {
                OnHeadsetPresence(e.GetData<HeadsetPresence>());
            }
        }

        /// <summary>
        /// Raises Connected or Disconnected only when the presence changes IsConnected.
        /// </summary>
        private void OnHeadsetPresence(HeadsetPresence presence)
        {
            var connected = presence == HeadsetPresence.Present;

            if (connected == IsConnected)
            {
                return;
            }

            IsConnected = connected;
            logger.Info($"Headset {(connected ? "connected" : "disconnected")}");

            if (connected)
            {
                Connected?.Invoke(this);
            }
            else
            {
                Disconnected?.Invoke(this);
            }
        }
    }
}
