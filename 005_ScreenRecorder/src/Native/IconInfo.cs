using System;
using System.Runtime.InteropServices;

namespace ScreenRecorder.Native
{
    /// <summary>
    /// Sequential layout keeps field order and packing matching the native ICONINFO structure, so
    /// reordering, removing or adding fields breaks marshaling.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IconInfo
    {
        /// <summary>
        /// Marshaled as the 4-byte Win32 BOOL rather than a 1-byte bool, which keeps the offsets of
        /// every following field correct.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool fIcon; // Specifies whether this structure defines an icon or a cursor. A value of
                           // TRUE specifies
                           // an icon; FALSE specifies a cursor.
        public int xHotspot;
        public int yHotspot; // Specifies the y-coordinate of a cursor's hot spot. If this structure defines an icon, the hot
                             // spot is always in the center of the icon, and this member is ignored.
        public IntPtr hbmMask; // (HBITMAP) Specifies the icon bitmask bitmap. If this structure defines a black
                               // and white
                               // icon, the bitmask is formatted so that the upper half is the icon AND bitmask and
                               // the
                               // lower half is the icon XOR bitmask. Under this condition, the height should be an
                               // even multiple of two. If this structure defines a color icon, this mask only
                               // defines the
                               // AND bitmask of the icon.
        public IntPtr hbmColor; // (HBITMAP) Handle to the icon color bitmap. This member can be optional if this
                                // structure defines a black and white icon. The AND bitmask of hbmMask is
                                // applied with the SRCAND
                                // flag to the destination; subsequently, the color bitmap is applied
                                // (using XOR) to the
                                // destination by using the SRCINVERT flag.
    }
}
