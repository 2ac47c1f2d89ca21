/*
 * Host for point-placed family instances. SetDimensionLines first builds the base curves, then
 * rotates their roles: the old height, projected through the insertion point, becomes length, the
 * old width becomes height, and the old length becomes width. Height and width are then resized
 * from the instance's parameters. GetReferenceDirection and GetFaceSearchingLines map a Location
 * code to a direction or to search lines built from these rotated fields, so they depend on
 * SetDimensionLines having run first.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Intersections;
using BelveTra.Revit.InsertExtensions.Intersections.Validators;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

namespace BelveTra.Revit.InsertExtensions.Model.Hosts
{
    public class PointBasedHost : FamilyInstanceHost
    {
        public PointBasedHost(FamilyInstance element) : base(element, false) { }

        protected override XYZ GetReferenceDirection(XYZ faceSearchingDirection, Line lengthCurve, Line heightCurve, 
            Location location, IPlaceOnHostSideValidator placeOnHostSideValidator, bool topOnProject)
        {
            // Locations outside the listed cases return the zero vector.
            XYZ referenceDirection = new XYZ();
            switch (location)
            {
                case Location.BH:
                case Location.TH:
                case Location.TOW:
                case Location.BTW:
                case Location.SH:
                case Location.STW:
                    // Height and width locations (top, bottom, side) use the normal of the plane
                    // spanned by the length line and the search direction.
                    referenceDirection = lengthCurve.Direction.CrossProduct(faceSearchingDirection);
                    break;
                case Location.LF:
                case Location.RF:
                case Location.SF:
                    // Face locations use length × height, the normal of the length-height plane.
                    referenceDirection = lengthCurve.Direction.CrossProduct(heightCurve.Direction);
                    break;
            }

            return referenceDirection;
        }

        protected override void SetDimensionLines()
        {
            base.SetDimensionLines();

            if (!HasMeasures)
                return;

            XYZ point = (_element.Location as LocationPoint).Point;

            double newHeight = GetHeight();
            double newWidth = GetWidth();

            Line previousLength = _lengthCurve;
            // The old height curve is projected onto the facing plane and then the hand plane,
            // both through the insertion point, and the result becomes the length line.
            _lengthCurve = ProjectLengthToCenter(_heightCurve);
            XYZ center = _lengthCurve.GetCenter();
            // Roles rotate: the old width becomes height, and the old length, saved above, becomes
            // width.
            _heightCurve = _widthCurve;
            _widthCurve = previousLength;

            // Height and width are rebuilt symmetrically around the new length line's centre; a
            // zero value keeps the rotated curve as it is.
            if (newHeight != 0)
            {
                _heightCurve = Line.CreateBound(
                    center - _heightCurve.Direction * (newHeight / 2),
                    center + _heightCurve.Direction * (newHeight / 2));
            }

            if (newWidth != 0)
            {
                _widthCurve = Line.CreateBound(
                    center - _widthCurve.Direction * (newWidth / 2),
                    center + _widthCurve.Direction * (newWidth / 2));
            }            
        }

        public override IEnumerable<Line> GetFaceSearchingLines(XYZ point, Location location, SDRule rule)
        {
            List<Line> lines = new List<Line>();

            switch (location)
            {
                case Location.TOW:
                    // Top locations and LF use the reversed curve, while bottom locations and RF
                    // use the curve as is, so paired locations search in opposite directions.
                    lines.Add(_widthCurve.ReverseLine());
                    break;
                case Location.BTW:
                    lines.Add(WidthCurve); 
                    break;
                case Location.BH:
                    lines.Add(_heightCurve);
                    break;
                case Location.TH:
                    lines.Add(_heightCurve.ReverseLine());
                    break;
                case Location.LF:
                    lines.Add(_lengthCurve.ReverseLine());
                    break;
                case Location.RF:
                    lines.Add(_lengthCurve);
                    break;
                // Side locations add both directions along the same axis.
                case Location.STW:
                    lines.Add(_widthCurve.ReverseLine());
                    lines.Add( WidthCurve); 
                    break;
                case Location.SH:
                    lines.Add(_heightCurve);
                    lines.Add(_heightCurve.ReverseLine());
                    break;
                case Location.SF:
                    lines.Add(_lengthCurve.ReverseLine());
                    lines.Add(_lengthCurve);
                    break;
            }

            // Each line is moved so that its centre sits on the given point, keeping its direction
            // and length; unlisted locations return an empty list.
            for (int i = 0; i < lines.Count; i++)
            {
                XYZ vec = point - lines[i].GetCenter();
                lines[i] = lines[i].MoveLine(vec);
            }

            return lines;
        }

        /// <summary>
        /// Projects the line onto the facing plane, then onto the hand plane, both passing through
        /// the instance's location point.
        /// </summary>
        private Line ProjectLengthToCenter(Line lengthLine)
        {
            var fi = (FamilyInstance)_element;
            XYZ point = (fi.Location as LocationPoint).Point;
            Plane facing = PlaneUtils.NewPlane(fi.FacingOrientation, point);
            Plane hand = PlaneUtils.NewPlane(fi.HandOrientation, point);
            Line newLength = facing.LineProjectationOnPlane(lengthLine);
            newLength = hand.LineProjectationOnPlane(newLength);

            return newLength;
        }

        /// <summary>
        /// Falls back to the width parameter when height is 0; e.g. height 0 and width 0.5 yield
        /// 0.5, and if both are 0 the result stays 0, so SetDimensionLines keeps the rotated curve.
        /// </summary>
        private double GetHeight()
        {
            double height = GetHeightParameterValue();
            // Majority families has no height properties. All of them are template based.
            if (height == 0)
                height = GetWidthParameterValue();
            return height;
        }

        /// <summary>
        /// Mirror of GetHeight: a zero width falls back to the height parameter.
        /// </summary>
        private double GetWidth()
        {
            double width = GetWidthParameterValue();
            // Majority families has no width properties. All of them are template based.
            if (width == 0)
                width = GetHeightParameterValue();
            return width;
        }        
    }
}
