/*
 * Holds one clip's source path and its mix settings, and raises PropertyChanged for each settable
 * mix value so bound views stay current. Trim and fade values are stored as whole milliseconds,
 * and the seconds properties are computed from them on every read. The derived properties treat
 * TrimEnd as a distance back from the end of the file and turn it into a position from the start
 * by subtracting it from Duration, so Duration must be set before they give meaningful values. The
 * constructor checks that the file exists and then applies the Reset defaults.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace VideoMix.Domain
{
    public class SourceVideoFile : INotifyPropertyChanged
    {
        private double _volume;
        private double _tempo;
        private int _pitch;

        /// <summary>
        /// Path to the source video file.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// The short name of the file.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The duration of the entire file.
        /// </summary>
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Path to a thumbnail of the file at the trim start point.
        /// </summary>
        public TempFile Thumbnail { get; set; }

        /// <summary>
        /// Path to a representation of the audio waveform.
        /// </summary>
        public TempFile Waveform { get; set; }

        /// <summary>
        /// Float value in the recomended range of 0 (muted) to 4.0 (faintly deafening).
        /// </summary>
        public double Volume
        {
            get { return _volume; }
            set
            {
                // Stored as given, with nothing clamping it to the recommended range.
                _volume = value;
                NotifyPropertyChanged(nameof(Volume));
            }
        }

        /// <summary>
        /// Mix tempo factor.
        /// </summary>
        public double Tempo
        {
            get { return _tempo; }
            set
            {
                _tempo = value;
                NotifyPropertyChanged(nameof(Tempo));
            }
        }

        /// <summary>
        /// Integer number of half steps from nominal pitch.
        /// </summary>
        public int Pitch
        {
            get { return _pitch; }
            set
            {
                _pitch = value;
                NotifyPropertyChanged(nameof(Pitch));
            }
        }

        public SourceVideoFile(string path)
        {
            // Null and empty both raise ArgumentNullException; a path to a missing file raises
            // ArgumentException whose message is just the parameter name.
            if (string.IsNullOrEmpty(path)) { throw new ArgumentNullException(nameof(path)); }
            if (!File.Exists(path)) { throw new ArgumentException(nameof(path)); }
            Path = path;
            // Reset raises change notices here, but no handler can be attached yet during
            // construction, so they reach no one.
            Reset();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Sets trims, fades, pitch, tempo and volume back to defaults through the property
        /// setters, so subscribers get a notice for each value; Path, Name, Duration, Thumbnail and
        /// Waveform are left untouched.
        /// </summary>
        public void Reset()
        {
            TrimStart = 0;
            // A zero trim end leaves the segment running to the end of the file, because the
            // from-begin properties compute Duration minus this value.
            TrimEnd = 0;
            FadeIn = 2000;
            FadeOut = 2000;
            CrossFade = true;
            Pitch = 0;
            Tempo = 1.0;
            Volume = 1.0;
        }

        private int trimStart, trimEnd, fadeIn, fadeOut;
        private bool crossFade;

        public int FadeIn
        {
            get { return fadeIn; }
            set
            {
                fadeIn = value;
                NotifyPropertyChanged(nameof(FadeIn));
                NotifyPropertyChanged(nameof(FadeInSec));
            }
        }

        /// <summary>
        /// Milliseconds into the output file when this segment will finish fading out.
        /// </summary>
        public int FadeOut
        {
            get { return fadeOut; }
            set
            {
                fadeOut = value;
                NotifyPropertyChanged(nameof(FadeOut));
                NotifyPropertyChanged(nameof(FadeOutSec));
            }
        }

        /// <summary>
        /// Indicates that crossfaded I/O is desired (if possible) For a sequence of 3
        /// or more segments, the first is fully faded in, the last is fully faded out,
        /// and the others fade in and out across their beginnings and ends, respectively.
        /// </summary>
        public bool CrossFade
        {
            get { return crossFade; }
            set
            {
                crossFade = value;
                NotifyPropertyChanged(nameof(CrossFade));
            }
        }

        /// <summary>
        /// Milliseconds from start of file to segment start.
        /// </summary>
        public int TrimStart
        {
            get { return trimStart; }
            set
            {
                trimStart = value;
                NotifyPropertyChanged(nameof(TrimStart));
                // Also notifies the derived seconds property, which has no setter of its own to
                // raise it.
                NotifyPropertyChanged(nameof(TrimStartSec));
            }
        }

        /// <summary>
        /// Milliseconds from start of file to segment end.
        /// </summary>
        public int TrimEnd
        {
            get { return trimEnd; }
            set
            {
                trimEnd = value;
                NotifyPropertyChanged(nameof(TrimEnd));
                // Every property computed from TrimEnd is notified here, so views bound to any of
                // its forms refresh together.
                NotifyPropertyChanged(nameof(TrimEndSec));
                NotifyPropertyChanged(nameof(TrimEndFromBeginSec));
                NotifyPropertyChanged(nameof(TrimEndFromBeginMS));
            }
        }

        /// <summary>
        /// The duration of the entire file in seconds.
        /// </summary>
        public double DurationSec => Duration.TotalSeconds;

        /// <summary>
        /// The duration of the entire file in milliseconds.
        /// </summary>
        public int DurationMS => (int)Duration.TotalMilliseconds;

        public double FadeInSec => FadeIn / 1000.0;

        /// <summary>
        /// Seconds into the output file when this segment will finish fading out.
        /// </summary>
        public double FadeOutSec => FadeOut / 1000.0;

        /// <summary>
        /// Seconds from start of file to segment start.
        /// </summary>
        public double TrimStartSec => TrimStart / 1000.0;

        /// <summary>
        /// Seconds from start of file to segment end.
        /// </summary>
        public double TrimEndSec => TrimEnd / 1000.0;

        /// <summary>
        /// Segment end as seconds from the file start; for example, a 60 s Duration with TrimEnd
        /// 5000 reads as 55.0.
        /// </summary>
        public double TrimEndFromBeginSec
        {
            get { return DurationSec - TrimEndSec; }
            set
            {
                // Converts back to milliseconds before the end and truncates toward zero: setting
                // 55.5 with a 60 s Duration stores (int)4500.0 = 4500.
                TrimEnd = (int)((DurationSec - value) * 1000.0);
                NotifyPropertyChanged(nameof(TrimEndFromBeginSec));
            }
        }

        /// <summary>
        /// Same as the seconds form, but in whole milliseconds with no rounding; for example,
        /// DurationMS 60000 with TrimEnd 4500 reads as 55500.
        /// </summary>
        public int TrimEndFromBeginMS
        {
            get { return DurationMS - TrimEnd; }
            set
            {
                // Setting 55500 with DurationMS 60000 stores 4500; a value above DurationMS stores
                // a negative TrimEnd, because nothing checks the range.
                TrimEnd = DurationMS - value;
                NotifyPropertyChanged(nameof(TrimEndFromBeginMS));
            }
        }
    }
}
