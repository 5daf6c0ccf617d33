using System.ComponentModel;

namespace VideoMix.Domain
{
    /// <summary>
    /// Output containers; the description is the ffmpeg muxer name.
    /// </summary>
    public enum OutputFormat
    {
        [Description("mp4")] mp4,
        [Description("mov")] mov,
        [Description("matroska")] mkv
    }
}
