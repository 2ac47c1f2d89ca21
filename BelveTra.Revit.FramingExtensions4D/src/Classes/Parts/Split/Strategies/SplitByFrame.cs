/*
 * Pairs a framing host with a frame to split by, plus a flag telling whether that frame lies in
 * the same layer as the parts. It only keeps what the constructor receives, and all three
 * properties stay settable.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies
{
    public class SplitByFrame
    {
        public FramingHost FrameHost { get; set; }
        public TotalFrame Frame { get; set; }
        public bool FrameIsInSameLayerAsParts { get; set; }
        public SplitByFrame(FramingHost frameHost, TotalFrame splitByFrame, bool frameIsInSameLayerAsParts)
        {
            FrameHost = frameHost;
            Frame = splitByFrame;
            FrameIsInSameLayerAsParts = frameIsInSameLayerAsParts;
        }
    }
}
