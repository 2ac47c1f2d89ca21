using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.BraceGroups
{
    /// <summary>
    /// The two members a brace group spans between.
    /// </summary>
    public class BraceGroupBoundary
    {
        public LineBeamAndSegmentUID Boundary1 { get; set; }
        public LineBeamAndSegmentUID Boundary2 { get; set; }

        public BraceGroupBoundary()
        {
        }

        public BraceGroupBoundary(LineBeamAndSegmentUID boundary1, LineBeamAndSegmentUID boundary2)
        {
            Boundary1 = boundary1;
            Boundary2 = boundary2;
        }

        /// <summary>
        /// Reads both members' beams and lines again from the model.
        /// </summary>
        public void Refresh(Document doc, FrameVectors fv)
        {
            Boundary1?.GetSegmentBeamAndRefreshInfo(doc, (TotalFrame)null);
            Boundary2?.GetSegmentBeamAndRefreshInfo(doc, (TotalFrame)null);
        }
    }
}
