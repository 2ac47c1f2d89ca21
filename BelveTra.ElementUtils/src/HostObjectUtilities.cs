/*
 * Answers geometric and classification questions about Revit host elements (walls, floors,
 * ceilings and roofs) by testing the element's runtime type and passing it to a per-type helper.
 * Normals, origins and start-to-end directions build on each other: the plane comes from normal
 * plus origin, a ceiling's bottom-to-top vector comes from its start-to-end direction and normal,
 * and the normal at a point on an arc-shaped host is flipped to agree with the general normal.
 * Face lookups run from a layer type to face references, then to geometry objects, then to planar
 * faces. Most methods catch every exception and return null, false or 0, so callers must check
 * results.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using BelveTra.Revit.UnitUtilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.ElementUtils
{
    public static class HostObjectUtilities
    {
        /// <summary>
        /// Public mutable static: any assignment changes behaviour for every caller of this class
        /// until it is reset.
        /// </summary>
        public static bool Is_BottomFaceAllowedInVectorCalculations = false;
        /// <summary>
        /// When true, GetFaceForOpeningAnalysis always searches along the negated host normal,
        /// whatever the host type or slab state.
        /// </summary>
        public static bool UseInnerFaceForOpeningAnalysis = false;

        /// <summary>
        /// Dla wall podajemy jaka jest powierzchnia barlka (outside/inside/bottom/top(?)).
        /// </summary>
        public static CylindricalFace GetCylindricalFaceOnLocationLine(HostObject hostObject)
        {
            // Stays null when the location curve is not an Arc (the as-cast yields null and
            // GetCylindricalFaceOnArc returns null) or when anything throws.
            CylindricalFace cylindricalFaceFinal = null;

            try
            {
                Arc localArc = LocationUtils.GetLocationCurveCurve(hostObject) as Arc;

                cylindricalFaceFinal = GetCylindricalFaceOnArc(localArc);
            }
            catch { }

            return cylindricalFaceFinal;
        }

        /// <summary>
        /// Builds a thin curved band solid around the arc and returns the cylindrical face of that
        /// solid that lies on the arc itself. Returns null for a null arc, when nothing matches, or
        /// on any exception.
        /// </summary>
        public static CylindricalFace GetCylindricalFaceOnArc(this Arc arc)
        {
            CylindricalFace cylindricalFaceFinal = null;

            try
            {
                if (arc != null)
                {
                    // Band width in internal units. Only half of it is used to offset the curve
                    // before thickening, and the comparison below looks for an edge equal to
                    // arcUp.
                    double offset = 3e-2;
                    XYZ locationLineZDirection = XYZ.BasisZ;

                    Arc arcUp = arc.Clone() as Arc;

                    // Moves the arc copy 100 units down. The 200-unit extrusion below then spans
                    // from 100 below to 100 above the arc's original elevation. For example, an
                    // arc at z = 10 gives a solid from z = -90 to z = 110.
                    arcUp = arcUp.CreateTransformed(Transform.CreateTranslation(locationLineZDirection.Negate() * 100)) as Arc;


                    // Offsets the lowered arc sideways by 0.015 in its horizontal plane before
                    // thickening by 0.03. The band therefore sits next to arcUp rather than being
                    // centred on it.
                    Curve baseCurveUp = arcUp.CreateOffset(offset / 2, locationLineZDirection);
                    CurveLoop curveLoop = CurveLoop.CreateViaThicken(baseCurveUp, offset, locationLineZDirection);
                    List<CurveLoop> curveLoops = new List<CurveLoop>() { curveLoop };

                    XYZ extrusionDirection = XYZ.BasisZ;
                    double extrusionDistance = 200.0;

                    Solid solid = GeometryCreationUtilities.CreateExtrusionGeometry(curveLoops, extrusionDirection, extrusionDistance);

                    // Only cylindrical faces are candidates. The flat faces of the band and its
                    // two straight end faces are ignored.
                    IEnumerable<Face> faces = from x in solid.GetSolidFaces() where x is CylindricalFace select x;

                    foreach (Face f in faces)
                    {
                        // Only the arc edges of each cylindrical face are compared. These are the
                        // bottom and top circular edges of that face.
                        IEnumerable<Curve> curves = from edgeCurve in f.GetEdgesAsCurves() where edgeCurve is Arc select edgeCurve;

                        foreach (Curve crv in curves)
                        {
                            var intersection = arcUp.Intersect(crv);

                            // An edge comparing Equal to arcUp lies exactly on arcUp's cylinder,
                            // which distinguishes the face on the arc from the parallel offset
                            // face. The break leaves only the inner loop, so if several faces
                            // matched, the last one would win.
                            if (intersection == SetComparisonResult.Equal)
                            {
                                cylindricalFaceFinal = f as CylindricalFace;
                                break;
                            }
                        }
                    }
                }
            }
            catch { }

            return cylindricalFaceFinal;
        }

        /// <summary>
        /// Uniwersalna funkcja sprawdzająca, czym jest podany obiekt i zwracająca jego normalną.
        /// </summary>
        public static XYZ GetHostObjectNormal(this Element hostObject)
        {
            // Returns null for a null element, for element types other than wall, floor, roof or
            // ceiling, or when a helper throws.
            try
            {
                if (hostObject != null)
                {
                    if (hostObject is Wall)
                    {
                        return (hostObject as Wall).GetWallNormal();
                    }
                    else if (hostObject is Floor)
                    {
                        return (hostObject as Floor).GetFloorNormal();
                    }
                    else if (hostObject is RoofBase)
                    {
                        return (hostObject as RoofBase).GetRoofNormal();
                    }
                    else if (hostObject is Ceiling)
                    {
                        return (hostObject as Ceiling).GetNormal();
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Gives the in-plane direction that points from the low edge to the high edge of a host.
        /// Returns null for unlisted types or on exception.
        /// </summary>
        public static XYZ GetHostObjectBottomToTopVector(this HostObject hostObject)
        {
            try
            {
                if (hostObject != null)
                {
                    if (hostObject is Wall)
                    {
                        // Walls are treated as vertical, so bottom-to-top is world Z regardless of
                        // the wall's geometry.
                        return XYZ.BasisZ;
                    }
                    else if (hostObject is Floor)
                    {
                        var floorDirectionVector = (hostObject as Floor).GetFloorSpanDirection();

                        // Removes any component of the span direction along the floor normal, so
                        // the result lies in the floor's plane.
                        floorDirectionVector = floorDirectionVector.VectorProjectionOnPlane(GetHostObjectNormal(hostObject));

                        return floorDirectionVector;
                    }
                    else if (hostObject is Ceiling)
                    {
                        var ceilingStartToEndVector = GetHostObjectStartToEndDirection(hostObject);
                        // Worked example: a start-to-end direction of (1,0,0) and a normal of
                        // (0,0,1) give a cross product of (0,-1,0), which is negated to (0,1,0).
                        // The result is perpendicular to both inputs.
                        return ceilingStartToEndVector.CrossProduct(GetHostObjectNormal(hostObject)).Negate();
                    }
                    else if (hostObject is RoofBase)
                    {
                        return (hostObject as RoofBase).GetBottomToTopVector();
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Returns the host's type element, or null for unlisted types or on exception. The
        /// RoofBase test comes before the FootPrintRoof test, so any roof deriving from RoofBase
        /// takes the first roof branch.
        /// </summary>
        public static HostObjAttributes GetHostObjectType(this HostObject hostObject)
        {
            try
            {
                if (hostObject is Wall)
                {
                    return (hostObject as Wall).WallType;
                }
                else if (hostObject is Floor)
                {
                    return (hostObject as Floor).FloorType;
                }
                else if (hostObject is Ceiling)
                {
                    // The as-cast yields null if the looked-up type is not a CeilingType.
                    return CollectorUtils.GetObjectType(hostObject) as CeilingType;
                }
                else if (hostObject is RoofBase)
                {
                    return (hostObject as RoofBase).RoofType;
                }
                else if (hostObject is FootPrintRoof)
                {
                    return (hostObject as FootPrintRoof).RoofType;
                }
            }
            catch { }

            return null;
        }



        /// <summary>
        /// Combines GetHostObjectNormal and GetHostObjectOrigin into a plane. Any exception while
        /// building it gives null.
        /// </summary>
        public static Plane GetHostObjectPlane(this HostObject frameHost)
        {
            try
            {
                var wallNormal = GetHostObjectNormal(frameHost);

                var wallOrigin = GetHostObjectOrigin(frameHost);

                return wallOrigin.NewPlane(wallNormal);
            }
            catch
            { }

            return null;
        }


        /// <summary>
        /// Wyciąga punkt zaczepienia obiektu. Gdzie host uznaje się za prostopadłościan.
        /// </summary>
        public static XYZ GetHostObjectOrigin(this HostObject frameHost)
        {
            try
            {
                if (frameHost is Wall)
                {
                    Wall wall = frameHost as Wall;

                    // A wall's origin is the point at index 0 of its location curve, i.e. its
                    // start point.
                    return CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(wall), 0);
                }
                else if (frameHost is Floor)
                {
                    Floor floor = frameHost as Floor;

                    return floor.GetFloorOrigin();
                }
                else if (frameHost is Ceiling)
                {
                    return (frameHost as Ceiling).GetOrigin();
                }
                else if (frameHost is RoofBase)
                {
                    // Roofs are sent to GetHostObjectOriginIncludingCeiling, which takes its
                    // RoofBase branch and calls GetRoofOrigin.
                    return GetHostObjectOriginIncludingCeiling(frameHost);
                }
            }
            catch
            { }

            return null;
        }

        /// <summary>
        /// Same dispatch as GetHostObjectOrigin, except that a ceiling's origin comes from its
        /// faces rather than from a ceiling helper.
        /// </summary>
        public static XYZ GetHostObjectOriginIncludingCeiling(HostObject hostObject)
        {
            try
            {
                if (hostObject is Wall)
                {
                    Wall wall = hostObject as Wall;

                    return CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(wall), 0);
                }
                else if (hostObject is Floor)
                {
                    Floor floor = hostObject as Floor;

                    return floor.GetFloorOrigin();
                }
                else if (hostObject is RoofBase)
                {
                    return (hostObject as RoofBase).GetRoofOrigin();
                }
                else if (hostObject is Ceiling)
                {
                    // Prefers the top planar faces. GetPlanarFaces returns null rather than an
                    // empty list when there are none, so both cases are tested.
                    var topFlightFaces = GetPlanarFaces(hostObject, LayerType.Top);

                    if (topFlightFaces == null || topFlightFaces.Count == 0)
                    {
                        topFlightFaces = GetPlanarFaces(hostObject, LayerType.Bottom);
                    }

                    if (topFlightFaces != null && topFlightFaces.Count > 0)
                    {
                        // Uses the origin of the first planar face found. The order is that of the
                        // references returned by GetFaceReferences.
                        return topFlightFaces[0].Origin;
                    }
                }
            }
            catch
            { }

            return null;
        }


        /// <summary>
        /// Unlike the other dispatchers, the final else treats every remaining host as a Floor. Any
        /// exception yields null.
        /// </summary>
        public static XYZ GetHostObjectStartToEndDirection(this HostObject frameHost)
        {
            try
            {
                if (frameHost is Wall)
                {
                    return LocationUtils.GetVectorOfElementLocationLine(frameHost as Wall);
                }
                else if (frameHost is Ceiling)
                {
                    return (frameHost as Ceiling).GetStartToEndDirection();
                }
                if (frameHost is RoofBase)
                {
                    // Roofs go through the framing variant, which passes them to
                    // RoofUtilities.GetStartToEndDirection.
                    return GetHostObjectStartToEndDirectionFraming(frameHost);
                }
                else
                {
                    return (frameHost as Floor).GetFloorStartToEndDirection();
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Variant of the start-to-end direction used for framing. Walls are handled through their
        /// normal instead of their location line. Returns null for unlisted types or on exception.
        /// </summary>
        public static XYZ GetHostObjectStartToEndDirectionFraming(this HostObject frameHost)
        {
            try
            {
                if (frameHost is Wall)
                {
                    var wall = frameHost as Wall;

                    var wallNormal = wall.GetWallNormal();

                    // Worked example: a normal of (0,1,0) crossed with Z = (0,0,1) gives (1,0,0),
                    // which is negated to (-1,0,0). The result is horizontal and perpendicular to
                    // the wall normal.
                    return wallNormal.CrossProduct(XYZ.BasisZ).Negate();
                }
                else if (frameHost is RoofBase)
                {
                    RoofBase roofBase = frameHost as RoofBase;

                    return RoofUtilities.GetStartToEndDirection(roofBase);
                }
                else if (frameHost is Floor)
                {
                    return (frameHost as Floor).GetFloorStartToEndDirection();
                }
                else if (frameHost is Ceiling)
                {
                    return (frameHost as Ceiling).GetStartToEndDirection();
                }
            }
            catch
            { }

            return null;
        }


        

        /// <summary>
        /// Gives the same answer as IsStructural, with an extra catch that maps any exception to
        /// false.
        /// </summary>
        public static bool IsBearing(HostObject frameHost)
        {
            try
            {
                return IsStructural(frameHost);
            }
            catch
            { }

            return false;
        }

        /// <summary>
        /// Returns the host thickness read from the instance (wall Width, or a thickness parameter
        /// for floors and roofs). Ceilings and unlisted types give 0, and an exception leaves the
        /// value reached so far.
        /// </summary>
        public static double GetThickness(this HostObject frameHost)
        {
            double thickness = 0;

            try
            {
                if (frameHost is Wall)
                {
                    var wall = frameHost as Wall;

                    thickness = wall.Width;
                }
                else if (frameHost is Floor)
                {
                    var floor = frameHost as Floor;

                    thickness = floor.GetParameterValueAsDoubleNotNullable(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM);
                }
                else if (frameHost is RoofBase)
                {
                    var roof = frameHost as RoofBase;

                    thickness = roof.GetParameterValueAsDoubleNotNullable(BuiltInParameter.ROOF_ATTR_THICKNESS_PARAM);

                    // When the roof instance reports zero thickness, the roof type's thickness
                    // parameter is read instead.
                    if (thickness.IsDoublesEqual(0))
                    {
                        thickness = (frameHost as RoofBase).RoofType.GetParameterValueAsDoubleNotNullable(BuiltInParameter.ROOF_THICKNESS);
                    }
                }

            }
            catch
            { }

            return thickness;
        }

        /// <summary>
        /// Computes thickness by summing compound-structure layer widths for walls, ceilings and
        /// floors. Structural foundations use FloorUtils.GetFloorThickness, and roofs use the
        /// instance parameter with no fallback to the type. A null host gives 0.
        /// </summary>
        public static double GetHostThickness(Element host)
        {
            double thickness = 0;

            if (host == null) return 0;

            if (host is Wall)
            {
                var wall = host as Wall;

                // Wall thickness is the sum of the compound layer widths. A wall type with no
                // compound structure, such as a curtain wall, makes GetCompoundStructure return
                // null, and the wall thickness then stays 0.
                foreach (var wallLayer in wall.WallType.GetCompoundStructure()?.GetLayers() ?? new List<CompoundStructureLayer>())
                {
                    if (wallLayer != null)
                    {
                        thickness += wallLayer.Width;
                    }
                }
            }
            else if (host.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Ceilings)
            {
                // The ceiling type is resolved from the host's type id in the host's own document.
                // If it is not a HostObjAttributes, the as-cast gives null and the thickness stays
                // 0.
                var idCeilingType = host.GetTypeId();

                if (idCeilingType != null)
                {
                    var ceilingType = CollectorUtils.GetElement(host.Document, idCeilingType) as ElementType;

                    var ceilingTypeCompundStructure = ceilingType as HostObjAttributes;

                    if (ceilingTypeCompundStructure?.GetCompoundStructure() != null && ceilingTypeCompundStructure.GetCompoundStructure().GetLayers() != null)
                    {
                        foreach (var ceilingLayer in ceilingTypeCompundStructure.GetCompoundStructure().GetLayers())
                        {
                            if (ceilingLayer != null)
                            {
                                thickness += ceilingLayer.Width;
                            }
                        }
                    }
                }
            }
            if (host.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Floors)
            {
                var floor = host as Floor;

                if (floor != null && floor.FloorType != null && floor.FloorType.GetCompoundStructure() != null && floor.FloorType.GetCompoundStructure().GetLayers() != null)
                {
                    // Floor layers are summed without a per-layer null test, unlike the wall and
                    // ceiling loops.
                    foreach (var floorLayer in floor.FloorType.GetCompoundStructure().GetLayers())
                    {
                        thickness += floorLayer.Width;
                    }
                }
            }
            else if (host.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFoundation)
            {
                try
                {
                    // Returns immediately on success. If the helper throws, the catch falls
                    // through and the method returns the 0 set at the start.
                    thickness = FloorUtils.GetFloorThickness(host as Floor);
                    return thickness;
                }
                catch
                {

                }
            }
            else if (host is RoofBase)
            {
                // Reads only the instance roof thickness parameter, unlike GetThickness, which
                // falls back to the roof type when this is zero.
                thickness = host.GetParameterValueAsDoubleNotNullable(BuiltInParameter.ROOF_ATTR_THICKNESS_PARAM);
            }


            return thickness;
        }



        /// <summary>
        /// Picks the largest face of the host whose direction matches a search vector, for use in
        /// opening analysis.
        /// </summary>
        public static GeometryObject GetFaceForOpeningAnalysis(this Element hostObject, XYZ fallbackNormal = null)
        {
            GeometryObject face;
            // The condition simplifies to: (floor whose GetFloorFace is Bottom) or (roof whose
            // slab shape is edited) or UseInnerFaceForOpeningAnalysis. In those cases the face is
            // sought along the negated normal. For example, an unedited roof with the flag off
            // takes the else branch.
            if (!(!(hostObject is Floor && (hostObject as Floor).GetFloorFace() == FloorFace.Bottom)
                    && (!(hostObject is RoofBase)
                            || !(hostObject as RoofBase).IsRoofSlabShapeEdited()))
                || UseInnerFaceForOpeningAnalysis)
            {
                // fallbackNormal is not consulted in this branch. Only the host normal is negated.
                face = hostObject.GetBiggestFaceByDirection(GetHostObjectNormal(hostObject).Negate(), true);
            }
            else
            {
                // fallbackNormal is used only when GetHostObjectNormal returns null, e.g. for an
                // element type it does not handle.
                face = hostObject.GetBiggestFaceByDirection(GetHostObjectNormal(hostObject) ?? fallbackNormal, true);
            }
            return face;
        }

        /// <summary>
        /// Resolves each face reference for the layer into its geometry object and keeps only
        /// planar faces. Returns null when there are no references or on exception. Returns an
        /// empty list when references exist but none is planar.
        /// </summary>
        public static List<Face> GetFaces(HostObject ho, LayerType layerType)
        {
            List<Face> faces = null;

            try
            {
                var faceReferences = GetFaceReferences(ho, layerType);

                if (faceReferences != null)
                {
                    faces = new List<Face>();

                    foreach (var faceReference in faceReferences)
                    {
                        var geo = ho.GetGeometryObjectFromReference(faceReference);

                        if (geo is PlanarFace)
                        {
                            faces.Add(geo as Face);
                        }
                    }
                }
            }
            catch
            {
                faces = null;
            }

            return faces;
        }

        /// <summary>
        /// Narrows GetFaces to PlanarFace. Returns null, not an empty list, when GetFaces gives
        /// null or nothing, or on exception.
        /// </summary>
        public static List<PlanarFace> GetPlanarFaces(this HostObject ho, LayerType layerType)
        {
            List<PlanarFace> planarFaces = null;

            try
            {
                var floorSurfaceFaces = GetFaces(ho, layerType);

                if (!floorSurfaceFaces.IsNullOrEmptyIList())
                {
                    planarFaces =
                        floorSurfaceFaces
                        .Where((f) => f != null && f is PlanarFace)
                        .Select((f) => f as PlanarFace)
                        .ToList()
                        ;
                }
            }
            catch
            {
                planarFaces = null;
            }

            return planarFaces;
        }

        /// <summary>
        /// Maps a LayerType to face references of the host. A layer type with no case, or an
        /// exception, leaves the result null.
        /// </summary>
        public static IList<Reference> GetFaceReferences(this HostObject ho, LayerType layerType)
        {
            IList<Reference> faceReferencesLocal = null;

            try
            {
                switch (layerType)
                {
                    case LayerType.Top:
                    // Panel shares the top-face lookup with Top.
                    case LayerType.Panel:
                        faceReferencesLocal = HostObjectUtils.GetTopFaces(ho);
                        break;
                    case LayerType.Bottom:
                        faceReferencesLocal = HostObjectUtils.GetBottomFaces(ho);
                        break;
                    case LayerType.Interior:
                        faceReferencesLocal = HostObjectUtils.GetSideFaces(ho, ShellLayerType.Interior);
                        break;
                    case LayerType.Exterior:
                        faceReferencesLocal = HostObjectUtils.GetSideFaces(ho, ShellLayerType.Exterior);
                        break;
                    case LayerType.Simple:
                        // Any face of the host: the face picked decides its layer afterwards.
                        faceReferencesLocal = ho.GetFacesAll()?.Where((x) => x.Reference != null).Select((x) => x.Reference).ToList();
                        break;
                    case LayerType.Side:
                        // Side faces are derived by taking every face of the host and removing
                        // those whose reference matches a top or bottom face reference.
                        var faces = ho.GetFacesAll();

                        if (!faces.IsNullOrEmptyIList())
                        {
                            var faceReferencesTop = HostObjectUtils.GetTopFaces(ho);
                            if (!faceReferencesTop.IsEmptyIList())
                            {
                                // References are matched through their stable representation
                                // strings in the host's document. This compares which face is
                                // meant rather than comparing Reference object identity.
                                faces.RemoveAll((x) => x.Reference != null && faceReferencesTop.Any((fRT) => fRT.ConvertToStableRepresentation(ho.Document) == x.Reference.ConvertToStableRepresentation(ho.Document)));
                            }

                            var faceReferencesBottom = HostObjectUtils.GetBottomFaces(ho);
                            if (!faceReferencesBottom.IsEmptyIList())
                            {
                                faces.RemoveAll((x) => x.Reference != null && faceReferencesBottom.Any((fRT) => fRT.ConvertToStableRepresentation(ho.Document) == x.Reference.ConvertToStableRepresentation(ho.Document)));
                            }

                            if (!faces.IsNullOrEmptyIList())
                            {
                                // Faces without a Reference are dropped, because only references
                                // are returned. If removal leaves nothing, the result stays null.
                                faceReferencesLocal =
                                    faces
                                    .Where((x) => x.Reference != null)
                                    .Select((x) => x.Reference)
                                    .ToList()
                                    ;
                            }
                        }

                        break;
                }
            }
            catch
            {
            }

            return faceReferencesLocal;
        }


        /// <summary>
        /// For a host on an arc location line, returns the arc normal at the projection of the
        /// given point, flipped if needed to lie on the same side as the host's general normal. For
        /// straight or missing location curves, or on exception, the general normal is returned.
        /// </summary>
        public static XYZ GetHostObjectNormalAtPoint(this HostObject hostObject, XYZ pointOnLocationCurve)
        {
            try
            {
                var arc = LocationUtils.GetLocationCurveCurve(hostObject) as Arc;

                if (arc != null)
                {
                    // The point is projected onto the arc first, so a point slightly off the curve
                    // still yields the normal at its nearest arc position.
                    var normalPoint = arc.GetArcNormalAtPoint(arc.GetPointProjected(pointOnLocationCurve));

                    var normalFinal = GetHostObjectNormal(hostObject);

                    // Keeps the local normal consistent with the host's facing. Without the flip,
                    // a point-wise normal could point inward while GetHostObjectNormal points
                    // outward.
                    if (!normalPoint.IsVectorPointingToSide(normalFinal))
                    {
                        normalPoint = normalPoint.Negate();
                    }

                    return normalPoint;
                }
            }
            catch
            {
            }

            return GetHostObjectNormal(hostObject);
        }

        /// <summary>
        /// True only for a non-null Wall whose type has WallKind.Curtain. Other host types, and any
        /// exception, give false.
        /// </summary>
        public static bool IsCurtainWall(HostObject hostObject)
        {
            try
            {
                if (hostObject != null)
                {
                    var host = hostObject as Wall;

                    return (host != null && host.WallType != null && host.WallType.Kind == WallKind.Curtain);
                }
            }
            catch
            { }

            return false;
        }

        /// <summary>
        /// Type-level counterpart of IsCurtainWall. Any type other than WallType gives false.
        /// </summary>
        public static bool IsCurtainWall(this HostObjAttributes hostObjectType)
        {
            if (hostObjectType is WallType)
            {
                var wallType = hostObjectType as WallType;

                if (wallType.Kind == WallKind.Curtain)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the wall type's Function. Non-wall types give false.
        /// </summary>
        public static bool IsExteriorWallType(this HostObjAttributes hostObjectType)
        {
            if (hostObjectType is WallType)
            {
                var wallType = hostObjectType as WallType;

                if (wallType.Function == WallFunction.Exterior)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the wall type's Function. Non-wall types give false.
        /// </summary>
        public static bool IsInteriorWallType(this HostObjAttributes hostObjectType)
        {
            if (hostObjectType is WallType)
            {
                var wallType = hostObjectType as WallType;

                if (wallType.Function == WallFunction.Interior)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Lista kategorii powstającej z wchodzących typów HostObjects.
        /// </summary>
        public static ICollection<BuiltInCategory> GetBuiltInCategoriesFromHostObjectType(this List<Type> frameHostTypes)
        {
            // Each category appears at most once. Types are compared for exact equality, so
            // subclasses such as FootPrintRoof do not match RoofBase and are skipped.
            var categoriesOut = new List<BuiltInCategory>();

            try
            {
                foreach (var type in frameHostTypes)
                {
                    BuiltInCategory bic = BuiltInCategory.INVALID;

                    if (type == typeof(Wall))
                    {
                        bic = BuiltInCategory.OST_Walls;

                        // Worked example: the input [Wall, Floor, Wall] yields
                        // [OST_WallsStructural, OST_Walls, OST_Floors]. The second Wall adds
                        // nothing, because both of its categories are already present.
                        if (!categoriesOut.Contains(BuiltInCategory.OST_WallsStructural))
                        {
                            categoriesOut.Add(BuiltInCategory.OST_WallsStructural);
                        }
                    }
                    else if (type == typeof(Floor))
                    {
                        bic = BuiltInCategory.OST_Floors;
                    }
                    else if (type == typeof(Ceiling))
                    {
                        bic = BuiltInCategory.OST_Ceilings;
                    }
                    else if (type == typeof(RoofBase))
                    {
                        bic = BuiltInCategory.OST_Roofs;
                    }

                    if (bic != BuiltInCategory.INVALID && !categoriesOut.Contains(bic))
                    {
                        categoriesOut.Add(bic);
                    }

                }
            }
            catch
            { }

            // A null input list throws inside the try, and the result is then an empty list.
            return categoriesOut;
        }

        /// <summary>
        /// Floors and ceilings (CeilingAndFloor) are tested with the floor structural parameter.
        /// Every other non-null host, such as walls and roofs, is tested with the wall
        /// structural-significance parameter. A null host or an exception gives false.
        /// </summary>
        public static bool IsStructural(this HostObject frameHost)
        {
            try
            {
                if (frameHost != null)
                {
                    if (frameHost is CeilingAndFloor)
                    {
                        return frameHost.GetParameterValueAsBooleanNotNullable(BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL);
                    }
                    else
                    {
                        return frameHost.GetParameterValueAsBooleanNotNullable(BuiltInParameter.WALL_STRUCTURAL_SIGNIFICANT);
                    }
                }
            }
            catch
            { }

            return false;
        }


        /// <summary>
        /// Gathers the host's inserts together with the elements returned by
        /// FindElementsHostetByElement, then keeps only openings, doors, windows and sized generic
        /// models. A null host gives an empty list.
        /// </summary>
        public static List<Element> GetHostOpenings(HostObject host)
        {
            var outputs = new List<Element>();

            if (host != null)
            {
                var elementsHostedToThisHostObject = host.GetInserts(false);

                if (elementsHostedToThisHostObject == null)
                {
                    elementsHostedToThisHostObject = new List<Element>();
                }

                var elementsHostedBasedOnLocationCrossingOthers = host.FindElementsHostetByElement(host.Document);

                if (!elementsHostedBasedOnLocationCrossingOthers.IsNullOrEmptyIList())
                {
                    // Elements that are null or have no category are removed before merging. The
                    // later category switch needs a category.
                    elementsHostedBasedOnLocationCrossingOthers.RemoveAll((x) => x?.Category == null);

                    elementsHostedToThisHostObject.AddRange(elementsHostedBasedOnLocationCrossingOthers);

                    // Duplicates found by both lookups are collapsed by UniqueId, keeping the
                    // first occurrence. Dedup runs only when the second lookup added something.
                    elementsHostedToThisHostObject =
                        elementsHostedToThisHostObject
                        .GroupBy((x) => x.UniqueId)
                        .Select((g) => g.FirstOrDefault())
                        .ToList()
                        ;
                }

                if (elementsHostedToThisHostObject != null && elementsHostedToThisHostObject.Count > 0)
                {
                    foreach (var elementHosted in elementsHostedToThisHostObject)
                    {
                        if (elementHosted != null && elementHosted.Category != null)
                        {
                            var bic = (BuiltInCategory)elementHosted.Category.Id.IntegerValue;

                            // A generic model counts as an opening only when
                            // SystemOpeningUtilities reports a non-zero width and a non-zero
                            // height. Otherwise it is skipped before the category switch.
                            if (bic == BuiltInCategory.OST_GenericModel)
                            {
                                double width = 0;
                                double height = 0;

                                SystemOpeningUtils.SystemOpeningUtilities.GetWidthAndHeight(elementHosted as FamilyInstance, ref width, ref height);

                                if (width.IsDoublesEqual(0) || height.IsDoublesEqual(0))
                                {
                                    continue;
                                }
                            }

                            var bicToSwitch = bic;

                            // Only the listed categories reach the output. Any other hosted
                            // element is dropped silently.
                            switch (bicToSwitch)
                            {
                                case BuiltInCategory.OST_SWallRectOpening:
                                case BuiltInCategory.OST_ArcWallRectOpening:
                                case BuiltInCategory.OST_ShaftOpening:
                                case BuiltInCategory.OST_CeilingOpening:
                                case BuiltInCategory.OST_RoofOpening:
                                case BuiltInCategory.OST_FloorOpening:
                                case BuiltInCategory.OST_GenericModel:
                                case BuiltInCategory.OST_Doors:
                                case BuiltInCategory.OST_Windows:

                                       
                                    outputs.Add(elementHosted);

                                break;
                            }
                        }
                    }
                }
            }

            return outputs;
        }

        /// <summary>
        /// Every element that depends on the host (inserts, parts, sketches, ...), without the host itself.
        /// </summary>
        public static List<Element> GetAllDependantElements(this HostObject host)
        {
            // Passing null means no filter. Ids are resolved in the host's document, and ids that
            // do not resolve to an element are dropped.
            return host.GetDependentElements(null).Where(id => id != host.Id)
                .Select(id => host.Document.GetElement(id)).Where(e => e != null).ToList();
        }

        /// <summary>
        /// For a Part, returns its parent element when that parent is a HostObject, otherwise null.
        /// For any other element, returns it cast to HostObject, or null if it is not one.
        /// </summary>
        public static HostObject GetParentHostObject(this Element frameHost)
        {
            if (frameHost is Part)
            {
                return PartUtilities.PartUtilities.GetPartParent(frameHost as Part) as HostObject;
            }
            else
                return frameHost as HostObject;
        }

        /// <summary>
        /// Reports whether a floor or roof has an edited slab shape. Every other host type gives
        /// false.
        /// </summary>
        public static bool IsSlabShapeEditedAndFrameHorizontally(HostObject host)
        {
            if (host is Floor)
            {
                return (host as Floor).IsFloorSlabShapeEdited();
            }
            else if (host is RoofBase)
            {
                return (host as RoofBase).IsRoofSlabShapeEdited();
            }
            else

                return false;
        }
    }
}
