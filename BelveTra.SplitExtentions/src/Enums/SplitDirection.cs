/*
 * Split orientations. HostSide swaps its LRV and BTV vectors only for Horizontal, not for
 * HorizontalBySlope or Free.
 */
using System.ComponentModel;

namespace BelveTra.SplitExtentions.Enums
{
    public enum SplitDirection
    {
        [Description("Vertical")]
        Vertical,
        [Description("Horizontal")]
        Horizontal,
        [Description("Horizontal by Slope")]
        HorizontalBySlope,
        [Description("Free")]
        Free,
    }
}
