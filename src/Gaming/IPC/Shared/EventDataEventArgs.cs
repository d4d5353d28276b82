/*
 * Concrete subclass of DataEventArgs with no members, instantiable where the abstract base is not.
 */
namespace Gaming.IPC.Shared
{
    public class EventDataEventArgs : DataEventArgs
    {
    }
}
