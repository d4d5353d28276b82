/*
 * Turns lighting animation requests into mouse backlight commands. PlayAnimation,
 * PlayCustomizedPredifinedAnimation and SetDeviceLights each hand their argument to a delegate
 * returned by the device manager's synchronized queue, which the constructor registered with a
 * paired duplicate finder and processor. The animation processors derive a mode, color set, tempo
 * and up to seven colors, scale the colors by the lighting manager's global brightness level, and
 * then call MouseDevice. Each animation finder reports a duplicate when another entry of its own
 * type is being compared or when any value of the other animation type is present.
 */
using NorlaLia.Core.Common;
using NorlaLia.Core.Lighting;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Lighting;
using System.Linq;

#pragma warning disable CS0162
namespace NorlaLia.Core.Device
{
    internal class LightingDevice
    {
        private DeviceManager _deviceManager;
        private System.Action<Animation> _playAnimationQueuer;
        private System.Action<PredefinedAnimation> _predefinedAnimationQueuer;
        private System.Action<bool> _setDeviceLightsQueuer;

        public LightingDevice(DeviceManager deviceManager)
        {
            _deviceManager = deviceManager;

            _playAnimationQueuer = _deviceManager.SynchronizedQueue.RegisterCallBack<Animation>(playAnimationDuplicateEntryFinderCallBack, playAnimationEntryProcessorCallBack);
            _predefinedAnimationQueuer = _deviceManager.SynchronizedQueue.RegisterCallBack<PredefinedAnimation>(predefinedAnimationDuplicateEntryFinderCallBack, predefinedAnimationEntryProcessorCallBack);
            _setDeviceLightsQueuer = _deviceManager.SynchronizedQueue.RegisterCallBack<bool>(setDeviceLightsDuplicateEntryFinderCallBack, setDeviceLightsEntryProcessorCallBack);
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Queues only animations whose first sequence step has at least one action, which lets the
        /// processor index Sequence[0].Actions[0] without checks; other requests are dropped, and
        /// Success is returned either way.
        /// </summary>
        public Result PlayAnimation(Animation animation, int profileId)
        {
            if (animation != null && animation.Sequence?.Count > 0 && animation != null && animation.Sequence[0]?.Actions?.Count > 0)
            {
                _playAnimationQueuer(animation);
            }
            return Result.Success;
        }

        public Result PlayCustomizedPredifinedAnimation(PredefinedAnimation animation, int profileId)
        {
            _predefinedAnimationQueuer(animation);
            return Result.Success;
        }

        public void SetColorsForMacroModes(uint[] newColors, int profileId)
        {
        }

        public void SetDeviceLights(bool goDark)
        {
            _setDeviceLightsQueuer(goDark);
        }

        /// <summary>
        /// GetType equality matches the exact PredefinedAnimation type only, not subclasses, so a
        /// derived value in allValues does not count.
        /// </summary>
        private bool playAnimationDuplicateEntryFinderCallBack(Animation animation, Animation[] animationsToCompareArray, System.Collections.Generic.IEnumerable<object> allValues)
        {
            if (animationsToCompareArray.Length > 0)
            {
                return true;
            }
            if (allValues.Any(a => a.GetType() == typeof(PredefinedAnimation)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the first action of the first step is applied; later actions and steps have no
        /// effect.
        /// </summary>
        private void playAnimationEntryProcessorCallBack(Animation animation)
        {
            LightingAction step = animation.Sequence[0].Actions[0];

            // Seven color slots, all starting at 0; only the slots an effect uses get values.
            uint[] ledColors = new uint[7];

            // Tempo 0, 1 and 2 map to Low, Medium and High; any other value keeps the Medium
            // default, and duration is always unlimited.
            var tempo = MouseDevice.BacklitTempo.Medium;
            switch (step.Tempo)
            {
                case 0: tempo = MouseDevice.BacklitTempo.Low; break;
                case 1: tempo = MouseDevice.BacklitTempo.Medium; break;
                case 2: tempo = MouseDevice.BacklitTempo.High; break;
            }
            var duration = MouseDevice.BacklitDuration.Unlimited;
            MouseDevice.BacklitMode mode;
            MouseDevice.BacklitColor colors;

            // Static gives one fixed color, Morphing two colors, and any other effect falls back
            // to Pulsing with one color. Colors are copied only when enough are supplied;
            // otherwise the slots stay 0.
            if (step.Effect == Effect.Static)
            {
                mode = MouseDevice.BacklitMode.Color;
                colors = MouseDevice.BacklitColor.Single;
                if (step.Color?.Length >= 1)
                {
                    ledColors[0] = step.Color[0];
                }
            }
            else if (step.Effect == Effect.Morphing)
            {
                mode = MouseDevice.BacklitMode.Morphing;
                colors = MouseDevice.BacklitColor.TwoColor;
                if (step.Color?.Length >= 2)
                {
                    ledColors[0] = step.Color[0];
                    ledColors[1] = step.Color[1];
                }
            }
            else
            {
                mode = MouseDevice.BacklitMode.Pulsing;
                colors = MouseDevice.BacklitColor.Single;
                if (step.Color?.Length >= 1)
                {
                    ledColors[0] = step.Color[0];
                }
            }

            // A global level of 0 overrides the effect with a single fixed color in Color mode. A
            // level of -1 uses the step's own brightness, so step.Brightness 80 scales each slot
            // by 0.8. Any other level is a percentage for every slot: 40 scales by 0.4 and
            // step.Brightness is ignored.
            var globalBrightness = ((LightingManager)_deviceManager.LightingManager).GlobalBrightnessLevel;
            if (globalBrightness != 0)
            {
                for (int i = 0; i < ledColors.Length; i++)
                {
                    if (globalBrightness == -1)
                    {
                        ledColors[i] = ColorSpec.AdjustBrightness(ledColors[i], step.Brightness / 100.0);
                    }
                    else
                    {
                        ledColors[i] = ColorSpec.AdjustBrightness(ledColors[i], globalBrightness / 100.0);
                    }
                }
            }
            else
            {
                mode = MouseDevice.BacklitMode.Color;
                colors = MouseDevice.BacklitColor.Single;
                ledColors[0] = 0xFF000000;
            }

            // Color mode, including the zero-brightness override, sends the one color three times
            // through SetLEDColor and returns, so it never reaches SetAnimationStatic.
            if (mode == MouseDevice.BacklitMode.Color)
            {
                MouseDevice.SetLEDColor(_deviceManager, ledColors[0], ledColors[0], ledColors[0]);
                return;
            }
            MouseDevice.SetAnimationStatic(_deviceManager, ledColors, colors, mode, tempo, duration);
        }

        /// <summary>
        /// Mirrors the Animation finder: true for any other PredefinedAnimation being compared or
        /// any exact Animation in allValues.
        /// </summary>
        private bool predefinedAnimationDuplicateEntryFinderCallBack(PredefinedAnimation animation, PredefinedAnimation[] animationsToCompareArray, System.Collections.Generic.IEnumerable<object> allValues)
        {
            if (animationsToCompareArray.Length > 0)
            {
                return true;
            }
            if (allValues.Any(a => a.GetType() == typeof(Animation)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The effect is chosen from the predefined ID alone; any ID not listed below returns
        /// before touching the device.
        /// </summary>
        private void predefinedAnimationEntryProcessorCallBack(PredefinedAnimation animation)
        {
            uint[] ledColors = new uint[7];

            var tempo = MouseDevice.BacklitTempo.Medium;
            switch (animation.Tempo)
            {
                case 0: tempo = MouseDevice.BacklitTempo.Low; break;
                case 1: tempo = MouseDevice.BacklitTempo.Medium; break;
                case 2: tempo = MouseDevice.BacklitTempo.High; break;
            }
            var duration = MouseDevice.BacklitDuration.Unlimited;
            MouseDevice.BacklitMode mode;
            MouseDevice.BacklitColor colors;

            /// <summary>Breathing</summary>
            if (animation.ID == 7)
            {
                mode = MouseDevice.BacklitMode.Breathing;
                colors = MouseDevice.BacklitColor.Single;
                if (animation.Colors?.Length >= 1)
                {
                    ledColors[0] = animation.Colors[0];
                }
            }
            /// <summary>Spectrum</summary>
            else if (animation.ID == 8)
            {
                // The spectrum variants fill all seven slots with fixed colors and ignore
                // animation.Colors.
                mode = MouseDevice.BacklitMode.Spectrum;
                colors = MouseDevice.BacklitColor.Rainbow;
                ledColors[0] = 0xFFFF0000;
                ledColors[1] = 0xFFFFA500;
                ledColors[2] = 0xFFFFFF00;
                ledColors[3] = 0xFF008000;
                ledColors[4] = 0xFF00C0FF;
                ledColors[5] = 0xFF0000FF;
                ledColors[6] = 0xFF800080;
            }
             /// <summary>Firework</summary>
            else if (animation.ID == 14)
            {
                mode = MouseDevice.BacklitMode.FireWork;
                colors = MouseDevice.BacklitColor.Single;
                if (animation.Colors?.Length >= 1)
                {
                    ledColors[0] = animation.Colors[0];
                }
            }
            else if (animation.ID == 19)
            {
                // Uses a fixed color whatever animation.Colors holds.
                mode = MouseDevice.BacklitMode.Color;
                colors = MouseDevice.BacklitColor.Single;
                ledColors[0] = 0xFF00F0F0;
            }
            /// <summary>Rotary</summary>
            else if (animation.ID == 25)
            {
                mode = MouseDevice.BacklitMode.Rotary;
                colors = MouseDevice.BacklitColor.Single;
                if (animation.Colors?.Length >= 1)
                {
                    ledColors[0] = animation.Colors[0];
                }
            }
            /// <summary>Rotary Two Color</summary>
            else if (animation.ID == 26)
            {
                mode = MouseDevice.BacklitMode.Rotary;
                colors = MouseDevice.BacklitColor.TwoColor;
                if (animation.Colors?.Length >= 2)
                {
                    ledColors[0] = animation.Colors[0];
                    ledColors[1] = animation.Colors[1];
                }
            }
            /// <summary>Rotary Spectrum</summary>
            else if (animation.ID == 27)
            {
                mode = MouseDevice.BacklitMode.RotaryRainbow;
                colors = MouseDevice.BacklitColor.Rainbow;
                ledColors[0] = 0xFFFF0000;
                ledColors[1] = 0xFFFFA500;
                ledColors[2] = 0xFFFFFF00;
                ledColors[3] = 0xFF008000;
                ledColors[4] = 0xFF00C0FF;
                ledColors[5] = 0xFF0000FF;
                ledColors[6] = 0xFF800080;
            }
            else
            {
                return;
            }

            // Same brightness rule as for animations, using animation.Brightness when the level is
            // -1; the fixed spectrum colors are scaled too.
            var globalBrightness = ((LightingManager)_deviceManager.LightingManager).GlobalBrightnessLevel;
            if (globalBrightness != 0)
            {
                for (int i = 0; i < ledColors.Length; i++)
                {
                    if (globalBrightness == -1)
                    {
                        ledColors[i] = ColorSpec.AdjustBrightness(ledColors[i], animation.Brightness / 100.0);
                    }
                    else
                    {
                        ledColors[i] = ColorSpec.AdjustBrightness(ledColors[i], globalBrightness / 100.0);
                    }
                }
            }
            else
            {
                mode = MouseDevice.BacklitMode.Color;
                colors = MouseDevice.BacklitColor.Single;
                ledColors[0] = 0xFF000000;
             }
           
            // Unlike the animation path, Color mode here (ID 19 or the zero-brightness override)
            // still goes through SetAnimationStatic rather than SetLEDColor.
            MouseDevice.SetAnimationStatic(_deviceManager, ledColors, colors, mode, tempo, duration);
        }

        /// <summary>
        /// Always false, so no light-switch request is treated as a duplicate.
        /// </summary>
        private bool setDeviceLightsDuplicateEntryFinderCallBack(bool goDark, bool[] goDarkCompareArray, System.Collections.Generic.IEnumerable<object> allValues)
        {
            return false;
        }

        private void setDeviceLightsEntryProcessorCallBack(bool goDark)
        {
            // The device keeps the last color set, this is a NOP for the mouse
        }
    }
}
