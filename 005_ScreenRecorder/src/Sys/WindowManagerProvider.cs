/*
 * Every call builds a new WindowManager backed by a freshly created screen manager provider, so
 * each caller gets its own instance.
 */
namespace ScreenRecorder.Sys
{
    public class WindowManagerProvider : IWindowManagerProvider
    {
        public IWindowManager GetWindowManager()
        {
            return new WindowManager(ProviderFactory.CreateScreenManagerProvider());
        }
    }
}
