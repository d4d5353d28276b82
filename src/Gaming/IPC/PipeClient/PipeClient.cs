/*
 * Abstract pipe client whose constructor hands its pipe name, plus a fixed true flag, to
 * PipeClientMessages.
 */
namespace Gaming.IPC.PipeClient
{
    using Gaming.IPC.Shared;
    using System.IO.Pipes;

    public abstract class PipeClient : PipeClientMessages
    {
        public PipeClient(string pipeName)
            : base(pipeName, true)
        {
        }
    }
}
