using Gaming.Controllers.MainController;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Gaming.TestApps.MainControllerHost
{
    class Program
    {

        private static NLog.Logger logger = NLog.LogManager.GetLogger("MainControllerHost");

        static MainController mainController;

        static System.Threading.ManualResetEvent closeDownResetEvent = new System.Threading.ManualResetEvent(false);

        // https://social.msdn.microsoft.com/Forums/vstudio/en-US/ccc4fa27-b6ee-4061-87da-9437c1d69d59/capturing-console-application-close-event-c?forum=csharpgeneral
        #region unmanaged

        // Declare the SetConsoleCtrlHandler function
        // as external and receiving a delegate.

        [DllImport("kernel32.dll", EntryPoint = "SetConsoleCtrlHandler", SetLastError = true)]
        static extern bool SetConsoleCtrlHandler(ConsoleEventDelegate callback, bool add);
        // A delegate type to be used as the handler routine
        // for SetConsoleCtrlHandler.

        delegate bool ConsoleEventDelegate(EventType eventTypes);
        /// <summary>
        /// The native side keeps only a function pointer, so this static reference keeps the
        /// delegate alive for the process lifetime; a collected delegate would crash when Windows
        /// calls it.
        /// </summary>
        static ConsoleEventDelegate handler; // Keeps it from getting garbage collected
        // An enumerated type for the control messages
        // sent to the handler routine.

        public enum EventType
        {
            /// <summary>
            /// Values must match the Windows control codes; 3 and 4 are not used.
            /// </summary>
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT = 1,
            CTRL_CLOSE_EVENT = 2,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT = 6
        }
        #endregion


        static void Main(string[] args)
        {
            handler = new ConsoleEventDelegate(ConsoleEventCallback);
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                SetConsoleCtrlHandler(handler, true);
            }
            else
            {
                // kernel32 is not there: Ctrl+C reaches the same callback.
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    handler(EventType.CTRL_C_EVENT);
                };
            }

            logger.Info("MainControllerHost started -----------------------------------------------------------");

            // Must be created after the handler is registered, since nothing disposes it if the
            // console closes before registration.
            mainController = new MainController();


            //This is the way to work out when handler has been used
            closeDownResetEvent.WaitOne();


        }



        // A callback that is invoked when the user attempts
        // to close the console application.
        private static bool ConsoleEventCallback(EventType eventType)
        {
            // The process ends once Main returns, so Main's wait is released only after the log
            // and Dispose below have run. An event before the controller exists has nothing to
            // dispose.
            logger.Info($"MainControllerHost cleaning up {eventType} -----------------------------------------------------------");
            mainController?.Dispose();
            logger.Info("MainControllerHost cleaned up -----------------------------------------------------------");
            closeDownResetEvent.Set();
            // Returning false passes the event on to the next handler, which by default ends the
            // process.
            return false;
        }
    }
}
