using System;
using System.IO;
using VideoMix.Domain;
using Xunit;

// The settings tests point HOME at a folder of their own, which every other test would see too.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VideoMix.Domain.Tests
{
    public class VideoSettingsTests : IDisposable
    {
        private readonly string home = Environment.GetEnvironmentVariable("HOME");
        private readonly string folder = Directory.CreateTempSubdirectory("videomix-home").FullName;
        private string File => Path.Combine(folder, "video-mix.dat");

        public VideoSettingsTests()
        {
            Environment.SetEnvironmentVariable("HOME", folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", home);
            Directory.Delete(folder, true);
        }

        private static void AssertDefaults(VideoSettings settings)
        {
            Assert.Equal((Resolution.s640x480, OutputFormat.mp4, FrameRate.f24), (settings.Scale, settings.Format, settings.Rate));
        }

        [Fact]
        public void Load_GivesDefaultsWhenFileIsMissingOrUnreadable()
        {
            AssertDefaults(VideoSettings.Load());
            System.IO.File.WriteAllText(File, "{ not json");
            AssertDefaults(VideoSettings.Load());
        }

        [Fact]
        public void SaveAndLoad_RoundTripWithEnumNames()
        {
            new VideoSettings { Scale = Resolution.s1280x720, Format = OutputFormat.mkv, Rate = FrameRate.f30, OutputPath = folder }.Save();

            var json = System.IO.File.ReadAllText(File);
            Assert.Contains("\"s1280x720\"", json);
            Assert.Contains("\"mkv\"", json);
            var settings = VideoSettings.Load();
            Assert.Equal((Resolution.s1280x720, OutputFormat.mkv, FrameRate.f30, folder), (settings.Scale, settings.Format, settings.Rate, settings.OutputPath));
        }
    }
}
