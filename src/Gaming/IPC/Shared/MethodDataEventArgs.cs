/*
 * Another member-less concrete DataEventArgs, told apart from EventDataEventArgs only by its type.
 */
namespace Gaming.IPC.Shared
{
    public class MethodDataEventArgs : DataEventArgs
    {
    }
}
