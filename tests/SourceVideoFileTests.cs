using System;
using System.Collections.Generic;
using System.IO;
using VideoMix.Domain;
using Xunit;

namespace VideoMix.Domain.Tests
{
    public class SourceVideoFileTests : IDisposable
    {
        private readonly string file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void Constructor_RefusesEmptyAndMissingPaths()
        {
            Assert.Throws<ArgumentNullException>(() => new SourceVideoFile(""));
            Assert.Throws<ArgumentException>(() => new SourceVideoFile(file + ".missing"));
        }

        [Fact]
        public void Reset_RestoresDefaults()
        {
            var clip = new SourceVideoFile(file) { TrimStart = 1, TrimEnd = 2, FadeIn = 3, FadeOut = 4, CrossFade = false, Pitch = 5, Tempo = 2, Volume = 3 };
            clip.Reset();
            Assert.Equal((0, 0, 2000, 2000, true), (clip.TrimStart, clip.TrimEnd, clip.FadeIn, clip.FadeOut, clip.CrossFade));
            Assert.Equal((0, 1.0, 1.0), (clip.Pitch, clip.Tempo, clip.Volume));
        }

        [Fact]
        public void TrimAndFade_ConvertBetweenMsSecondsAndFromBegin()
        {
            var clip = new SourceVideoFile(file) { Duration = TimeSpan.FromSeconds(60), TrimStart = 250, TrimEnd = 5000, FadeIn = 1500, FadeOut = 500 };
            Assert.Equal((0.25, 5.0, 1.5, 0.5), (clip.TrimStartSec, clip.TrimEndSec, clip.FadeInSec, clip.FadeOutSec));
            Assert.Equal((55.0, 55000), (clip.TrimEndFromBeginSec, clip.TrimEndFromBeginMS));

            clip.TrimEndFromBeginSec = 55.5;
            Assert.Equal(4500, clip.TrimEnd);
            clip.TrimEndFromBeginMS = 50000;
            Assert.Equal(10000, clip.TrimEnd);
        }

        [Fact]
        public void Setters_NotifyValueAndDerivedForms()
        {
            var clip = new SourceVideoFile(file) { Duration = TimeSpan.FromSeconds(60) };
            var names = new List<string>();
            clip.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            clip.TrimStart = 1;
            clip.TrimEnd = 2;
            clip.FadeIn = 3;
            clip.FadeOut = 4;
            Assert.Equal(new[] { "TrimStart", "TrimStartSec", "TrimEnd", "TrimEndSec", "TrimEndFromBeginSec", "TrimEndFromBeginMS",
                "FadeIn", "FadeInSec", "FadeOut", "FadeOutSec" }, names);
        }
    }
}
