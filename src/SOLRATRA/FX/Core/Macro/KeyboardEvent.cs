/*
 * A keyboard step in a macro's event list, whose Type is always Keyboard because the constructor
 * sets it. It holds a virtual key code, a message number, a scan code, flags, an extra integer and
 * a key name. All of these are fixed by the constructor.
 */
namespace SOLRATRA.FX.Core.Macro
{
    using System;

    using SOLRATRA.FX.Core.Constant;

    public sealed class KeyboardEvent : MacroEvent
    {
        public KeyboardEvent(Guid id, ushort virtualKey, int msg, short scanCode, ushort flags, int extra, string keyName)
        {
            this.ID = id;
            this.Type = MacroEventType.Keyboard;
            this.VirtualKey = virtualKey;
            this.Msg = msg;
            this.ScanCode = scanCode;
            this.Flags = flags;
            this.Extra = extra;
            this.KeyName = keyName;
        }

        public override Guid ID { get; }
        public override MacroEventType Type { get; }
        public ushort VirtualKey { get; }
        public int Msg { get; }
        public short ScanCode { get; }
        public ushort Flags { get; }
        public int Extra { get;}
        public string KeyName { get; }
    }
}
