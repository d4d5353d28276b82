/*
 * Translates per-key action assignments into macro button data and writes it to the mouse.
 * SetKeyActions passes the list to a delegate that the constructor obtained by registering the
 * duplicate finder and processor callbacks with the device manager's synchronized queue. The
 * processor turns the first mode's action of each key into a switch code plus ordered make, break
 * and delay records closed by an end marker. It then records the list as current and sends the
 * entries sorted by button id. CurrentActionsPerKey and the processor share _currentActionsPerKey
 * under a lock on this instance.
 */
using NorlaLia.Core.Common;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Macro;
using System;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable CS0169
namespace NorlaLia.Core.Device
{
    internal class MacroDevice
    {
        private DeviceManager _deviceManager;
        private System.Action<IList<ActionPerKey>> _setKeyActionsQueuer;
        /// <summary>
        /// Null until the first list is processed; holds the caller's list reference, not a copy.
        /// </summary>
        private IList<ActionPerKey> _currentActionsPerKey;

        internal IList<ActionPerKey> CurrentActionsPerKey
        {
            get
            {
                lock (this)
                {
                    return _currentActionsPerKey;
                }
            }
        }

        public MacroDevice(DeviceManager deviceManager)
        {
            _deviceManager = deviceManager;

            _setKeyActionsQueuer = _deviceManager.SynchronizedQueue.RegisterCallBack<IList<ActionPerKey>>(setKeyActionsDuplicateEntryFinderCallBack, setKeyActionsEntryProcessorCallBack);
        }

        public void Start()
        {

        }

        public void Stop()
        {

        }

        /// <summary>
        /// Returns Success once the list is handed to the queue delegate; the result does not
        /// reflect the later device write, and isTemporal and profileId play no part.
        /// </summary>
        public SOLRATRA.FX.Core.Constant.Result SetKeyActions(IList<ActionPerKey> actionsPerKey, bool isTemporal, int profileId)
        {
            _setKeyActionsQueuer(actionsPerKey);
            return Result.Success;
        }

        public int GetCurrentMacroMode()
        {
            return 0;
        }

        public void SetCurrentMacroMode(int modeID)
        {

        }

