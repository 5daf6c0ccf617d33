using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using VideoMix.Domain;
using Xunit;
using static VideoMix.Domain.Tests.Clips;

namespace VideoMix.Domain.Tests
{
    public class FfMpegTests : IClassFixture<Clips>
    {
        private readonly Clips clips;
        private readonly FfMpeg ffmpeg;

        public FfMpegTests(Clips clips)
        {
            this.clips = clips;
            ffmpeg = clips.FfMpeg;
            // As on an Italian desktop: fractional seconds must still reach ffmpeg with a point.
            CultureInfo.CurrentCulture = new CultureInfo("it-IT");
        }

        private Task<JObject> Info(TempFile file) => ffmpeg.GetFileInfo(file.Path);

        private static void AssertSize(JObject info, int width, int height)
        {
            Assert.Equal(width, (int)Stream(info, "video")["width"]);
            Assert.Equal(height, (int)Stream(info, "video")["height"]);
        }

        private async Task AssertJpeg(TempFile file, int width, int height)
        {
            var bytes = await File.ReadAllBytesAsync(file.Path);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, bytes[..2]);
            AssertSize(await Info(file), width, height);
        }

        [Fact]
        public async Task GetFileInfo_ReturnsFormatAndStreams()
        {
            var info = await ffmpeg.GetFileInfo(clips.Video);
            Assert.InRange(Duration(info), 2.9, 3.1);
            AssertSize(info, 320, 240);
            Assert.NotNull(Stream(info, "audio"));
        }

        [Fact]
        public async Task GetThumbnail_WritesOneJpegFrame()
        {
            var thumb = await ffmpeg.GetThumbnail(clips.Video, 1.5);
            await AssertJpeg(thumb, 320, 240);
        }

        [Fact]
        public async Task GetWaveform_Writes720x100Jpeg()
        {
            var wave = await ffmpeg.GetWaveform(clips.Video);
            await AssertJpeg(wave, 720, 100);
        }

        [Fact]
        public async Task GetProxyFile_WritesMp4AtResolution()
        {
            var info = await Info(await ffmpeg.GetProxyFile(clips.Video, Resolution.s256x144));
            Assert.Contains("mp4", (string)info["format"]["format_name"]);
            AssertSize(info, 256, 144);
        }

        [Fact]
        public async Task MakeFadeVideo_FadesInFromBlack()
        {
            var faded = await ffmpeg.MakeFadeVideo(clips.Video, 0.5, 0.5, 3, true);
            Assert.InRange(clips.MeanLuma(faded.Path, 0), 0, 20);
            Assert.InRange(clips.MeanLuma(faded.Path, 1.5), 40, 255);
            Assert.InRange(Duration(await Info(faded)), 2.9, 3.1);
        }

        [Fact]
        public async Task MakeTrim_CutsBetweenStartAndEnd()
        {
            var info = await Info(await ffmpeg.MakeTrim(clips.Video, 0.5, 2, true));
            Assert.InRange(Duration(info), 1.4, 1.6);
        }

        [Fact]
        public async Task MakeTrimAndScaleAndFade_FadesOrOnlyResizes()
        {
            var faded = await ffmpeg.MakeTrimAndScaleAndFade(clips.Video, 0.5, 2.5, Resolution.s640x480, 0.5, 0.5, 3, true);
            var info = await Info(faded);
            Assert.InRange(Duration(info), 1.9, 2.1);
            AssertSize(info, 640, 480);
            Assert.Equal("4:3", (string)Stream(info, "video")["display_aspect_ratio"]);
            Assert.InRange(clips.MeanLuma(faded.Path, 0), 0, 20);

            var resized = await ffmpeg.MakeTrimAndScaleAndFade(clips.Video, 0.5, 2.5, Resolution.s640x360, 0, 0, 3, true);
            AssertSize(await Info(resized), 640, 360);
            Assert.InRange(clips.MeanLuma(resized.Path, 0), 40, 255);
        }

        [Fact]
        public async Task MakeTrimAndScale_old_CapsAt320x240()
        {
            var large = await ffmpeg.ReScale(clips.Video, Resolution.s640x480, true);
            var info = await Info(await ffmpeg.MakeTrimAndScale_old(large.Path, 0.5, 2, Resolution.s640x480, true));
            Assert.InRange(Duration(info), 1.4, 1.6);
            AssertSize(info, 320, 240);
        }

        [Fact]
        public async Task SplitAudio_WritesStereo48kWav()
        {
            var info = await Info(await ffmpeg.SplitAudio(clips.Video));
            Assert.Equal("wav", (string)info["format"]["format_name"]);
            Assert.Null(Stream(info, "video"));
            Assert.Equal(2, (int)Stream(info, "audio")["channels"]);
            Assert.Equal("48000", (string)Stream(info, "audio")["sample_rate"]);
        }

