using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Insertion.Validators;
using BelveTra.Revit.InsertExtensions.Intersections.Validators;
using BelveTra.Revit.InsertExtensions.Model.Hosts;
using BelveTra.WorkshopDrawings.Model;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

namespace BelveTra.Revit.InsertExtensions
{
    /// <summary>
    /// One element as a host of smart details. The box lines come from the element's geometry
    /// points, measured along the location line, the facing and the height; hosts refine them in
    /// SetDimensionLines. GetObjectHost makes the host that fits an element.
    /// </summary>
    public abstract class ElementHost : ElementHostBase
    {
        protected Element _element;

        /// <summary>
        /// The facing orientation, read once when the host is built.
        /// </summary>
        protected XYZ _facingOrientation;

        protected ElementHost(Element element) : this(element, false, false) { }

        /// <summary>
        /// With doNotConstruct the caller builds the host itself (Construct), once its own data is
        /// set.
        /// </summary>
        protected ElementHost(Element element, bool doNotConstruct) : this(element, false, doNotConstruct) { }

        protected ElementHost(Element element, bool topByProject, bool doNotConstruct)
        {
            _element = element;
            TopByProject = topByProject;
            if (!doNotConstruct)
            {
                Construct(element);
            }
        }

        public Element Element => _element;

        public bool TopByProject { get; }

        /// <summary>
        /// False when the element has no geometry to measure; the box lines are then unset.
        /// </summary>
        public bool HasMeasures { get; private set; }

        public virtual BuiltInCategory Category => (BuiltInCategory)_element.Category.Id.IntegerValue;

        public virtual bool IsFacesInsideHost => false;

        /// <summary>
        /// A host that is a host object or a family instance can be cut by a void detail.
        /// </summary>
        public bool CanBeCut => _element is HostObject || _element is FamilyInstance;

        /// <summary>
        /// Faces whose points measure the host instead of the element's geometry.
        /// </summary>
        protected virtual List<Face> DimensionFaces => null;

        protected virtual Transform _transform => Transform.Identity;

        public override XYZ FacingToLeft => -_facingOrientation;

        public abstract XYZ GetFacingOrientation();

        public abstract Line GetLocationLine();

        public abstract XYZ GetLocationLineDirection();

        /// <summary>
        /// The location line as far as the element reaches (a part's is clipped to the part).
        /// </summary>
        public Line RealLengthLocationLine => GetLocationLine();

        public virtual bool IsFacingFlipped() => false;

        public virtual bool IsHandFlipped() => false;

        protected void Construct(Element element)
        {
            Initialize(element);
        }

        protected virtual void Initialize(Element element)
        {
            _element = element;
            _facingOrientation = GetFacingOrientation();
            SetDimensionLines();
        }

        protected virtual void SetDimensionLines()
        {
            SetDimensionLinesElementHostLevel();
        }

        /// <summary>
        /// The extents of the geometry points along length (location line), width (facing) and
        /// height (length × −facing), as lines through the box center.
        /// </summary>
        protected void SetDimensionLinesElementHostLevel()
        {
            var points = GetAllPointsInGeometry().ToList();
            HasMeasures = points.Count > 0;
            if (!HasMeasures) return;

            XYZ hand = GetLocationLineDirection().Normalize();
            XYZ facing = (_facingOrientation - hand * _facingOrientation.DotProduct(hand)).Normalize();
            XYZ height = hand.CrossProduct(-facing);
            XYZ origin = XYZ.Zero;

            _lengthCurve = GetDimensionLine(hand, points, origin);
            _widthCurve = GetDimensionLine(facing, points, origin);
            _heightCurve = GetDimensionLine(height, points, origin);
            Center = GetCenterPoint(_lengthCurve, _widthCurve, _heightCurve, origin);
            MoveDimensionLinesToPoint(Center);
        }

        /// <summary>
        /// The line of the intersection of the two planes (through the origin), spanning the points'
        /// extent along it.
        /// </summary>
        protected static Line GetDimensionLine(Plane first, Plane second, IEnumerable<XYZ> points)
        {
            return GetDimensionLine(first.Normal.CrossProduct(second.Normal).Normalize(), points, first.Origin);
        }

        private static Line GetDimensionLine(XYZ direction, IEnumerable<XYZ> points, XYZ origin)
        {
            var distances = points.Select(p => (p - origin).DotProduct(direction)).ToList();
            double min = distances.Min(), max = distances.Max();
            if (max - min < 1e-6) max = min + 1e-3;
            return Line.CreateBound(origin + direction * min, origin + direction * max);
        }

        protected static XYZ GetCenterPoint(Line length, Line width, Line height, XYZ origin)
        {
            return origin + (length.Evaluate(0.5, true) - origin) + (width.Evaluate(0.5, true) - origin) + (height.Evaluate(0.5, true) - origin);
        }

