/*
 * Exception with the fixed message "Audio device not found."; it takes no arguments.
 */
using System;

namespace ScreenRecorder.Audio
{
    public class AudioDeviceNotFoundException : Exception
    {
        public AudioDeviceNotFoundException() : base("Audio device not found.")
        {
        }
    }
}
