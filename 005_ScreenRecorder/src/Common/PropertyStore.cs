/*
 * Values live in one dictionary keyed by the calling property's name, which CallerMemberName fills
 * in, and each read or write takes the dictionary's lock.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ScreenRecorder.Common
{
    /// <summary>
    /// Keeps property values by name, so a property reads its default until a value is set.
    /// </summary>
    public class PropertyStore : NotifyPropertyChanged
    {
        private readonly Dictionary<string, object> r_values = new Dictionary<string, object>();

        protected T Get<T>(T defaultValue, [CallerMemberName] string name = null)
        {
            lock (r_values)
            {
                // A stored value is cast back to T, so a property must read with the same type it
                // sets.
                return r_values.TryGetValue(name, out var value) ? (T)value : defaultValue;
            }
        }

        protected void Set<T>(T value, [CallerMemberName] string name = null)
        {
            lock (r_values)
            {
                if (r_values.TryGetValue(name, out var old) && Equals(old, value))
                {
                    return;
                }

                r_values[name] = value;
            }

            // PropertyChanged is raised outside the lock, and only when the value is new or
            // differs from the stored one.
            OnPropertyChanged(name);
        }
    }
}
