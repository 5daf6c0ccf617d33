/*
 * The input clips that the FfMpeg tests share, made once with ffmpeg's lavfi sources: a 3 s
 * 320x240 test picture at 25 fps with a sine tone, and a black 160x120 PNG for the watermark.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using VideoMix.Domain;
using Xunit;

namespace VideoMix.Domain.Tests
{
    public class Clips : IDisposable
    {
        private readonly string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        public FfMpeg FfMpeg { get; } = new FfMpeg();
        public string Folder { get; } = Directory.CreateTempSubdirectory("videomix").FullName;
        public string Video => Path.Combine(Folder, "clip.mp4");
        public string Png => Path.Combine(Folder, "mark.png");
        public string Missing => Path.Combine(Folder, "missing.mp4");

        public Clips()
        {
            // Every temp file that FfMpeg writes lands in this folder and goes with it.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
            Run($"-f lavfi -i testsrc=size=320x240:rate=25:duration=3 -f lavfi -i sine=frequency=440:duration=3 -c:v libx264 -pix_fmt yuv420p -c:a aac \"{Video}\"");
            Run($"-f lavfi -i color=black:size=160x120 -frames:v 1 \"{Png}\"");
        }

        public void Run(string args)
        {
            var result = ProcessUtils.RunProcessAsync("ffmpeg", new List<string> { "-v error -y", args }).Result;
            Assert.True(result.ExitCode == 0, result.ErrOutput);
        }

        /// <summary>
        /// The mean brightness (0 to 255) of the centre quarter of the frame at the given second.
        /// </summary>
        public double MeanLuma(string path, double atSecond)
        {
            var raw = Path.Combine(Folder, "frame.gray");
            Run(FormattableString.Invariant($"-ss {atSecond} -i \"{path}\" -frames:v 1 -vf crop=iw/4:ih/4 -f rawvideo -pix_fmt gray \"{raw}\""));
            return File.ReadAllBytes(raw).Average(b => (double)b);
        }

        public static double Duration(JObject info) => (double)info["format"]["duration"];

        public static JToken Stream(JObject info, string type) =>
            info["streams"].FirstOrDefault(s => (string)s["codec_type"] == type);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            Directory.Delete(Folder, true);
        }
    }
}
