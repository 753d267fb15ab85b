/*
 * Lists audio endpoints, all or only active ones, and returns the default speaker and microphone.
 * Raises AudioDeviceStateChanged when an endpoint is added, removed or changes state.
 */
using System.Collections.Generic;

namespace ScreenRecorder.Audio
{
    public interface IAudioDeviceEnumerator
    {
        event System.EventHandler<AudioDeviceStateChangedEventArgs> AudioDeviceStateChanged;

        IEnumerable<AudioDeviceItem> GetAllDevices();

        IEnumerable<AudioDeviceItem> GetActiveDevices();

        AudioDeviceItem GetDefaultSpeakerDevice();

        AudioDeviceItem GetDefaultMicrophoneDevice();
    }
}