        [Fact]
        public async Task SplitVideo_KeepsOnlyVideo()
        {
            var info = await Info(await ffmpeg.SplitVideo(clips.Video, true));
            Assert.Null(Stream(info, "audio"));
            AssertSize(info, 320, 240);
        }

        [Fact]
        public async Task JoinVideoAudio_MuxesBothTracks()
        {
            var video = await ffmpeg.SplitVideo(clips.Video, true);
            var audio = await ffmpeg.SplitAudio(clips.Video);
            var info = await Info(await ffmpeg.JoinVideoAudio(video.Path, audio.Path));
            Assert.NotNull(Stream(info, "video"));
            Assert.NotNull(Stream(info, "audio"));
            Assert.InRange(Duration(info), 2.9, 3.1);
        }

        [Fact]
        public async Task AdjustAudioSpeed_ChangesTempoThroughSox()
        {
            var audio = await ffmpeg.SplitAudio(clips.Video);
            var info = await Info(await ffmpeg.AdjustAudioSpeed(audio.Path, 0.5, 2, 100));
            Assert.Equal("wav", (string)info["format"]["format_name"]);
            Assert.InRange(Duration(info), 1.45, 1.55);
        }

        [Fact]
        public async Task AdjustVideoSpeed_ChangesSpeedAndDropsAudio()
        {
            var info = await Info(await ffmpeg.AdjustVideoSpeed(clips.Video, 2, true));
            Assert.InRange(Duration(info), 1.4, 1.6);
            Assert.Null(Stream(info, "audio"));
        }

        [Fact]
        public async Task AdjustVideoAudioSpeed_ChangesBothTracks()
        {
            var info = await Info(await ffmpeg.AdjustVideoAudioSpeed(clips.Video, 2, 0.5, true));
            Assert.InRange(Duration(info), 1.4, 1.6);
            Assert.InRange((double)Stream(info, "audio")["duration"], 1.4, 1.6);
        }

        [Fact]
        public async Task AdjustVideoAudioSpeed_QuarterTempoTakesTwoStepChain()
        {
            var info = await Info(await ffmpeg.AdjustVideoAudioSpeed(clips.Video, 0.25, 1, true));
            Assert.InRange(Duration(info), 11.8, 12.2);
            Assert.InRange((double)Stream(info, "audio")["duration"], 11.8, 12.2);
        }

        [Fact]
        public async Task Concat_JoinsTwoClips()
        {
            var info = await Info(await ffmpeg.Concat(clips.Video, clips.Video, true));
            Assert.InRange(Duration(info), 5.9, 6.1);
            Assert.NotNull(Stream(info, "audio"));
        }

        [Fact]
        public async Task Crossfade_OverlapsTwoClips()
        {
            var info = await Info(await ffmpeg.Crossfade(clips.Video, clips.Video, 0.5, 3, true));
            Assert.InRange(Duration(info), 5.4, 5.6);
            Assert.NotNull(Stream(info, "audio"));
        }

        [Fact]
        public async Task Watermark_OverlaysImageAtCentre()
        {
            var marked = await ffmpeg.Watermark(clips.Video, clips.Png, true);
            Assert.InRange(clips.MeanLuma(clips.Video, 1), 40, 255);
            Assert.InRange(clips.MeanLuma(marked.Path, 1), 0, 20);
        }

        [Fact]
        public async Task ReScale_WritesResolution()
        {
            AssertSize(await Info(await ffmpeg.ReScale(clips.Video, Resolution.s640x360, true)), 640, 360);
        }

        [Fact]
        public async Task ReSample_WritesFormatAndFrameRate()
        {
            var info = await Info(await ffmpeg.ReSample(clips.Video, OutputFormat.mkv, FrameRate.f30, true));
            Assert.Contains("matroska", (string)info["format"]["format_name"]);
            Assert.Equal("30/1", (string)Stream(info, "video")["r_frame_rate"]);
        }

        [Fact]
        public async Task FailedRuns_ThrowWithFfmpegTextOrReturnNull()
        {
            var ex = await Assert.ThrowsAsync<Exception>(() => ffmpeg.MakeTrim(clips.Missing, 0, 1, true));
            Assert.Contains("No such file or directory", ex.Message);

            Assert.Null(await ffmpeg.MakeTrimAndScaleAndFade(clips.Missing, 0, 1, Resolution.s320x240, 0, 0, 1, true));
            Assert.Null(await ffmpeg.JoinVideoAudio(clips.Video, clips.Missing));
            Assert.Null(await ffmpeg.AdjustAudioSpeed(clips.Missing, 1, 1, 0));
        }

        [Fact]
        public void Constructor_RefusesMissingBinaries()
        {
            var sox = Path.Combine(AppContext.BaseDirectory, @"sox\sox.exe");
            File.Move(sox, sox + ".off");
            try
            {
                var ex = Assert.Throws<Exception>(() => new FfMpeg());
                Assert.Equal("Invalid configuration: no ffmpeg binaries", ex.Message);
            }
            finally
            {
                File.Move(sox + ".off", sox);
            }
        }
    }
}
