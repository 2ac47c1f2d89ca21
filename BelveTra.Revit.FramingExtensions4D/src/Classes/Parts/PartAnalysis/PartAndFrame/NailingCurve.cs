/*
 * Pairs one nailing curve with its offset type; that type defaults to NailingSpacingInterior, but
 * the only constructor always sets it from its argument.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.PartAndFrame
{
    public class NailingCurve
    {
        public Curve C { get; set; }

        public NailingLineOffsetType NailingSpacingType { get; set; } =
            NailingLineOffsetType.NailingSpacingInterior;

        public NailingCurve(Curve nailsCurve, NailingLineOffsetType nailingSpacingType)
        {
            C = nailsCurve;
            NailingSpacingType = nailingSpacingType;
        }
    }
}
