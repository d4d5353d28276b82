using System;

namespace TeldeRa
{
    public partial class HidHelper : IDisposable
    {
        private IntPtr _deviceHandle;
        private IntPtr _deviceHandleOverLapped;
        private string _interfaceName;

        protected virtual void Dispose(bool disposing)
        {
            // Cleanup runs only when disposing is true; false does nothing.
            if (disposing)
            {
                // Dispose managed resources here
                il();
            }
        }

        // Implement the IDisposable interface
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Skips any finalizer, since cleanup has already run.
            GC.SuppressFinalize(this);
        }
    }
}
