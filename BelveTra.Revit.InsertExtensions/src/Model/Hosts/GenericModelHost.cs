/*
 * Specialises FamilyInstanceHost for generic model instances. Facing comes straight from the
 * instance, and the location line is oriented so that facing × direction points up.
 * SetDimensionLines takes the curves built by the base, flattens them onto the instance's facing
 * plane, and resizes them from the height and width parameters. It uses GetFacingOrientation for
 * that plane and expects _lengthCurve, _heightCurve and _widthCurve to be set by the base call
 * first.
 */
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Geometry;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Model.Hosts
{
    public class GenericModelHost : FamilyInstanceHost
    {
        public GenericModelHost(FamilyInstance element) : base(element, false) { }

        public override XYZ FacingToLeft => base.FacingToLeft;

        public override bool IsFacingFlipped() => base.IsFacingFlipped();

        public override XYZ GetFacingOrientation()
        {
            var fi = (FamilyInstance)_element;

            return fi.FacingOrientation;
        }

        public override XYZ GetLocationLineDirection()
        {
            return GetLocationLine().Direction;
        }

        public override Line GetLocationLine()
        {
            Line line = base.GetLocationLine();

            // Keeps the base line when _facingOrientation × direction equals world +Z, and
            // reverses it otherwise; e.g. facing (0,-1,0) with direction (1,0,0) gives (0,0,1), so
            // the line is kept.
            if (XYZ.BasisZ.IsAlmostEqualTo(_facingOrientation.CrossProduct(line.Direction)))
            {
                return line;
            }
            else
            {
                return line.ReverseLine();
            }
        }

        protected override void SetDimensionLines()
        {
            base.SetDimensionLines();

            // The base found no measures, so there is nothing to resize.
            if (!HasMeasures)
                return;

            Line realLocationLine = _element.GetLocationCurveCurveRecalculated() as Line;

            double newHeight = GetHeightParameterValue();
            double newWidth = GetWidthParameterValue();

            // Both curves are projected onto the plane through the recalculated location line's
            // centre, with the facing as its normal.
            Line newLength = ProjectToCenterPlane(_lengthCurve, realLocationLine.GetCenter());
            _heightCurve = ProjectToCenterPlane(_heightCurve, realLocationLine.GetCenter());

            XYZ downCenter = _heightCurve.GetEndPoint(0);
            // Moves the length line by the offset from the height curve's centre to its start,
            // dropping it to the bottom edge.
            Line previousHeight = newLength.MoveLine(downCenter - _heightCurve.GetCenter());

            XYZ newCenter = previousHeight.GetCenter();

            // A zero parameter keeps the projected height curve; otherwise height is rebuilt
            // upward from the bottom centre with the parameter's length.
            if(newHeight != 0)
            {
                _heightCurve = Line.CreateBound(newCenter, newCenter + _heightCurve.Direction * newHeight);
            }            

            _lengthCurve = previousHeight.MoveLine(_heightCurve.Direction * (_heightCurve.Length / 2));

            var heightCenter = _heightCurve.GetCenter();
            if (newWidth != 0)
            {
                // Width is rebuilt symmetrically about the height curve's centre; a zero width
                // keeps the base width curve.
                _widthCurve = Line.CreateBound(heightCenter - (_widthCurve.Direction * (newWidth / 2)), heightCenter + (_widthCurve.Direction * (newWidth / 2)));
            }
        }

        private Line ProjectToCenterPlane(Line line, XYZ center)
        {
            Plane plane = PlaneUtils.NewPlane(GetFacingOrientation(), center);

            return plane.LineProjectationOnPlane(line);
        }

        private XYZ GetDownCenterPoint(XYZ center, Line locationLine)
        {
            Plane plane = PlaneUtils.NewPlane(locationLine.Direction, center);

            return plane.PointProjectionOnPlane(locationLine.GetEndPoint(0));
        }
    }
}
