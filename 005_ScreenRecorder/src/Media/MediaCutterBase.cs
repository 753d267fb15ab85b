/*
 * Base for media cutters: it holds the input and output paths and the time clips to keep, and lets
 * subclasses raise progress events, while saving and cancelling are left to them. Clips are kept
 * in call order and exposed read-only to subclasses as Clips.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ScreenRecorder.Media
{
    public abstract class MediaCutterBase : IMediaCutter
    {
        private readonly List<TimeClip> r_clips = new List<TimeClip>();

        public string InputFilePath { get; set; }

        public string OutputFilePath { get; set; }

        /// <summary>
        /// The clips to keep, in the order they were added.
        /// </summary>
        protected IEnumerable<TimeClip> Clips => r_clips;

        public event EventHandler<MediaCutterProgressChangedEventArgs> MediaCutterProgressChanged;

        public void AddClip(TimeSpan start, TimeSpan end)
        {
            // Each call appends a clip; start before end, overlaps and duplicates are not checked.
            r_clips.Add(new TimeClip(start, end));
        }

        protected void OnMediaCutterProgressChanged(TimeSpan total, TimeSpan current)
        {
            // Raised on the calling thread, with the total and current positions exactly as given.
            MediaCutterProgressChanged?.Invoke(this, new MediaCutterProgressChangedEventArgs(total, current));
        }

        public abstract Task SaveAsync();

        public abstract Task CancelAsync();
    }

    /// <summary>
    /// Start and end are fixed once the clip is made.
    /// </summary>
    public class TimeClip
    {
        public TimeSpan Start { get; }
        public TimeSpan End { get; }

        public TimeClip(TimeSpan start, TimeSpan end)
        {
            Start = start;
            End = end;
        }
    }

    public class MediaCutterProgressChangedEventArgs : EventArgs
    {
        public TimeSpan Total { get; }
        public TimeSpan Current { get; }

        public MediaCutterProgressChangedEventArgs(TimeSpan total, TimeSpan current)
        {
            Total = total;
            Current = current;
        }
    }
}
