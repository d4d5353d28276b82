// Stand-in for the native remote-call bridge (Gaming.IPC.RpcServer.Wrapper): on Windows a native RPC
// runtime that native client programs call. It is not rebuilt here: it keeps the handlers the
// controllers register, where a caller of the service (a test, the example) reaches them, and hands
// every event to its subscribers. It has no transport of its own.
using System;
using System.Threading;
using Gaming.API.Shared;
using NLog;

namespace Gaming.IPC.RpcServer
{
    public class Wrapper
    {
        private static readonly Logger logger = LogManager.GetLogger("RpcServer");
        private static Wrapper instance;

        public Wrapper()
        {
            instance = this;
        }

        /// <summary>
        /// The instance made last.
        /// </summary>
        public static Wrapper getInstance()
        {
            return instance;
        }

        public IHeadsetAudioCli HeadsetAudio { get; private set; }
        public IHeadsetControlCli HeadsetControl { get; private set; }
        public IHeadsetStateCli HeadsetState { get; private set; }
        public IHeadsetEqualizerCli HeadsetEqualizer { get; private set; }

        /// <summary>
        /// Raised with the event's name and text for every RaiseEvent.
        /// </summary>
        public event Action<string, string> EventRaised;

        public void SetHeadsetAudio(IHeadsetAudioCli headsetAudio) => HeadsetAudio = headsetAudio;
        public void SetHeadsetControl(IHeadsetControlCli headsetControl) => HeadsetControl = headsetControl;
        public void SetHeadsetState(IHeadsetStateCli headsetState) => HeadsetState = headsetState;
        public void SetHeadsetEqualizer(IHeadsetEqualizerCli headsetEqualizer) => HeadsetEqualizer = headsetEqualizer;

        public void RaiseEvent(string name, string text)
        {
            logger.Info($"RPC event {name} ({text})");
            EventRaised?.Invoke(name, text);
        }

        /// <summary>
        /// Stands for the service loop: returns only when the process ends.
        /// </summary>
        public void StartRpcSevice()
        {
            logger.Info("RPC service running");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
