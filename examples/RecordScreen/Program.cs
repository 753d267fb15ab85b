/*
 * Records the screen from the command line. It reads the duration, the output file and an optional
 * region, records for that long, then prints the output path. It exits with 0 on success, 1 when
 * recording fails and 2 on wrong usage.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using ScreenRecorder;
using ScreenRecorder.Video;

/// <summary>
/// Records the whole screen, or the region given, for the seconds given into the file given.
/// Usage: RecordScreen.exe SECONDS FILE [X Y WIDTH HEIGHT]
/// </summary>
static class Program
{
    static async Task<int> Main(string[] args)
    {
        if (args.Length != 2 && args.Length != 6)
        {
            Console.Error.WriteLine("Usage: RecordScreen.exe SECONDS FILE [X Y WIDTH HEIGHT]");
            return 2;
        }

        // A full path keeps GetDirectoryName from giving an empty folder for a bare file name.
        var file = Path.GetFullPath(args[1]);
        var settings = new RecordingSettings();
        await settings.UpdateAsync();
        // The codec takes the file's extension, dot included.
        settings.VideoCodec.Settings.Extension = Path.GetExtension(file);
        var region = args.Length == 6
            ? ProviderFactory.CreateFixRegionProvider(new Rectangle(int.Parse(args[2]), int.Parse(args[3]), int.Parse(args[4]), int.Parse(args[5])))
            : ProviderFactory.CreateFullScreenRegionProvider(0);
        var name = Path.GetFileNameWithoutExtension(file);
        var dir = Path.GetDirectoryName(file);

        var recorder = ScreenRecord.CreateScreenVideoRecorder(name, region, settings, dir);
        await recorder.StartAsync();
        // Invariant culture makes "1.5" mean one and a half seconds whatever the local settings.
        await Task.Delay(TimeSpan.FromSeconds(double.Parse(args[0], CultureInfo.InvariantCulture)));
        await recorder.StopAsync();
        // Any other status means starting, writing or closing failed, and Exception holds the
        // cause.
        if (recorder.Status != RecordStatus.Ended)
        {
            Console.Error.WriteLine($"Recording failed: {recorder.Exception}");
            return 1;
        }

        Console.WriteLine(ScreenRecord.GetScreenVideoRecorderOutputPath(name, settings, dir));
        return 0;
    }
}
