/*
 * Makes a wall an insert host: facing is the wall's Orientation, left is its opposite, and the
 * location line is turned so facing × direction is +Z. After the base sets the dimension curves,
 * they are rebuilt from wall parameters. Length and height are projected onto the vertical plane
 * through the location line's midpoint, then dropped to the wall base plus its base offset. Height
 * is sized by the unconnected height, length is raised to mid-height and turned by the exterior
 * side, and width is centered at mid-height. Offsets keep their sign for front, back and bottom
 * and are negated otherwise.
 */
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Intersections.Validators;
using BelveTra.Revit.InsertExtensions.Model.Base;
using Autodesk.Revit.DB;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

namespace BelveTra.Revit.InsertExtensions.Model.Hosts
{
    public class WallHost : ElementHost
    {
        public WallHost(Wall wall) : base(wall, false, false) {}

        public override XYZ FacingToLeft => -_facingOrientation;

        public override bool IsFacingFlipped()
        {
            return _element.IsFacingFliped();
        }

        public override bool IsHandFlipped()
        {
            return _element.IsHandFliped();
        }

        public override XYZ GetFacingOrientation()
        {
            Wall wall1 = (Wall) _element;
            return wall1.Orientation;
        }

        public override Line GetLocationLine()
        {
            Line line = SelectAsLineOrCreate((_element.Location as LocationCurve).Curve);
            // The line is kept only when facing × direction is +Z, and reversed otherwise. For
            // example, a facing of Y and a line along X give Y×X = −Z, so the line is reversed to −X.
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
            if (!HasMeasures) return;

            // Height comes from the wall's unconnected height parameter.
            double heightParameterValue = (double)_element.GetParameterValue(BuiltInParameter.WALL_USER_HEIGHT_PARAM);
            double widthParameterValue = GetWidthParameterValue();

            var line = SelectAsLineOrCreate(LocationExtensionUtils.GetLocationCurveCurveRecalculated(_element));
            // Both curves are projected onto the plane with the facing as normal, passing through
            // the location line's midpoint.
            Line lengthLine = ProjectToCenterPlane(_lengthCurve, line.GetCenter());
            Line heightLine = ProjectToCenterPlane(_heightCurve, line.GetCenter());

            XYZ downCenterPoint = GetDownCenterPoint(heightLine.GetCenter(), line);
            // The length line is shifted by the offset from the height line's center to the base
            // point, so it lies at the wall base plus base offset.
            Line lengthLineClippedByLine = lengthLine.MoveLine(downCenterPoint - heightLine.GetCenter());

            XYZ center = lengthLineClippedByLine.GetCenter();
            // The height curve runs upward from that base center by the height value; a 10 ft
            // height then lifts the length line by 5 ft, to mid-height.
            _heightCurve = Line.CreateBound(center, center + _heightCurve.Direction * heightParameterValue);
            _lengthCurve = lengthLineClippedByLine.MoveLine(_heightCurve.Direction * (_heightCurve.Length / 2));
            _lengthCurve = GetElementCurveByExteriorSide(_lengthCurve);

            XYZ heightLineCenter = _heightCurve.GetCenter();
            // A nonzero width gives a line of that width centered at mid-height; a zero width
            // keeps the current width curve, projected onto the plane normal to the height at
            // mid-height.
            if (widthParameterValue != 0)
            {
                _widthCurve = Line.CreateBound(heightLineCenter - _widthCurve.Direction * (widthParameterValue / 2),
                    heightLineCenter + _widthCurve.Direction * (widthParameterValue / 2));
            }
            else
            {
                Plane clipPlaneByHeight = PlaneUtils.NewPlane(_heightCurve.Direction, _heightCurve.GetCenter());
                _widthCurve = clipPlaneByHeight.LineProjectationOnPlane(_widthCurve);
            }
        }

        protected override XYZ GetReferenceDirection(XYZ faceSearchingDirection, Line lengthCurve, Line heightCurve, Location location,
            IPlaceOnHostSideValidator placeOnHostSideValidator, bool topByProject)
        {
            XYZ referenceDirection =
                base.GetReferenceDirection(faceSearchingDirection, lengthCurve, heightCurve, location, placeOnHostSideValidator,
                    topByProject);

            if (!FamilyInstanceHost.PlaceOnBottomSameRotatedAsOnTop)
            {
                if (faceSearchingDirection.IsAlmostEqualTo(-heightCurve.Direction))
                {
                    return -referenceDirection;
                }
            }

            return referenceDirection;
        }

        public override XYZ GetLocationLineDirection()
        {
            return GetLocationLine().Direction;
        }

        private Line GetElementCurveByExteriorSide(Line originalLine)
        {
            XYZ facingOrientation = GetFacingOrientation();
            XYZ faceVector = facingOrientation.CrossProduct(XYZ.BasisZ);

            // Facing × Z gives the direction to avoid; a facing of +Y gives Y×Z = +X, so a length
            // line along +X is turned to −X.
            if (faceVector.IsAlmostEqualTo(originalLine.Direction))
            {
                return originalLine.ReverseLine();
            }
            else
            {
                return originalLine;
            }
        }

        private XYZ GetDownCenterPoint(XYZ center, Line locationLine)
        {
            Plane clipPlaneByFacingOrientation = PlaneUtils.NewPlane(locationLine.Direction, center);
            double baseOffset = (double)_element.GetParameterValue(BuiltInParameter.WALL_BASE_OFFSET);
            // The location line's start is projected onto the plane normal to the line through the
            // given center, then raised by the base offset along the height direction.
            return clipPlaneByFacingOrientation.PointProjectionOnPlane(locationLine.GetEndPoint(0)) + _heightCurve.Direction * baseOffset;
        }

        private Line ProjectToCenterPlane(Line line, XYZ center)
        {
            Plane clipPlaneByDirection = PlaneUtils.NewPlane(GetFacingOrientation(), center);
            return clipPlaneByDirection.LineProjectationOnPlane(line);
        }

        /// <summary>
        /// This is the reverse of the framing rule: front, back and bottom keep the offset as
        /// given, and every other location changes its sign.
        /// </summary>
        public override double GetOldSideOffset(Location insertDirection, double offset)
        {
            switch (insertDirection)
            {
                case Location.Front:
                case Location.Back:
                case Location.Bottom:
                    return offset;
            }
            return -offset;
        }
    }
}
