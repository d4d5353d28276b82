/*
 * Represents one device slot. It reads the registered device description and builds the lighting,
 * macro and settings managers only for the interfaces whose flag bits are set. Its connection
 * state follows the InterfaceName property. Setting InterfaceName to a path opens a HidHelper,
 * starts the settings, lighting and macro workers and the shared ThreadedQueue, then raises
 * Connected and sends "cmd:DeviceConnected". Setting it to null undoes this in reverse order and
 * raises Disconnected. Work for the device can be run one item at a time through the one-task
 * TaskFactory or the ThreadedQueue, both exposed to the helper classes.
 */
using SOLRATRA.FX.Core.Common;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Lighting;
using SOLRATRA.FX.Core.Macro;
using SOLRATRA.FX.Core.Settings;
using NorlaLia.Core.Device;
using NorlaLia.Core.Lighting;
using NorlaLia.Core.Macro;
using NorlaLia_Common;
using NorlaLia_Metadata.Classes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace NorlaLia.Core.Common
{
    internal class DeviceManager : IDeviceManager
    {
        private DeviceMetadata _deviceMetadata;
        private SettingsDevice _settingsDevice;
       
        private LightingDevice _lightingDevice;
        private MacroDevice _macroDevice;
        private HidHelper _hidHelper;
        /// <summary>
        /// Every identity property below, from Model to SupportedInterfaces, reads from this one
        /// instance.
        /// </summary>
        private DeviceRegisterInfo _deviceRegisterInfo = new DeviceRegisterInfo();
        /// <summary>
        /// The scheduler allows one task at a time, so tasks started through
        /// SynchronizedTaskFactory run one after another rather than in parallel.
        /// </summary>
        private TaskFactory _synchronizedTaskFactory = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(1));
        private ThreadedQueue _synchronizedQueue = new ThreadedQueue();

        public string Model => _deviceRegisterInfo.Model;
        public string VID => _deviceRegisterInfo.VID;
        public string PID => _deviceRegisterInfo.PID;
        public string Name => _deviceRegisterInfo.Description;
        public DeviceType DeviceType => (DeviceType)_deviceRegisterInfo.DeviceType;

        public KeyboardLayout SupportedKeyboardLayout => (KeyboardLayout)_deviceRegisterInfo.SupportedKeyboardLayout;

        /// <summary>
        /// The slot's index in the repository list when this object was created; it stays with the
        /// slot when the slot is reused for another device.
        /// </summary>
        public int Instance { get; private set; }
        public bool IsConnected { get; private set; }


        public IMacroModeProvider MacroModeProvider { get; private set; }
        public ILightingManager LightingManager { get; private set; }
        public IMacroManager MacroManager { get; private set; }
        public ISettingsManager SettingsManager { get; private set; }
        /// <summary>
        /// No firmware upgrade manager is provided; callers always get null.
        /// </summary>
        public IFWUpgradeManager FWUpgradeManager => null;
        public SupportedInterfaces SupportedInterfaces => (SupportedInterfaces)_deviceRegisterInfo.SupportedInterfaces;

        public event OnNotificationEvent Connected;
        public event OnNotificationEvent Disconnected;
        public event OnConfigurationChangedEvent ConfigurationChanged;
        public event OnSendMessageEvent SendMessage;
        /// <summary>
        /// The helper devices are built before the managers. _deviceMetadata is assigned before
        /// MacroModeProvider is created, because its constructor reads MetaData.MacroInfo.
        /// </summary>
        internal DeviceManager(NorlaLia.Core.Common.DeviceRepository deviceRepository, int instance)
        {
            _deviceRepository = deviceRepository;
            CurrentConfiguration = 1;
            Instance = instance;
            _deviceMetadata = _deviceRegisterInfo.MeteData as DeviceMetadata;
            _settingsDevice = new SettingsDevice(this);
          
            _lightingDevice = new LightingDevice(this);
            _macroDevice = new MacroDevice(this);

            // Each manager exists only when its bit is set in SupportedInterfaces; otherwise the
            // property stays null, which GetPredefinedAnimations checks for lighting.
            if ((SupportedInterfaces & SOLRATRA.FX.Core.Constant.SupportedInterfaces.Lighting) > 0)
            {
                LightingManager = new LightingManager(this);
            }

            if ((SupportedInterfaces & SOLRATRA.FX.Core.Constant.SupportedInterfaces.Macro) > 0)
            {
                // A macro device with no mode information, or with zero modes, gets a MacroManager
                // but no MacroModeProvider.
                if (_deviceMetadata.MacroInfo != null && _deviceMetadata.MacroInfo.NumberOfModes > 0)
                {
                    MacroModeProvider = new MacroModeProvider(this);
                }

                MacroManager = new MacroManager(this);
            }

            if ((SupportedInterfaces & SOLRATRA.FX.Core.Constant.SupportedInterfaces.Settings) > 0)
            {
                SettingsManager = new SettingsManager(this);
            }
            
        }

        internal string InterfaceName
        {
            get { return _interfaceName; }
            set
            {
                // Assigning the current value again does nothing, so a repeated connect or
                // disconnect raises no second event.
                if (value != _interfaceName)
                {
                    _interfaceName = value;
                    if (_interfaceName != null)
                    {
                        _hidHelper = new HidHelper(_interfaceName);
                        IsConnected = true;

                        // The workers and the queue are started before Connected is raised, so
                        // handlers run against parts that are already started. MacroModeProvider
                        // is one such handler: it reads the current macro mode from MacroDevice.
                        _settingsDevice.Start();
                      
                        _lightingDevice.Start();
                        _macroDevice.Start();
                        SynchronizedQueue.Start();

                        Connected?.Invoke(this);
                        // Notify configuration application that device connected.
                        FireSendMessage("cmd:DeviceConnected");
                    }
                    else
                    {
                        // Teardown runs in reverse order. The queue stops first, then the helper
                        // devices, and the HID handle is disposed before IsConnected turns false
                        // and Disconnected fires.
                        SynchronizedQueue.Stop();
                        _settingsDevice?.Stop();
                      
                        _lightingDevice?.Stop();
                        _macroDevice?.Stop();

                        if (_hidHelper != null)
                        {
                            _hidHelper.Dispose();
                            _hidHelper = null;
                        }

                        IsConnected = false;
                        Disconnected?.Invoke(this);
                        // Notify configuration application that device disconnected.
                        FireSendMessage("cmd:DeviceDisconnected");

                    }
                }
            }
        }
        string _interfaceName;
      

        internal DeviceMetadata MetaData => _deviceMetadata;

        /// <summary>
        /// Delegates to the lighting manager; without lighting support, animations stays null and
        /// EXECUTE_FAILED is returned.
        /// </summary>
        public SOLRATRA.FX.Core.Constant.Result GetPredefinedAnimations(out IList<PredefinedAnimation> animations)
        {
            animations = null;

            if (LightingManager != null)
            {
                return this.LightingManager.GetPredefinedAnimations(out animations);
            }

            return SOLRATRA.FX.Core.Constant.Result.EXECUTE_FAILED;
        }

        public SOLRATRA.FX.Core.Constant.Result Initialize()
        {
            // Discovery is done centrally means there is no need for instance specific discovery.
            return (Result.EXECUTE_SUCCESSFULL);
        }

        /// <summary>
        /// Only the HID handle is released. IsConnected, the workers and the queue are left as they
        /// are, so only the InterfaceName setter marks the slot disconnected.
        /// </summary>
        public SOLRATRA.FX.Core.Constant.Result Release()
        {
            if (_hidHelper != null)
            {
                _hidHelper.Dispose();
                _hidHelper = null;
            }

            return (Result.EXECUTE_SUCCESSFULL);
        }
        
        /// <summary>
        /// Incoming messages go only to the settings device.
        /// </summary>
        public void MessageRecived(string message)
        {
            _settingsDevice?.ProcessMessage(message);
        }

        /// <summary>
        /// Set to 1 by the constructor and not changed anywhere else in this class.
        /// </summary>
        internal int CurrentConfiguration { get; set; }

        internal void FireSendMessage(string message)
        {
            SendMessage?.Invoke(this, message);
        }

        internal void FireConfigurationChanged(SOLRATRA.FX.Core.Constant.ConfigElement configElement)
        {
            ConfigurationChanged?.Invoke(this, configElement);
        }

        internal DeviceRepository _deviceRepository;
        internal HidHelper HidHelper { get { return _hidHelper; } }
        internal DeviceRepository DeviceRepository { get { return _deviceRepository; } }
        public bool ConvertPredefinedAnimation => _deviceMetadata.DeviceInfo.ConvertPredefinedAnimation;
        internal SettingsDevice SettingsDevice => _settingsDevice;
        internal LightingDevice LightingDevice => _lightingDevice;
        internal MacroDevice MacroDevice => _macroDevice;
        internal TaskFactory SynchronizedTaskFactory => _synchronizedTaskFactory;
        internal ThreadedQueue SynchronizedQueue => _synchronizedQueue;
    }

    /// <summary>
    /// A WebClient that gives each request it creates a Timeout of 30000 ms, that is 30 seconds.
    /// </summary>
    internal class WebClientWithTimeOut : WebClient
    {
        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest webRequest = base.GetWebRequest(uri);
            webRequest.Timeout = 30000;
            return webRequest;
        }
    }
}
