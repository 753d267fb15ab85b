using System;

namespace ScreenRecorder.Common
{
    public static class MemoryHelper
    {
        /// <summary>
        /// Collects garbage and runs pending finalizers, so large frame bitmaps are released at once.
        /// </summary>
        public static void FreeMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }
}
