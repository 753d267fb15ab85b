/*
 * Flag for Win32 GetAncestor; GA_ROOT requests the root window of the given window.
 */
namespace ScreenRecorder.Native
{
    enum GaFlags
    {
        GA_ROOT = 2
    }
}
