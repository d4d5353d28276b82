/*
 * Event arguments pairing an event name with an object array, giving typed access to the first
 * element only.
 */
using System;
using System.Linq;

namespace Gaming.IPC.Shared
{
    public class EventReceivedEventArgs : EventArgs
    {
        public string EventName { get; set; }

        public object[] Data { get; set; }

        public EventReceivedEventArgs(string eventName, object[] data)
        {
            EventName = eventName;
            Data = data;
        }


        /// <summary>
        /// False for null or empty Data or a null first element; otherwise checks that element
        /// against T, so Data {5, "x"} gives true for int.
        /// </summary>
        public bool HasData<T>()
        {
            if (Data == null)
            {
                return false;
            }

            if (Data.Length == 0)
            {
                return false;
            }

            var obj = Data.FirstOrDefault();
            if (obj == null)
            {
                return false;
            }

            return obj is T;
        }


        /// <summary>
        /// Returns default(T) whenever HasData fails, so callers can't tell a missing value from a
        /// type mismatch.
        /// </summary>
        public T GetData<T>()
        {
            if (!HasData<T>())
            {
                return default(T);
            }

            return (T)Data.First();
        }
    }
}
