using System;
using System.Collections.ObjectModel;
using System.Drawing;

namespace ScreenRecorder.Common
{
    public static class Extensions
    {
        /// <summary>
        /// Disposes the object when it is IDisposable; errors while disposing are ignored.
        /// </summary>
        public static void TryDispose(this object o)
        {
            try
            {
                (o as IDisposable)?.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rounds each odd dimension down to an even one, as the H.264 encoders need.
        /// </summary>
        public static Size Even(this Size size)
        {
            return new Size(size.Width & ~1, size.Height & ~1);
        }

        /// <summary>
        /// Adds on the UI thread, so bound views may observe the collection.
        /// </summary>
        public static void SafeAdd<T>(this ObservableCollection<T> collection, T item)
        {
            UIHelper.Invoke(() => collection.Add(item));
        }

        public static void SafeClear<T>(this ObservableCollection<T> collection)
        {
            UIHelper.Invoke(collection.Clear);
        }
    }
}
