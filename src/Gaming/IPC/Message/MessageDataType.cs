/*
 * Names the string keys that tag each value in a MessageDatas payload, and maps .NET types to
 * those keys. MessageDatas.Add looks up a value's runtime type in TypeNames to choose its key.
 * Messages.GetDatas passes each stored key, with its value, to GetData. The sender and the
 * receiver therefore have to agree on these exact strings. Because the members are const, code
 * that references them has the text copied in when it is built.
 */
using SOLRATRA.FX.Core.Lighting;
using Gaming.API.Shared;
using Gaming.API.Shared.GalraLix;
using Gaming.API.Shared.RenreRa;
using System;
using System.Collections.Generic;

namespace Gaming.IPC.Message;

public static class MessageDataType
{
    /// <summary>
    /// MessageDatas.Add stores this key, with an empty string as its value, when it is given null.
    /// Add writes the key there as a literal, not through this constant.
    /// </summary>
    public const String Null = "Null";
    public const String Color = "Color";
    /// <summary>
    /// TypeNames as initialized maps no type to ColorA or ColorB, nor to AnimationsTempo20 or
    /// ApplicationState further down, so MessageDatas.Add never chooses them through its table.
    /// </summary>
    public const String ColorA = "ColorA";
    public const String ColorB = "ColorB";
    public const String Byte = "Byte";
    public const String ByteArray = "ByteArray";
    public const String IntegerArray = "IntegerArray";
    public const String UIntegerArray = "UIntegerArray";
    /// <summary>
    /// TypeNames maps int to this key, so MessageDatas.Add(5) stores 5 under the key "Int16".
    /// </summary>
    public const String Integer = "Int16";
    public const String AnimationsTempo = "AnimationsTempo";
    public const String AnimationsTempo20 = "AnimationsTempo20";
    public const String Animation = "Animation";
    /// <summary>
    /// The Legacy keys tag the SOLRATRA.FX.Core.Lighting Animation types, and Animation and
    /// AnimationArray tag the Gaming.API.Shared ones. Both types have the simple name Animation, so
    /// only the key tells the receiver which one it holds.
    /// </summary>
    public const String AnimationLegacy = "AnimationLegacy";
    public const String AnimationType = "AnimationType";
    public const String String = "String";
    public const String DeviceDescription = "DeviceDescription";
    /// <summary>
    /// This key is used for FwVersion values. Some keys do not match their type's name:
    /// BatteryState is used for HeadsetBatteryStatus and GalraLixAction for GalraLixActionType. To
    /// find a type's key, search TypeNames by type, not by key text.
    /// </summary>
    public const String Version = "Version";
    public const String Bool = "Bool";
    public const String Double = "Double";
    public const String GalraLixAction = "GalraLixAction";
    public const String GalraLixLightZone = "GalraLixLightZone";
    public const String EqualizerControl = "EqualizerControl";
    public const String ApplicationState = "ApplicationState";
    public const String DonglePresence = "DonglePressence";
    public const String HeadsetPresence = "HeadsetPressence";
    public const String GalraLixGameState = "GalraLixGameState";
    public const String MicMuteState = "MicMuteState";
    public const String ChatMixLevel = "ChatMixLevel";
    public const String GalraLixLightZoneArray = "GalraLixLightZoneArray";
    public const String AnimationTypeArray = "AnimationTypeArray";
    public const String AnimationArray = "AnimationArray";
    public const String AnimationArrayLegacy = "AnimationArrayLegacy";
    public const string PredefinedAnimation = "PredefinedAnimation";
    /// <summary>
    /// Constant names and key text differ, for example RenreRaLightingCapabilities is sent as
    /// "LightingFx20Capabilities"; what goes on the wire is the string value, not the constant
    /// name.
    /// </summary>
    public const string RenreRaLightingCapabilities = "LightingFx20Capabilities";
    /// <summary>
    /// TypeNames keys this entry and Fx20Groups by IList&lt;Led&gt; and IList&lt;Group&gt;. GetType
    /// returns the concrete List type, so MessageDatas.Add reaches these keys only through its
    /// explicit List&lt;Led&gt; and List&lt;Group&gt; checks. Like the array keys above, these keys
    /// and AlientFx20DeviceMetadata are also spelled out as literals in Add, so changing a value
    /// here alone changes only the TypeNames path.
    /// </summary>
    public const string AlientFx20Leds = "Fx20Leds";
    public const string AlientFx20Groups   = "Fx20Groups";
    public const string AlientFx20Settings = "AlientFx20Settings";
    public const String BatteryState = "BatteryState";
    public const String BrightnessLevel = "BrightnessLevel";
    public const string AlientFx20DeviceMetadata = "AlientFx20DeviceMetadata";

