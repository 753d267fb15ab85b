/*
 * Bit flags for an audio endpoint's state. The enumerator casts NAudio's DeviceState straight into
 * this type, so the values must match it.
 */
using System;

namespace ScreenRecorder.Audio
{
    [Flags]
    public enum AudioDeviceState
    {
        Active = 1,

        Disabled = 2,

        NotPresent = 4,

        Unplugged = 8,
    }
}
