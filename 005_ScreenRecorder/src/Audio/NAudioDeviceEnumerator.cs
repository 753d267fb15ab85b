/*
 * Wraps NAudio's MMDeviceEnumerator to list endpoints as AudioDeviceItem objects and forward
 * endpoint notifications. All instances share one static enumerator and one notification client.
 * These are created when the list of live instances goes from empty to one and released when it
 * empties again, with the list guarded by a lock. Each notification is fanned out to every live
 * instance's AudioDeviceStateChanged event. Every MMDevice obtained here is copied into a plain
 * item and disposed at once.
 */
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using ScreenRecorder.Common;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ScreenRecorder.Audio
{
    public class NAudioDeviceEnumerator : DisposableBase, IAudioDeviceEnumerator
    {
        /// <summary>
        /// The live instances. The count drives the shared setup and teardown, and the notification
        /// client reads the list to fan out events.
        /// </summary>
        private static readonly List<NAudioDeviceEnumerator> s_r_instances = new List<NAudioDeviceEnumerator>();
        private static readonly object s_r_lock = new object();

        private static MMDeviceEnumerator s_deviceEnumerator;
        private static IMMNotificationClient s_notificationClient;
        /// <summary>
        /// The handle keeps the notification client from being collected while it is registered
        /// with the native enumerator. It is freed on the last Dispose.
        /// </summary>
        private static GCHandle s_notificationClientGCHandle;

        public NAudioDeviceEnumerator()
        {
            lock (s_r_lock)
            {
                s_r_instances.Add(this);

                // Only the first instance creates the shared objects. For example, constructing A
                // and then B creates them once; disposing A keeps them, and disposing B releases
                // them.
                if (s_r_instances.Count == 1)
                {
                    s_deviceEnumerator = new MMDeviceEnumerator();
                    s_notificationClient = new MMNotificationClient();
                    s_notificationClientGCHandle = GCHandle.Alloc(s_notificationClient);

                    s_deviceEnumerator.RegisterEndpointNotificationCallback(s_notificationClient);
                }
            }
        }

        public event System.EventHandler<AudioDeviceStateChangedEventArgs> AudioDeviceStateChanged;

        private void OnAudioDeviceStateChanged(string id, AudioDeviceState state)
        {
            // Raised from within the notification client's callbacks.
            AudioDeviceStateChanged?.Invoke(this, new AudioDeviceStateChangedEventArgs(id, state));
        }

        /// <summary>
        /// The casts depend on AudioDeviceType and AudioDeviceState sharing numeric values with
        /// DataFlow and DeviceState. The MMDevice is disposed after copying, so the caller gets no
        /// native object to manage.
        /// </summary>
        private AudioDeviceItem CreateAudioDeviceItemAndDisposeMMDevice(MMDevice mmDevice)
        {
            var device = new AudioDeviceItem()
            {
                ID = mmDevice.ID,
                InstanceId = mmDevice.InstanceId,
                DeviceFriendlyName = mmDevice.DeviceFriendlyName,
                FriendlyName = mmDevice.FriendlyName,
                AudioDeviceType = (AudioDeviceType)mmDevice.DataFlow,
                AudioDeviceState = (AudioDeviceState)mmDevice.State
            };
            mmDevice.Dispose();
            return device;
        }

        /// <summary>
        /// As an iterator, both CheckDisposed and the enumeration run on the first MoveNext, not
        /// when the method is called. The results include disabled, missing and unplugged
        /// endpoints.
        /// </summary>
        public IEnumerable<AudioDeviceItem> GetAllDevices()
        {
            CheckDisposed();

            var mmDevices = s_deviceEnumerator.EnumerateAudioEndPoints(DataFlow.All, DeviceState.All);
            foreach (var mmDevice in mmDevices)
            {
                yield return CreateAudioDeviceItemAndDisposeMMDevice(mmDevice);
            }
        }

        public IEnumerable<AudioDeviceItem> GetActiveDevices()
        {
            CheckDisposed();

            var mmDevices = s_deviceEnumerator.EnumerateAudioEndPoints(DataFlow.All, DeviceState.Active);
            foreach (var mmDevice in mmDevices)
            {
                yield return CreateAudioDeviceItemAndDisposeMMDevice(mmDevice);
            }
        }

        /// <summary>
        /// Uses the multimedia role. Returns null when there is no default endpoint or when any
        /// exception occurs, including when the shared enumerator has already been released.
        /// </summary>
        public AudioDeviceItem GetDefaultSpeakerDevice()
        {
            try
            {
                var mmDevice = s_deviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                if (mmDevice == null)
                {
                    return null;
                }

                return CreateAudioDeviceItemAndDisposeMMDevice(mmDevice);
            }
            catch
            {
                return null;
            }
        }

        public AudioDeviceItem GetDefaultMicrophoneDevice()
        {
            try
            {
                var mmDevice = s_deviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia);
                if (mmDevice == null)
                {
                    return null;
                }

                return CreateAudioDeviceItemAndDisposeMMDevice(mmDevice);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Removes this instance, and when it was the last one, unregisters the callback, disposes
        /// the enumerator and frees the handle. The null check keeps a repeated Dispose from
        /// releasing twice.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            lock (s_r_lock)
            {
                s_r_instances.Remove(this);

                if (s_r_instances.Count == 0 && s_deviceEnumerator != null)
                {
                    s_deviceEnumerator.UnregisterEndpointNotificationCallback(s_notificationClient);
                    s_deviceEnumerator.Dispose();
                    s_notificationClientGCHandle.Free();

                    s_deviceEnumerator = null;
                    s_notificationClient = null;
                }
            }
        }

        /// <summary>
        /// Forwards device addition, removal and state changes to every live instance.
        /// Default-device and property changes are ignored.
        /// </summary>
        private class MMNotificationClient : IMMNotificationClient
        {
            public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
            {
            }

            public void OnDeviceAdded(string pwstrDeviceId)
            {
                NAudioDeviceEnumerator[] instances;
                lock (s_r_lock)
                {
                    // The list is copied under the lock so it cannot change during the loop, and
                    // handlers run without the lock held.
                    instances = s_r_instances.ToArray();
                }

                foreach (var instance in instances)
                {
                    // An added device is always reported as Active, whatever its real state.
                    instance.OnAudioDeviceStateChanged(pwstrDeviceId, AudioDeviceState.Active);
                }
            }

            public void OnDeviceRemoved(string deviceId)
            {
                NAudioDeviceEnumerator[] instances;
                lock (s_r_lock)
                {
                    instances = s_r_instances.ToArray();
                }

                foreach (var instance in instances)
                {
                    // A removed device is reported as Unplugged.
                    instance.OnAudioDeviceStateChanged(deviceId, AudioDeviceState.Unplugged);
                }
            }

            public void OnDeviceStateChanged(string deviceId, DeviceState newState)
            {
                NAudioDeviceEnumerator[] instances;
                lock (s_r_lock)
                {
                    instances = s_r_instances.ToArray();
                }

                foreach (var instance in instances)
                {
                    instance.OnAudioDeviceStateChanged(deviceId, (AudioDeviceState)newState);
                }
            }

            public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
            {
            }
        }
    }
}
