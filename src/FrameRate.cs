using System.ComponentModel;

namespace VideoMix.Domain
{
    /// <summary>
    /// Output frame rates; the description is the number of frames per second.
    /// </summary>
    public enum FrameRate
    {
        [Description("24")] f24,
        [Description("25")] f25,
        [Description("30")] f30
    }
}