    /// <summary>
    /// Maps an exact runtime type to its key for MessageDatas.Add; Messages.GetData reads it the
    /// other way, so each key names one type. This field is public and writable, so changes made at
    /// run time affect every sender in the process.
    /// </summary>
    public static Dictionary<Type, String> TypeNames =
        new Dictionary<Type, String>() { 
            {typeof(Gaming.API.Shared.LedColor), MessageDataType.Color} ,
            {typeof(byte[]), MessageDataType.ByteArray},
            {typeof(int[]),MessageDataType.IntegerArray},
            {typeof(uint[]),MessageDataType.UIntegerArray},
            {typeof(byte), MessageDataType.Byte},
            {typeof(int), MessageDataType.Integer},
            {typeof(Gaming.API.Shared.AnimationsTempo), MessageDataType.AnimationsTempo},
            {typeof(Gaming.API.Shared.AnimationType), MessageDataType.AnimationType},
            {typeof(String), MessageDataType.String},
            {typeof(Gaming.API.Shared.DeviceDescription), MessageDataType.DeviceDescription},
            {typeof(bool), MessageDataType.Bool},
            {typeof(Gaming.API.Shared.FwVersion), MessageDataType.Version},

            {typeof(double), MessageDataType.Double},
            {typeof(Gaming.API.Shared.GalraLix.GalraLixActionType), MessageDataType.GalraLixAction},
            {typeof(Gaming.API.Shared.GalraLix.GalraLixLightZone), MessageDataType.GalraLixLightZone},
            {typeof(Gaming.API.Shared.EqualizerControl), MessageDataType.EqualizerControl},

            {typeof(Gaming.API.Shared.DonglePresence), MessageDataType.DonglePresence},
            {typeof(Gaming.API.Shared.HeadsetPresence), MessageDataType.HeadsetPresence},

            {typeof(Gaming.API.Shared.GalraLix.GalraLixGameState), MessageDataType.GalraLixGameState},
            {typeof(Gaming.API.Shared.GalraLix.GalraLixLightZone[]), MessageDataType.GalraLixLightZoneArray},
            {typeof(Gaming.API.Shared.AnimationType[]), MessageDataType.AnimationTypeArray},
            {typeof(Gaming.API.Shared.Animation[]), MessageDataType.AnimationArray},
            {typeof(SOLRATRA.FX.Core.Lighting.Animation[]), MessageDataType.AnimationArrayLegacy},
            {typeof(Gaming.API.Shared.MicMuteState), MessageDataType.MicMuteState},
            {typeof(Gaming.API.Shared.ChatMixLevel), MessageDataType.ChatMixLevel},

            {typeof(Gaming.API.Shared.Animation), MessageDataType.Animation},
            {typeof(SOLRATRA.FX.Core.Lighting.Animation), MessageDataType.AnimationLegacy},          
            {typeof(SOLRATRA.FX.Core.Lighting.PredefinedAnimation), MessageDataType.PredefinedAnimation},

            {typeof(Gaming.API.Shared.HeadsetBatteryStatus), MessageDataType.BatteryState},
            {typeof(Gaming.API.Shared.BrightnessLevel), MessageDataType.BrightnessLevel},

            {typeof(SOLRATRA.FX.Core.Lighting.LightingCapabilities), MessageDataType.RenreRaLightingCapabilities},
            {typeof(IList<SOLRATRA.FX.Core.Lighting.Led>), MessageDataType.AlientFx20Leds },
            {typeof(IList<SOLRATRA.FX.Core.Lighting.Group>), MessageDataType.AlientFx20Groups},
            {typeof(IDictionary<string,string>), MessageDataType.AlientFx20Settings},
            {typeof(Gaming.API.Shared.RenreRa.DeviceMetadata),MessageDataType.AlientFx20DeviceMetadata }
        };


}
