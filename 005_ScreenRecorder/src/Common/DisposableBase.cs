using System;

namespace ScreenRecorder.Common
{
    /// <summary>
    /// Dispose pattern shared by the capture and enumerator classes: Dispose(bool) runs once, and
    /// CheckDisposed guards members that must not run afterwards.
    /// </summary>
    public abstract class DisposableBase : IDisposable
    {
        private bool _disposed;

        protected abstract void Dispose(bool disposing);

        protected void CheckDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
