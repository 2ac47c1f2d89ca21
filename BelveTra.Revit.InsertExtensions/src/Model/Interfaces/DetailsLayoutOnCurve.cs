/*
 * Holds the settings for a detail layout along an arbitrary curve: the curve, point count,
 * spacing, layout move, start and end offsets, and start and end rotations. The constructor stores
 * every argument unchanged, with no checks, and the properties are read-only from outside.
 */
using BelveTra.Revit.InsertExtensions.Insertion;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.InsertExtensions.Model.Interfaces
{
    public class DetailsLayoutOnCurve
    {
        /// <summary>
        /// The tempSpacing argument becomes Spacing. The curve may be any Revit Curve, not only a
        /// line.
        /// </summary>
        public DetailsLayoutOnCurve(Curve curve, int total, double tempSpacing, double layoutMove, double startOffset, double endOffset, double startLayoutRotate, double endLayoutRotate)
        {
            Total = total;
            Spacing = tempSpacing;
            LayoutMove = layoutMove;
            StartOffset = startOffset;
            EndOffset = endOffset;
            StartLayoutRotate = startLayoutRotate;
            EndLayoutRotate = endLayoutRotate;
            Curve = curve;
        }

        public double EndOffset { get; private set; }
        public double StartOffset { get; private set; }
        public double EndLayoutRotate { get; private set; }
        public double StartLayoutRotate { get; private set; }
        public double LayoutMove { get; private set; }
        public double Spacing { get; private set; }
        public int Total { get; private set; }
        public Curve Curve { get; private set; }

        public IEnumerable<PointDetailInsertion> LayoutPoints()
        {
            yield return null;
        }
    }
}
