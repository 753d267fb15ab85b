/*
 * Cuts clips from an input media file. Callers set the two paths and add start/end ranges, then
 * save asynchronously and receive progress events, or cancel.
 */
using System;
using System.Threading.Tasks;

namespace ScreenRecorder.Media
{
    public interface IMediaCutter
    {
        string InputFilePath { get; set; }

        string OutputFilePath { get; set; }

        event EventHandler<MediaCutterProgressChangedEventArgs> MediaCutterProgressChanged;

        void AddClip(TimeSpan start, TimeSpan end);

        Task SaveAsync();

        Task CancelAsync();
    }
}
