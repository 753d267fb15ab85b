/*
 * Inputs and outputs are kept in the order added, and each Add method returns the new entry so its
 * options can be chained. Input entries end in -i with the quoted path, output entries end in the
 * quoted path alone. GetArgs joins all inputs before all outputs with single spaces, so the order
 * of Add calls is the order FFmpeg sees.
 */
using System.Collections.Generic;
using System.Linq;

namespace ScreenRecorder.FFmpeg
{
    /// <summary>
    /// Builds an FFmpeg command line: every input's options and "-i input", then every output's
    /// options and its target.
    /// </summary>
    public class FFmpegArgsBuilder
    {
        private readonly List<FFmpegInputArgs> r_inputs = new List<FFmpegInputArgs>();
        private readonly List<FFmpegOutputArgs> r_outputs = new List<FFmpegOutputArgs>();

        /// <summary>
        /// A bare pipe name becomes the Windows pipe path FFmpeg opens, \\.\pipe\NAME.
        /// </summary>
        public static string GetPipePath(string pipeName)
        {
            return $@"\\.\pipe\{pipeName}";
        }

        public FFmpegInputArgs AddInputFile(string path)
        {
            var input = new FFmpegInputArgs(path);
            r_inputs.Add(input);
            return input;
        }

        public FFmpegInputArgs AddInputPipe(string pipeName)
        {
            return AddInputFile(GetPipePath(pipeName));
        }

        public FFmpegOutputArgs AddOutputFile(string path)
        {
            var output = new FFmpegOutputArgs(path);
            r_outputs.Add(output);
            return output;
        }

        public FFmpegOutputArgs AddOutputPipe(string pipeName)
        {
            return AddOutputFile(GetPipePath(pipeName));
        }

        public string GetArgs()
        {
            // With one input holding "-f rawvideo" and one output holding "-y", this gives: -f
            // rawvideo -i "in" -y "out".
            return string.Join(" ", r_inputs.Select(p => p.GetArgs()).Concat(r_outputs.Select(p => p.GetArgs())));
        }
    }

    public class FFmpegInputArgs : FFmpegArgs
    {
        private readonly string r_input;

        public FFmpegInputArgs(string input)
        {
            r_input = input;
        }

        public FFmpegInputArgs SetFormat(string format)
        {
            return AddArg("f", format);
        }

        public FFmpegInputArgs AddArg(string key, string value)
        {
            // Each pair becomes "-key value"; the value goes in unquoted, as given.
            Args.Add($"-{key} {value}");
            return this;
        }

        public override string GetArgs()
        {
            // Options come before -i, since FFmpeg applies input options to the next -i that
            // follows them.
            return string.Join(" ", Args.Concat(new[] { $"-i \"{r_input}\"" }));
        }
    }

    public class FFmpegOutputArgs : FFmpegArgs
    {
        private readonly string r_output;

        public FFmpegOutputArgs(string output)
        {
            r_output = output;
        }

        /// <summary>
        /// Adds the text as it is, e.g. "-strict -2".
        /// </summary>
        public FFmpegOutputArgs AddArg(string arg)
        {
            Args.Add(arg);
            return this;
        }

        public FFmpegOutputArgs AddArg(string key, string value)
        {
            // Key-value options go through the raw AddArg too, so they keep their order among raw
            // ones.
            return AddArg($"-{key} {value}");
        }

        public FFmpegOutputArgs AddArg(string key, int value)
        {
            return AddArg(key, value.ToString());
        }

        public FFmpegOutputArgs SetAudioCodec(string codec)
        {
            return AddArg("acodec", codec);
        }

        public FFmpegOutputArgs Overwrite()
        {
            // Raw form, since the key form needs a value; FFmpeg's -y lets it overwrite an
            // existing output file.
            return AddArg("-y");
        }

        public override string GetArgs()
        {
            // Options precede the output path, as FFmpeg applies output options to the next output
            // named.
            return string.Join(" ", Args.Concat(new[] { $"\"{r_output}\"" }));
        }
    }
}
