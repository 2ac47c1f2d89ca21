/*
 * Adapts a Revit fabrication part to the ElementHost placement model, giving the directions and
 * planes used when placing details on it. Geometry is based on the part's location line, made
 * positive in direction, and falls back to the base length curve when the part has no location
 * curve. A part counts as vertical when that line is parallel to Z in either sense. Vertical parts
 * get fixed answers: a fixed facing vector, the datum model's vertical hand as reference
 * direction, and both vertical and ordinary MEP-to-MEP planes. Horizontal or sloped parts derive
 * their facing from the location line, and their reference direction from the base class, adjusted
 * for side locations.
 */
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Common.ExtensionMethods;
using BelveTra.Revit.InsertExtensions.Intersections.Validators;
using BelveTra.Revit.InsertExtensions.Model.Base;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.InsertExtensions.Model.Hosts
{
    public class FabricationMepHost : ElementHost
    {
        private FabricationPart _fabricationPart;
        /// <summary>
        /// The negated facing orientation, so left is the opposite of the horizontal perpendicular
        /// from GetFacingOrientation.
        /// </summary>
        public override XYZ FacingToLeft { get { return -_facingOrientation; } }
        public FabricationMepHost(FabricationPart mepCurve) : base(mepCurve)
        {
            _fabricationPart = mepCurve;
        }
        /// <summary>
        /// For a non-vertical line, the facing is the horizontal perpendicular. A line along +X
        /// gives X cross Z, which is -Y. Vertical parts, whose cross product with Z would vanish,
        /// use +X instead.
        /// </summary>
        public override XYZ GetFacingOrientation()
        {
            XYZ lcVec = GetLocationLineDirection();
            if (IsVerticalMep(lcVec))
                return XYZ.BasisX;
            return lcVec.CrossProduct(XYZ.BasisZ).Normalize();
        }

        private static bool IsVerticalMep(XYZ lcVec)
        {
            return VectorUtils.IsVectorsEqualAnySide(lcVec, XYZ.BasisZ);
        }

        public override XYZ GetLocationLineDirection()
        {
            return GetLocationLine().Direction;
        }
        /// <summary>
        /// Parts without a LocationCurve fall back to _lengthCurve, so the direction and vertical
        /// checks also work for them.
        /// </summary>
        public override Line GetLocationLine()
        {
            if (_element.Location as LocationCurve == null)
                return _lengthCurve;
            else
                return LineUtils.MakeLineToPositiveDirection(LocationUtils.GetLocationCurveLine(_element));
        }

        /// <summary>
        /// Only parts that yield a location curve line can take detail inserts.
        /// </summary>
        public static bool IsFabricationPartValidForDetailInsert(FabricationPart fabPart)
        {
            return LocationUtils.GetLocationCurveLine(fabPart) != null;
        }

        /// <summary>
        /// Includes mesh vertices and removes near-duplicate points through the shared point
        /// comparer.
        /// </summary>
        protected override HashSet<XYZ> GetAllPointsInGeometry()
        {
            return ElementGeometryBoundaryUtils.GetAllPointsInGeometryIncludeMesh(_element).ToHashSetExt(_pointEqualityComparer);
        }

        /// <summary>
        /// Vertical parts skip the base calculation and all location cases.
        /// </summary>
        protected override XYZ GetReferenceDirection(XYZ faceSearchingDirection, Line lengthCurve, Line heightCurve, FramingExtensions4D.Forms.SmartDetails.WorkShop.Location location, IPlaceOnHostSideValidator placeOnHostSideValidator, bool topByProject)
        {
            if (IsVertical())
            {
                return FamilyPlacementDatumModel.GetVerticalMepHand();
            }
            else
            {
                var res = base.GetReferenceDirection(faceSearchingDirection, lengthCurve, heightCurve, location, placeOnHostSideValidator, topByProject);
                switch (location)
                {
                    case FramingExtensions4D.Forms.SmartDetails.WorkShop.Location.FacingLengthSide:
                    case FramingExtensions4D.Forms.SmartDetails.WorkShop.Location.FacingWidthSide:
                    case FramingExtensions4D.Forms.SmartDetails.WorkShop.Location.LengthCenterWidthFacingLeft:
                        {
                            // For the facing-side and left-facing locations, the base direction is
                            // negated for fabrication parts.
                            res = -res;
                            if (placeOnHostSideValidator != null)
                            {
                                var connectedFacingDir = placeOnHostSideValidator.GetConnectedElementFoundOnHostSide();
                                if (connectedFacingDir != null)
                                {
                                    // The direction to the connected element found on the host
                                    // side, crossed with the face search direction, gives a
                                    // candidate reference direction. It replaces res only when it
                                    // is parallel to res in either sense, so the connected element
                                    // can settle the sign.
                                    var cdir = connectedFacingDir.CrossProduct(faceSearchingDirection).Normalize();
                                    if (VectorUtils.IsVectorsEqualAnySide(res, cdir))
                                        return cdir;
                                }
                            }
                        }
                        break;
                }
                return res;
            }
        }


        /// <summary>
        /// A vertical part ignores the requested connection direction and returns the vertical
        /// MEP-to-MEP planes followed by the ordinary MEP-to-MEP planes, all through the centre.
        /// </summary>
        public override List<Autodesk.Revit.DB.Plane> GetElementPlane(ConnectionDirection connectionDirection)
        {
            var cen = this.Center;
            var loclinevec = GetLocationLineDirection();
            if (IsVerticalMep(loclinevec))
            {
                var planes = GetElementPlane(ConnectionDirection.Mep2Mep_Vertical, cen);
                planes.AddRange(GetElementPlane(ConnectionDirection.Mep2Mep, cen));
                return planes;
            }
            else
                return GetElementPlane(connectionDirection, cen);
        }
        public bool IsVertical()
        {
            return IsVerticalMep(GetLocationLineDirection());
        }

        /// <summary>
        /// Tests from the start of the location line in a plane whose normal is the vertical MEP
        /// hand. Each edge of the given face is moved by the link transform, and the test point is
        /// projected onto it and then onto that plane. The nearest projection sets the in-plane
        /// vector from the test point toward the connected element.
        /// </summary>
        public XYZ CalculateDirectionToConnectedElement(Element connectedElement, Face anyFaceOfConnectedElement, Transform linkedFileTransform)
        {

            var testP = GetLocationLine().GetEndPoint(0);
            var testPlane = Autodesk.Revit.DB.Plane.CreateByNormalAndOrigin(FamilyPlacementDatumModel.GetVerticalMepHand(), testP);
            var closest = anyFaceOfConnectedElement.GetFaceEdges().Select(edge => ProjectionUtils.PointProjectionOnPlane(testPlane,
                ProjectionUtils.GetPointProjected(edge.CreateTransformed(linkedFileTransform), testP))).OrderBy(projected => projected.DistanceTo(testP)).FirstOrDefault();
            return VectorUtils.GetVectorOnPlane(testP, closest, testPlane);
        }

    }
}
