/*
 * Wraps the ffmpeg, ffprobe and sox command-line tools behind async methods. Each method builds an
 * argument list, runs one tool through ProcessUtils.RunProcessAsync, and returns either parsed
 * JSON or a TempFile that holds the tool's output. The constructor resolves the three executable
 * paths once and refuses to build an instance if any of them is missing. Editing methods take
 * input paths and return new temporary files, so a caller chains steps by passing one result's
 * Path into the next call. Shared helpers supply the codec, quality and fade-filter fragments, and
 * every double placed in an argument is formatted with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static System.FormattableString;

namespace VideoMix.Domain
{
    public class FfMpeg
    {

        /// <summary>
        /// Selects between the in and out variants when makeFadeFilter builds a fade expression.
        /// </summary>
        enum FadeType { In, Out };
        /// <summary>
        /// Selects the ffmpeg filter name: "fade" for Video, "afade" for Audio.
        /// </summary>
        enum FilterType { Audio, Video };

        /// <summary>
        /// Absolute paths to the three executables, set once by Initialize and read by every method
        /// that starts a process.
        /// </summary>
        string ffprobe { get; set; }
        string ffmpeg { get; set; }
        string sox { get; set; }

        /// <summary>
        /// Container format passed with -f for the intermediate files produced by the editing
        /// methods, so one step's output can feed the next.
        /// </summary>
        string internalFormat = "mp4";

        int previewQuality = 5;

        #region Constructor

        public FfMpeg()
        {
            Initialize();
        }

        void Initialize()
        {
            // All three tools are looked up under subfolders of the application base directory and
            // not on the system PATH.
            ffmpeg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"ffmpeg\ffmpeg.exe");
            ffprobe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"ffmpeg\ffprobe.exe");
            sox = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"sox\sox.exe");

            // Fails construction when any binary is absent, so a constructed instance never starts
            // a process with a missing executable.
            if (!File.Exists(ffmpeg) || !File.Exists(ffprobe) || !File.Exists(sox))
                throw new Exception("Invalid configuration: no ffmpeg binaries");
        }

        #endregion


        /// <summary>
        /// Runs ffprobe on the file and parses its JSON report of the container format and all
        /// streams into a JObject; a non-zero exit throws with ffprobe's stderr.
        /// </summary>
        public async Task<JObject> GetFileInfo(string path)
        {
            // -v quiet keeps ffprobe's log text out of stdout, which must hold only the JSON that
            // is parsed below.
            var args = new List<string>() {
                $"-i \"{path}\"",
                $"-v quiet",
                $"-print_format json",
                $"-show_format",
                $"-show_streams"
            };

            Console.WriteLine("GetFileInfo in esecuzione");
            var result = await ProcessUtils.RunProcessAsync(ffprobe, args);
            if (result.ExitCode != 0)
                throw new Exception(result.ErrOutput);

            return JsonConvert.DeserializeObject<JObject>(result.StdOutput);
        }


        /// <summary>
        /// Extracts the single frame at atSecond as a JPEG into a new temporary file; a failed run
        /// throws, but an empty output is not checked here.
        /// </summary>
        public async Task<TempFile> GetThumbnail(string path, double atSecond)
        {
            TempFile tmp = new TempFile();

            var args = new List<string>() {
                $"-hide_banner -loglevel error",
                Invariant($"-ss {atSecond}"),
                $"-i \"{path}\"",
                $"-frames:v 1",
                $"-f mjpeg",
                $"-y \"{tmp.Path}\""
            };

            Console.WriteLine("GetThumbnail in esecuzione");
            var result = await ProcessUtils.RunProcessAsync(ffmpeg, args);
            if (result.ExitCode != 0)
                throw new Exception(result.ErrOutput);

            return tmp;
        }

        /// <summary>
        /// Produces a small, fast-to-encode MP4 copy of the source scaled to the chosen resolution,
        /// using a 200k bitrate and the ultrafast preset.
        /// </summary>
        public async Task<TempFile> GetProxyFile(string path, Resolution scale)
        {
            TempFile tmp = new TempFile();

            var args = new List<string>() {
                $"-hide_banner -loglevel error",
                $"-i \"{path}\"",
                $"-vf scale=\"{scale.GetDescription().Replace("x", ":")}\"",
                $"-f mp4",
                $"-b 200k -preset ultrafast",
                $"-y \"{tmp.Path}\""
            };

            Console.WriteLine("GetProxyFile in esecuzione");
            var result = await ProcessUtils.RunProcessAsync(ffmpeg, args);
            if (result.ExitCode != 0)
                throw new Exception(result.ErrOutput);

            return tmp;
        }

        /// <summary>
        /// Renders the audio track as a 720x100 waveform picture and writes it as one JPEG frame.
        /// compand runs before showwavespic to even out levels in the drawing.
        /// </summary>
        public async Task<TempFile> GetWaveform(string path)
        {
            TempFile tmp = new TempFile();

            var args = new List<string>() {
                $"-hide_banner -loglevel error",
                $"-i \"{path}\"",
                $"-filter_complex \"compand,showwavespic=s=720x100\"",
                $"-frames:v 1",
                $"-f mjpeg",
                $"-y \"{tmp.Path}\""
            };

            Console.WriteLine("GetWaveform in esecuzione");
            var result = await ProcessUtils.RunProcessAsync(ffmpeg, args);
            if (result.ExitCode != 0)
                throw new Exception(result.ErrOutput);

            return tmp;
        }

        /// <summary>
        /// AAC at 192k and 48 kHz. The default forceStereo adds -ac 2, and every caller here uses
        /// that default, so encoded audio is always two-channel.
        /// </summary>
        private string GetAudioFormat(bool forceStereo = true) =>
            forceStereo
            ? "-c:a aac -b:a 192k -ac 2 -ar 48000"
            : "-c:a aac -b:a 192k -ar 48000";

        /// <summary>
        /// Preview trades quality for speed: the ultrafast preset with CRF 30, against veryfast
        /// with CRF 20. Both force yuv420p pixel format.
        /// </summary>
        private string GetQualityFormat(bool preview) =>
            preview
            ? "-c:v libx264 -preset ultrafast -crf 30 -pix_fmt yuv420p"
            : "-c:v libx264 -preset veryfast  -crf 20 -pix_fmt yuv420p";

        /// <summary>
        /// Builds one fade expression. For example, Audio, Out, 8, 2 gives
        /// "afade=type=out:start_time=8:duration=2". Invariant formatting keeps fractional times
        /// such as 1.5 readable to ffmpeg on any locale.
        /// </summary>
        private string makeFadeFilter(FilterType type, FadeType fade, double startTime, double duration)
        {
            string mode = string.Empty;
            if (type == FilterType.Video)
                mode = "fade";
            else if (type == FilterType.Audio)
                mode = "afade";

            string tp = string.Empty;
            if (fade == FadeType.In)
                tp = "in";
            else if (fade == FadeType.Out)
                tp = "out";

            return Invariant($"{mode}=type={tp}:start_time={startTime}:duration={duration}");
        }

        /// <summary>
        /// Chains an optional fade-in at the start and an optional fade-out that ends at length.
        /// For fadeIn 1, fadeOut 2 and length 10 this gives a fade in from 0 for 1 s and a fade out
        /// from 8 for 2 s, joined by ", ". A zero or negative fade is omitted, so both zero returns
        /// an empty string.
        /// </summary>
        private string makeFadeInOutFilter(FilterType type, double fadeIn, double fadeOut, double length)
        {
            var filters = new List<string>();

            if(fadeIn > 0)
                filters.Add(makeFadeFilter(type, FadeType.In, 0, fadeIn));

            if (fadeOut > 0)
                filters.Add(makeFadeFilter(type, FadeType.Out, (length - fadeOut), fadeOut));

            return string.Join(", ", filters);
        }


        /// <summary>
        /// Applies the same fade-in and fade-out to both the video and the audio of vf, re-encoding
        /// into internalFormat. length must be the clip duration so the fade-out lands at its end.
        /// </summary>
        public async Task<TempFile> MakeFadeVideo(string vf, double fadeIn, double fadeOut, double length, bool preview)
        {
            TempFile tmp = new TempFile();

            string vFilter = makeFadeInOutFilter(FilterType.Video, fadeIn, fadeOut, length);
            string aFilter = makeFadeInOutFilter(FilterType.Audio, fadeIn, fadeOut, length);

            var args = new List<string>() {
                $"-hide_banner -loglevel error",
                $"-i \"{vf}\"",
                $"-filter:v \"{vFilter}\"",
                $"-filter:a \"{aFilter}\"",
                $"-f {internalFormat}",
                $"{GetQualityFormat(preview)}",
                $"-y \"{tmp.Path}\""
            };

            Console.WriteLine("MakeFadeVideo in esecuzione");
            var result = await ProcessUtils.RunProcessAsync(ffmpeg, args);
            if (result.ExitCode != 0)
                throw new Exception($"FFmpeg failed in MakeFadeVideo (code {result.ExitCode}).\n{result.ErrOutput}");

            // A zero exit code alone is not treated as success: the output must also exist and be
            // non-empty.
            if (!File.Exists(tmp.Path) || new FileInfo(tmp.Path).Length == 0)
                throw new Exception("FFmpeg produced an empty output file in MakeFadeVideo.");

            return tmp;
        }

        /// <summary>
        /// Cuts the range from trimStart to trimEnd in seconds and re-encodes it.
        /// </summary>
        public async Task<TempFile> MakeTrim(string vf, double trimStart, double trimEnd, bool preview)
        {
            TempFile tmp = new TempFile();

            var args = new List<string>() {
                $"-hide_banner -loglevel error",
                Invariant($"-ss {trimStart}"),
                $"-i \"{vf}\"",
                Invariant($"-to {trimEnd - trimStart}"),
                $"-f {internalFormat}",
                $"{GetQualityFormat(preview)}",
                $"-y \"{tmp.Path}\""
            };

            Console.WriteLine("MakeTrim in esecuzione");
            var result = await ProcessUtils.RunProcessAsync(ffmpeg, args);
            if (result.ExitCode != 0)
                throw new Exception($"FFmpeg failed in MakeTriim (code {result.ExitCode}).\n{result.ErrOutput}");

            if (!File.Exists(tmp.Path) || new FileInfo(tmp.Path).Length == 0)
                throw new Exception("FFmpeg produced an empty output file in MakeTrim.");

            return tmp;
        }

        /// <summary>
        /// Trims, scales, sets the display aspect and, when any fade is requested, fades in one
        /// ffmpeg pass. The output uses stereo 48 kHz AAC at 25 fps. Failures of the run itself are
        /// logged and returned as null.
        /// </summary>
        public async Task<TempFile> MakeTrimAndScaleAndFade(string vf, double trimStart, double trimEnd, Resolution scale, double fadeIn, double fadeOut, double length, bool preview)
        {
            var res = scale.GetDescription().Split('x');
            // The fade window is the trimmed length, clamped to at least 0.05 s so an empty or
            // reversed range still yields positive fade times. For example, trimming 3 to 8 gives
            // 5, and a 1 s fade-out then starts at 4.
            var maxlen = Math.Max(0.05, trimEnd - trimStart);

            string vFilter = makeFadeInOutFilter(FilterType.Video, fadeIn, fadeOut, maxlen);
            string aFilter = makeFadeInOutFilter(FilterType.Audio, fadeIn, fadeOut, maxlen);

            // Maps each supported WxH description to the aspect ratio passed with -aspect. The
            // lookup below throws KeyNotFoundException for any other resolution, and because that
            // lookup sits before the try block, the exception reaches the caller instead of
            // producing null.
            var arDic = new Dictionary<string, string>();
            arDic.Add("256x144", "16:9");
            arDic.Add("320x240", "4:3");
            arDic.Add("352x288", "11:9");
            arDic.Add("480x360", "4:3");
            arDic.Add("640x360", "16:9");
            arDic.Add("640x480", "4:3");
            arDic.Add("720x480", "3:2");
            arDic.Add("854x480", "16:9");
            arDic.Add("960x720", "4:3");
            arDic.Add("1280x720", "16:9");
            arDic.Add("1280x1080", "19:16");

            // The fades run before scale inside the same -filter:v chain, and the audio fade goes
            // in its own -filter:a.
            var fadefilter = $"-filter:v \"{vFilter},scale='{res[0]}:{res[1]}'\" -filter:a \"{aFilter}\" -aspect {arDic[scale.GetDescription()]}";
            var resizefilter = $"-filter:v \"scale='{res[0]}:{res[1]}'\" -aspect {arDic[scale.GetDescription()]}";

            TempFile tmp = new TempFile();

            var args = new List<string>() {
                $"-hide_banner -loglevel error",
                Invariant($"-ss {trimStart}"),
                $"-i \"{vf}\"",
                Invariant($"-to {trimEnd - trimStart}"),
                (fadeIn != 0 || fadeOut != 0) ? fadefilter : resizefilter,
                $"{GetQualityFormat(preview)}",
                $"{GetAudioFormat()}",
                $"-f {internalFormat}",
                $"-y -r 25 \"{tmp.Path}\""
            };

            try
            { 

                Console.WriteLine("MakeTrimAndScaleAndFade in esecuzione");
                var result = await ProcessUtils.RunProcessAsync(ffmpeg, args);
                if (result.ExitCode != 0)
                    throw new Exception($"FFmpeg failed in MakeTrimAndScaleAndFade (code {result.ExitCode}).\n{result.ErrOutput}");

                if (!File.Exists(tmp.Path) || new FileInfo(tmp.Path).Length == 0)
                    throw new Exception("FFmpeg produced an empty output file in MakeTrimAndScaleAndFade.");

                return tmp;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Eccezione catturata: " + ex.Message);
                return null;
            }

        }

        /// <summary>
        /// Trims like MakeTrim, then caps width at 320 and height at 240 independently. Smaller
        /// inputs keep their size, while a 1920x1080 input comes out 320x240.
        /// </summary>
        public async Task<TempFile> MakeTrimAndScale_old(string vf, double trimStart, double trimEnd, Resolution scale, bool preview)
        {
            TempFile tmp = new TempFile();

            var args = new List<string>() {
                $"-hide_banner -loglevel error",
                Invariant($"-ss {trimStart}"),
                $"-i \"{vf}\"",
                Invariant($"-to {trimEnd - trimStart}"),
                $"-vf \"scale='min(320,iw)':'min(240,ih)'\"",
                $"-f {internalFormat}",
                $"{GetQualityFormat(preview)}",
                $"-y \"{tmp.Path}\""
            };

            var result = await ProcessUtils.RunProcessAsync(ffmpeg, args);
            if (result.ExitCode != 0)
                throw new Exception($"FFmpeg failed (code {result.ExitCode}).\n{result.ErrOutput}");

            if (!File.Exists(tmp.Path) || new FileInfo(tmp.Path).Length == 0)
                throw new Exception("FFmpeg produced an empty output file.");

            return tmp;
        }

        /// <summary>
        /// Extracts only the audio streams into a stereo 48 kHz WAV file, which is the type
        /// AdjustAudioSpeed reads with sox.
        /// </summary>
        public async Task<TempFile> SplitAudio(string vf)
        {
            TempFile tmp = new TempFile();

            var args = new List<string>() {
                $"-hide_banner -loglevel error",
                $"-i \"{vf}\"",
                $"-map 0:a",
                $"-ac 2",
                $"-ar 48000",
                $"-f wav",
                $"-y \"{tmp.Path}\""
            };

            Console.WriteLine("SplitAudio in esecuzione");
            var result = await ProcessUtils.RunProcessAsync(ffmpeg, args);
            if (result.ExitCode != 0)
                throw new Exception($"FFmpeg failed in SplitAudio (code {result.ExitCode}).\n{result.ErrOutput}");

            if (!File.Exists(tmp.Path) || new FileInfo(tmp.Path).Length == 0)
                throw new Exception("FFmpeg produced an empty output file in SplitAudio.");

            return tmp;
        }

        /// <summary>
        /// Copies only the video streams, dropping audio, and re-encodes them at the chosen
        /// quality.
        /// </summary>
        public async Task<TempFile> SplitVideo(string vf, bool preview)
        {
            TempFile tmp = new TempFile();

            var args = new List<string>() {
                $"-hide_banner -loglevel error",
                $"-i \"{vf}\"",
                $"-map 0:v",
                $"{GetQualityFormat(preview)}",
                $"-f {internalFormat}",
                $"-y \"{tmp.Path}\""
            };

            Console.WriteLine("SplitVideo in esecuzione");
            var result = await ProcessUtils.RunProcessAsync(ffmpeg, args);
            if (result.ExitCode != 0)
                throw new Exception($"FFmpeg failed in SplitVideo (code {result.ExitCode}).\n{result.ErrOutput}");

            if (!File.Exists(tmp.Path) || new FileInfo(tmp.Path).Length == 0)
                throw new Exception("SplitVideo - FFmpeg produced an empty output file.");

            return tmp;
        }

        /// <summary>
        /// Muxes the video of vf with the audio of af, always at full quality. -shortest ends the
        /// output when the shorter input ends. Any failure is logged with message, stack trace and
        /// inner exception, then returned as null.
        /// </summary>
        public async Task<TempFile> JoinVideoAudio(string vf, string af)
        {
            TempFile tmp = new TempFile();

            var args = new List<string>() {
                $"-hide_banner -loglevel error",
                $"-i \"{vf}\"",
                $"-i \"{af}\"",
                $"-map 0:v",
                $"-map 1:a",
                $"-shortest",
                $"{GetQualityFormat(false)}",
                $"{GetAudioFormat()}",
                $"-f {internalFormat}",
                $"-y \"{tmp.Path}\""
            };

            try
            {
                Console.WriteLine("JoinVideoAudio in esecuzione");
                var result = await ProcessUtils.RunProcessAsync(ffmpeg, args);
                if (result.ExitCode != 0)
                    throw new Exception($"FFmpeg failed in JoinVideoAudio (code {result.ExitCode}).\n{result.ErrOutput}");

                if (!File.Exists(tmp.Path) || new FileInfo(tmp.Path).Length == 0)
                    throw new Exception("FFmpeg in JoinVideoAudio produced an empty output file.");

                return tmp;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Eccezione catturata JoinVideoAudio:");
                Console.WriteLine("Messaggio: " + ex.Message);
                Console.WriteLine("StackTrace: " + ex.StackTrace);

                // Se esiste un'eccezione interna, scrivila anch'essa
                if (ex.InnerException != null)
                {
                    Console.WriteLine("Eccezione interna: " + ex.InnerException.Message);
                    Console.WriteLine("StackTrace interna: " + ex.InnerException.StackTrace);
                }
                return null;
            }
        }

        /// <summary>
        /// Runs sox on a WAV file. The effects after the output path apply in order: pitch shift in
        /// cents, then tempo change without altering pitch, then volume scaling. Failure returns
        /// null after logging.
        /// </summary>
        public async Task<TempFile> AdjustAudioSpeed(string af, double volume, double tempo, int pitch)
        {
            TempFile tmp = new TempFile();

            var args = new List<string>() {
                $"--type wav",
                $"\"{af}\"",
                $"--type wav",
                $"\"{tmp.Path}\"",
                $"pitch {pitch}",
                Invariant($"tempo {tempo}"),
                Invariant($"vol {volume}")
            };

            try
            {
                Console.WriteLine("AdjustAudioSpeed in esecuzione");
                var result = await ProcessUtils.RunProcessAsync(sox, args);
                if (result.ExitCode != 0)
                    throw new Exception($"Sox failed in AdjustAudioSpeed (code {result.ExitCode}).\n{result.ErrOutput}");

                if (!File.Exists(tmp.Path) || new FileInfo(tmp.Path).Length == 0)
                    throw new Exception("Sox in AdjustAudioSpeed produced an empty output file.");

                return tmp;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Eccezione catturata AdjustAudioSpeed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Changes only the video speed and drops audio with -an. tempo must be nonzero because its
        /// reciprocal scales timestamps; for example, tempo 2 gives setpts=0.5*PTS, which halves
        /// the duration.
        /// </summary>
        public async Task<TempFile> AdjustVideoSpeed(string vf, double tempo, bool preview)
        {
            TempFile tmp = new TempFile();

            var speed = 1 / tempo;

            var args = new List<string>() {
                $"-hide_banner -loglevel error",
                $"-i \"{vf}\"",
                $"-an",
                Invariant($"-filter:v \"setpts={speed}*PTS\""),
                $"{GetQualityFormat(preview)}",
                $"-f {internalFormat}",
                $"-y \"{tmp.Path}\""
            };

            Console.WriteLine("AdjustVideoSpeed in esecuzione");
            var result = await ProcessUtils.RunProcessAsync(ffmpeg, args);
            if (result.ExitCode != 0)
                throw new Exception($"FFmpeg failed (code {result.ExitCode}).\n{result.ErrOutput}");

            if (!File.Exists(tmp.Path) || new FileInfo(tmp.Path).Length == 0)
                throw new Exception("FFmpeg produced an empty output file.");

            return tmp;
        }

        /// <summary>
        /// For 0.25 and 4 the filter is split into two chained atempo steps whose factors multiply
        /// (0.5 × 0.5 = 0.25, 2 × 2 = 4). Any other value is passed as a single atempo.
        /// </summary>
        private string getAudioTempoFilter(double tempo) {

            if (tempo == 0.25)
                return "atempo=0.5,atempo=0.5";
            else if (tempo == 4)
                return "atempo=2,atempo=2";
            else
                return Invariant($"atempo={tempo}");
        }



        /// <summary>
        /// Changes video and audio speed together so they stay in sync. Video timestamps are scaled
        /// by 1/tempo while atempo speeds the audio by tempo. Audio is first forced to stereo and
        /// scaled by vol.
        /// </summary>
        public async Task<TempFile> AdjustVideoAudioSpeed(string vf, double tempo, double vol, bool preview)
        {
            TempFile tmp = new TempFile();

            var speed = 1.0 / tempo;

            var args = new List<string>() {
                $"-hide_banner -loglevel error",
                $"-i \"{vf}\"",
                Invariant($"-filter:a \"aformat=channel_layouts=stereo,volume={vol},{getAudioTempoFilter(tempo)}\""),
                Invariant($"-filter:v \"setpts={speed}*PTS\""),
                $"{GetQualityFormat(preview)}",
                $"{GetAudioFormat()}",
                $"-f {internalFormat}",
                $"-y \"{tmp.Path}\""
            };

            Console.WriteLine("AdjustVideoAudioSpeed in esecuzione");
            var result = await ProcessUtils.RunProcessAsync(ffmpeg, args);
            if (result.ExitCode != 0)
                throw new Exception($"FFmpeg failed in AdjustVideoAudioSpeed (code {result.ExitCode}).\n{result.ErrOutput}");

            if (!File.Exists(tmp.Path) || new FileInfo(tmp.Path).Length == 0)
                throw new Exception("FFmpeg produced an empty output file.");

            return tmp;
        }

        /// <summary>
        /// Joins two clips end to end with the concat filter. Both inputs need a video stream and
        /// an audio stream, since the first of each is referenced by index.
        /// </summary>
        public async Task<TempFile> Concat(string v1, string v2, bool preview)
        {
            TempFile tmp = new TempFile();

            var args = new List<string>() {
                $"-hide_banner -loglevel error",
                $"-i \"{v1}\"",
                $"-i \"{v2}\"",
                $"-filter_complex \"[0:v:0][0:a:0][1:v:0][1:a:0] concat=n=2:v=1:a=1 [v][a]\"",
                $"-map \"[v]\"",
                $"-map \"[a]\"",
                $"-f {internalFormat}",
                $"{GetQualityFormat(preview)}",
                $"-y \"{tmp.Path}\""
            };

            Console.WriteLine("Concat in esecuzione");
            var result = await ProcessUtils.RunProcessAsync(ffmpeg, args);
            if (result.ExitCode != 0)
                throw new Exception($"FFmpeg failed in Concat (code {result.ExitCode}).\n{result.ErrOutput}");

            if (!File.Exists(tmp.Path) || new FileInfo(tmp.Path).Length == 0)
                throw new Exception("FFmpeg produced an empty output file.");

            return tmp;
        }

        //https://stackoverflow.com/questions/48885041/ffmpeg-xfade-filter-example-for-crossfading-two-videos
        private string makeCrossFadeFilter(double duration, double length1)
        {
            var offset = length1 - duration;

            var filters = new List<string>()
            {
                Invariant($"[0:v]trim=start=0:end={offset},setpts=PTS-STARTPTS[firstclip]"),
                Invariant($"[1:v]trim=start={duration},setpts=PTS-STARTPTS[secondclip]"),
                Invariant($"[0:v]trim=start={offset},setpts=PTS-STARTPTS[fadeoutsrc]"),
                Invariant($"[1:v]trim=start=0:end={duration},setpts=PTS-STARTPTS[fadeinsrc]"),
                Invariant($"[fadeinsrc]format=pix_fmts=yuva420p,fade=t=in:st=0:d={duration}:alpha=1[fadein]"),
                Invariant($"[fadeoutsrc]format=pix_fmts=yuva420p,fade=t=out:st=0:d={duration}:alpha=1[fadeout]"),
                $"[fadein]fifo[fadeinfifo]",
                $"[fadeout]fifo[fadeoutfifo]",
                $"[fadeoutfifo][fadeinfifo]overlay[crossfade]",
                $"[firstclip][crossfade][secondclip]concat=n=3[video]",
                Invariant($"[0:a][1:a]acrossfade=d={duration},aformat=channel_layouts=stereo,aresample=sample_rate=48000[audio]")
            };

            return string.Join("; ", filters);
        }

        /// <summary>
        /// length1 must be the duration of v1, because it places the start of the crossfade.
        /// </summary>
        public async Task<TempFile> Crossfade(string v1, string v2, double crossfade, double length1, bool preview)
        {
            TempFile tmp = new TempFile();

            var ffilter = makeCrossFadeFilter(crossfade, length1);

            var args = new List<string>() {
                $"-hide_banner -loglevel error",
                $"-i \"{v1}\"",
                $"-i \"{v2}\"",
                $"-filter_complex \"{ffilter}\"",
                $"-map \"[video]\"",
                $"-map \"[audio]\"",
                $"{GetQualityFormat(preview)}",
                $"{GetAudioFormat()}",
                $"-f {internalFormat}",
                $"-y \"{tmp.Path}\""
            };

            Console.WriteLine("Crossfade in esecuzione");
            var result = await ProcessUtils.RunProcessAsync(ffmpeg, args);
            if (result.ExitCode != 0)
                throw new Exception($"FFmpeg failed (code {result.ExitCode}).\n{result.ErrOutput}");

            if (!File.Exists(tmp.Path) || new FileInfo(tmp.Path).Length == 0)
                throw new Exception("FFmpeg produced an empty output file.");

            return tmp;
        }

        /// <summary>
        /// Overlays the image centered on the video. For a 1280x720 frame and a 200x100 image, it
        /// lands at x 540 and y 310.
        /// </summary>
        public async Task<TempFile> Watermark(string vf, string img, bool preview)
        {
            TempFile tmp = new TempFile();

            var args = new List<string>() {
                $"-hide_banner -loglevel error",
                $"-i \"{vf}\"",
                $"-c png",
                $"-i \"{img}\"",
                $"-filter_complex \"overlay=(W-w)/2:(H-h)/2\"",
                $"{GetQualityFormat(preview)}",
                $"-f {internalFormat}",
                $"-y \"{tmp.Path}\""
            };

            Console.WriteLine("Watermark in esecuzione");
            var result = await ProcessUtils.RunProcessAsync(ffmpeg, args);
            if (result.ExitCode != 0)
                throw new Exception($"FFmpeg failed (code {result.ExitCode}).\n{result.ErrOutput}");

            if (!File.Exists(tmp.Path) || new FileInfo(tmp.Path).Length == 0)
                throw new Exception("FFmpeg produced an empty output file.");

            return tmp;
        }

        /// <summary>
        /// Resizes with -s to the exact WxH description, without forcing an aspect ratio.
        /// </summary>
        public async Task<TempFile> ReScale(string vf, Resolution scale, bool preview)
        {
            TempFile tmp = new TempFile();

            var args = new List<string>() {
                $"-hide_banner -loglevel error",
                $"-i \"{vf}\"",
                $"-s {scale.GetDescription()}",
                $"{GetQualityFormat(preview)}",
                $"-f {internalFormat}",
                $"-y \"{tmp.Path}\""
            };

            Console.WriteLine("ReScale in esecuzione");
            var result = await ProcessUtils.RunProcessAsync(ffmpeg, args);
            if (result.ExitCode != 0)
                throw new Exception($"FFmpeg failed (code {result.ExitCode}).\n{result.ErrOutput}");

            if (!File.Exists(tmp.Path) || new FileInfo(tmp.Path).Length == 0)
                throw new Exception("FFmpeg produced an empty output file.");

            return tmp;
        }

        /// <summary>
        /// Changes the frame rate and writes the container named by fmt instead of internalFormat.
        /// </summary>
        public async Task<TempFile> ReSample(string vf, OutputFormat fmt, FrameRate rate, bool preview)
        {
            TempFile tmp = new TempFile();

            var args = new List<string>() {
                $"-hide_banner -loglevel error",
                $"-i \"{vf}\"",
                $"-r {rate.GetDescription()}",
                $"-f {fmt.GetDescription()}",
                $"{GetQualityFormat(preview)}",
                $"-y \"{tmp.Path}\""
            };

            Console.WriteLine("ReSample in esecuzione");
            var result = await ProcessUtils.RunProcessAsync(ffmpeg, args);
            if (result.ExitCode != 0)
                throw new Exception($"FFmpeg failed in ReSample (code {result.ExitCode}).\n{result.ErrOutput}");

            if (!File.Exists(tmp.Path) || new FileInfo(tmp.Path).Length == 0)
                throw new Exception("FFmpeg produced an empty output file.");

            return tmp;
        }

    }
}
