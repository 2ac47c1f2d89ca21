/*
 * Describes a curve used to split parts, with an optional tag, an optional original curve and the
 * element that produced it. It also keeps flags for whether the curve is an inner splitting curve
 * and whether it crosses the outer profile. The constructors differ only in which of these they
 * fill, and copies can be made by copy constructor or by shallow clone.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies
{
    public class SplittingCurve
    {
        public Curve SplitCurve { get; set; }
        public string Tag { get; set; }
        public bool IsInnerSplittingCurve { get; set; } = false;
        public Curve OriginalCurve { get; set; }
        public bool IntersectsOuterProfile { get; set; }
        public Element SplitCurveGeneratingElement { get; set; }

        /// <summary>
        /// Sets OriginalCurve and leaves IsInnerSplittingCurve false.
        /// </summary>
        public SplittingCurve(Curve intersectionLine, Curve originalCurve, string tag, bool intersectsOuterProfile = false, Element splitCurveGeneratingElement = null)
        {
            SplitCurve = intersectionLine;
            OriginalCurve = originalCurve;
            Tag = tag;
            IntersectsOuterProfile = intersectsOuterProfile;
            SplitCurveGeneratingElement = splitCurveGeneratingElement;
        }
        /// <summary>
        /// Leaves OriginalCurve null.
        /// </summary>
        public SplittingCurve(Curve intersectionLine, string tag = null, bool intersectsOuterProfile = false, bool isInnerSplittingCurve = false, Element splitCurveGeneratingElement = null)
        {
            SplitCurve = intersectionLine;
            Tag = tag;
            IntersectsOuterProfile = intersectsOuterProfile;
            IsInnerSplittingCurve = isInnerSplittingCurve;
            SplitCurveGeneratingElement = splitCurveGeneratingElement;
        }
        /// <summary>
        /// Copies every property except IsInnerSplittingCurve, which stays false in the new object.
        /// </summary>
        public SplittingCurve(SplittingCurve baseCurve)
        {
            SplitCurve = baseCurve.SplitCurve;
            Tag = baseCurve.Tag;
            OriginalCurve = baseCurve.OriginalCurve;
            IntersectsOuterProfile = baseCurve.IntersectsOuterProfile;
            SplitCurveGeneratingElement = baseCurve.SplitCurveGeneratingElement;
        }
        /// <summary>
        /// A memberwise copy keeps every property, IsInnerSplittingCurve included, and shares the
        /// same curve and element objects with the source.
        /// </summary>
        public SplittingCurve CloneSplittingCurve()
        {
            return (SplittingCurve)this.MemberwiseClone();
        }
    }
}
