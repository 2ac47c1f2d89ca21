/*
 * Turns MEP curves and other elements into insert hosts whose orientation comes from the location
 * line rather than from a family facing. Horizontal runs face along direction × Z. Runs within
 * tolerance of vertical use +X as facing, −Z as reference direction, and both left and right
 * planes. For side and top placements the reference direction is reversed, and when a validator
 * reports a connected element on the host side, it may be swapped for an orientation derived from
 * that element. A helper also finds a direction toward a connected element's face within the
 * horizontal plane through the line's start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Common.ExtensionMethods;
using BelveTra.Revit.InsertExtensions.Intersections.Validators;
using BelveTra.Revit.InsertExtensions.Model.Base;
using Autodesk.Revit.DB;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

namespace BelveTra.Revit.InsertExtensions.Model.Hosts
{
    public class MepHost : ElementHost
    {
        public override XYZ FacingToLeft { get { return -_facingOrientation; } }

        public MepHost(Element mepCurve) : base(mepCurve, false, false){}

        public MepHost(MEPCurve mepCurve) : base(mepCurve,false, false) { }

        public override XYZ GetFacingOrientation()
        {
            XYZ locationLineDirection = GetLocationLineDirection();
            // A run parallel to Z would give a zero cross product, so +X is used; a run along +X
            // gets X×Z = −Y as its facing.
            if (IsVerticalMep(locationLineDirection))
                return XYZ.BasisX;
            else return locationLineDirection.CrossProduct(XYZ.BasisZ).Normalize();
        }

        private static bool IsVerticalMep(XYZ lcVec)
        {
            // Compared to Z with a tolerance of 0.0001, or also 0.001 when the tool type is the
            // MEP hangers tool.
            return lcVec.IsVectorsEqualAnySideByPointCompare(XYZ.BasisZ, 0.0001) ||
                    (SmartDetailsGlobalSettings.SmartDetailsToolType.IsMepHanges() &&
                    lcVec.IsVectorsEqualAnySideByPointCompare(XYZ.BasisZ, 0.001));
        }

        public override XYZ GetLocationLineDirection()
        {
            return GetLocationLine().Direction;
        }

        public override Line GetLocationLine()
        {
            // Elements without a location curve use the base length curve; curve locations go
            // through MakeLineToPositiveDirection first.
            return !(_element.Location is LocationCurve) ? 
                _lengthCurve : LocationUtils.GetLocationCurveLine(_element).MakeLineToPositiveDirection();
        }

        protected override XYZ GetReferenceDirection(XYZ faceSearchingDirection, Line lengthCurve, Line heightCurve, Location location,
            IPlaceOnHostSideValidator placeOnHostSideValidator, bool topByProject)
        {
            // Vertical runs skip the base calculation entirely and always get −Z.
            if (IsVertical())
                return FamilyPlacementDatumModel.GetVerticalMepHand();
            
            XYZ refDir = base.GetReferenceDirection(
                faceSearchingDirection, lengthCurve, heightCurve, location, placeOnHostSideValidator, topByProject);

            switch (location)
            {
                case Location.Left:
                case Location.Right:
                case Location.Top:
                    refDir = -refDir;
                    // Crossing the connected element's direction with the search direction gives a
                    // candidate orientation, which replaces the reversed direction only when
                    // VectorUtils counts the two as equal.
                    if (placeOnHostSideValidator != null)
                    {
                        XYZ connectedElementDirection = placeOnHostSideValidator.GetConnectedElementFoundOnHostSide();
                        if (connectedElementDirection != null)
                        {
                            XYZ connectedElementOrientation = connectedElementDirection.CrossProduct(faceSearchingDirection).Normalize();
                            if (VectorUtils.IsVectorsEqualAnySide(refDir, connectedElementOrientation))
                            {
                                return connectedElementOrientation;
                            }
                        }
                    }
                    break;
            }
            return refDir;
        }

        public override List<Plane> GetElementPlane(ConnectionDirection connectionDirection)
        {
            XYZ center = this.Center;

            XYZ locationLineDirection = GetLocationLineDirection();
            // Vertical runs return both the left and the right planes, whatever direction is
            // requested.
            if (IsVerticalMep(locationLineDirection))
            {
                List<Plane> resultPlanes = GetElementPlane(ConnectionDirection.Left, center);
                resultPlanes.AddRange(GetElementPlane(ConnectionDirection.Right, center));
                return resultPlanes;
            }

            return GetElementPlane(connectionDirection, center);
        }

        public bool IsVertical()
        {
            return IsVerticalMep(GetLocationLineDirection());
        }

        public XYZ CalculateDirectionToConnectedElement(Element connectedElement, Face anyFaceOfConnectedElement, Transform linkedFileTransform)
        {
            XYZ testP = GetLocationLine().GetEndPoint(0);
            Plane testPlane = Plane.CreateByNormalAndOrigin(FamilyPlacementDatumModel.GetVerticalMepHand(), testP);
            // Each face edge is moved by the link transform, reduced to its point nearest the line
            // start, and flattened onto the horizontal plane through that start; the one closest
            // to the start is kept.
            XYZ topMostPointOnConnectedElement = anyFaceOfConnectedElement.GetFaceEdges().Select(edge =>
                    edge.CreateTransformed(linkedFileTransform)).Select(edge => edge.GetPointProjected(testP))
                    .Select(edge => testPlane.PointProjectionOnPlane(edge)).OrderBy(projected => projected.DistanceTo(testP))
                    .FirstOrDefault();
            // The result is the in-plane vector from the line start toward that chosen point.
            return testP.GetVectorOnPlane(topMostPointOnConnectedElement, testPlane);
        }
    }
}