        /// <summary>
        /// Keys with no modes are skipped and get no entry; for the rest only ActionPerMode[0] is
        /// used. Actions other than keystroke or macro still produce an entry carrying only its
        /// switch code, with no records and no end marker.
        /// </summary>
        private void setKeyActionsEntryProcessorCallBack(IList<ActionPerKey> actionsPerKey)
        {
            List<MouseDevice.MacroData> macroDataList = new List<MouseDevice.MacroData>();

            foreach (ActionPerKey actionPerKey in actionsPerKey)
            {
                if (actionPerKey.ActionPerMode.Count > 0)
                {
                    KeyAction action = actionPerKey.ActionPerMode[0].Macro;
                    IList<MacroEvent> macroEvents = null;

                    MouseDevice.MacroData macroData;
                    // Checked in order: Vendor for the two disable actions, then Sniper for the
                    // sniper type or the one fixed action ID, else Default. KeyID is cast to byte,
                    // so it must be within 0 to 255.
                    if (action.ActionType == ActionType.DisableLeftWinKey || action.ActionType == ActionType.DisableAmdDialKey)
                    {
                        macroData = new MouseDevice.MacroData((byte)actionPerKey.KeyID, MouseDevice.SwitchCodeType.Vendor);
                    }
                    else if (action.ActionType == ActionType.SniperKey || action.ID == new Guid("{C2572AE1-A383-4CB5-9EFB-C673309D7495}"))
                    {
                        macroData = new MouseDevice.MacroData((byte)actionPerKey.KeyID, MouseDevice.SwitchCodeType.Sniper);
                    }
                    else
                    {
                        macroData = new MouseDevice.MacroData((byte)actionPerKey.KeyID, MouseDevice.SwitchCodeType.Default);
                    }
                    macroDataList.Add(macroData);

                    // Keystrokes are rebuilt as a chord: only keyboard events are kept, split into
                    // modifiers and other keys in event order, and the original press/release
                    // order and any delays are discarded.
                    if (action.ActionType == ActionType.KeyStroke)
                    {
                        Keystroke keystroke = (Keystroke)action;
                        macroEvents = new List<MacroEvent>();

                        List<ushort> modifiers = new List<ushort>();
                        List<ushort> keys = new List<ushort>();

                        foreach (MacroEvent macroEvent in keystroke.Events)
                        {
                            if (macroEvent.Type == MacroEventType.Keyboard)
                            {
                                if (isModifierKey(((KeyboardEvent)macroEvent).VirtualKey))
                                {
                                    modifiers.Add(((KeyboardEvent)macroEvent).VirtualKey);
                                }
                                else
                                {
                                    keys.Add(((KeyboardEvent)macroEvent).VirtualKey);
                                }
                            }
                        }

                        // Press modifiers
                        foreach (ushort key in modifiers)
                        {
                            KeyboardEvent keyboardEvent = new KeyboardEvent(Guid.Empty, key, 0, 0, 0, 0, "");
                            macroEvents.Add(keyboardEvent);
                        }

                        // Press keys
                        foreach (ushort key in keys)
                        {
                            // Each key is pressed (fifth argument 0) and released (fifth argument
                            // 1) before the next, while the modifiers stay held.
                            KeyboardEvent keyboardEvent = new KeyboardEvent(Guid.Empty, key, 0, 0, 0, 0, "");
                            macroEvents.Add(keyboardEvent);

                            keyboardEvent = new KeyboardEvent(Guid.Empty, key, 0, 0, 1, 0, "");
                            macroEvents.Add(keyboardEvent);
                        }

                        // Release modifiers
                        modifiers.Reverse();
                        // The reverse above makes the last modifier pressed the first released:
                        // Ctrl, Shift and A give Ctrl press, Shift press, A press, A release,
                        // Shift release, Ctrl release.
                        foreach (ushort key in modifiers)
                        {
                            KeyboardEvent keyboardEvent = new KeyboardEvent(Guid.Empty, key, 0, 0, 1, 0, "");
                            macroEvents.Add(keyboardEvent);
                        }
                    }
                    else if (action.ActionType == ActionType.Macro)
                    {
                        // Macro events are used as given; any event that is neither a delay nor a
                        // keyboard event is dropped below.
                        macroEvents = ((Macro)action).Events;
                    }

                    // Append if there is anything to append
                    if (macroEvents != null)
                    {
                        foreach (MacroEvent macroEvent in macroEvents)
                        {
                            if (macroEvent.Type == MacroEventType.TimeSpan)
                            {
                                TimeSpanEvent delayEvent = (TimeSpanEvent)macroEvent;

                                MouseDevice.MacroKeyData macroKeyData = new MouseDevice.MacroKeyData();
                                macroData._macroKeyDataList.Add(macroKeyData);

                                macroKeyData.SetDelay(delayEvent.Milliseconds);
                            }
                            else if (macroEvent.Type == MacroEventType.Keyboard)
                            {
                                KeyboardEvent keyboardEvent = (KeyboardEvent)macroEvent;

                                MouseDevice.MacroKeyData macroKeyData = new MouseDevice.MacroKeyData();
                                macroData._macroKeyDataList.Add(macroKeyData);

                                // Bit 0 of Flags picks the record: clear gives a make, set gives a
                                // break; other bits are ignored.
                                if ((keyboardEvent.Flags & 1) == 0)
                                {
                                    macroKeyData.SetNormalKeyMake(keyboardEvent.VirtualKey);
                                }
                                else
                                {
                                    macroKeyData.SetNormalKeyBreak(keyboardEvent.VirtualKey);
                                }
                            }
                        }

                        // Append end marker
                        {
                            // Added whenever an event list exists, even an empty one, so a macro
                            // with no events yields a lone end record.
                            MouseDevice.MacroKeyData macroKeyData = new MouseDevice.MacroKeyData();
                            macroData._macroKeyDataList.Add(macroKeyData);
                            macroKeyData.SetEnd();
                        }
                    }
                }
            }

            lock (this)
            {
                // Recorded before the device write, so CurrentActionsPerKey shows this list even
                // if SetMacroKey then throws.
                _currentActionsPerKey = actionsPerKey;
            }

            // OrderBy is a stable ascending sort, so entries with equal _buttonId keep their input
            // order.
            var sortedMacroDataList = macroDataList.OrderBy(m => m._buttonId).ToList();

            MouseDevice.SetMacroKey(_deviceManager, sortedMacroDataList);

        }

        /// <summary>
        /// Returns true whenever the compare array has any element, without looking at its
        /// contents.
        /// </summary>
        private bool setKeyActionsDuplicateEntryFinderCallBack(IList<ActionPerKey> actionsPerKey, IList<ActionPerKey>[] actionsPerKeyToCompareArray, IEnumerable<object> allValues)
        {
            if (actionsPerKeyToCompareArray.Length > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enum.IsDefined requires the enum's underlying type, which the ushort argument matches;
        /// it is true only for the codes listed in ModifierKeys.
        /// </summary>
        private static bool isModifierKey(ushort virtualKey)
        {
            return Enum.IsDefined(typeof(ModifierKeys), virtualKey);
        }

        /// <summary>
        /// Both the generic and the left and right codes count, so a keystroke may use either form.
        /// </summary>
        private enum ModifierKeys : ushort
        {
            Shift = (ushort)NativeMethods.VirtualKeyShort.SHIFT,
            Control = (ushort)NativeMethods.VirtualKeyShort.CONTROL,
            Menu = (ushort)NativeMethods.VirtualKeyShort.MENU,
            LeftWindows = (ushort)NativeMethods.VirtualKeyShort.LWIN,
            RightWindows = (ushort)NativeMethods.VirtualKeyShort.RWIN,
            LeftShift = (ushort)NativeMethods.VirtualKeyShort.LSHIFT,
            RightShift = (ushort)NativeMethods.VirtualKeyShort.RSHIFT,
            LeftControl = (ushort)NativeMethods.VirtualKeyShort.LCONTROL,
            RightControl = (ushort)NativeMethods.VirtualKeyShort.RCONTROL,
            LeftMenu = (ushort)NativeMethods.VirtualKeyShort.LMENU,
            RightMenu = (ushort)NativeMethods.VirtualKeyShort.RMENU
        }
    }
}
