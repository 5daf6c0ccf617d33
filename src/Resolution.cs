using System.ComponentModel;

namespace VideoMix.Domain
{
    /// <summary>
    /// Output frame sizes; the description is the size that ffmpeg is given.
    /// </summary>
    public enum Resolution
    {
        [Description("256x144")] s256x144,
        [Description("320x240")] s320x240,
        [Description("352x288")] s352x288,
        [Description("480x360")] s480x360,
        [Description("640x360")] s640x360,
        [Description("640x480")] s640x480,
        [Description("720x480")] s720x480,
        [Description("854x480")] s854x480,
        [Description("960x720")] s960x720,
        [Description("1280x720")] s1280x720,
        [Description("1280x1080")] s1280x1080
    }
}