        protected void MoveDimensionLinesToPoint(XYZ point)
        {
            _lengthCurve = _lengthCurve.MoveLine(point - _lengthCurve.Evaluate(0.5, true));
            _widthCurve = _widthCurve.MoveLine(point - _widthCurve.Evaluate(0.5, true));
            _heightCurve = _heightCurve.MoveLine(point - _heightCurve.Evaluate(0.5, true));
        }

        protected virtual HashSet<XYZ> GetAllPointsInGeometry()
        {
            var points = DimensionFaces != null
                ? DimensionFaces.SelectMany(ElementGeometryBoundaryUtils.GetAllPointsInGeometry)
                : ElementGeometryBoundaryUtils.GetAllPointsInGeometry(_element);
            return new HashSet<XYZ>(points, _pointEqualityComparer);
        }

        protected double GetWidthParameterValue()
        {
            if (_element is Wall wall) return wall.Width;
            return _element.LookupParameter("Width")?.AsDouble() ?? 0;
        }

        protected double GetHeightParameterValue()
        {
            return _element.LookupParameter("Height")?.AsDouble() ?? 0;
        }

        public override List<FaceAndTransfom> AllFaces => _element.GetFacesAll(new Options { ComputeReferences = true }, false);

        public override FaceAndTransfom GetFarestFace(Line searchingLine, out XYZ intersectionPoint)
        {
            var intersections = IntersectionUtils.FindIntersectionsWithFaces(searchingLine, _element, null);
            intersectionPoint = GetFarestPoint(searchingLine.GetEndPoint(0), intersections.Select(x => x.Item1));
            var point = intersectionPoint;
            return point == null ? null : intersections.First(x => x.Item1.IsTwoPointsEqual(point)).Item2;
        }

        protected static XYZ GetFarestPoint(XYZ start, IEnumerable<XYZ> points)
        {
            return points.OrderByDescending(p => p.DistanceTo(start)).FirstOrDefault();
        }

        public override XYZ GetGravityPoint() => Center;

        public bool IsPointInsideHost(XYZ point)
        {
            const double tolerance = 1e-6;
            var v = point - Center;
            return GetDefiningLines().All(l => Math.Abs(v.DotProduct(l.Direction)) <= l.Length / 2 + tolerance);
        }

        public virtual Outline GetOutline() => _element.GetOutline();

        public virtual List<ElementId> GetHostId() => new List<ElementId> { _element.Id };

        public override List<Element> GetElementsInBoundingBox()
        {
            return new FilteredElementCollector(_element.Document).WherePasses(new BoundingBoxIntersectsFilter(GetOutline()))
                                                                  .WhereElementIsNotElementType()
                                                                  .Where(e => e.Id != _element.Id).ToList();
        }

        /// <summary>
        /// Ids of the elements of the category whose boxes come within the distance of the host.
        /// </summary>
        public IEnumerable<ElementId> GetAroundElements(BuiltInCategory category, double maximalDistance)
        {
            return new FilteredElementCollector(_element.Document).OfCategory(category).WhereElementIsNotElementType()
                                                                  .WherePasses(new BoundingBoxIntersectsFilter(GetOutline(), maximalDistance))
                                                                  .Where(e => e.Id != _element.Id).Select(e => e.Id).ToList();
        }

        /// <summary>
        /// Ids of the curve-driven elements of the category that touch the host.
        /// </summary>
        public IEnumerable<ElementId> GetAroundCurveElements(BuiltInCategory category)
        {
            return GetAroundElements(category, 0).Where(id => _element.Document.GetElement(id).Location is LocationCurve).ToList();
        }

        public override double GetOldSideOffset(Location insertDirection, double offset) => offset;

        public virtual IInsertionValidator GetInsertionValidator(SDRule rule) => new EmptyValidator();

        public virtual IEnumerable<Line> GetFaceSearchingLines(XYZ point, Location location, SDRule rule)
        {
            return GetFaceSearchingLines(point, GetFaceSearchingDirections(location, rule));
        }

        /// <summary>
        /// Planes through the center, normal to the sides the connection direction looks to.
        /// </summary>
        public virtual List<Plane> GetElementPlane(ConnectionDirection connectionDirection)
        {
            return GetElementPlane(connectionDirection, Center);
        }

        protected List<Plane> GetElementPlane(ConnectionDirection connectionDirection, XYZ center)
        {
            return new[] { GetFaceSearchingDirection(connectionDirection) }.Where(d => d != null)
                                                                          .Select(d => Plane.CreateByNormalAndOrigin(d, center)).ToList();
        }

