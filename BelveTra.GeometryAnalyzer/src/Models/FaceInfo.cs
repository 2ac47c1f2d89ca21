using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;
using BelveTra.Utilities.Extensions;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.Models
{
    /// <summary>
    /// Wraps a Revit Face together with its element, solid, transforms and joined faces. Most
    /// lookups and tests swallow exceptions and return null, false or an empty list.
    /// </summary>
    public class FaceInfo : IEquatable<FaceInfo>
    {
        #region Fields

        private string _stableReprezentationGuid = null;
        private Reference _r = null;

        /// <summary>
        /// When set, this overrides the face normal returned by N.
        /// </summary>
        public XYZ _n = null;

        private List<Edge> _edgesAll = null;

        private List<JoinedFacesInfo> _joinedFaces = new List<JoinedFacesInfo>();
        #endregion

        #region Properties

        /// <summary>
        /// Stable Reprezentation of reference of Face
        /// </summary>
        public string StableReprezentationGuid
        {
            get
            {
                return _stableReprezentationGuid;
            }

            set
            {
                _stableReprezentationGuid = value;
            }
        }


        /// <summary>
        /// Geometry Face
        /// </summary>
        public Face F { get; set; }


        /// <summary>
        /// Transformation of element
        /// </summary>
        public Transform T { get; set; }


        /// <summary>
        /// Transformation of liked element
        /// </summary>
        public Transform TLinked { get; set; }


        /// <summary>
        /// Face is Linked
        /// </summary>
        public bool IsLinked
        {
            get
            {
                // A face counts as linked just when TLinked is set.
                return TLinked != null;
            }
        }

        /// <summary>
        /// Face Vectors ex. LeftVector , RightVector
        /// </summary>
        public FrameVectorBase FaceVectors { get; set; }


        /// <summary>
        /// Element of face
        /// </summary>
        public Element E { get; set; }

        /// <summary>
        /// Face solid
        /// </summary>
        public Solid S { get; set; }


        /// <summary>
        /// Face reference
        /// </summary>
        public Reference R
        {
            // A reference set explicitly wins; otherwise the face's own reference is used.
            get
            {
                if (_r == null)
                {
                    if (F != null)
                    {
                        return F.Reference;
                    }
                    else
                        return null;
                }
                else
                {
                    return _r;
                }
            }

            set
            {
                _r = value;
            }
        }

        /// <summary>
        /// Normal of face
        /// </summary>
        public XYZ N
        {
            get
            {
                // Without an override this calls F.GetNormal() on every read, so F must be set.
                if (_n != null)
                {
                    return _n;
                }
                else
                    return F.GetNormal();
            }

            set
            {
                _n = value;
            }
        }

        /// <summary>
        /// Center of face
        /// </summary>
        public XYZ C
        {
            get
            {
                // Only TLinked is applied here; T is not.
                var c = F.GetFaceCenter(null);
                if (c != null)
                {
                    if (TLinked != null)
                    {
                        c = TLinked.OfPoint(c);
                    }
                }
                return c;
            }
        }



        /// <summary>
        /// Face plane
        /// </summary>
        public Plane P
        {
            get
            {
                // Built from the untransformed origin, while PlaneByCenter uses C, which includes
                // TLinked. For a linked face the two planes can differ.
                return PlaneUtils.NewPlane(N, F.GetNotTransformedOrigin());
            }
        }


        /// <summary>
        /// PLane by center
        /// </summary>
        public Plane PlaneByCenter
        {
            get
            {
                return PlaneUtils.NewPlane(N, C);
            }
        }


        /// <summary>
        /// Edges of Face
        /// </summary>
        public List<Edge> EdgesAll
        {
            get
            {
                // Read once from F and cached. Setting a list replaces the cache, and setting null
                // makes the next read fetch the edges again.
                if (_edgesAll == null)
                {
                    _edgesAll = F.GetEdges();
                }
                return _edgesAll;

            }

            set
            {
                _edgesAll = value;
            }
        }

        /// <summary>
        /// Edges of Face as curves
        /// </summary>
        public List<Curve> EdgesAllAsCurves
        {
            get
            {
                return EdgeUtils.GetEdgesAsCurves(EdgesAll);
            }
        }

        /// <summary>
        /// Joined faces
        /// </summary>
        public List<JoinedFacesInfo> JoinedFaces
        {
            get
            {
                return _joinedFaces;
            }
            set
            {
                _joinedFaces = value;
            }
        }


        /// <summary>
        /// NOt Connected Edges
        /// </summary>
        public List<Edge> NotConnectedEdges
        {
            get
            {
                List<Edge> te;
                // Edges are compared as curves against each joint edge with a 0.0001 tolerance.
                // The result is an empty list, never null, whenever nothing qualifies or anything
                // throws.
                try
                {
                    if (!CollectionUtils.IsNullOrEmptyIList(JoinedFaces))
                    {

                        te = EdgesAll.FindAll(x => JoinedFaces.Any(jf => x.AsCurve().AreEqual(jf.JointEdge.AsCurve(), true, 0.0001)) == false);
                        if (!CollectionUtils.IsNullOrEmptyIList(te))
                        {
                            return te;
                        }
                    }
                }
                catch
                {

                }

                return new List<Edge>();

            }
        }


        /// <summary>
        /// NOt Connected Edges As Curves
        /// </summary>
        public List<Curve> NotConnectedEdgesAsCurves
        {
            get
            {
                return NotConnectedEdges.GetEdgesAsCurves();
            }
        }


        /// <summary>
        /// Guid
        /// </summary>
        public string GUID { get; } = Guid.NewGuid().ToString();
        #endregion



        #region Constructors
        public FaceInfo()
        {

        }
        public FaceInfo(Face f, Element e, Transform t) : this(f, e, null, t)
        {
        }

        /// <summary>
        /// It Constructor when face produced by Element of CategoryType.Model
        /// </summary>
        /// <param name="f">face</param>
        /// <param name="e">element</param>
        /// <param name="s">solid</param>
        /// <param name="t">transformation</param>
        public FaceInfo(Face f, Element e, Solid s, Transform t)
        {
            F = f;
            E = e;
            // The stable representation needs the element's document, so it is stored only when
            // the element, face and reference are all present.
            if (e != null && f != null && f.Reference != null)
            {
                _stableReprezentationGuid = f.Reference.ConvertToStableRepresentation(e.Document);
            }
            S = s;
            T = t;
        }


        /// <summary>
        /// It Constructor when face produced by Element of CategoryType.Annotaion
        /// </summary>
        /// <param name="f">face</param>
        /// <param name="r">referencde</param>
        /// <param name="e">element</param>
        public FaceInfo(Face f, Reference r, Element e)
        {
            F = f;
            E = e;
            // A non-null reference requires a non-null element here, because its document is read.
            if (r != null)
            {
                _stableReprezentationGuid = r.ConvertToStableRepresentation(e.Document);
            }
            R = r;
        }

        /// <summary>
        /// It Constructor for connected elements faces Linked
        /// </summary>
        /// <param name="f">face</param>
        /// <param name="r">referencde</param>
        /// <param name="e">element</param>
        /// <param name="tLinked">transformation of linked</param>
        public FaceInfo(Face f, Reference r, Element e, Transform tLinked)
        {
            // No stable representation is stored for linked faces.
            F = f;
            E = e;
            R = r;
            TLinked = tLinked;
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return $"{GUID}, Area = {F?.Area ?? 0}, Edges Count = {EdgesAll?.Count ?? 0}";
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FaceInfo);
        }

        /// <summary>
        /// Identity is the GUID created per instance. Two FaceInfo objects for the same Revit face
        /// are therefore never Equal and hash differently; use IsEqualTo for a geometric
        /// comparison.
        /// </summary>
        public bool Equals(FaceInfo other)
        {
            return GUID == other?.GUID;
        }

        public override int GetHashCode()
        {
            return GUID.GetHashCode();
        }

        public bool IsEqualTo(FaceInfo x, Document doc)
        {
            try
            {
                if (F != null && x.F != null)
                {
                    // When x has no live reference, its stored stable string is used instead, as
                    // set by the model and annotation constructors.
                    var otherStableRepresentation = x.F.Reference != null ? x.F.Reference.ConvertToStableRepresentation(doc) : x.StableReprezentationGuid;

                    if (F.Reference != null && F.Reference.ConvertToStableRepresentation(doc) == otherStableRepresentation)
                    {
                        return true;
                    }
                    else if (F.GetNormal().IsAlmostEqualTo(x.F.GetNormal()) && F.GetNotTransformedOrigin().IsAlmostEqualTo(x.F.GetNotTransformedOrigin()))
                    {
                        return true;
                    }
                }
            }
            catch
            {

            }
            return false;
        }
        public bool IsEqualTo(Face f, Document doc)
        {
            try
            {
                if (F != null && f != null)
                {
                    if (F.Reference.ConvertToStableRepresentation(doc) == f.Reference.ConvertToStableRepresentation(doc))
                    {
                        return true;
                    }
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Edges contains given edge
        /// </summary>
        /// <param name="e">given edge</param>
        /// <returns>true if exist</returns>
        public bool ContainsEdgeCurve(Curve e)
        {
            try
            {
                // Curves match in either direction within 0.0001, which is Revit's internal length
                // unit of feet.
                return EdgesAll.Any(xe => xe.AsCurve().IsCurvesEqualAnyDirection(e, 0.0001));
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Edges contains given edge
        /// </summary>
        /// <param name="e">given edge</param>
        /// <returns>true if exist</returns>
        public bool IsOnAyEdgeCurve(Curve e)
        {
            try
            {
                // True when an edge lies on the curve or the curve lies on an edge, within 0.001,
                // so partial overlaps count.
                return EdgesAll.Any(xe => xe.AsCurve().IsOnCurve(e, 0.001) || e.IsOnCurve(xe.AsCurve(), 0.001));
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Find and return edge by given curve
        /// </summary>
        /// <param name="e">given edge</param>
        /// <returns>edge curve founded</returns>
        public Curve FindEdgeCurve(Curve e)
        {
            try
            {
                // Returns the face's own edge curve, not the argument. Matches are exact equality
                // within 0.0001 or containment either way within 0.001.
                var f = EdgesAll.Find(xe => xe.AsCurve().IsCurvesEqualAnyDirection(e, 0.0001) || xe.AsCurve().IsOnCurve(e, 0.001) || e.IsOnCurve(xe.AsCurve(), 0.001));

                if (f != null)
                {
                    return f.AsCurve();
                }
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Find joined Face by edge curve, with Overlap
        /// </summary>
        /// <param name="c">edge curve</param>
        /// <returns>FaceInfo</returns>
        public FaceInfo FindJoindedFaceByEdgeCurve(Curve c)
        {
            try
            {
                // Returns the first joined face whose joint edge matches, or null.
                return _joinedFaces.Where(x => x.JointEdge.AsCurve().IsCurvesEqualAnyDirection(c, 0.0001)).Select(x => x.JoinedFace).FirstOrDefault();
            }
            catch
            {

            }
            return null;
        }


        /// <summary>
        /// Filter Out Element faces bu given element material
        /// </summary>
        /// <param name="element">element</param>
        /// <param name="faces">faces list by output. Parameter out</param>
        public void FilterOutByMaterial(Element element, ref List<FaceInfo> faces)
        {
            // Walls are left unfiltered. For other elements, faces keep only when their material
            // is one of the element's materials.
            if (!(element is Wall))
            {

                List<FaceInfo> ret = new List<FaceInfo>();

                List<Material> matsL = element.GetMaterials();

                if (!CollectionUtils.IsNullOrEmptyIList(matsL))
                {
                    foreach (FaceInfo fI0 in faces)
                    {
                        try
                        {
                            Material mat = ElementInfoUtils.GetFaceMaterial(element.Document, fI0.F);
                            if (mat != null)
                            {
                                if (matsL.Count > 0)
                                {
                                    if (matsL.Any(x => x.Id == mat.Id))
                                    {
                                        ret.Add(fI0);
                                    }
                                }
                                else
                                {
                                    ret.Add(fI0);
                                }
                            }



                        }
                        catch
                        {

                        }
                    }
                    // The list is replaced only when the element reports materials; faces whose
                    // material can't be read are dropped.
                    faces = ret;
                }
            }
        }

        /// <summary>
        /// Extract Edges on given Plane
        /// </summary>
        /// <param name="p">given plane</param>
        /// <returns>Edges Collected on plane</returns>
        public List<Edge> ExtractEagesOnPlane(Plane p)
        {
            // Keeps only edges whose whole curve lies on the plane.
            return EdgesAll.FindAll(e => p.IsCurveOnPlaneEntirely(e.AsCurve()) == true);
        }
        #endregion

        #region Statics

        /// <summary>
        /// Define Slope Vector and Right Direction vector by face plane and bases Z vector
        /// </summary>
        /// <param name="fI">face</param>
        /// <param name="p">face plane</param>
        /// <param name="slopeVector">SlopeVector out</param>
        /// <param name="rightDir">RightDir out</param>
        public static void DefineSlopeAndRightDirectionVectorsByFacePlaneAndBasisZ(FaceInfo fI, Plane p, out XYZ slopeVector, out XYZ rightDir)
        {
            rightDir = null;
            slopeVector = null;
            List<XYZ> facePoints = EdgeUtils.GetPoints(fI.EdgesAll).GetDistinctPoints();
            var lowerP = PointUtils.FindPoint(facePoints, XYZ.BasisZ);
            var upperP = PointUtils.FindPoint(facePoints, XYZ.BasisZ.Negate());
            // Horizontal planes through the two found vertices cut the face plane in two
            // horizontal lines on the face.
            var planeSlop = PlaneUtils.NewPlane(XYZ.BasisZ, lowerP);
            var planeRight = PlaneUtils.NewPlane(XYZ.BasisZ, upperP);
            var lowerLine = IntersectionUtils.PlanePlaneIntersection(p, planeSlop);
            var upperLine = IntersectionUtils.PlanePlaneIntersection(p, planeRight);

            // If either intersection is null, both outputs stay null.
            if (lowerLine != null && upperLine != null)
            {
                var upperPProjected = ProjectionUtils.GetPointProjected(upperLine, lowerP);

                // The vector goes from lowerP to its foot on the upper line. Since lowerP is a
                // face vertex and upperLine lies in p, this vector lies in the face plane and is
                // square to the horizontal intersection lines.
                slopeVector = VectorUtils.GetVector(lowerP, upperPProjected);

                List<XYZ> facePointsProjected = new List<XYZ>();
                // Every vertex is projected onto the lower line and sorted along it. The line from
                // the first to the last projection spans the face's full horizontal extent, and
                // its positive-direction vector becomes rightDir.
                facePoints.ForEach(x => facePointsProjected.Add(ProjectionUtils.GetPointProjected(lowerLine, x)));
                facePointsProjected = facePointsProjected.SortPointsInDirection(lowerLine.Direction);
                Line sortedFacePointsByDirection = LineUtils.NewLineBound(facePointsProjected.FirstOrDefault(), facePointsProjected.LastOrDefault());


                rightDir = sortedFacePointsByDirection.GetVectorOfCurveByToPositiveDirection();




            }
        }


        /// <summary>
        /// Define Right Direction vector by face plane and Slope Vector Direction
        /// </summary>
        /// <param name="fI">face</param>
        /// <param name="p">face plane</param>
        /// <param name="slopeDirection">Slope direction</param>
        /// <param name="rightDir">RightDir out</param>
        public static void DefineRightDirectionVectorByFacePlaneAndSlopeDirection(FaceInfo fI, Plane p, XYZ slopeDirection, out XYZ rightDir)
        {
            rightDir = null;

            List<XYZ> facePoints = EdgeUtils.GetPoints(fI.EdgesAll).GetDistinctPoints();
            // Same construction as above, but the cutting plane is square to slopeDirection
            // instead of horizontal. rightDir stays null when the planes give no line.
            var lowerP = PointUtils.FindPoint(facePoints, slopeDirection);
            var planeR = PlaneUtils.NewPlane(slopeDirection, lowerP);
            var lowerLine = IntersectionUtils.PlanePlaneIntersection(p, planeR);

            if (lowerLine != null)
            {
                List<XYZ> facePointsProjected = new List<XYZ>();
                facePoints.ForEach(x => facePointsProjected.Add(ProjectionUtils.GetPointProjected(lowerLine, x)));
                facePointsProjected = facePointsProjected.SortPointsInDirection(lowerLine.Direction);
                Line sortedFacePointsByDirection = LineUtils.NewLineBound(facePointsProjected.FirstOrDefault(), facePointsProjected.LastOrDefault());


                rightDir = sortedFacePointsByDirection.GetVectorOfCurveByToPositiveDirection();




            }
        }

        /// <summary>
        /// Is Face connected to any of given faces
        /// </summary>
        /// <param name="faceInfo">FaceInfo main</param>
        /// <param name="faces">List fo faces</param>
        /// <returns>true if connected to any face</returns>
        public static bool IsConnectedToFaces(FaceInfo faceInfo, List<FaceInfo> faces)
        {
            try
            {
                // Connection means at least one edge shared through IsEqual. A face listed in
                // faces connects to itself.
                if (faceInfo.EdgesAll.Any(x => faces.Any(fi => fi.EdgesAll.Any(fie => x.IsEqual(fie)) == true) == true) == true)
                {
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }


        /// <summary>
        /// Is connected
        /// </summary>
        /// <param name="faceMain">main face</param>
        /// <param name="face">other face</param>
        /// <returns>true if connected</returns>
        public static bool IsConnectedToFace(FaceInfo faceMain, FaceInfo face)
        {
            try
            {
                // This overload excludes a face paired with itself by GUID; the overload with the
                // edge argument does not.
                if (faceMain.GUID != face.GUID)
                {
                    Edge ce = null;
                    return IsConnectedToFace(faceMain, face, ref ce);
                }
            }
            catch
            {

            }
            return false;
        }


        /// <summary>
        /// Is connected by at least one point
        /// </summary>
        /// <param name="faceMain">main face</param>
        /// <param name="face">other face</param>
        /// <returns>true if connected</returns>
        public static bool IsConnectedToFaceAtleastByOnePoint(FaceInfo faceMain, FaceInfo face)
        {
            try
            {
                // Only the raw faces are compared, so T and TLinked are ignored.
                var mainFacePoints = faceMain.F.GetPointsOfFaceEadges();
                var linkedFacePoints = face.F.GetPointsOfFaceEadges();
                return mainFacePoints.Any(x => linkedFacePoints.Any(fie => x.IsTwoPointsEqualByDoubleComparison(fie) == true) == true);

            }
            catch
            {
            }
            return false;
        }


        /// <summary>
        /// Is connected
        /// </summary>
        /// <param name="faceMain">main face</param>
        /// <param name="face">other face</param>
        /// <param name="connectionEdge">connection edge</param>
        /// <returns>true if connected</returns>
        public static bool IsConnectedToFace(FaceInfo faceMain, FaceInfo face, ref Edge connectionEdge)
        {
            try
            {
                // connectionEdge is the first edge of faceMain with a match in face, or null.
                connectionEdge = faceMain.EdgesAll.Find(x => face.EdgesAll.Find(fie => x.IsEqual(fie)) != null);
                return connectionEdge != null;

            }
            catch
            {
            }
            return false;
        }


        /// <summary>
        /// Find face connected to
        /// </summary>
        /// <param name="face">main face</param>
        /// <param name="faces">list of faces to search</param>
        /// <returns></returns>
        public static FaceInfo FindConnectedFace(FaceInfo face, List<FaceInfo> faces)
        {
            try
            {
                // Because this overload skips equal GUIDs, face itself in the list is never
                // returned.
                return faces.Find(f => IsConnectedToFace(f, face) == true);

            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Get connection edge
        /// </summary>
        /// <param name="faceMain">main face</param>
        /// <param name="face">other face</param>
        /// <returns>common edge/edges</returns>
        public static Edge GetConnectionEdge(FaceInfo faceMain, FaceInfo face)
        {
            try
            {
                return faceMain.EdgesAll.Find(x => face.EdgesAll.Find(fie => x.IsEqual(fie)) != null);

            }
            catch
            {
            }
            return null;
        }


        public static List<FaceInfo> GetFacesAll(Element e, Transform transforGeometryElement = null,
            ViewDetailLevel viewDetailLevel = ViewDetailLevel.Fine)
        {
            var symbolGeometryTransform = Transform.Identity;
            // The initial Identity is overwritten by the out parameter; this overload always takes
            // the instance geometry route.
            return GetFacesAll(e, out symbolGeometryTransform, true, transforGeometryElement, viewDetailLevel);
        }

        /// <summary>
        /// Get all faces of Element
        /// </summary>
        /// <param name="e">element</param>
        /// <returns></returns>
        public static List<FaceInfo> GetFacesAll(Element e, out Transform symbolGeometryTransform, bool useGeometryInstance = true,
            Transform transforGeometryElement = null,
            ViewDetailLevel viewDetailLevel = ViewDetailLevel.Fine)
        {
            symbolGeometryTransform = Transform.Identity;
            List<FaceInfo> ret = new List<FaceInfo>();

            // Only top-level solids and solids one level inside a GeometryInstance are read;
            // deeper nesting is not walked.
            GeometryElement ge = e.GetGeometryElement(null, true, false, viewDetailLevel);
            if (ge != null)
            {
                // The optional transform is applied to the whole geometry element before any face
                // is read.
                if (transforGeometryElement != null)
                {
                    ge = ge.GetTransformed(transforGeometryElement);
                }
                foreach (GeometryObject go in ge)
                {
                    // foreach top Geometry object check if its a solid
                    if (go != null && go is Solid)
                    {
                        Solid solid = go as Solid;

                        // Now Foreach face on the solid we create face info
                        if (solid != null)
                        {
                            if (solid.Faces != null)
                            {
                                FaceArrayIterator faceArrayIterator = solid.Faces.ForwardIterator();
                                while (faceArrayIterator.MoveNext())
                                {
                                    if (faceArrayIterator.Current != null && faceArrayIterator.Current is Face)
                                    {
                                        Face face = faceArrayIterator.Current as Face;
                                        if (face != null)
                                        {
                                            // Top-level faces keep T null. Faces built this way
                                            // have no stable representation stored.
                                            ret.Add(new FaceInfo()
                                            {
                                                F = face,
                                                E = e,
                                                S = solid,
                                            });

                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (go != null && go is GeometryInstance)
                    {
                        GeometryElement x = null;
                        if (useGeometryInstance)
                        {
                            x = GeometryObjectUtils.GetInstanceGeometryElementFromGeometryInstance(go);
                        }else
                        {
                            // symbolGeometryTransform is updated only when the symbol geometry has
                            // a solid with faces. If several instances qualify, the last one wins;
                            // otherwise it stays Identity.
                            Transform itemGeometryTransform = Transform.Identity;
                            x = GeometryObjectUtils.GetSymbolGeometryElementFromGeometryInstance(go, ref itemGeometryTransform);
                            if (x != null && x.Any(o => o is Solid && (o as Solid).Faces != null)){
                                symbolGeometryTransform = itemGeometryTransform;
                            }
                        }
                   
                        if (x != null)
                        {
                            // foreach Geometry object of the instance check if its a solid
                            foreach (GeometryObject g in x)
                            {

                                if (g != null && g is Solid)
                                {
                                    Solid solid = g as Solid;

                                    // Now Foreach face on the solid we create face info
                                    if (solid != null)
                                    {
                                        if (solid.Faces != null)
                                        {
                                            FaceArrayIterator faceArrayIterator = solid.Faces.ForwardIterator();
                                            while (faceArrayIterator.MoveNext())
                                            {
                                                if (faceArrayIterator.Current != null && faceArrayIterator.Current is Face)
                                                {
                                                    Face face = faceArrayIterator.Current as Face;
                                                    if (face != null)
                                                    {
                                                        ret.Add(new FaceInfo()
                                                        {
                                                            F = face,
                                                            E = e,
                                                            S = solid,
                                                            T = (go as GeometryInstance).Transform,
                                                        });

                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }

                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Get faces of solids
        /// </summary>
        /// <param name="solids">solids</param>
        /// <returns>The faces</returns>
        public static List<FaceInfo> GetFacesAll(List<Solid> solids)
        {
            List<FaceInfo> ret = new List<FaceInfo>();
            // Null or empty input gives an empty list. E and T stay unset on these faces.
            if (!CollectionUtils.IsNullOrEmptyIList(solids))
            {
                foreach (Solid s in solids)
                {
                    // Now Foreach face on the solid we create face info
                    if (s != null)
                    {
                        if (s.Faces != null)
                        {
                            FaceArrayIterator faceArrayIterator = s.Faces.ForwardIterator();
                            while (faceArrayIterator.MoveNext())
                            {
                                if (faceArrayIterator.Current != null && faceArrayIterator.Current is Face)
                                {
                                    Face face = faceArrayIterator.Current as Face;
                                    if (face != null)
                                    {
                                        ret.Add(new FaceInfo()
                                        {
                                            F = face,
                                            S = s,
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Find faces by search by normal direction
        /// </summary>
        /// <param name="searchDirection">direction to search</param>
        /// <param name="t">transformation if exist</param>
        /// <param name="allFaces">list of faces to all faces we have already</param>
        /// <returns></returns>
        public static List<FaceInfo> FindFacesByDirectionAndNegate(XYZ searchDirection, Transform t, List<FaceInfo> allFaces)
        {
            List<FaceInfo> ret = new List<FaceInfo>();
            try
            {
                if (t != null)
                {
                    // The search direction is brought through the inverse of t before being
                    // compared with GetNormal(t, false). Faces facing either way match. Any
                    // exception gives an empty list.
                    searchDirection = t.Inverse.OfVector(searchDirection);
                }
                XYZ searchDirectionTMP = searchDirection;
                XYZ searchDirectionNegate = searchDirectionTMP.Negate();

                ret = allFaces.FindAll(x => x.F.GetNormal(t, false).IsAlmostEqualTo(searchDirectionTMP) || x.F.GetNormal(t, false).IsAlmostEqualTo(searchDirectionNegate));
            }
            catch
            {
            }
            return ret;
        }


        /// <summary>
        /// Find faces by search by normal direction
        /// </summary>
        /// <param name="searchDirection">direction to search</param>
        /// <param name="t">transformation if exist</param>
        /// <param name="allFaces">list of faces to all faces we have already</param>
        /// <returns></returns>
        public static List<FaceInfo> FindFacesByDirection(XYZ searchDirection, Transform t, List<FaceInfo> allFaces)
        {
            List<FaceInfo> ret = new List<FaceInfo>();
            try
            {
                XYZ searchDirectionTMP = searchDirection;


                if (t != null)
                {
                    searchDirectionTMP = t.Inverse.OfVector(searchDirectionTMP);
                }

                // Only faces facing the same way match; opposite normals are left out.
                ret = allFaces.FindAll(x => x.F.GetNormal(t, false).IsAlmostEqualTo(searchDirectionTMP));
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Orders faces by distance from startPoint to c point < startPoint + directioon >
        /// </summary>
        /// <param name="faces">faces to order</param>
        /// <param name="startPoint">startPoint</param>
        /// <param name="direction">point that will order </param>
        /// <returns>List of ordered FaceInfo</returns>
        public static List<FaceInfo> OrderFacesByDirectionByFaceCenter(List<FaceInfo> faces, XYZ startPoint, XYZ direction, Transform t = null)
        {
            try
            {
                var tstLine = LineUtils.NewLineUnbound(startPoint, direction);
                // The far point sits a million units along direction, so centers further along the
                // direction are closer to it and come first. Example: start (0,0,0), direction
                // (1,0,0), centers at x=2 and x=5 give distances 999998 and 999995, so the x=5
                // face is first. The order holds only while centers stay within that distance of
                // start.
                var tstP = startPoint + direction * 1000000;

                if (t == null)
                {
                    // Centers come from F directly rather than from C, so TLinked is not applied
                    // here; only the optional t moves the center. If anything throws, the list
                    // comes back in its original order.
                    faces = faces.OrderBy(x => tstLine.GetPointProjected(x.F.GetFaceCenter(null)).DistanceTo(tstP)).ToList();
                }
                else
                {
                    faces = faces.OrderBy(x => tstLine.GetPointProjected(t.OfPoint(x.F.GetFaceCenter(null))).DistanceTo(tstP)).ToList();
                }
            }
            catch
            {

            }
            return faces;
        }


        /// <summary>
        /// Orders faces by distance from startPoint to c point < startPoint + directioon >
        /// </summary>
        /// <param name="faces">faces to order</param>
        /// <param name="startPoint">startPoint</param>
        /// <param name="direction">point that will order </param>
        /// <returns>List of ordered FaceInfo</returns>
        public static List<FaceInfo> OrderFacesByDirectionByFaceCenterCorrect(List<FaceInfo> faces, XYZ startPoint, XYZ direction, Transform t = null)
        {
            try
            {
                var tstLine = LineUtils.NewLineUnbound(startPoint, direction);
                // Here the far point lies behind the start, so the order runs from the start
                // forwards. Example: start (0,0,0), direction (1,0,0), centers at x=2 and x=5 give
                // distances 1000002 and 1000005, so the x=2 face is first. This is the reverse of
                // OrderFacesByDirectionByFaceCenter.
                var tstP = startPoint + direction.Negate() * 1000000;

                if (t == null)
                {
                    faces = faces.OrderBy(x => tstLine.GetPointProjected(x.F.GetFaceCenter(null)).DistanceTo(tstP)).ToList();
                }
                else
                {
                    faces = faces.OrderBy(x => tstLine.GetPointProjected(t.OfPoint(x.F.GetFaceCenter(null))).DistanceTo(tstP)).ToList();
                }

            }
            catch
            {

            }
            return faces;
        }

        /// <summary>
        /// Find FaceInfo by edge
        /// </summary>
        /// <param name="e"></param>
        /// <param name="excludeGuid"></param>
        /// <param name="allFaces"></param>
        /// <returns>FaceInfo</returns>
        public static FaceInfo FindConnectedFaceInfo(Edge e, string excludeGuid, List<FaceInfo> allFaces)
        {
            FaceInfo ret = null;
            try
            {
                // Returns the first face other than excludeGuid that owns an edge equal to e.
                ret = allFaces.Where(x => x.GUID != excludeGuid && x.EdgesAll.Any(xe => xe.IsEqual(e)) == true).FirstOrDefault();
            }
            catch
            {
            }
            return ret;
        }


        /// <summary>
        /// Find FaceInfo by edge
        /// </summary>
        /// <param name="e"></param>
        /// <param name="allFaces"></param>
        /// <returns>FaceInfo</returns>
        public static FaceInfo FindFaceByEdge(List<FaceInfo> allFaces, Edge e)
        {
            try
            {
                return allFaces.Find(x => x.EdgesAll.Any(xe => xe.IsEqual(e)) == true);
            }
            catch
            {
            }
            return null;
        }


        /// <summary>
        /// Find FaceInfo by edge
        /// </summary>
        /// <param name="edges"></param>
        /// <param name="allFaces"></param>
        /// <returns>FaceInfo</returns>
        public static FaceInfo FindFaceByAnyEdge(List<FaceInfo> allFaces, List<Edge> edges)
        {
            try
            {
                // Returns the first face that owns any of the given edges.
                return allFaces.Find(x => edges.Any(edge => x.EdgesAll.Any(xe => xe.IsEqual(edge))));
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Find FaceInfo by edge
        /// </summary>
        /// <param name="e"></param>
        /// <param name="allFaces"></param>
        /// <returns>FaceInfo</returns>
        public static FaceInfo FindFaceByEdgeCurve(List<FaceInfo> allFaces, Curve e)
        {
            try
            {
                // Edges are compared as curves, in either direction, within 0.0001.
                return allFaces.Find(x => x.EdgesAll.Any(xe => xe.AsCurve().IsCurvesEqualAnyDirection(e, 0.0001)) == true);
            }
            catch
            {
            }
            return null;
        }


        /// <summary>
        /// Cjeck If closed loop on face
        /// </summary>
        /// <param name="faces">faces</param>
        /// <param name="loopEdges">Edges Found</param>
        /// <returns>true if closed</returns>
        public static bool IsClosedLoopOnMainFace(FaceInfo mainFace, List<FaceInfo> faces, ref List<Edge> loopEdges)
        {
            try
            {
                if (mainFace != null)
                {
                    var eagesOnFace = ExtractEagesOnFace(mainFace, faces);
                    if (!CollectionUtils.IsNullOrEmptyIList(eagesOnFace))
                    {
                        if (eagesOnFace.CheckIfLoopIsClosed())
                        {
                            // loopEdges is replaced only when a closed loop is found; otherwise it
                            // keeps the caller's value.
                            loopEdges = eagesOnFace;
                            return true;
                        }
                    }
                }
            }
            catch
            {

            }

            return false;
        }


        /// <summary>
        /// Cjeck If closed loop on face
        /// </summary>
        /// <param name="faces">faces</param>
        /// <returns>true if closed</returns>
        public static bool IsClosedLoopOnMainFace(FaceInfo mainFace, List<FaceInfo> faces)
        {
            try
            {
                // A null mainFace ends as false through the catch.
                var eagesOnFace = ExtractEagesOnFace(mainFace, faces);
                if (!CollectionUtils.IsNullOrEmptyIList(eagesOnFace))
                {
                    if (eagesOnFace.CheckIfLoopIsClosed())
                    {
                        return true;
                    }
                }
            }
            catch
            {

            }
            return false;
        }


        /// <summary>
        /// Extract Connection edges of the given Main Face and compared FAces
        /// </summary>
        /// <param name="mainFace">Main Face</param>
        /// <param name="faces">List of faces</param>
        /// <returns>list of Edges on MainFace</returns>
        public static List<Edge> ExtractEagesOnFace(FaceInfo mainFace, List<FaceInfo> faces)
        {
            List<Edge> allEdges = new List<Edge>();

            // The edges returned belong to the other faces, not to mainFace, with duplicates
            // removed through IsEqual. If mainFace is itself in faces, all its edges are added.
            // Exceptions are not caught here.
            foreach (FaceInfo fi in faces)
            {
                var n = fi.EdgesAll.FindAll(e => mainFace.EdgesAll.Any(
                          me => e.IsEqual(me))
                       == true);

                if (!CollectionUtils.IsNullOrEmptyIList(n))
                {
                    foreach (Edge e in n)
                    {
                        if (!allEdges.Any(x => x.IsEqual(e)))
                        {
                            allEdges.Add(e);
                        }
                    }
                }
            }
            return allEdges;
        }


        /// <summary>
        /// Project the edges of the given faces onto the Main Face plane
        /// </summary>
        /// <param name="mainFace">Main Face</param>
        /// <param name="faces">List of faces</param>
        /// <returns>one line per face between its most distant projected points</returns>
        public static List<Curve> ExtractCurvesOnFacePlane(FaceInfo mainFace, List<FaceInfo> faces)
        {
            List<Curve> projectedCurves = new List<Curve>();

            foreach (FaceInfo fi in faces)
            {
                try
                {
                    List<Curve> internalEdges = new List<Curve>();
                    foreach (Curve e in fi.EdgesAllAsCurves)
                    {
                        var x = mainFace.P.Project(e);
                        if (x != null)
                        {
                            internalEdges.Add(x);
                        }
                    }

                    // Each face is reduced to one line between its two most distant projected end
                    // points. A face that throws is skipped, so the result may be shorter than
                    // faces and indices need not line up.
                    var points = internalEdges.EndPoints().GetMostDistantTwoPoints();

                    projectedCurves.Add(LineUtils.NewLineBound(points[0], points[1]));

                }
                catch
                {


                }
            }
            return projectedCurves;
        }


        public static bool CheckIfConnectedFacesArePerpendicular(List<FaceInfo> cutFaces)
        {
            // Null or empty input gives false. A list with no connected pairs gives true. Each
            // pair is checked twice.
            if (!CollectionUtils.IsNullOrEmptyIList(cutFaces))
            {
                foreach (FaceInfo fi in cutFaces)
                {
                    foreach (FaceInfo fi1 in cutFaces)
                    {
                        if (fi.GUID != fi1.GUID)
                        {
                            if (IsConnectedToFace(fi, fi1))
                            {
                                if (DoubleUtilities.IsDoublesEqual(AngleUtils.GetRealAngle(fi.N, fi1.N), Math.PI / 2) == false)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// Define left and right face by connection curve and left and right vectors
        /// </summary>
        /// <param name="faceI">first face to check</param>
        /// <param name="connectedFI">second face to check</param>
        /// <param name="c">connection curve</param>
        public static void DefineLeftRightFaceByConnectionCurvesPositiveDirection(FaceInfo faceI, FaceInfo connectedFI,
            Curve c, ref FaceInfo leftFace, ref FaceInfo rightFace)
        {
            var faceIP = c.GetEndPoint(0);
            var connectedFIP = c.GetEndPoint(1);
            var connectionCurveVector = c.GetVectorOfCurveByToPositiveDirection();
            // Swap the end points when the curve's own direction differs from its positive
            // direction, so faceIP is always the start along connectionCurveVector.
            if (!c.GetVectorOfCurve().IsAlmostEqualTo(connectionCurveVector))
            {
                var tmp = faceIP;
                faceIP = connectedFIP;
                connectedFIP = tmp;
            }

            // First Face
            var faceIN = faceI.N;
            // Both normals are tested at the same point, faceIP. Each offset point is checked for
            // lying left of the line through faceIP along connectionCurveVector, seen with Z as
            // up.
            var faceIIsLeft = VectorUtils.isOnTheLeft(null, faceIP, connectionCurveVector, XYZ.BasisZ, faceIP + faceIN);

            // Second Face
            var connectedFIN = connectedFI.N;
            var connectedFIIsLeft = VectorUtils.isOnTheLeft(null, faceIP, connectionCurveVector, XYZ.BasisZ, faceIP + connectedFIN);

            // Outputs are assigned only when the two faces fall on opposite sides. If both fall on
            // the same side, or either result is undetermined, leftFace and rightFace keep
            // whatever the caller passed in.
            if (faceIIsLeft == TriState.True && connectedFIIsLeft == TriState.False)
            {
                leftFace = faceI;
                rightFace = connectedFI;
            }
            else if (faceIIsLeft == TriState.False && connectedFIIsLeft == TriState.True)
            {
                leftFace = connectedFI;
                rightFace = faceI;
            }

        }
        /// <summary>
        /// Get Planar Faces of Hostoject
        /// </summary>
        /// <param name="ho">host object</param>
        /// <param name="layerType">layer type, if not </param>
        /// <returns>List of FaceInfo</returns>
        public static List<FaceInfo> GetPlanarFacesInfo(HostObject ho, LayerType layerType)
        {
            List<FaceInfo> hoSideFaces = null;
            try
            {
                IList<Reference> hoSideFaceReferences = ho.GetFaceReferences(layerType);
                // Returns null, not an empty list, when there are no references or anything
                // throws. Only planar faces are kept.
                if (hoSideFaceReferences != null && hoSideFaceReferences.Count > 0)
                {
                    hoSideFaces = new List<FaceInfo>();
                    foreach (Reference r in hoSideFaceReferences)
                    {
                        GeometryObject g = ho.GetGeometryObjectFromReference(r);
                        // Add to the list only Planar Faces
                        if (g is PlanarFace)
                        {
                            hoSideFaces.Add(new FaceInfo(g as Face, r, ho));
                        }
                    }
                }
            }
            catch
            {
                hoSideFaces = null;
            }

            return hoSideFaces;

        }




        /// <summary>
        /// Get Faces of Hostoject
        /// </summary>
        /// <param name="ho">host object</param>
        /// <param name="layerType">layer type, if not </param>
        /// <returns>List of FaceInfo</returns>
        public static List<FaceInfo> GetFacesInfo(HostObject ho, LayerType layerType)
        {
            List<FaceInfo> hoSideFaces = null;
            try
            {
                // Returns null when there are no references or anything throws.
                IList<Reference> hoSideFaceReferences = ho.GetFaceReferences(layerType);
                if (hoSideFaceReferences != null && hoSideFaceReferences.Count > 0)
                {
                    hoSideFaces = new List<FaceInfo>();
                    foreach (Reference r in hoSideFaceReferences)
                    {
                        GeometryObject g = ho.GetGeometryObjectFromReference(r);
                        if (g != null)
                        {
                            hoSideFaces.Add(new FaceInfo(g as Face, r, ho));
                        }
                    }
                }
            }
            catch
            {
                hoSideFaces = null;
            }

            return hoSideFaces;

        }

        /// <summary>
        /// Collect all edges of cut faces
        /// </summary>
        /// <param name="faces">all cut faces</param>
        /// <returns>List of XYZ Points</returns>
        public static List<XYZ> CollectAllCutFacesPoints(List<FaceInfo> faces)
        {
            List<XYZ> pointsCollected = new List<XYZ>();

            foreach (FaceInfo fi in faces)
            {
                List<XYZ> points = fi.F.GetPointsOfFaceEadges();
                if (!CollectionUtils.IsNullOrEmptyIList(points))
                {
                    pointsCollected.AddRange(points);
                }
            }
            return pointsCollected;
        }



        /// <summary>
        /// Get Vectors on Connected faces
        /// </summary>
        /// <param name="fi1">face 1</param>
        /// <param name="fi2">face 2</param>
        /// <param name="v1">vector on fi1</param>
        /// <param name="v2">vector on fi2</param>
        public static void GetVectorsOnConnectedFaces(FaceInfo fi1, FaceInfo fi2, ref XYZ v1, ref XYZ v2, double shortCurveTolerance)
        {
            v1 = null;
            v2 = null;
            try
            {

                Edge e = GetConnectionEdge(fi1, fi2);
                // Vectors are worked out only for a shared edge that is a Line. Otherwise, or on
                // any failure, v1 and v2 stay null because they are cleared first.
                if (e != null && e.AsCurve() is Line)
                {

                    Curve l = e.AsCurve();
                    XYZ mc = l.GetMiddlePointOfCurve();
                    XYZ lv = l.GetVectorOfCurveByToPositiveDirection();

                    Plane lp = PlaneUtils.NewPlane(lv, mc);

                    // Both face planes pass through the edge midpoint, and lp is square to the
                    // edge there. Each intersection line therefore lies in one face plane and
                    // crosses the edge at a right angle, which is the line the inward vector is
                    // taken along.
                    Plane pI1 = PlaneUtils.NewPlane(fi1.N, mc);
                    Plane pI2 = PlaneUtils.NewPlane(fi2.N, mc);


                    Line ul1 = IntersectionUtils.PlanePlaneIntersection(lp, pI1);
                    Line ul2 = IntersectionUtils.PlanePlaneIntersection(lp, pI2);

                    // The midpoint is taken from each face's own matching edge curve rather than
                    // from the shared edge object.
                    Curve ce1 = fi1.FindEdgeCurve(l);
                    v1 = FaceUtils.GetVectorToFaceInsideFromPointAndLine(ce1.GetMiddlePointOfCurve(), ul1, fi1.F, shortCurveTolerance);
                    Curve ce2 = fi2.FindEdgeCurve(l);
                    v2 = FaceUtils.GetVectorToFaceInsideFromPointAndLine(ce2.GetMiddlePointOfCurve(), ul2, fi2.F, shortCurveTolerance);

                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Get And Define Lleft Right Faces and Vectors
        /// </summary>
        /// <param name="vectorBy">vector to define left and right</param>
        /// <param name="angleOnNormal">PLane normal</param>
        /// <param name="fiL">left face out</param>
        /// <param name="fiR">right face out</param>
        /// <param name="vL">left vector out</param>
        /// <param name="vR">right vector out</param>
        public static void GetAndDefineLeftRightFaceAndVector(XYZ vectorBy, XYZ angleOnNormal, ref FaceInfo fiL, ref FaceInfo fiR, ref XYZ vL, ref XYZ vR, double shortCurveTolerance)
        {
            // The vectors are recomputed from fiL and fiR first, so any values passed in for vL
            // and vR are discarded.
            GetVectorsOnConnectedFaces(fiL, fiR, ref vL, ref vR, shortCurveTolerance);
            GetAndDefineLeftRightFaceAndVector(vectorBy, angleOnNormal, ref fiL, ref fiR, ref vL, ref vR);
        }
        /// <summary>
        /// Get And Define Lleft Right Faces and Vectors
        /// </summary>
        /// <param name="vectorBy">vector to define left and right</param>
        /// <param name="angleOnNormal">PLane normal</param>
        /// <param name="fiL">left face out</param>
        /// <param name="fiR">right face out</param>
        /// <param name="vL">left vector out</param>
        /// <param name="vR">right vector out</param>
        public static void GetAndDefineLeftRightFaceAndVector(XYZ vectorBy, XYZ angleOnNormal, ref FaceInfo fiL, ref FaceInfo fiR, ref XYZ vL, ref XYZ vR)
        {
            if (vL != null && vR != null)
            {
                // here we define if we need to reverse leftFace and rightFace
                if (!VectorUtils.isOnTheLeftByCrossProduct(vL, vectorBy, angleOnNormal))
                {
                    var tmpV = vL;
                    vL = vR;
                    vR = tmpV;

                    var tmpFi = fiL;
                    fiL = fiR;
                    fiR = tmpFi;
                }
            }
        }



        /// <summary>
        /// Find intersections by finding intersections in curve and faces
        /// </summary>
        /// <param name="c">curve to intersect</param>
        /// <param name="faces">faces to intersect</param>
        /// <returns></returns>
        public static List<Tuple<FaceInfo, List<XYZ>>> FindIntersections(Curve c, List<FaceInfo> faces, bool createBoundingFacesForPlanarFaces = false)
        {
            List<Tuple<FaceInfo, List<XYZ>>> ret = new List<Tuple<FaceInfo, List<XYZ>>>();
            try
            {
                // Faces with no intersection are left out. An exception ends the loop, and the
                // pairs gathered so far are returned.
                foreach (FaceInfo fi in faces)
                {
                    var intersection = IntersectionUtils.FindIntersectionMethod(c, fi.F);

                    // Falls back to a bounding planar face built from the face plane vectors, but
                    // only when the real face gave no hit, the face is planar and the flag is set.
                    if(CollectionUtils.IsNullOrEmptyIList(intersection) && fi.F is PlanarFace && createBoundingFacesForPlanarFaces)
                    {
                        var bpf = (fi.F as PlanarFace).GetBoundingPlanarFaceByFacePlaneVectors();
                        if(bpf!=null)
                        {
                            intersection = IntersectionUtils.FindIntersectionMethod(c, bpf);
                        }
                    }


                    if (intersection?.Count > 0)
                    {
                        ret.Add(Tuple.Create(fi, intersection));
                    }
                }

            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Find intersections by project c curve to all given face plane
        /// </summary>
        /// <param name="c">curve to intersect</param>
        /// <param name="faces">faces to intersect</param>
        /// <param name="projection">if need to project</param>
        /// <returns></returns>
        public static List<Tuple<FaceInfo, List<XYZ>>> FindIntersectionsByFacePlanes(Curve c, List<FaceInfo> faces, bool projection = true)
        {
            List<Tuple<FaceInfo, List<XYZ>>> ret = new List<Tuple<FaceInfo, List<XYZ>>>();
            try
            {

                foreach (FaceInfo fi in faces)
                {
                    // Uses P, which is built from the untransformed origin, and gives at most one
                    // point per face. An exception returns the pairs gathered so far.
                    var intersection = IntersectionUtils.CurvePlaneIntersection(c, fi.P, projection);
                    if (intersection != null)
                    {
                        ret.Add(Tuple.Create(fi, new List<XYZ>() { intersection }));
                    }
                }
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Convert faces to Face Tranform
        /// </summary>
        /// <param name="faceInfos">faces</param>
        /// <returns>List of FaceAndTransfoms</returns>
        public static List<FaceAndTransfom> ConvertToFaceAndTransfoms(List<FaceInfo> faceInfos)
        {
            List<FaceAndTransfom> converted = new List<FaceAndTransfom>();
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(faceInfos))
                {
                    // Only T is carried over; TLinked is dropped.
                    faceInfos.ForEach(fi => converted.Add(new FaceAndTransfom(fi.F, fi.T)));
                }
            }
            catch (Exception)
            {

            }
            return converted;
        }
        /// <summary>
        /// Group Faces by Normals
        /// </summary>
        /// <param name="faces">faces to group</param>
        /// <param name="compareByAnyDirecrtion">if conpare by any direction</param>
        /// <returns>dictionary where key is normal value, value is list of faces by that normal</returns>
        public static Dictionary<XYZ, List<FaceInfo>> GroupFacesByNormals(List<FaceInfo> faces, bool compareByAnyDirecrtion = false)
        {
            // Each key is the normal of the first face that opened the group, under the comparer's
            // notion of equality.
            Dictionary<XYZ, List<FaceInfo>> doubleFacesDict = new Dictionary<XYZ, List<FaceInfo>>(new VectorsEqualityComparer(compareByAnyDirecrtion));

            if (faces != null)
            {
                foreach (FaceInfo fI in faces)
                {
                    if (!doubleFacesDict.ContainsKey(fI.N))
                    {
                        doubleFacesDict[fI.N] = new List<FaceInfo>();
                    }
                    doubleFacesDict[fI.N].Add(fI);
                }
            }
            return doubleFacesDict;
        }


        /// <summary>
        /// Group Faces by Normals
        /// </summary>
        /// <param name="faces">faces to group</param>
        /// <param name="compareByAnyDirecrtion">if conpare by any direction</param>
        /// <returns>list of face groups, one group per normal</returns>
        public static List<List<FaceInfo>> GroupFacesByNormalsList(List<FaceInfo> faces, bool compareByAnyDirecrtion)
        {
            List<List<FaceInfo>> doubleFacesDict = new List<List<FaceInfo>>();

            if (compareByAnyDirecrtion)
            {
                foreach (FaceInfo cutFace in faces)
                {
                    // A face joins the first group holding any face with a matching normal.
                    // Tolerance can therefore chain, so normals in one group may drift further
                    // apart than a single comparison allows.
                    if (doubleFacesDict.Any(x => x.Any(f => f.N.IsVectorsEqualAnySideByPointCompare(cutFace.N))))
                    {
                        doubleFacesDict[doubleFacesDict.FindIndex(x => x.Any(f => f.N.IsVectorsEqualAnySideByPointCompare(cutFace.N)))].Add(cutFace);
                    }
                    else
                    {
                        doubleFacesDict.Add(new List<FaceInfo> { cutFace });
                    }
                }
            }
            else
            {
                foreach (FaceInfo cutFace in faces)
                {
                    if (doubleFacesDict.Any(x => x.Any(f => f.N.ArePointsEqual(cutFace.N))))
                    {
                        doubleFacesDict[doubleFacesDict.FindIndex(x => x.Any(f => f.N.ArePointsEqual(cutFace.N)))].Add(cutFace);
                    }
                    else
                    {
                        doubleFacesDict.Add(new List<FaceInfo> { cutFace });
                    }
                }
            }

            return doubleFacesDict;
        }


        /// <summary>
        /// Group Faces by Joined Faces and connection position. If face is connected it by edge, corner or in any other way
        /// </summary>
        /// <param name="faces">faces</param>
        /// <returns>List of List of FaceInfo the connected</returns>

        public static List<List<FaceInfo>> GroupByJoinedFaces(List<FaceInfo> faces)
        {
            List<List<FaceInfo>> outerFacesGrouped = new List<List<FaceInfo>>();
            try
            {
                // Every face lands in exactly one group, and each group is closed under the
                // partial-connection test: faces that touch only through a chain of others still
                // end up together. The restart below makes the worst case cubic in the face count.
                // If anything throws, only the groups finished so far are returned.
                foreach (FaceInfo fi in faces)
                {
                    if (!outerFacesGrouped.Any(g => g.Any(gf => gf.GUID == fi.GUID)))
                    {

                        var fiUnioned = new List<FaceInfo> { fi };

                        for (int i = 0; i < faces.Count; i++)
                        {
                            FaceInfo fi1 = faces[i];
                            if (fi.GUID != fi1.GUID)
                            {
                                if (!(fiUnioned.Any(gf => gf.GUID == fi1.GUID)))
                                {
                                    if (fiUnioned.Any(gf => IsConnectedToFaceFullyOrPartially(gf, fi1)))
                                    {
                                        fiUnioned.Add(fi1);
                                        // here we set i to -1 for new looking. It logical, because now it a new face , so it can be connected to previsous one.
                                        i = -1;
                                    }
                                }
                            }
                        }

                        outerFacesGrouped.Add(fiUnioned);
                    }

                }
            }
            catch
            {

            }
            return outerFacesGrouped;

        }



        /// <summary>
        /// Is Face connected to face Partialy
        /// </summary>
        /// <param name="faceMain"></param>
        /// <param name="face"></param>
        /// <returns>bool true false</returns>
        public static bool IsConnectedToFaceFullyOrPartially(FaceInfo faceMain, FaceInfo face)
        {
            try
            {
                // A face is never connected to itself here, while the overload with the edge
                // argument does not check this.
                if (faceMain.GUID != face.GUID)
                {
                    Edge ce = null;
                    return IsConnectedToFaceFullyOrPartially(faceMain, face, ref ce);
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Is Face connected to face Partialy
        /// </summary>
        /// <param name="faceMain"></param>
        /// <param name="face"></param>
        /// <returns>bool true false</returns>
        public static bool IsConnectedToFaceFullyOrPartially(FaceInfo faceMain, FaceInfo face, ref Edge connectionEdge)
        {
            try
            {
                // Counts as connected on equal edges or when one edge lies on the other within
                // 0.001, so a short edge along a longer one also links the faces.
                connectionEdge = faceMain.EdgesAll.Find(x => face.EdgesAll.Find(fie => x.AreEqual(fie) || x.AsCurve().IsOnCurve(fie.AsCurve(), 0.001) || fie.AsCurve().IsOnCurve(x.AsCurve(), 0.001)) != null);
                return connectionEdge != null;

            }
            catch
            {
            }
            return false;
        }




        /// <summary>
        /// Find common faces of joined faces
        /// </summary>
        /// <param name="faces"></param>
        /// <returns></returns>
        public static List<FaceInfo> FindCommonFaces(List<FaceInfo> faces)
        {
            List<FaceInfo> ret = new List<FaceInfo>();
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(faces))
                {
                    foreach (FaceInfo fi in faces)
                    {
                        foreach (JoinedFacesInfo jfi in fi.JoinedFaces)
                        {
                            // Keeps faces joined to every face in the list, each once by GUID.
                            // Null or empty input gives an empty list.
                            if (faces.All(f => f.JoinedFaces.Any(j => j.JoinedFace.GUID == jfi.JoinedFace.GUID))
                                && !ret.Any(cf => cf.GUID == jfi.JoinedFace.GUID))
                            {
                                ret.Add(jfi.JoinedFace);
                            }
                        }

                    }
                }
            }
            catch
            {

            }
            return ret;
        }



        public static List<Edge> FindAllConectionEdges(List<FaceInfo> faces)
        {
            try
            {
                var allConnectionEdges = new List<Edge>();
                foreach (FaceInfo fi in faces)
                {
                    foreach (FaceInfo subfi in faces)
                    {
                        if (!fi.Equals(subfi))
                        {

                            List<Edge> subEdges = fi.EdgesAll.FindAll(e => subfi.EdgesAll.Any(se => se.AreEqual(e)) && !allConnectionEdges.Any(ce => ce.AreEqual(e)));
                            if (!CollectionUtils.IsNullOrEmptyIList(subEdges))
                            {
                                allConnectionEdges.AddRange(subEdges);
                            }

                        }
                    }
                }
                return allConnectionEdges;
            }
            catch
            {
            }
            return null;
        }



        /// <summary>
        /// Group List of FaceInfo By curvature and faces by same origin and radios
        /// </summary>
        /// <param name="faces">List of FaceInfo objects combined by curvature type</param>
        /// <returns>List of List of FaceInfo. On each face between all faces are connected, by some edge</returns>
        public static List<List<FaceInfo>> GroupCylindricalFacesByOriginAndSize(List<FaceInfo> faces)
        {
            List<List<FaceInfo>> groupedCylindricalFacesAndOtherInner = new List<List<FaceInfo>>();
            try
            {
                foreach (FaceInfo fi in faces)
                {
                    CylindricalFace cf = fi.F as CylindricalFace;
                    if (cf != null)
                    {

                        // Faces are grouped when the other origin lies on this cylinder's axis and
                        // the radii are equal. Each cylindrical face belongs to one group at most,
                        // and an exception returns the groups built so far.
                        if (!groupedCylindricalFacesAndOtherInner.Any(g => g.Any(gf => gf.GUID == fi.GUID)))
                        {
                            List<FaceInfo> fiGroupedCylindererFaces = new List<FaceInfo>() { fi };
                            foreach (FaceInfo fi1 in faces)
                            {
                                if (!groupedCylindricalFacesAndOtherInner.Any(g => g.Any(gf => gf.GUID == fi1.GUID)) && !(fiGroupedCylindererFaces.Any(gf => gf.GUID == fi1.GUID)))
                                {
                                    if (fi1.F is CylindricalFace && cf.CylindricalFaceAxis().IsOnCurve((fi1.F as CylindricalFace).Origin) && DoubleExtensionMethods.IsDoubleEqual(cf.CylindricalFaceRadius(), (fi1.F as CylindricalFace).CylindricalFaceRadius()))
                                    {
                                        fiGroupedCylindererFaces.Add(fi1);
                                    }
                                }
                            }



                            groupedCylindricalFacesAndOtherInner.Add(fiGroupedCylindererFaces);
                        }
                    }
                }
            }
            catch
            {

            }
            return groupedCylindricalFacesAndOtherInner;
        }
        #endregion

    }
}
