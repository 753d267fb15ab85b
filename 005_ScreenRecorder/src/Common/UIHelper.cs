using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ScreenRecorder.Common
{
    public static class UIHelper
    {
        /// <summary>
        /// Runs the function on the WPF application's dispatcher thread when a WPF application is
        /// running; otherwise (no application, or a program without WPF) on the calling thread.
        /// </summary>
        public static T Invoke<T>(Func<T> func)
        {
            if (AppDomain.CurrentDomain.GetAssemblies().Any(p => p.GetName().Name == "PresentationFramework"))
            {
                return InvokeOnDispatcher(func);
            }

            return func();
        }

        public static void Invoke(Action action)
        {
            Invoke(() =>
            {
                action();
                return true;
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static T InvokeOnDispatcher<T>(Func<T> func)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                return func();
            }

            return dispatcher.Invoke(func);
        }
    }
}
