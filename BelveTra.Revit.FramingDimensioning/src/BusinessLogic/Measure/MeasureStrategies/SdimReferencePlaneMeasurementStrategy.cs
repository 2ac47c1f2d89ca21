/*
 * Keeps the reference-plane lines whose reference name contains any of a set of filters, compared
 * case-insensitively by lower-casing both sides. It also answers false to
 * MeasureOnlyMostDistantPlanes, so the base class is not told to limit measuring to the most
 * distant planes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class SdimReferencePlaneMeasurementStrategy : ReferencePlanesMeasurementStrategy
    {
        private readonly List<string> _validRefPlaneNames;

        public SdimReferencePlaneMeasurementStrategy(List<string> validRefPlaneNames, XYZ measureDirection, XYZ measureOrderDirection,
            View view = null, bool isMeasuringTotal = false, bool isSectionMeasurement = false) : base(measureDirection,
            measureOrderDirection, view, isMeasuringTotal, isSectionMeasurement)
        {
            // A null list falls back to the single filter "sdim".
            if (validRefPlaneNames == null)
            {
                validRefPlaneNames = new List<string>() {"sdim"};
            }
            // Filters are lower-cased once here; for example, "SDIM" becomes "sdim" and matches a
            // plane named "Sdim_Left" after that name is lower-cased.
            _validRefPlaneNames = validRefPlaneNames.Select(x => x.ToLower()).ToList();
        }

        protected override List<Tuple<Line, Tuple<Transform, XYZ>>> GetReferencePlaneLines(
            IEnumerable<Tuple<Line, Tuple<Transform, XYZ>>> lines, FamilyInstance fi)
        {
            // The match is by substring, so "sdim" accepts "sdim_top" as well as any longer name
            // that contains it.
            Predicate<string> isNameValid = name => name != null && _validRefPlaneNames.Any(nameFilter => name.Contains(nameFilter));
            // A reference with no name yields null, which the predicate rejects.
            return lines.Where(x => isNameValid(fi.GetReferenceName(x.Item1.Reference)?.ToLower())).ToList();
        }

        protected override bool MeasureOnlyMostDistantPlanes()
        {
            return false;
        }
    }
}
