using Autodesk.Revit.DB;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.SmartWalls;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.SheetingDimensions;
using BelveTra.WorkshopDrawings.Model;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies
{
    /// <summary>
    /// Calculation helpers of the part splitting. This piece: the horizontal sheet joints and the
    /// horizontal bands they cut the part into.
    /// </summary>
    public static partial class PartSplitCalculationUtils
    {
        private const double Tolerance = 0.001;

        /// <summary>
        /// Horizontal joints across the part's width (tag "0", the horizontal round): from the part's
        /// bottom one sheet length at a time while more than a sheet is left above; a non-zero division
        /// offset gives the height of the first sheet. They are made from the sheet dimensions only when
        /// the smart walls split does not take over. The special start/end lines lie on the part's bottom
        /// and top. The stagger of the rows (second row overlap) moves the vertical joints only.
        /// </summary>
        public static List<SplittingCurve> GenereateHorizontalSplitLines(Part part, TwoBoundingPlanes bpWidth, FrameVectorBase fv,
            SheetDimensions sheetDimensions, bool specialStartSplitLine, bool specialEndSplitLine, double divisionOffset,
            SmartWallsIntegration smartWallsIntegration, bool rowsOverlap)
        {
            List<SplittingCurve> result = new List<SplittingCurve>();
            part.GetMostDistantPointsOfElement(fv.BottomToTop, fv.Normal, fv.BottomToTop, out XYZ bottom, out XYZ top);
            if (bottom == null || top == null)
                return result;

            void Add(XYZ point)
            {
                Line line = bpWidth.GetLineBetweenBounds(point, false);
                if (line != null)
                    result.Add(new SplittingCurve(line, "0"));
            }

            if (specialStartSplitLine)
                Add(bottom);

            double sheetLength = sheetDimensions?.Length ?? 0;
            if (sheetLength > Tolerance && (smartWallsIntegration == null || smartWallsIntegration.IsGenerateDivisionsByFramingPartDimensionsEnabled()))
            {
                double partHeight = bottom.GetDistanceWithSign(top, fv.BottomToTop);
                double position = divisionOffset > Tolerance ? divisionOffset : sheetLength;
                for (; position < partHeight - Tolerance; position += sheetLength)
                    Add(bottom + fv.BottomToTop * position);
            }

            if (specialEndSplitLine)
                Add(top);

            return result;
        }

        /// <summary>
        /// The bands between start and end, cut by the given lines (sorted from start to end) that lie
        /// between them: planes normal to the direction, the first band starting at the start point and
        /// the last ending at the end point.
        /// </summary>
        public static List<TwoBoundingPlanes> GetBoundingPlanes(XYZ start, XYZ end, XYZ direction, List<Curve> sortedCurves)
        {
            double length = start.GetDistanceWithSign(end, direction);
            List<XYZ> cuts = new List<XYZ> { start };
            cuts.AddRange(sortedCurves.Select(c => c.GetEndPoint(0))
                .Where(p => start.GetDistanceWithSign(p, direction) > Tolerance && start.GetDistanceWithSign(p, direction) < length - Tolerance));
            cuts.Add(end);

            List<TwoBoundingPlanes> result = new List<TwoBoundingPlanes>();
            for (int i = 0; i < cuts.Count - 1; i++)
            {
                result.Add(new TwoBoundingPlanes(PlaneUtils.NewPlane(direction, cuts[i]), PlaneUtils.NewPlane(direction, cuts[i + 1]))
                {
                    IndexOfThisElementInOriginal = i,
                    Plane1IsBottomOfOriginal = i == 0,
                    Plane2IsTopOfOriginal = i == cuts.Count - 2
                });
            }
            return result;
        }
    }
}
