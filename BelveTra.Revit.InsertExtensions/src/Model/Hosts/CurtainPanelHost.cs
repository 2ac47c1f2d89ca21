/*
 * Adapts a Revit curtain panel to the host model: flip state is delegated to FacingUtils, the run
 * direction is the panel's hand orientation, and facing is derived from that direction rather than
 * read from the element.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.InsertExtensions.Common.ExtensionMethods;
using BelveTra.Revit.InsertExtensions.Model.Base;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Model.Hosts
{
    public class CurtainPanelHost : ElementHost
    {
        public CurtainPanelHost(Panel element) : base(element) { }

        public override bool IsFacingFlipped()
        {
            return FacingUtils.IsFacingFliped(_element);
        }

        public override bool IsHandFlipped()
        {
            return FacingUtils.IsHandFliped(_element);
        }

        public override XYZ GetFacingOrientation()
        {
            // Crossing the hand direction with world Z gives a horizontal normal; e.g. hand
            // (1,0,0) × Z (0,0,1) = (0,-1,0).
            return GetLocationLineDirection().CrossProduct(XYZ.BasisZ);
        }

        public override XYZ GetLocationLineDirection()
        {
            var panel = (Panel)_element;
            return panel.HandOrientation;
        }

        public override Line GetLocationLine()
        {
            // Uses the element's own location line when its location is a curve; otherwise it
            // falls back to the stored _lengthCurve.
            return _element.Location is LocationCurve locCurve ? locCurve.Curve as Line : _lengthCurve;
        }
    }
}
