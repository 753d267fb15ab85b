/*
 * Gives the tests their shared helpers: finding the repository root, which also sets the FFmpeg
 * directory the library uses; making new temporary directories; running a program and returning
 * its trimmed standard output; and making or measuring media with the ffmpeg and ffprobe that the
 * process start resolves by name.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using ScreenRecorder.FFmpeg;

namespace ScreenRecorder.Tests
{
    /// <summary>
    /// Points the library at the FFmpeg stand-in of stubs/ffmpeg and runs Debian's ffmpeg and
    /// ffprobe to make and measure media.
    /// </summary>
    static class TestEnv
    {
        /// <summary>
        /// Initialized once, on first read; tests read it only so that the FFmpeg directory gets
        /// set.
        /// </summary>
        public static string Root { get; } = FindRoot();

        static string FindRoot()
        {
            var dir = Path.GetDirectoryName(typeof(TestEnv).Assembly.Location);
            // Walks up from the test assembly's folder until Screenshots.sln is found;
            // TrimEnd('/') drops a trailing slash so GetDirectoryName moves up a level each time.
            while (!File.Exists(Path.Combine(dir, "Screenshots.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            FFmpegService.Settings.FFmpegDirectory = Path.Combine(dir, "stubs", "ffmpeg");
            return dir;
        }

        public static string NewDir()
        {
            // Reading Root here means tests that only ask for a directory still set the FFmpeg
            // directory.
            _ = Root;
            var dir = Path.Combine(Path.GetTempPath(), "sr-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Run(string file, string args)
        {
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using var p = Process.Start(psi);
            // Standard error is read asynchronously while standard output is read to the end, so a
            // full error pipe cannot stall the process before it exits.
            var err = p.StandardError.ReadToEndAsync();
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // A non-zero exit throws, with the error output in the message.
            if (p.ExitCode != 0) throw new Exception($"{file} {args}: {err.Result}");
            return output.Trim();
        }

        /// <summary>A test pattern with a tone, made by Debian's ffmpeg.</summary>
        public static string MakeVideo(string dir, int seconds, string size = "320x240")
        {
            var path = Path.Combine(dir, "input.mp4");
            // Always writes input.mp4 and overwrites it (-y), so each directory holds one
            // generated input.
            Run("ffmpeg", $"-v error -f lavfi -i testsrc=size={size}:rate=25:duration={seconds} -f lavfi -i sine=duration={seconds} -c:v libx264 -preset ultrafast -c:a aac -y \"{path}\"");
            return path;
        }

        public static string Probe(string path, string entries, string stream = "v:0")
        {
            // nw=1:nk=1 prints bare values one per line, which is why tests compare against
            // strings such as "320\n240".
            return Run("ffprobe", $"-v error -select_streams {stream} -show_entries {entries} -of default=nw=1:nk=1 \"{path}\"");
        }

        public static double Duration(string path)
        {
            return double.Parse(Run("ffprobe", $"-v error -show_entries format=duration -of default=nw=1:nk=1 \"{path}\""), CultureInfo.InvariantCulture);
        }
    }
}
