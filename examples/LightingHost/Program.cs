/*
 * Prints the headset's state through the HeadsetState client, then drives the headset through
 * DeviceManager: it initializes the manager, plays a looped pulse animation, halves the global
 * brightness and lists the macro modes. Each step's result is printed rather than checked, so the
 * program runs to its end whatever the service answers.
 */
using System;
using System.Collections.Generic;
using Gaming.API.HeadsetState;
using Gaming.API.RenreRa;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Lighting;

namespace LightingHost
{
    /// <summary>
    /// Does a host lighting program's part while MainControllerHost runs: reads the headset's state
    /// through the HeadsetState client, then drives the headset through the plug-in's DeviceManager.
    /// </summary>
    class Program
    {
        static void Main()
        {
            var state = new HeadsetState();
            var battery = state.GetHeadsetBatteryState();
            Console.WriteLine($"Battery: {battery.Level}% ({battery.BatteryStatus})");
            Console.WriteLine($"Headset firmware: {state.GetHeadsetFwVersion()}, dongle firmware: {state.GetDongleFwVersion()}");
            Console.WriteLine($"Headset presence: {state.GetHeadsetPresence()}");

            // Initialize reads the metadata and creates LightingManager and MacroModeProvider;
            // both are null before it, so the lines below depend on it having got past
            // GetStaticInfo.
            var device = new DeviceManager();
            Console.WriteLine($"Initialize: {device.Initialize()} ({device.Name}, connected: {device.IsConnected})");

            // A green pulse on both LEDs.
            var animation = new Animation();
            animation.Sequence.Add(new Sequence
            {
                IsLooped = true,
                LEDs = new List<int> { 1, 2 },
                Actions = new List<LightingAction> { new LightingAction { Effect = Effect.Pulse, Brightness = 100, Color = new uint[] { 0x00FF00 } } }
            });
            Console.WriteLine($"PlayAnimation: {device.LightingManager.PlayAnimation(animation)}");
            Console.WriteLine($"SetGlobalBrightnessLevel(50): {device.LightingManager.SetGlobalBrightnessLevel(50)}");

            var macroModes = device.MacroModeProvider;
            // The X6 format writes each colour as six upper-case hex digits, so 0x00FF00 prints as
            // #00FF00.
            Console.WriteLine($"Macro modes: {macroModes.MacroModesCount}, current {macroModes.CurrentMode}, colours {string.Join(", ", Array.ConvertAll(macroModes.Colors, c => $"#{c:X6}"))}");
        }
    }
}
