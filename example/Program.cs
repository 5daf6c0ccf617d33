/*
 * Mixes the clips named on the command line as the library's callers do: each clip is trimmed,
 * scaled and faded with its own defaults, the parts are joined in order, resampled to the saved
 * output settings and copied into the settings' output folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using VideoMix.Domain;

namespace VideoMix.Example
{
    public static class Program
    {
        /// <summary>
        /// Mixes the clips whose paths are given; prints the output path, or the error and exits 1.
        /// </summary>
        public static async Task<int> Main(string[] args)
        {
            try
            {
                var settings = VideoSettings.Load();
                var ffmpeg = new FfMpeg();
                var parts = new List<TempFile>();

                foreach (var path in args)
                {
                    Logger.Info("Clip {0}", path);
                    var clip = new SourceVideoFile(path) { Name = Path.GetFileName(path) };
                    var info = await ffmpeg.GetFileInfo(clip.Path);
                    clip.Duration = TimeSpan.FromSeconds((double)info["format"]["duration"]);

                    var part = await ffmpeg.MakeTrimAndScaleAndFade(clip.Path, clip.TrimStartSec, clip.TrimEndFromBeginSec,
                        settings.Scale, clip.FadeInSec, clip.FadeOutSec, clip.DurationSec, false);
                    if (part == null) { throw new Exception($"Trim, scale and fade failed for {clip.Name}"); }
                    parts.Add(part);
                }
                if (parts.Count == 0) { throw new ArgumentNullException("path"); }

                var mix = parts[0];
                for (int i = 1; i < parts.Count; i++)
                {
                    Logger.Info("Concat of part {0}", i + 1);
                    mix = await ffmpeg.Concat(mix.Path, parts[i].Path, false);
                }

                Logger.Info("ReSample to {0} at {1} fps", settings.Format, settings.Rate.GetDescription());
                var output = await ffmpeg.ReSample(mix.Path, settings.Format, settings.Rate, false);
                var target = Path.GetFullPath(Path.Combine(settings.OutputPath ?? string.Empty, $"mix.{settings.Format}"));
                File.Copy(output.Path, target, true);
                Logger.Info("Mix written to {0}", target);
                Console.WriteLine(target);
                return 0;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Mix failed");
                Console.Error.WriteLine($"{ex.GetType().Name}: {ex.Message}");
                return 1;
            }
        }
    }
}
