using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Frame;
using SerializableXYZ = BelveTra.Revit.Extentions.Serialization.XYZ;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// What the frame keeps of one opening: its UID, category, size, bottom-middle location point,
    /// offsets and the profile of the hole it cuts in the layer. The sides of the opening are read
    /// from that profile (a side made of one line keeps its slope); without a profile they are
    /// built from the location point, width and height.
    /// </summary>
    public class FrameOpeningInfo
    {
        private const double Tolerance = 0.001;

        public string OpeningUID { get; set; } = "";

        public BuiltInCategory CategoryOfOpening { get; set; } = BuiltInCategory.INVALID;

        public SerializableXYZ LocationPoint { get; set; }

        public SerializableXYZ TopPoint { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public bool IsTopValid { get; set; } = true;

        public bool IsBottomValid { get; set; } = true;

        public bool IsOpeningFromProfile { get; set; }

        public bool IsShaftLikeOpening { get; set; }

        public bool IsFamilyInstanceOpening { get; set; }

        /// <summary>
        /// Sides that lie on the edge of the host layer or outside it (the opening is cut out of
        /// the layer's side there).
        /// </summary>
        public bool IsLeftSideCutOut { get; set; }

        public bool IsRightSideCutOut { get; set; }

        public bool IsTopSideCutOut { get; set; }

        public bool IsBottomSideCutOut { get; set; }

        public OffsetInfo OffsetInfo { get; set; } = new OffsetInfo();

        public OpeningExtensionInfo ExtensionInfo { get; set; } = new OpeningExtensionInfo();

        public SkylightInfo SkylightOpeningInfo { get; set; } = new SkylightInfo();

        public OutlineInfo ExtendeOutline { get; set; }

        [XmlIgnore]
        public ProfileCurveModel ProfileOfOpening { get; set; }

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public FrameOpeningInfo() { }

        public FrameOpeningInfo(Element opening, FrameDatumPlane plane, OffsetInfo offsetInfo, FramingHost host)
            : this(opening, plane, offsetInfo, null, null, host)
        {
        }

        public FrameOpeningInfo(Element opening, FrameDatumPlane plane, OffsetInfo offsetInfo, ProfileCurveModel profileOfOpening, TotalFrame frame, FramingHost host)
        {
            InitFromElement(opening, plane, offsetInfo, profileOfOpening, frame, host);
        }

        public FrameOpeningInfo(Autodesk.Revit.DB.Opening opening, OffsetInfo offsetInfo, HostObjectProfileInLayer wallsProfile, ProfileCurveModel profileOfOpening, TotalFrame frame, FramingHost host)
        {
            InitFromElement(opening, wallsProfile.ProfilePlane, offsetInfo, profileOfOpening, frame, host);
            SkylightOpeningInfo.CurrentLayerWidth = wallsProfile.GetCurrentLayerWidth();
            SetCutOutSides(wallsProfile);
        }

        public FrameOpeningInfo(ExtendedOutline openingOutline, OffsetInfo offsetInfo, HostObjectProfileInLayer wallsProfile, ProfileCurveModel profileOfOpening, double frameHostSlope, TotalFrame frame, FramingHost host)
        {
            var fv = (FrameVectorBase)host?.Fv ?? wallsProfile.ProfilePlane;
            OpeningUID = openingOutline.GenerateProfileUid();
            CategoryOfOpening = BuiltInCategory.OST_GenericModel;
            IsOpeningFromProfile = true;
            OffsetInfo = offsetInfo ?? new OffsetInfo();
            ProfileOfOpening = profileOfOpening;
            ExtendeOutline = new OutlineInfo(openingOutline, OpeningUID);

            double width = 0, height = 0;
            openingOutline.GetWidthAndHeight(ref width, ref height, fv.BottomToTop, fv.LeftToRight);
            Width = width;
            Height = height;
            LocationPoint = new SerializableXYZ(wallsProfile.ProfilePlane.PointProjectionOnPlane(openingOutline.GetLocationPoint(fv.BottomToTop, fv.LeftToRight)));
            if (ProfileOfOpening != null)
            {
                SetSizeFromProfile(fv);
            }

            SkylightOpeningInfo = new SkylightInfo { FrameHostSlope = frameHostSlope, CurrentLayerWidth = wallsProfile.GetCurrentLayerWidth() };
            SetTopPoint(fv.BottomToTop);
            SetCutOutSides(wallsProfile);
        }

        private void InitFromElement(Element opening, FrameDatumPlane plane, OffsetInfo offsetInfo, ProfileCurveModel profileOfOpening, TotalFrame frame, FramingHost host)
        {
            OpeningUID = opening.UniqueId;
            CategoryOfOpening = opening.Category != null ? (BuiltInCategory)opening.Category.Id.IntegerValue : BuiltInCategory.INVALID;
            IsFamilyInstanceOpening = opening is FamilyInstance;
            OffsetInfo = offsetInfo ?? new OffsetInfo();
            ProfileOfOpening = profileOfOpening;

            FrameOpeningUtils.GetWidthAndHeight(opening, host, out double width, out double height);
            Width = width;
            Height = height;

            XYZ location = (opening.Location as LocationPoint)?.Point;
            if (location == null)
            {
                var box = opening.get_BoundingBox(null);
                if (box != null)
                {
                    location = (box.Min + box.Max) / 2 - plane.BottomToTop * (height / 2);
                }
            }
            if (location != null)
            {
                LocationPoint = new SerializableXYZ(plane.PointProjectionOnPlane(location));
            }
            if (ProfileOfOpening != null)
            {
                SetSizeFromProfile(plane);
            }

            SkylightOpeningInfo = new SkylightInfo
            {
                FrameHostSlope = frame?.CommonWallFrameInfo?.FrameHostSlope ?? 0,
                CurrentLayerWidth = frame?.GetCurrentLayerWidth() ?? 0
            };
            SetTopPoint(plane.BottomToTop);
        }

        /// <summary>
        /// Width, height and the bottom-middle location point taken from the profile's extents.
        /// </summary>
        private void SetSizeFromProfile(FrameVectorBase fv)
        {
            GetExtents(fv, out double left, out double right, out double bottom, out double top);
            Width = right - left;
            Height = top - bottom;
            LocationPoint = new SerializableXYZ(PointAt(fv, (left + right) / 2, bottom));
        }

        /// <summary>
        /// Marks each side whose middle point is not inside the host layer's profile.
        /// </summary>
        private void SetCutOutSides(HostObjectProfileInLayer wallsProfile)
        {
            try
            {
                var fv = wallsProfile.ProfilePlane;
                var loop = wallsProfile.Profile.Cast<Curve>().Select(x => fv.PushCurveOnPlane(x)).Where(x => x != null).ToList();
                bool IsCutOut(Line side) => side != null && IsOutsideOrOnLoop(fv.PointProjectionOnPlane(side.Evaluate(0.5, true)), loop);

                IsLeftSideCutOut = IsCutOut(GetLeftLine(fv));
                IsRightSideCutOut = IsCutOut(GetRightLine(fv));
                IsTopSideCutOut = IsCutOut(GetTopLine(fv));
                IsBottomSideCutOut = IsCutOut(GetBottomLine(fv));
            }
            catch { }
        }

        private static bool IsOutsideOrOnLoop(XYZ point, List<Curve> loop)
        {
            return loop.Any(x => x.Distance(point) < Tolerance) || !CurveArrayUtils.IsPointInsideLoop(point, loop);
        }

        public bool IsDoor => CategoryOfOpening == BuiltInCategory.OST_Doors;

        public Element GetOpening(Document doc)
        {
            return IsOpeningFromProfile || doc == null || string.IsNullOrEmpty(OpeningUID) ? null : doc.GetElement(OpeningUID);
        }

        public void SetTopPoint(XYZ bottomToTop)
        {
            if (LocationPoint != null)
            {
                TopPoint = new SerializableXYZ(LocationPoint.GetXYZ() + bottomToTop * Height);
            }
        }

        #region sides

        /// <summary>
        /// Extents of the opening along the frame's left-to-right and bottom-to-top directions.
        /// </summary>
        private void GetExtents(FrameVectorBase fv, out double left, out double right, out double bottom, out double top)
        {
            var points = ProfileOfOpening?.AllCurves?.SelectMany(x => new[] { x.GetEndPoint(0), x.GetEndPoint(1) }).ToList();
            if (points != null && points.Count > 0)
            {
                left = points.Min(x => x.DotProduct(fv.LeftToRight));
                right = points.Max(x => x.DotProduct(fv.LeftToRight));
                bottom = points.Min(x => x.DotProduct(fv.BottomToTop));
                top = points.Max(x => x.DotProduct(fv.BottomToTop));
                return;
            }
            GetExtentsFromWidthHeight(fv, out left, out right, out bottom, out top);
        }

        private void GetExtentsFromWidthHeight(FrameVectorBase fv, out double left, out double right, out double bottom, out double top)
        {
            var location = LocationPoint?.GetXYZ() ?? XYZ.Zero;
            left = location.DotProduct(fv.LeftToRight) - Width / 2;
            right = left + Width;
            bottom = location.DotProduct(fv.BottomToTop);
            top = bottom + Height;
        }

        /// <summary>
        /// The point at the given left-to-right and bottom-to-top coordinates, in the plane of the
        /// opening's location point.
        /// </summary>
        private XYZ PointAt(FrameVectorBase fv, double alongLeftToRight, double alongBottomToTop)
        {
            var origin = LocationPoint?.GetXYZ() ?? ProfileOfOpening?.AllCurves?.FirstOrDefault()?.GetEndPoint(0) ?? XYZ.Zero;
            return origin
                + fv.LeftToRight * (alongLeftToRight - origin.DotProduct(fv.LeftToRight))
                + fv.BottomToTop * (alongBottomToTop - origin.DotProduct(fv.BottomToTop));
        }

        /// <summary>
        /// The side's own line when the profile gives exactly one line there, turned to run along
        /// the given direction and put in the plane of the location point, as the box is; else the
        /// side of the extents box.
        /// </summary>
        private Line GetSide(FrameVectorBase fv, List<Curve> sideCurves, XYZ runDirection, XYZ boxStart, XYZ boxEnd)
        {
            if (sideCurves != null && sideCurves.Count == 1 && sideCurves[0] is Line line)
            {
                XYZ p0 = PointAt(fv, line.GetEndPoint(0).DotProduct(fv.LeftToRight), line.GetEndPoint(0).DotProduct(fv.BottomToTop));
                XYZ p1 = PointAt(fv, line.GetEndPoint(1).DotProduct(fv.LeftToRight), line.GetEndPoint(1).DotProduct(fv.BottomToTop));
                return (p1 - p0).DotProduct(runDirection) >= 0 ? LineUtils.NewLineBound(p0, p1) : LineUtils.NewLineBound(p1, p0);
            }
            return LineUtils.NewLineBound(boxStart, boxEnd);
        }

        /// <summary>
        /// Top side, from left to right.
        /// </summary>
        public Line GetTopLine(FrameVectorBase fv)
        {
            GetExtents(fv, out double left, out double right, out double bottom, out double top);
            return GetSide(fv, ProfileOfOpening?.TopCurves, fv.LeftToRight, PointAt(fv, left, top), PointAt(fv, right, top));
        }

        /// <summary>
        /// Bottom side, from left to right.
        /// </summary>
        public Line GetBottomLine(FrameVectorBase fv)
        {
            GetExtents(fv, out double left, out double right, out double bottom, out double top);
            return GetSide(fv, ProfileOfOpening?.BottomCurves, fv.LeftToRight, PointAt(fv, left, bottom), PointAt(fv, right, bottom));
        }

        /// <summary>
        /// Left side, from bottom to top.
        /// </summary>
        public Line GetLeftLine(FrameVectorBase fv)
        {
            GetExtents(fv, out double left, out double right, out double bottom, out double top);
            return GetSide(fv, ProfileOfOpening?.LeftSideCurves, fv.BottomToTop, PointAt(fv, left, bottom), PointAt(fv, left, top));
        }

        /// <summary>
        /// Right side, from bottom to top.
        /// </summary>
        public Line GetRightLine(FrameVectorBase fv)
        {
            GetExtents(fv, out double left, out double right, out double bottom, out double top);
            return GetSide(fv, ProfileOfOpening?.RightSideCurves, fv.BottomToTop, PointAt(fv, right, bottom), PointAt(fv, right, top));
        }

        /// <summary>
        /// Left side from the location point, width and height alone; null when the size is unknown.
        /// </summary>
        public Line GetLeftLineFromWitdthHeight(FrameVectorBase fv)
        {
            if (LocationPoint == null || Width.IsZero() || Height.IsZero()) return null;
            GetExtentsFromWidthHeight(fv, out double left, out double right, out double bottom, out double top);
            return LineUtils.NewLineBound(PointAt(fv, left, bottom), PointAt(fv, left, top));
        }

        public Line GetRightLineFromWidthHeight(FrameVectorBase fv)
        {
            if (LocationPoint == null || Width.IsZero() || Height.IsZero()) return null;
            GetExtentsFromWidthHeight(fv, out double left, out double right, out double bottom, out double top);
            return LineUtils.NewLineBound(PointAt(fv, right, bottom), PointAt(fv, right, top));
        }

        /// <summary>
        /// The point in the middle of the width, offsetRatio of the height above the bottom.
        /// </summary>
        public XYZ GetCenterPoint(FrameVectorBase fv, double offsetRatio = 0.5)
        {
            GetExtents(fv, out double left, out double right, out double bottom, out double top);
            return PointAt(fv, (left + right) / 2, bottom + (top - bottom) * offsetRatio);
        }

        #endregion

        #region sides with offsets

        private double GetTopOffset(FrameOpening fOpening, bool addRecalculatedOffsets)
        {
            return fOpening?.GetTopOffset(addRecalculatedOffsets) ?? OffsetInfo.TopOffset;
        }

        private double GetBottomOffset(FrameOpening fOpening, bool addRecalculatedOffsets)
        {
            return fOpening?.GetBottomOffset(addRecalculatedOffsets) ?? OffsetInfo.BottomOffset;
        }

        /// <summary>
        /// Left side moved outwards by the left offset (when asked), and lengthened at its ends by
        /// the bottom and top offsets (when asked).
        /// </summary>
        public Line GetLeftCurveWithOpeningOffset(FrameVectorBase fv, FrameOpening fOpening = null, bool includeSideOffset = true, bool includeTopBottomOffsets = false)
        {
            var line = GetLeftLine(fv);
            if (includeTopBottomOffsets)
            {
                line = line.LengthenLine(GetBottomOffset(fOpening, true), GetTopOffset(fOpening, true));
            }
            return includeSideOffset ? (Line)line.CreateTransformed(Transform.CreateTranslation(fv.LeftToRight.Negate() * OffsetInfo.LeftOffset)) : line;
        }

        public Line GetRightCurveWithOpeningOffset(FrameVectorBase fv, FrameOpening fOpening = null, bool includeSideOffset = true, bool includeTopBottomOffsets = false)
        {
            var line = GetRightLine(fv);
            if (includeTopBottomOffsets)
            {
                line = line.LengthenLine(GetBottomOffset(fOpening, true), GetTopOffset(fOpening, true));
            }
            return includeSideOffset ? (Line)line.CreateTransformed(Transform.CreateTranslation(fv.LeftToRight * OffsetInfo.RightOffset)) : line;
        }

        /// <summary>
        /// Top side lengthened by the left and the right offset (each when asked, as the joined
        /// openings take them only on their outer or trimmed sides) and moved up by the top offset
        /// (when asked).
        /// </summary>
        public Line GetTopCurveWithBothOpeningOffsets(FrameVectorBase fv, FrameOpening fOpening, bool includeLeftOffset = true, bool includeRightOffset = true, bool includeTopOffset = true)
        {
            var line = GetTopLine(fv).LengthenLine(includeLeftOffset ? OffsetInfo.LeftOffset : 0, includeRightOffset ? OffsetInfo.RightOffset : 0);
            return includeTopOffset ? (Line)line.CreateTransformed(Transform.CreateTranslation(fv.BottomToTop * GetTopOffset(fOpening, true))) : line;
        }

        public Line GetBottomCurveWithBothOpeningOffsets(FrameVectorBase fv, FrameOpening fOpening, bool includeLeftOffset = true, bool includeRightOffset = true, bool includeBottomOffset = true)
        {
            var line = GetBottomLine(fv).LengthenLine(includeLeftOffset ? OffsetInfo.LeftOffset : 0, includeRightOffset ? OffsetInfo.RightOffset : 0);
            return includeBottomOffset ? (Line)line.CreateTransformed(Transform.CreateTranslation(fv.BottomToTop.Negate() * GetBottomOffset(fOpening, true))) : line;
        }

        /// <summary>
        /// Bottom side moved down by the bottom offset.
        /// </summary>
        public Line GetBottomCurveWithOpeningOffset(FrameVectorBase fv, FrameOpening fOpening, bool addRecalculatedOffsets = true)
        {
            return (Line)GetBottomLine(fv).CreateTransformed(Transform.CreateTranslation(fv.BottomToTop.Negate() * GetBottomOffset(fOpening, addRecalculatedOffsets)));
        }

        /// <summary>
        /// The opening's outline grown by its offsets, as a four-sided profile.
        /// </summary>
        public ProfileCurveModel GetOffsetedProfileCurveModelOfOpening(FrameOpening fOpening, FrameVectorBase fv, bool includeSideOffsets, double topOffset, double bottomOffset, bool includeTopOffset = true, bool includeBottomOffset = true)
        {
            GetExtents(fv, out double left, out double right, out double bottom, out double top);
            if (includeSideOffsets)
            {
                left -= OffsetInfo.LeftOffset;
                right += OffsetInfo.RightOffset;
            }
            if (includeTopOffset) top += topOffset;
            if (includeBottomOffset) bottom -= bottomOffset;

            XYZ lb = PointAt(fv, left, bottom), rb = PointAt(fv, right, bottom), lt = PointAt(fv, left, top), rt = PointAt(fv, right, top);
            return new ProfileCurveModel(
                new List<Curve> { LineUtils.NewLineBound(lb, rb) },
                new List<Curve> { LineUtils.NewLineBound(lb, lt) },
                new List<Curve> { LineUtils.NewLineBound(rb, rt) },
                new List<Curve> { LineUtils.NewLineBound(lt, rt) });
        }

        /// <summary>
        /// A box around the opening: the given width (centred on the opening) grown by the side
        /// offsets, the opening's height (grown by the header and sill offsets when the real
        /// height is asked for), and the wall thickness across the facing direction.
        /// </summary>
        public OrientedXYZBox GetOpeningBox(FrameOpening fOpening, FrameVectorBase fv, Document doc, double width, double leftOffset, double rightOffset,
            XYZ direction, double wallThickness, XYZ boxFacingDirection, bool calculateRealBoxHeight, double hTopOffset, double hBottomOffset)
        {
            GetExtents(fv, out double left, out double right, out double bottom, out double top);
            double middle = (left + right) / 2;
            left = middle - width / 2 - leftOffset;
            right = middle + width / 2 + rightOffset;
            if (calculateRealBoxHeight)
            {
                top += hTopOffset;
                bottom -= hBottomOffset;
            }

            var p1 = PointAt(fv, left, bottom) - boxFacingDirection * (wallThickness / 2);
            var p2 = PointAt(fv, right, top) + boxFacingDirection * (wallThickness / 2);
            return new OrientedXYZBox(p1, p2, p1, p2, boxFacingDirection, direction, false);
        }

        #endregion

        #region checks

        public bool IsOpeningTopSideValid() => IsTopValid;

        public bool IsOpeningBottomSideValid() => IsBottomValid;

        /// <summary>
        /// A side is not valid when it is cut out of the layer; with includeTopBottomCutOuts a cut
        /// out top or bottom makes it invalid too.
        /// </summary>
        public bool IsOpeningLeftSideValid(bool includeTopBottomCutOuts = false) => !IsSideCutOutOpening(FrameSide.Left, includeTopBottomCutOuts);

        public bool IsOpeningRightSideValid(bool includeTopBottomCutOuts = false) => !IsSideCutOutOpening(FrameSide.Right, includeTopBottomCutOuts);

        public bool IsSideCutOutOpening(FrameSide side, bool includeTopBottomCutOuts)
        {
            bool sideCutOut = side == FrameSide.Right ? IsRightSideCutOut : IsLeftSideCutOut;
            return sideCutOut || includeTopBottomCutOuts && (IsTopSideCutOut || IsBottomSideCutOut);
        }

        /// <summary>
        /// A profile opening cut out of the layer at its left or right side; unless firstOrderOnly,
        /// one cut out at its top or bottom counts too.
        /// </summary>
        public bool HasProfileAndIsSideCutOutOpening(bool firstOrderOnly = false)
        {
            return IsOpeningFromProfile && (IsLeftSideCutOut || IsRightSideCutOut || !firstOrderOnly && (IsTopSideCutOut || IsBottomSideCutOut));
        }

        public bool HasProfileAndIsTopBottomSideCutOutOpening()
        {
            return IsOpeningFromProfile && (IsTopSideCutOut || IsBottomSideCutOut);
        }

        private static bool IsSloped(Line line, FrameVectorBase fv)
        {
            return line != null && !Math.Abs(line.Direction.DotProduct(fv.BottomToTop)).IsZero();
        }

        public bool OpeningTopIsSloped(FrameVectorBase fv) => IsSloped(GetTopLine(fv), fv);

        public bool IsOpeningTopOrBottomSloped(FrameVectorBase fv) => OpeningTopIsSloped(fv) || IsSloped(GetBottomLine(fv), fv);

        public bool IsHeaderSlopedAndSingleLine(FrameVectorBase fv) => ProfileOfOpening?.TopCurves?.Count == 1 && OpeningTopIsSloped(fv);

        public bool IsSillSlopedAndSingleLine(FrameVectorBase fv) => ProfileOfOpening?.BottomCurves?.Count == 1 && IsSloped(GetBottomLine(fv), fv);

        /// <summary>
        /// For a door or window whose cut profile is missing or narrower or wider than its width
        /// parameter, the width parameter gives the size of the opening.
        /// </summary>
        public bool WidthParameterDrivesOpeningSize(FrameVectorBase fv)
        {
            if (!IsFamilyInstanceOpening || Width.IsZero()) return false;
            if (ProfileOfOpening == null) return true;
            GetExtents(fv, out double left, out double right, out double _, out double _);
            return Math.Abs(right - left - Width) > Tolerance;
        }

        #endregion

        /// <summary>
        /// Host data that moves the header and sill of an opening in a sloped host.
        /// </summary>
        public class SkylightInfo
        {
            public double FrameHostSlope { get; set; }

            public double CurrentLayerWidth { get; set; }

            public double DistanceFromCurrentBottomToMeasureLayerTop { get; set; }
        }

        /// <summary>
        /// The stored outline of a profile opening: its corners, points and profile UID.
        /// </summary>
        public class OutlineInfo
        {
            public OutlineCorners OutLine { get; set; } = new OutlineCorners();

            public List<SerializableXYZ> PointsInOutline { get; set; } = new List<SerializableXYZ>();

            public string OpeningUid { get; set; } = "";

            /// <summary>
            /// Default constructor for Xml serializer
            /// </summary>
            public OutlineInfo() { }

            public OutlineInfo(ExtendedOutline outline, string openingUid)
            {
                OpeningUid = openingUid;
                if (outline.OutLine != null)
                {
                    OutLine = new OutlineCorners
                    {
                        StartPoint = new SerializableXYZ(outline.OutLine.MinimumPoint),
                        EndPoint = new SerializableXYZ(outline.OutLine.MaximumPoint)
                    };
                }
                PointsInOutline = outline.PointsInOutline.Select(x => new SerializableXYZ(x)).ToList();
            }
        }

        public class OutlineCorners
        {
            public SerializableXYZ StartPoint { get; set; }

            public SerializableXYZ EndPoint { get; set; }
        }
    }
}
