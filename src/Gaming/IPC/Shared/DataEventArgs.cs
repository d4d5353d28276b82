/*
 * Abstract base event arguments holding a byte array and a separately settable length.
 */
using System;

namespace Gaming.IPC.Shared
{
    public abstract class DataEventArgs : EventArgs
    {
        public byte[] Data { get; set; }

        public int Length { get; set; }
    }
}
