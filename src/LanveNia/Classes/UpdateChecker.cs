/*
 * Launches an external updater with "-checkUpdate", first 5 seconds after Start and then every 8
 * hours, driven by one System.Threading.Timer. All timer and flag changes happen under a single
 * lock, so Start and the callback never replace the timer at the same moment. Each callback
 * disposes the current timer and creates the next one, so only one timer is alive at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace LanveNia.Classes
{
    public static class UpdateChecker
    {
        private static object _thisLock = new object();
        /// <summary>
        /// True from Start until the first callback finishes, so extra Start calls in that window
        /// do nothing.
        /// </summary>
        private static bool _checkingUpdate = false;
        private static Timer _updateCheckTimer;

        public static void Start()
        {
            lock (_thisLock)
            {
                if (!_checkingUpdate)
                {
                    _checkingUpdate = true;
                    if (_updateCheckTimer != null)
                    {
                        _updateCheckTimer.Dispose();
                        _updateCheckTimer = null;
                    }
                    // An infinite period makes this a one-shot; the callback schedules the recurring
                    // timer itself.
                    _updateCheckTimer = new Timer(new TimerCallback(updateCheckTimerCallBack), null, 5000, Timeout.Infinite);
                }
            }
        }

        private static void updateCheckTimerCallBack(object state)
        {
            lock (_thisLock)
            {
                _checkingUpdate = true;
                if (_updateCheckTimer != null)
                {
                    _updateCheckTimer.Dispose();
                    _updateCheckTimer = null;
                }
                try
                {
                    // The updater sits one folder above the assembly: an assembly in C:\App\Lib
                    // resolves to C:\App\ACCUpdater.exe.
                    var asDir = Path.GetDirectoryName(Assembly.GetAssembly(typeof(UpdateChecker)).Location);
                    asDir = Path.GetFullPath(asDir + @"\..\");
                    var exeName = Path.GetFullPath(asDir + "ACCUpdater.exe");

                    // Dispose only releases the process handle; it does not wait for the updater
                    // to exit.
                    Process.Start(new ProcessStartInfo(exeName, "-checkUpdate") { WorkingDirectory = asDir })?.Dispose();
                }
                catch (Exception)
                {
                }

                // Any launch failure was swallowed above, so the next check is still scheduled.
                _updateCheckTimer = new Timer(new TimerCallback(updateCheckTimerCallBack), null, TimeSpan.FromHours(8), TimeSpan.FromHours(8));

                _checkingUpdate = false;
            }
        }
    }
}
