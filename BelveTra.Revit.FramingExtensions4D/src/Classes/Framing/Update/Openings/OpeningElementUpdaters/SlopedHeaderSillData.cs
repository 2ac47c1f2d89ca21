using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters
{
    /// <summary>
    /// The lines of a header and a sill (level or sloped) that vertical opening members stop at.
    /// </summary>
    public class SlopedHeaderSillData
    {
        public Line HeaderLine { get; set; }

        public Line SillLine { get; set; }

        public static SlopedHeaderSillData GetSlopedData(SharedSegmentAndHeader openingHeader, SharedSegmentAndSill openingSill, FrameVectorBase fv)
        {
            return new SlopedHeaderSillData
            {
                HeaderLine = openingHeader?.Header?.TopSegment?.ProfileCurve?.GetLine(),
                SillLine = openingSill?.Sill?.BottomSegment?.ProfileCurve?.GetLine()
            };
        }
    }
}
