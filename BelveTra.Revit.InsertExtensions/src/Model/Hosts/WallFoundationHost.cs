/*
 * Foundation host reusing FloorHost through its Element-taking constructor; it keeps the
 * WallFoundation and takes the location line direction from the analytical model's curve.
 */
using BelveTra.Geometry;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Model.Hosts
{
    public class WallFoundationHost : FloorHost
    {
        private WallFoundation _wallFoundation;

        public WallFoundationHost(WallFoundation element) : base(element, true)
        {
            _wallFoundation = element;
        }

        public override XYZ GetLocationLineDirection()
        {
            return Element.GetAnalyticalModel().GetCurve().GetVectorOfCurve();
        }
    }
}
