/*
 * Structural column host that keeps PointBasedHost's face-searching lines but replaces its curve
 * rotation and reference-direction mapping with calls to SetDimensionLinesElementHostLevel and
 * GetReferenceDirectionElementHostLevel.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Intersections.Validators;
using Autodesk.Revit.DB;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

namespace BelveTra.Revit.InsertExtensions.Model.Hosts
{
    public class StrColumnHost : PointBasedHost
    {
        public StrColumnHost(FamilyInstance element) : base(element) { }

        protected override void SetDimensionLines()
        {
            // Skips the curve swap done in PointBasedHost, so GetFaceSearchingLines works on
            // curves without that swap.
            SetDimensionLinesElementHostLevel();
        }

        protected override XYZ GetReferenceDirection(XYZ faceSearchingDirection, Line lengthCurve, Line heightCurve, 
            Location location, IPlaceOnHostSideValidator placeOnHostSideValidator, bool topByProject)
        {
            return GetReferenceDirectionElementHostLevel(faceSearchingDirection, lengthCurve, heightCurve, 
                location, placeOnHostSideValidator, topByProject);
        }
    }
}
