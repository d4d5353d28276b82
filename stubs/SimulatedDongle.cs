// Stand-in for the hardware: the USB bus and the headset's dongle (with its headset), which are not
// here. The bus starts with HEADSET_SIM_DONGLES dongles attached (default 1); tests attach and
// detach devices through SimulatedUsbBus and drive a dongle through SimulatedDongle's public calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace HeadsetSimulation
{
    /// <summary>
    /// The USB bus: the devices attached, in the order they were attached.
    /// </summary>
    public static class SimulatedUsbBus
    {
        private static readonly List<SimulatedHidDevice> attached = new List<SimulatedHidDevice>();
        private static int dongleCount;

        /// <summary>
        /// Raised on the calling thread after each attach or detach.
        /// </summary>
        internal static event Action Changed;

        static SimulatedUsbBus()
        {
            int count;
            if (!int.TryParse(Environment.GetEnvironmentVariable("HEADSET_SIM_DONGLES"), out count))
                count = 1;
            for (int i = 0; i < count; i++)
                AttachDongle();
        }

        public static IList<SimulatedHidDevice> Attached
        {
            get { lock (attached) return attached.ToList(); }
        }

        public static IList<SimulatedDongle> Dongles => Attached.OfType<SimulatedDongle>().ToList();

        /// <summary>
        /// Attaches a new dongle with a serial number of its own.
        /// </summary>
        public static SimulatedDongle AttachDongle()
        {
            var dongle = new SimulatedDongle($"SIM{Interlocked.Increment(ref dongleCount):D4}");
            Attach(dongle);
            return dongle;
        }

        public static void Attach(SimulatedHidDevice device)
        {
            lock (attached)
            {
                if (attached.Contains(device))
                    return;
                attached.Add(device);
                device.IsAttached = true;
            }
            Changed?.Invoke();
        }

        /// <summary>
        /// Reports not yet delivered are lost; open connections are told the device is gone.
        /// </summary>
        public static void Detach(SimulatedHidDevice device)
        {
            lock (attached)
            {
                if (!attached.Remove(device))
                    return;
                device.IsAttached = false;
            }
            device.Unplug();
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// A HID device with one top level collection that ignores what it is sent. Its input reports
    /// are padded to ReportLength and delivered in order from a thread of its own, as a HID read
    /// loop delivers them.
    /// </summary>
    public class SimulatedHidDevice
    {
        public const int ReportLength = 32;
        private readonly BlockingCollection<Action> pending = new BlockingCollection<Action>();

        public string Name { get; }
        public int VendorId { get; }
        public int ProductId { get; }
        public string SerialNumber { get; }
        public int UsagePage { get; }
        public bool IsAttached { get; internal set; }

        internal event Action<byte[]> InputReport;
        internal event Action Unplugged;

        public SimulatedHidDevice(int vendorId, int productId, string serialNumber, int usagePage = 0x0001, string name = "HID device")
        {
            VendorId = vendorId;
            ProductId = productId;
            SerialNumber = serialNumber;
            UsagePage = usagePage;
            Name = name;
            new Thread(() =>
            {
                foreach (var action in pending.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true, Name = "HID " + serialNumber }.Start();
        }

        /// <summary>
        /// Sends an input report to the host; report[0] is its report id.
        /// </summary>
        public void SendInputReport(params byte[] report)
        {
            var data = new byte[Math.Max(ReportLength, report.Length)];
            report.CopyTo(data, 0);
            // About one USB frame late, as a reply never comes back inside the write.
            pending.Add(() =>
            {
                Thread.Sleep(1);
                if (IsAttached)
                    InputReport?.Invoke(data);
            });
        }

        /// <summary>
        /// Called with each output report the host writes; report[0] is its report id.
        /// </summary>
        protected internal virtual void OnOutputReport(byte[] report)
        {
        }

        internal void Unplug()
        {
            pending.Add(() => Unplugged?.Invoke());
        }
    }

    /// <summary>
    /// The dongle with its headset. It answers the requests of Gaming.Protocol.HeadsetProtocol.Commands from the state it holds
    /// (wire format in MAP.md) and sends unsolicited reports when a test changes link, battery, mic
    /// mute or presses the EQ button. While the headset is unlinked every request but the link
    /// status and the dongle's firmware version is answered 59 FF (no link).
    /// </summary>
    public class SimulatedDongle : SimulatedHidDevice
    {
        public const int Vid = 0x0B0E;
        public const int Pid = 0xA50A;
        public const byte LinkActive = 0x01;
        public const byte NoLink = 0x0D;
        // The zone byte of the LED requests: zone 0 is 0x11, zone 1 is 0x22.
        private static readonly byte[] zoneMasks = { 0x11, 0x22 };
        // An animation: type, colour A (r g b), colour B (r g b), tempo, options.
        private static readonly byte[] defaultAnimation = { 0x07, 0x00, 0x00, 0xFF, 0x00, 0x00, 0x00, 0x00, 0x00 };

        private readonly object stateLock = new object();
        private readonly byte[][] animations = new byte[2][];
        private readonly byte[][] savedAnimations = new byte[2][];
        private readonly byte[][] leds = new byte[2][];
        private byte savedBrightness;
        private int nextAnimationZone;
        private sbyte masterVolume = -10;
        private byte inGameMix = 0x64;
        private byte chatMix = 0x64;

        public byte LinkStatus { get; private set; } = LinkActive;
        public byte BatteryStatus { get; private set; } = 0x01;
        public int BatteryMillivolts { get; private set; } = 3900;
        public sbyte MicGain { get; private set; }
        /// <summary>
        /// 0 unmuted, 4 soft mute, 8 hard mute.
        /// </summary>
        public byte MicMute { get; private set; }
        public sbyte SidetoneGain { get; private set; }
        public byte EqualizerControl { get; private set; }
        public byte Brightness { get; private set; }
        public byte PowerSavingsMode { get; private set; }
        public byte SettingsFlags { get; private set; }
        // Major, minor, build.
        public byte[] DongleFirmware { get; set; } = { 1, 10, 2 };
        public byte[] HeadsetFirmware { get; set; } = { 2, 5, 7 };
        public byte[] LedEngineFirmware { get; set; } = { 3, 0, 4 };

        public SimulatedDongle(string serialNumber) : base(Vid, Pid, serialNumber, 0xFFD0, "Headset dongle (simulated)")
        {
            ReloadDefaults();
            ResetUserSettings();
        }

        /// <summary>
        /// The animation zone 0 or 1 shows (temporary ones included): type, colour A, colour B,
        /// tempo, options.
        /// </summary>
        public byte[] ZoneAnimation(int zone)
        {
            lock (stateLock) return (byte[])animations[zone].Clone();
        }

        /// <summary>
        /// The r g b of the last SetLed that named zone 0 or 1, null if none did.
        /// </summary>
        public byte[] LastSetLed(int zone)
        {
            lock (stateLock) return (byte[])leds[zone]?.Clone();
        }

        /// <summary>
        /// Linked only at LinkActive (0x01); sends the new status.
        /// </summary>
        public void SetLinkStatus(byte status)
        {
            lock (stateLock)
            {
                LinkStatus = status;
                SendInputReport(0x64, status);
            }
        }

        /// <summary>
        /// Status as in BatteryStatus (1 BattOk … 5 Charging); sends the new state.
        /// </summary>
        public void SetBattery(byte status, int millivolts)
        {
            lock (stateLock)
            {
                BatteryStatus = status;
                BatteryMillivolts = millivolts;
                SendBattery();
            }
        }

        /// <summary>
        /// The headset's own mute switch: 0 unmute, 4 soft mute, 8 hard mute; sends the mic state.
        /// </summary>
        public void ChangeMicMute(byte muteState)
        {
            lock (stateLock)
            {
                MicMute = muteState;
                SendMic();
            }
        }

        /// <summary>
        /// Sends the EQ button report [66 02 eqState] (eqState 0 PcEqLock, 1 PcEqUnlock).
        /// </summary>
        public void PressEqButton(byte eqState)
        {
            SendInputReport(0x66, 0x02, eqState);
        }

        protected internal override void OnOutputReport(byte[] request)
        {
            lock (stateLock)
            {
                byte id = request[0];
                if (LinkStatus != LinkActive && id != 0x64 && !(id == 0x68 && request[1] == 0x01))
                {
                    SendInputReport(0x59, 0xFF);
                    return;
                }
                switch (id)
                {
                    case 0x50:
                        OnStm8Request(request);
                        break;
                    case 0x5A:
                        EqualizerControl = request[1];
                        break;
                    case 0x5B:
                        if (request[1] == 0x01)
                            SidetoneGain = (sbyte)request[2];
                        else
                            SendInputReport(0x5B, (byte)SidetoneGain);
                        break;
                    case 0x5C:
                        if (request[1] == 0x01)
                            MicGain = (sbyte)request[2];
                        else if (request[1] == 0x02)
                            MicMute = request[2] != 0 ? (byte)4 : (byte)0;
                        else
                            SendMic();
                        break;
                    case 0x5D:
                        SendInputReport(0x5D, (byte)masterVolume, inGameMix, chatMix);
                        break;
                    case 0x5E:
                        ReloadDefaults();
                        break;
                    case 0x64:
                        SendInputReport(0x64, LinkStatus);
                        break;
                    case 0x67:
                        SendBattery();
                        break;
                    case 0x68:
                        var version = request[1] == 0x01 ? DongleFirmware : HeadsetFirmware;
                        SendInputReport(0x68, request[1], version[0], version[1], version[2]);
                        break;
                }
            }
        }

        /// <summary>
        /// Request [50 len F0 fn payload… replyLen]. A get is answered [50 len F0 fn value…], a set
        /// acknowledged [50 03 00 F0 fn], an unknown request refused [50 03 FB main fn].
        /// </summary>
        private void OnStm8Request(byte[] request)
        {
            byte fn = request[3];
            byte value = request[4];
            switch (request[2] == 0xF0 ? fn : -1)
            {
                case 0x00:
                case 0x0E:
                    var animation = request.Skip(5).Take(9).ToArray();
                    ForZones(value, zone =>
                    {
                        animations[zone] = animation;
                        if (fn == 0x00)
                            savedAnimations[zone] = animation;
                    });
                    break;
                case 0x01:
                    // Each read gives the next zone's animation, with every zone that shows the same.
                    int next = nextAnimationZone;
                    nextAnimationZone = (next + 1) % zoneMasks.Length;
                    byte mask = 0;
                    for (int zone = 0; zone < zoneMasks.Length; zone++)
                        if (animations[zone].SequenceEqual(animations[next]))
                            mask |= zoneMasks[zone];
                    SendStm8(fn, new[] { mask }.Concat(animations[next]).ToArray());
                    return;
                case 0x02:
                    // SetLed is not acknowledged.
                    ForZones(value, zone => leds[zone] = new[] { request[5], request[6], request[7] });
                    return;
                case 0x03:
                case 0x0F:
                    Brightness = value;
                    if (fn == 0x03)
                        savedBrightness = value;
                    break;
                case 0x04:
                    SendStm8(fn, Brightness);
                    return;
                case 0x05:
                    SendStm8(fn, LedEngineFirmware);
                    return;
                case 0x06:
                    PowerSavingsMode = value;
                    break;
                case 0x07:
                    SendStm8(fn, PowerSavingsMode);
                    return;
                case 0x0B:
                    ResetUserSettings();
                    break;
                case 0x10:
                    if ((value & 0x01) != 0)
                        Array.Copy(savedAnimations, animations, animations.Length);
                    if ((value & 0x02) != 0)
                        Brightness = savedBrightness;
                    break;
                case 0x11:
                    SendStm8(fn, SettingsFlags);
                    return;
                case 0x12:
                    SettingsFlags = value;
                    break;
                default:
                    SendInputReport(0x50, 0x03, 0xFB, request[2], fn);
                    return;
            }
            SendInputReport(0x50, 0x03, 0x00, 0xF0, fn);
        }

        private void SendStm8(byte fn, params byte[] value)
        {
            SendInputReport(new byte[] { 0x50, (byte)(value.Length + 2), 0xF0, fn }.Concat(value).ToArray());
        }

        private void SendBattery()
        {
            int tens = BatteryMillivolts / 10;
            SendInputReport(0x67, BatteryStatus, (byte)(tens >> 8), (byte)tens);
        }

        private void SendMic()
        {
            SendInputReport(0x5C, (byte)MicGain, MicMute);
        }

        private void ForZones(byte mask, Action<int> action)
        {
            for (int zone = 0; zone < zoneMasks.Length; zone++)
                if ((zoneMasks[zone] & mask) != 0)
                    action(zone);
        }

        // The radio chip's settings (ReloadDefaultSettings, 5E).
        private void ReloadDefaults()
        {
            MicGain = 0;
            MicMute = 0;
            SidetoneGain = 0;
        }

        // The LED controller's settings (ResetUserSettings, STM8 0B).
        private void ResetUserSettings()
        {
            Brightness = savedBrightness = 0xFF;
            PowerSavingsMode = 30;
            SettingsFlags = 0;
            for (int zone = 0; zone < zoneMasks.Length; zone++)
                animations[zone] = savedAnimations[zone] = defaultAnimation;
        }
    }
}
