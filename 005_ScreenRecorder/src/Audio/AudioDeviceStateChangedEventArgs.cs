/*
 * Event data pairing a device ID with its new state; both are set once in the constructor and then
 * read-only.
 */
using System;

namespace ScreenRecorder.Audio
{
    public class AudioDeviceStateChangedEventArgs : EventArgs
    {
        public string ID { get; }
        public AudioDeviceState State { get; }

        public AudioDeviceStateChangedEventArgs(string id, AudioDeviceState state)
        {
            ID = id;
            State = state;
        }
    }
}
