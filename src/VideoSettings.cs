/*
 * Holds the output size, format, frame rate and folder, and raises PropertyChanged on each change.
 * It saves these settings as JSON in video-mix.dat in the user profile folder. Load returns the
 * defaults when that file is missing or cannot be read or parsed, and Save serializes the current
 * instance over the file.
 */
using System;
using System.ComponentModel;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VideoMix.Domain
{
    /// <summary>
    /// Persistence support for application settings.
    /// </summary>
    public class VideoSettings : INotifyPropertyChanged
    {
        private OutputFormat _format;
        private Resolution _scale;
        private FrameRate _rate;
        private string _path;

        /// <summary>
        /// Enums are written by name rather than by number, so the saved file holds member names
        /// such as the format's.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Resolution Scale
        {
            get { return _scale; }
            set { _scale = value; NotifyPropertyChanged(nameof(Scale)); }
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public OutputFormat Format
        {
            get { return _format; }
            set { _format = value; NotifyPropertyChanged(nameof(Format)); }
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public FrameRate Rate
        {
            get { return _rate; }
            set { _rate = value; NotifyPropertyChanged(nameof(Rate)); }
        }

        public string OutputPath
        {
            get { return _path; }
            set { _path = value; NotifyPropertyChanged(nameof(OutputPath)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public static VideoSettings Load()
        {
            var file = Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.UserProfile), "video-mix.dat");
            if (!File.Exists(file)) { return Default(); }
            try
            {
                var json = File.ReadAllText(file);
                // Json.NET fills the instance through the public setters, which raise change
                // notices before any handler can be attached.
                return JsonConvert.DeserializeObject<VideoSettings>(json);
            }
            catch
            {
                // Any read or parse failure is replaced by the defaults rather than thrown, so
                // loading falls back instead of failing.
                return Default();
            }
        }

        public void Save()
        {
            var file = Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.UserProfile), "video-mix.dat");
            var json = JsonConvert.SerializeObject(this);
            // WriteAllText replaces the whole file, and write errors are not caught, so they reach
            // the caller.
            File.WriteAllText(file, json);
        }

        private static VideoSettings Default()
        {
            // Used both when no file has been saved yet and after a failed load, with output
            // pointed at the user's desktop.
            return new VideoSettings()
            {
                Scale = Resolution.s640x480,
                Format = OutputFormat.mp4,
                Rate = FrameRate.f24,
                OutputPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };
        }
    }
}
