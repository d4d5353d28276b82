/*
 * Defines what one device exposes: identity strings, type, layout, connection state and optional
 * sub-managers for lighting, macros, settings and firmware. It also declares events for listeners.
 * A caller can test the SupportedInterfaces flag set before it uses a sub-manager. IDeviceManager2
 * adds profile access. The notification delegate declared here is shared with IDeviceRepository,
 * and ConfigElement tells listeners which configuration changed.
 */
namespace SOLRATRA.FX.Core.Common
{
    using System.Collections.Generic;

    using SOLRATRA.FX.Core.Constant;
    using SOLRATRA.FX.Core.Lighting;
    using SOLRATRA.FX.Core.Macro;
    using SOLRATRA.FX.Core.Settings;

    public delegate void OnNotificationEvent(object sender);
    public delegate void OnConfigurationChangedEvent(object sender, ConfigElement arg);
    public delegate void OnSendMessageEvent(object sender, string message);

    public interface IDeviceManager
    {
        string Model { get; }

        string VID { get; }

        string PID { get; }

        string Name { get; }

        DeviceType DeviceType { get; }

        KeyboardLayout SupportedKeyboardLayout { get; }

        int Instance { get; }

        bool IsConnected { get; }

        IMacroModeProvider MacroModeProvider { get; }

        ILightingManager LightingManager { get; }

        IMacroManager MacroManager { get; }

        ISettingsManager SettingsManager { get; }

        IFWUpgradeManager FWUpgradeManager { get; }

        event OnNotificationEvent Connected;

        event OnNotificationEvent Disconnected;

        event OnConfigurationChangedEvent ConfigurationChanged;    

        event OnSendMessageEvent SendMessage;       

        /// <summary>
        /// Reports its outcome as a Result code; callers compare against Result.Success rather than
        /// expecting an exception.
        /// </summary>
        Result Initialize();

        Result Release();

        /// <summary>
        /// A flag set, so one device may report several interfaces at once, e.g. Lighting | Macro =
        /// 0x03.
        /// </summary>
        SupportedInterfaces SupportedInterfaces { get; }

        bool ConvertPredefinedAnimation { get; }

        Result GetPredefinedAnimations(out IList<PredefinedAnimation> animations);

        void MessageRecived(string message);
    }

    public interface IDeviceManager2 : IDeviceManager
    {
        Profile.IProfileManager ProfileManager { get; }
    }
}
