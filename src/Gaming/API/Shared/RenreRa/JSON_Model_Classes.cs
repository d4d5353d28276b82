/*
 * Plain property classes that describe a device (identity, LEDs, groups, animations, lighting and
 * macro capabilities), filled in by Newtonsoft.Json when DeviceMetadataReader deserializes a
 * DeviceMetadata root. Nested classes mirror nested JSON objects, and arrays mirror JSON arrays.
 * Any property missing from the JSON keeps its default: null for strings, arrays and objects, 0
 * for numbers and false for flags. Callers should therefore null-check each section before walking
 * it.
 */
using System.Collections.Generic;

namespace Gaming.API.Shared.RenreRa
{
    /// <summary>
    /// One step of a SequenceInfo, reached through its Actions array.
    /// </summary>
    public class ActionInfo
    {
        public int Effect { get; set; }
        public int Tempo { get; set; }
        public int Duration { get; set; }
        /// <summary>
        /// Colors are unsigned 32-bit, so a negative or larger number in the JSON makes
        /// deserialization throw, and the reader then returns null for the whole metadata.
        /// </summary>
        public uint[] Colors { get; set; }
    }

    /// <summary>
    /// Describes what a single AnimationInfo accepts; several fields are numeric codes whose
    /// meaning is not defined in this code.
    /// </summary>
    public class AnimationCapabilitiesInfo
    {
        public int SupportLevel { get; set; }
        public int WorkingMode { get; set; }
        public bool SupportsBrightnessCtrl { get; set; }
        public bool SupportsTempoCtrl { get; set; }
        public bool SupportsDurationCtrl { get; set; }
        public int[] SupportedDurations { get; set; }
        public int NumberOfColorSupported { get; set; }
        public int SupportedDirections { get; set; }
        public bool SupportsAngleCtrl { get; set; }
    }

    /// <summary>
    /// A predefined animation with its current settings and, optionally, an explicit list of
    /// per-LED sequences.
    /// </summary>
    public class AnimationInfo
    {
        public int ID { get; set; }
        public string Description { get; set; }
        public AnimationCapabilitiesInfo Capabilities { get; set; }
        public int Brightness { get; set; }
        public int Tempo { get; set; }
        public int Duration { get; set; }
        public uint[] Colors { get; set; }
        public int Direction { get; set; }
        public int Angle { get; set; }
        public SequenceInfo[] Sequences { get; set; }
    }

    public class DeviceInfo
    {
        public string VID { get; set; }
        public string PID { get; set; }
        public string Model { get; set; }
        public string Name { get; set; }
        public int DeviceType { get; set; }
        public int SupportedInterfaces { get; set; }
        public int SupportedKeyboardLayout { get; set; }
        public bool ConvertPredefinedAnimation { get; set; }
    }

    /// <summary>
    /// Root of the JSON document; any of its sections may be absent and then stays null.
    /// </summary>
    public class DeviceMetadata
    {
        public DeviceInfo DeviceInfo { get; set; }
        public LigthingInfo LigthingInfo { get; set; }
        public LigthingInfo LigthingInfo2 { get; set; }
        public LigthingInfo LigthingInfo3 { get; set; }
        public MacroInfo MacroInfo { get; set; }
    }

    public class GroupInfo
    {
        public int ID { get; set; }
        public string Description { get; set; }
        public int[] LEDs { get; set; }
    }

    public class KeyInfo
    {
        public int ScanCode { get; set; }
        public string Name { get; set; }
        public int Flags { get; set; }
        public bool IsMacroModeAttached { get; set; }
        public int KeyConfigurationType { get; set; }
    }

    public class LedInfo
    {
        public int ID { get; set; }
        public string Description { get; set; }
        public bool CanBeTurnedOff { get; set; }
        public bool IsPowerStatusLED { get; set; }
        public bool IsMacroModeAttached { get; set; }
        public int PseudoDeviceIndex { get; set; }
    }

    public class LightingCapabilitiesInfo
    {
        public int SupportedEffects { get; set; }
        /// <summary>
        /// Each entry pairs a string label with an integer value, kept in JSON order.
        /// </summary>
        public KeyValuePair<string, int>[] Tempo { get; set; }
        public KeyValuePair<string, int>[] Duration { get; set; }
        public int BrightnessControlLevel { get; set; }
        /// <summary>
        /// MinMaxValuesInfo is shared by Brightness, Angle and macro DelayRange; nothing here
        /// checks that Min is at most Max.
        /// </summary>
        public MinMaxValuesInfo Brightness { get; set; }
        public int Directions { get; set; }
        public MinMaxValuesInfo Angle { get; set; }
        public bool OnKeyPressSupported { get; set; }
        public bool CanChangeBootupAnimation { get; set; }
        public int CustomAnimationsSupport { get; set; }
    }

    /// <summary>
    /// DeviceMetadata holds up to three of these blocks, each with the same shape.
    /// </summary>
    public class LigthingInfo
    {
        public int MainLedID { get; set; }
        public LedInfo[] Leds { get; set; }
        public GroupInfo[] Groups { get; set; }
        public AnimationInfo[] Animations { get; set; }
        public LightingCapabilitiesInfo LightingCapabilities { get; set; }
    }

    public class MacroCapabilitiesInfo
    {
        public int SupportedActions { get; set; }
        public bool SupportsKeyPressRepetition { get; set; }
        public bool SupportsWhileToggleRepetition { get; set; }
        public MinMaxValuesInfo DelayRange { get; set; }
    }

    public class MacroInfo
    {
        public int NumberOfModes { get; set; }
        public uint[] Colors { get; set; }
        public KeyInfo[] Keys { get; set; }
        public MacroCapabilitiesInfo MacroCapabilities { get; set; }
    }

    public class MinMaxValuesInfo
    {
        public int Min { get; set; }
        public int Max { get; set; }
        public int Step { get; set; }
    }

    public class SequenceInfo
    {
        public bool IsLooped { get; set; }
        public int PlayOnEvent { get; set; }
        public int[] LEDs { get; set; }
        public ActionInfo[] Actions { get; set; }
    }
}