        public SixBoundingPlanes GetBoundingPlanes()
        {
            Plane Side(XYZ d) => GetSidePlane(Line.CreateBound(Center, Center + d));
            return new SixBoundingPlanes(Side(_heightCurve.Direction), Side(-_heightCurve.Direction), Side(FacingToLeft), Side(-FacingToLeft),
                                         Side(-_lengthCurve.Direction), Side(_lengthCurve.Direction));
        }

        /// <summary>
        /// The line moved onto the host's box side in the direction.
        /// </summary>
        public Line GetSideLine(XYZ direction, Line line)
        {
            var plane = GetSidePlane(Line.CreateBound(Center, Center + direction));
            var move = plane.Normal * plane.Normal.DotProduct(plane.Origin - line.Evaluate(0.5, true));
            return line.MoveLine(move);
        }

        /// <summary>
        /// The host face facing the direction that the line's middle lies on, or null.
        /// </summary>
        public FaceAndTransfom GetFaceOnLine(Line edge, XYZ direction)
        {
            var middle = edge.Evaluate(0.5, true);
            return AllFaces.FirstOrDefault(f => f.GetNormal().IsAlmostEqualTo(direction) && f.Face.Project(middle)?.Distance < 1e-6);
        }

        public XYZ GetReferenceDirection(XYZ faceSearchingDirection, Location location, IPlaceOnHostSideValidator placeOnHostSideValidator, bool topByProject)
        {
            return GetReferenceDirection(faceSearchingDirection, _lengthCurve, _heightCurve, location, placeOnHostSideValidator, topByProject);
        }

        protected virtual XYZ GetReferenceDirection(XYZ faceSearchingDirection, Line lengthCurve, Line heightCurve, Location location,
            IPlaceOnHostSideValidator placeOnHostSideValidator, bool topByProject)
        {
            return GetReferenceDirectionElementHostLevel(faceSearchingDirection, lengthCurve, heightCurve, location, placeOnHostSideValidator, topByProject);
        }

        /// <summary>
        /// A detail's x axis runs along the host's length on the sides, top and bottom, and along
        /// the height on the end faces; in the host's own coordinates (its transform's), unless
        /// top by project, as the framing host maps it back.
        /// </summary>
        protected XYZ GetReferenceDirectionElementHostLevel(XYZ faceSearchingDirection, Line lengthCurve, Line heightCurve, Location location,
            IPlaceOnHostSideValidator placeOnHostSideValidator, bool topByProject)
        {
            var direction = lengthCurve.Direction.IsVectorsEqualAnySide(faceSearchingDirection) ? heightCurve.Direction : lengthCurve.Direction;
            return topByProject ? direction : _transform.Inverse.OfVector(direction);
        }

        /// <summary>
        /// The host that fits the element, or null for an element that cannot host details.
        /// </summary>
        public static ElementHost GetObjectHost(Element element, bool topByProject = false)
        {
            switch (element)
            {
                case Wall wall: return new WallHost(wall);
                case WallFoundation wallFoundation: return new WallFoundationHost(wallFoundation);
                case Floor floor: return new FloorHost(floor);
                case RoofBase roof: return new RoofHost(roof);
                case MEPCurve mepCurve: return new MepHost(mepCurve);
                case FabricationPart fabricationPart: return new FabricationMepHost(fabricationPart);
                case Panel panel: return new CurtainPanelHost(panel);
                case Part part: return new PartHost(part);
                case FamilyInstance fi:
                    if (IsStrColumnHostSmartDetails(fi)) return new StrColumnHost(fi);
                    if (fi.IsElementOfCategory(BuiltInCategory.OST_StructuralFraming)) return new StructuralFramingHost(fi, topByProject);
                    if (fi.IsElementOfCategory(BuiltInCategory.OST_Windows)) return new WindowHost(fi);
                    if (fi.IsElementOfCategory(BuiltInCategory.OST_GenericModel) && fi.Location is LocationCurve) return new GenericModelHost(fi);
                    if (fi.Location is LocationPoint) return new PointBasedHost(fi);
                    return new FamilyInstanceHost(fi, topByProject);
            }
            return null;
        }

        /// <summary>
        /// Arcs and splines become straight chords between their ends: a half circle of radius 1
        /// becomes a line of length 2. CreateBound throws when the two ends coincide.
        /// </summary>
        public Line SelectAsLineOrCreate(Curve curve)
        {
            if (curve is Line line)
                return line;

            return Line.CreateBound(curve.GetEndPoint(0), curve.GetEndPoint(1));
        }

        public static bool IsStrColumnHostSmartDetails(Element element)
        {
            return element is FamilyInstance && element.IsElementOfCategory(BuiltInCategory.OST_StructuralColumns);
        }
    }
}
