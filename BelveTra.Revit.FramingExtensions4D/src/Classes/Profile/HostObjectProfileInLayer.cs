/*
 * Resolves one compound-structure layer of a framing host's wall, floor, ceiling or roof. From
 * that layer it derives the layer's center curve and width, a datum plane, and lazily cached
 * outline profiles with and without openings. Layer lookup starts in GetAllLayers, which caches
 * the parent host's layers per instance. The type-specific GetCurrentLayers overloads then keep
 * only the layers that IsLayersEqual matches against the needed layer, falling back to core
 * layers, and GetCurrentLayer takes the first hit. The profiles themselves come from
 * FrameHostProfileReader, optionally on the layer's plane. Each lazy value is computed on first
 * non-null access and kept for the life of the instance unless a setter replaces it, so later
 * changes to the host aren't picked up.
 */
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile
{
    public class HostObjectProfileInLayer : IHostObjectProfile
    {
        public static bool OffsetProfileToGetDifferentOpenings = true;
        /// <summary>
        /// Shared by all instances and read only when GetAllLayers first fills its cache; when
        /// true, each cached layer center curve is shifted by half the layer width along the frame
        /// normal.
        /// </summary>
        public static bool IS_TOP_JUSTIFICATION = false;

        private FramingHost _host;
        protected CurveArray _profile;
        protected CurveArray _profileWithOpenings;
        private CompoundStructureLayerInfo _neededLayer;
        private FrameDatumPlane _profilePlane;

        private Curve _profileCurve;
        /// <summary>
        /// Layers of the parent host, filled once by GetAllLayers and reused by every
        /// GetCurrentLayers call that takes the cached path.
        /// </summary>
        private List<CompoundStructureLayerInfo> _allLayers;

        private FrameVectors _frameVectors;
        private bool _useCurrentLayerAsProfileface;
        private readonly OffsetInfo _offsetInfo;


        public FramingHost Host
        {
            get { return _host; }
            set { _host = value; }
        }

        public CompoundStructureLayerInfo NeededLayer
        {
            get { return _neededLayer; }
            set { _neededLayer = value; }
        }


        public Curve ProfileCurve
        {
            get
            {
                if (_profileCurve == null)
                {
                    // Built from the resolved layer's center curve; a null result (no layer or a
                    // failure) isn't cached, so the next read tries again.
                    _profileCurve = GetCurrentLayerCurve();
                }
                return _profileCurve;
            }
        }

        public FrameVectors FrameVectors
        {
            get
            {
                return _frameVectors;
            }

            private set
            {
                _frameVectors = value;
            }
        }

        /// <summary>
        /// While true, the GetCurrentLayers overloads return the element's core layers when no
        /// layer matches the needed layer.
        /// </summary>
        private bool _takeDefaultCoreIfNotFound = true;

        //constructor

        public HostObjectProfileInLayer(FramingHost host, CompoundStructureLayerInfo csl, bool useCurrentLayerAsProfileface = false, OffsetInfo offsetInfo = null)
        {
            _useCurrentLayerAsProfileface = useCurrentLayerAsProfileface;
            _offsetInfo = offsetInfo;
            _host = host;
            _neededLayer = csl;

            if (host != null)
            {
                // Frame vectors are copied from the host once here; with a null host they stay
                // null, since the setter is private.
                _frameVectors = host.Fv;
            }
        }

        // public Method

        #region MainProfile
        public CurveArray Profile
        {
            get
            {
                if (_profile == null)
                {
                    // With the flag set, the reader gets this layer's plane, which builds
                    // ProfilePlane on first use; otherwise it is called with no plane.
                    if (_useCurrentLayerAsProfileface)
                    {
                        _profile = FrameHostProfileReader.CalculateProfile(_host, ProfilePlane.FramePlane);
                    }
                    else
                    {
                        _profile = FrameHostProfileReader.CalculateProfile(_host, null);
                    }

                    _profile = MoveOnLayer(_profile);

                    // Every curve is cloned into a new array, so the cached profile holds its own
                    // curve instances rather than the ones the reader returned.
                    CurveArray returnArray = new CurveArray();
                    foreach (Curve c in _profile)
                    {
                        returnArray.Append(c.Clone());
                    }

                    _profile = returnArray;
                }

                return _profile;
            }

            set
            {
                _profile = value;
            }
        }

        public CurveArray MoveOnLayer(CurveArray profile)
        {
            return profile;
        }
        #endregion

        #region OpeningProfile
        public CurveArray ProfileWithOpenings
        {
            get
            {
                if (_profileWithOpenings == null)
                {
                    if (_useCurrentLayerAsProfileface)
                    {
                        _profileWithOpenings = FrameHostProfileReader.CalculateProfileWithOpenings(_host, ProfilePlane.FramePlane);
                    }
                    else
                    {
                        _profileWithOpenings = FrameHostProfileReader.CalculateProfileWithOpenings(_host, null);
                    }

                    // With offset info, the profile is reworked by
                    // ApplyOffsetToProfileToGetDifferentOpenings. That class gets a callback that
                    // recomputes the opening profile with no plane, whatever the layer-face flag
                    // is. Unlike Profile, these curves aren't cloned.
                    if (_offsetInfo != null)
                    {
                        var clas = new ApplyOffsetToProfileToGetDifferentOpenings(() => FrameHostProfileReader.CalculateProfileWithOpenings(_host, null), _offsetInfo);

                        _profileWithOpenings = clas.CalculateOffsetedReintroduceCurvesToUnoffset(_profileWithOpenings, Host);
                    }

                    _profileWithOpenings = MoveOnLayer(_profileWithOpenings);
                }

                return _profileWithOpenings;
            }

            set
            {
                _profileWithOpenings = value;
            }
        }
        #endregion
        #region ProfilePlane
        public FrameDatumPlane ProfilePlane
        {
            get
            {
                if (_profilePlane == null)
                {
                    _profilePlane = GetProfilePlane();
                }

                return _profilePlane;
            }
            set { _profilePlane = value; }
        }

        /// <summary>
        /// Builds the datum plane for the resolved layer. A wall with an arc location curve gets
        /// FrameDatumPlane's arc plane. Every other case gets a plane with the datum plane's normal
        /// through the start of the layer's center curve. Exceptions are swallowed, so the result
        /// is whatever fdp held at that point: null if the failure came before fdp was created.
        /// </summary>
        private FrameDatumPlane GetProfilePlane()
        {
            FrameDatumPlane fdp = null;

            try
            {


                bool isArc = false;
                // Only walls are checked for a curved location; floors, ceilings and roofs take
                // the planar branch.
                if (_host.ParentHost is Wall)
                {
                    var curve = _host.DirectFrameHost.GetLocationCurveCurve();
                    isArc = curve is Arc;
                }

                if (isArc)
                {
                    if (_profilePlane == null)
                    {
                        _profilePlane = new FrameDatumPlane(_host, null);
                    }

                    // The arc passed on is the layer's center curve, not the wall location curve;
                    // a non-arc center curve becomes null through the as cast.
                    Arc a = this.GetCurrentLayerCurve() as Arc;
                    fdp = FrameDatumPlane.GetArcFrameDatumPlane(a, _host);
                }
                else
                {
                    fdp = new FrameDatumPlane(_host, null);
                    _profilePlane = fdp;
                    // The plane passes through the start point of the layer's center curve, so it
                    // lies on the chosen layer.
                    fdp.FramePlane = PlaneUtils.NewPlane(fdp.Normal, CurveUtils.GetEndPoint(this.GetCurrentLayerCurve(), 0));
                }
            }
            catch { }

            return fdp;
        }


        #endregion

        /// <summary>
        /// Uses the width overload with merged-part joining on and discards the width.
        /// </summary>
        public virtual Curve GetCurrentLayerCurve()
        {
            double width = 0.0;
            return GetCurrentLayerCurve(out width);
        }

        /// <summary>
        /// Resolves the same needed layer on another host object, reading that object's own layers
        /// and falling back to its core layers. It returns the first layer's center curve and
        /// width. Other element types, a null first entry or any failure give null with width 0.
        /// </summary>
        public Curve GetCurrentLayerCurve(HostObject otherHostObject, out double width)
        {
            width = 0;
            try
            {
                // Passed as the useCache argument, so each branch reads that host object's own
                // layers.
                bool tIsStructureCore = false;
                List<CompoundStructureLayerInfo> lstCsl = new List<CompoundStructureLayerInfo>();

                if (otherHostObject is Wall)
                {
                    lstCsl = GetCurrentLayers((Wall)otherHostObject, tIsStructureCore);
                }
                else if (otherHostObject is CeilingAndFloor)
                {
                    lstCsl = GetCurrentLayers((CeilingAndFloor)otherHostObject, tIsStructureCore);
                }
                else if (otherHostObject is RoofBase)
                {
                    lstCsl = GetCurrentLayers((RoofBase)otherHostObject, tIsStructureCore);
                }

                if (lstCsl != null && lstCsl.Count > 0)
                {
                    if (lstCsl[0] != null)
                    {
                        width = lstCsl[0].Layer.Width;
                        return lstCsl[0].CenterCurve;
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// When the host is a part and the layer curve is a line, the same layer's line from each
        /// merged parent host (except the main one) is joined onto it along the frame normal. The
        /// returned width stays this host's layer width only.
        /// </summary>
        public Curve GetCurrentLayerCurve(out double width, bool tJoinMightBeMergedParts = true)
        {
            width = 0;
            bool isCoreStructure = false;
            Curve curve = GetCurrentLayerCurve(out width, out isCoreStructure);

            if (
                tJoinMightBeMergedParts
                && Host.IsPart()
                && curve is Line line)
            {
                foreach (var item in Host.GetMergedParentHostsWithoutMain())
                {
                    // Each merged parent gets a fresh profile object with its own layer cache. It
                    // matches this host's resolved layer, which may be the core fallback rather
                    // than the needed layer, and the join flag is passed on to it.
                    Curve nextToAdd = new HostObjectProfileInLayer(new FramingHost(item), GetCurrentLayer())
                    .GetCurrentLayerCurve(out double width2, tJoinMightBeMergedParts);

                    // Non-line results are skipped, including null when that host has no matching
                    // layer.
                    if (nextToAdd is Line nextToAddLine)
                    {
                        line = LineUtils.JoinLines(line, nextToAddLine, this.FrameVectors.Normal);
                    }
                }

                return line;
            }

            return curve;
        }

        /// <summary>
        /// Takes the first resolved layer; isCoreStructure is true when its function is Structure.
        /// No layer or any failure yields null with width 0.
        /// </summary>
        private Curve GetCurrentLayerCurve(out double width, out bool isCoreStructure)
        {
            isCoreStructure = false;
            width = 0;
            try
            {
                CompoundStructureLayerInfo csl = GetCurrentLayer();

                if (csl != null)
                {
                    width = csl.Layer.Width;
                    isCoreStructure = csl.Layer.Function == MaterialFunctionAssignment.Structure;
                    return csl.CenterCurve;
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Width of the first resolved layer, 0 when none. The full curve lookup still runs,
        /// including joining merged parts.
        /// </summary>
        public double GetCurrentLayerWidth()
        {
            double width = 0;
            GetCurrentLayerCurve(out width);
            return width;
        }

        public CompoundStructureLayerInfo GetCurrentLayer()
        {
            try
            {
                // The first entry wins when several layers match, for example two layers of the
                // same material on the same side of the core.
                List<CompoundStructureLayerInfo> lstCsl = GetCurrentLayers();
                if (lstCsl != null && lstCsl.Count > 0)
                {
                    return lstCsl[0];
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Dispatches on the parent host type with the cache on. Any other host type, or an
        /// exception, yields an empty list without the core fallback.
        /// </summary>
        public List<CompoundStructureLayerInfo> GetCurrentLayers()
        {
            List<CompoundStructureLayerInfo> layers = new List<CompoundStructureLayerInfo>();

            try
            {
                if (Host.ParentHost is Wall)
                {
                    return GetCurrentLayers((Wall)Host.ParentHost);
                }
                else if (Host.ParentHost is CeilingAndFloor)
                {
                    return GetCurrentLayers((CeilingAndFloor)Host.ParentHost);
                }
                else if (Host.ParentHost is RoofBase)
                {
                    return GetCurrentLayers((RoofBase)Host.ParentHost);
                }
            }
            catch { }

            return layers;
        }

        /// <summary>
        /// With useCache true, the list comes from GetAllLayers, which reads this profile's parent
        /// host rather than the wall argument; the wall is then used only for the core fallback.
        /// With useCache false, the wall's own layers are read fresh.
        /// </summary>
        public List<CompoundStructureLayerInfo> GetCurrentLayers(Wall wall, bool useCache = true)
        {
            List<CompoundStructureLayerInfo> layers = new List<CompoundStructureLayerInfo>();
            try
            {
                List<CompoundStructureLayerInfo> cslAll = new List<CompoundStructureLayerInfo>();

                if (!useCache)
                {
                    cslAll = HostObjectProfileUtilities.GetAllLayersOfElement(wall);
                }
                else
                {
                    cslAll = GetAllLayers(useCache);
                }

                if (cslAll != null && cslAll.Count > 0)
                {
                    // All matches are kept, in the order of the full layer list.
                    layers = cslAll.FindAll(x => IsLayersEqual(x, _neededLayer)).ToList();
                }
            }
            catch { }

            // Also reached when the lookup threw or the needed layer is null, because
            // IsLayersEqual rejects nulls.
            if (layers.Count == 0 && _takeDefaultCoreIfNotFound)
            {
                layers = HostObjectProfileUtilities.GetCoreLayers(wall);
            }

            return layers;
        }

        /// <summary>
        /// Same rules as the wall overload, applied to a floor or ceiling.
        /// </summary>
        public List<CompoundStructureLayerInfo> GetCurrentLayers(CeilingAndFloor floor, bool useCache = true)
        {
            List<CompoundStructureLayerInfo> layers = new List<CompoundStructureLayerInfo>();

            try
            {
                List<CompoundStructureLayerInfo> cslAll = useCache ? GetAllLayers(useCache) : HostObjectProfileUtilities.GetAllLayersOfElement(floor);

                if (cslAll != null && cslAll.Count > 0)
                {
                    layers = cslAll.FindAll(x => IsLayersEqual(x, _neededLayer)).ToList();
                }
            }
            catch { }

            if (layers.Count == 0 && _takeDefaultCoreIfNotFound)
            {
                layers = HostObjectProfileUtilities.GetCoreLayers(floor);
            }

            return layers;
        }

        /// <summary>
        /// Same rules as the wall overload, applied to a roof.
        /// </summary>
        public List<CompoundStructureLayerInfo> GetCurrentLayers(RoofBase roof, bool useCache = true)
        {
            List<CompoundStructureLayerInfo> layers = new List<CompoundStructureLayerInfo>();

            try
            {
                List<CompoundStructureLayerInfo> cslAll = useCache ? GetAllLayers(useCache) : HostObjectProfileUtilities.GetAllLayersOfElement(roof);

                if (cslAll != null && cslAll.Count > 0)
                {
                    layers = cslAll.FindAll(x => IsLayersEqual(x, _neededLayer)).ToList();
                }
            }
            catch { }

            if (layers.Count == 0 && _takeDefaultCoreIfNotFound)
            {
                layers = HostObjectProfileUtilities.GetCoreLayers(roof);
            }

            return layers;
        }

        /// <summary>
        /// Fills the cache from the parent host on the first call and returns that same list
        /// instance afterwards, so callers share it. The top-justification shift reassigns each
        /// cached layer's CenterCurve.
        /// </summary>
        public List<CompoundStructureLayerInfo> GetAllLayers(bool useCache = true)
        {
            if (_allLayers == null)
            {
                _allLayers = HostObjectProfileUtilities.GetAllLayersOfElement(Host.ParentHost).ToList();

                if (IS_TOP_JUSTIFICATION)
                {
                    foreach (var item in _allLayers)
                    {
                        if (item.CenterCurve != null)
                        {
                            // Example: a layer 0.5 ft wide has its center curve moved 0.25 ft
                            // along the frame normal, onto that layer's face on the normal side.
                            item.CenterCurve = item.CenterCurve.CreateTransformed(Transform.CreateTranslation(_frameVectors.Normal * item.Layer.Width / 2));
                        }
                    }
                }
            }

            return _allLayers;
        }

        /// <summary>
        /// Minimum Z over both endpoints of every profile curve; an arc dipping below its ends
        /// isn't reflected. An empty profile returns Double.MaxValue, and a failure returns the
        /// minimum found so far.
        /// </summary>
        public double GetLowestProfileZ()
        {
            double z = 0;

            try
            {
                z = Double.MaxValue;

                foreach (Curve c in this.Profile)
                {
                    XYZ ep0 = CurveUtils.GetEndPoint(c, 0);
                    XYZ ep1 = CurveUtils.GetEndPoint(c, 1);

                    if (ep0.Z < z)
                    {
                        z = ep0.Z;
                    }

                    if (ep1.Z < z)
                    {
                        z = ep1.Z;
                    }
                }
            }
            catch { }

            return z;
        }

        /// <summary>
        /// Mirror of GetLowestProfileZ: maximum endpoint Z, Double.MinValue for an empty profile or
        /// a failure before any curve was read.
        /// </summary>
        public double GetHighestProfileZ()
        {
            double z = 0;

            try
            {
                z = Double.MinValue;

                foreach (Curve c in this.Profile)
                {
                    XYZ ep0 = CurveUtils.GetEndPoint(c, 0);
                    XYZ ep1 = CurveUtils.GetEndPoint(c, 1);

                    if (ep0.Z > z)
                    {
                        z = ep0.Z;
                    }

                    if (ep1.Z > z)
                    {
                        z = ep1.Z;
                    }
                }
            }
            catch { }

            return z;
        }

        /// <summary>
        /// Two layers match when they sit on the same side of the core, equally inside or outside
        /// the core boundary. They must also share a material id or resolve to the same non-blank
        /// material name in the host's document. Example: two exterior layers with different
        /// material ids but identical names match, while two with blank names don't. A null layer
        /// or any exception gives false.
        /// </summary>
        public bool IsLayersEqual(CompoundStructureLayerInfo a, CompoundStructureLayerInfo b)
        {
            try
            {
                if (a != null && b != null)
                {
                    if (a.Layer.MaterialId == b.Layer.MaterialId &&
                        a.IsExteriorFromCore == b.IsExteriorFromCore &&
                        a.IsInCoreBoundary == b.IsInCoreBoundary
                        )
                    {
                        return true;
                    }
                    else
                    {
                        if (a.IsExteriorFromCore == b.IsExteriorFromCore &&
                           a.IsInCoreBoundary == b.IsInCoreBoundary
                           )
                        {
                            string strA = a.GetMaterialName(Host.Document);
                            string strB = b.GetMaterialName(Host.Document);

                            if (!String.IsNullOrWhiteSpace(strA) && !String.IsNullOrWhiteSpace(strB))
                            {
                                if (strA == strB)
                                {
                                    return true;
                                }
                            }
                        }

                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Checks the layers GetCurrentLayers returns for this wall (needed-layer matches, or else
        /// core layers) and passes only when exactly one has the Structure function. Otherwise the
        /// message says there was none, more than one, or no layers at all. An exception returns
        /// false with an empty message.
        /// </summary>
        public bool ValidateCoreLayers(Wall wall, out string message)
        {
            message = "";
            try
            {
                List<CompoundStructureLayerInfo> cslAll = this.GetCurrentLayers(wall);

                if (cslAll != null && cslAll.Count > 0)
                {
                    List<CompoundStructureLayerInfo> cslCore = cslAll.FindAll(x =>
                    x.Layer.Function == MaterialFunctionAssignment.Structure);

                    if (cslCore != null && cslCore.Count > 0)
                    {
                        if (cslCore.Count == 1)
                        {
                            return true;
                        }
                        else
                        {
                            message = "Found more than " + 1 + "  structure layer in core boundary of wall.";
                        }
                    }
                    else
                    {
                        message = "No structure layer found in core boundary of wall.";
                    }
                }
                else
                {
                    message = "Wall has no core layers.";
                }
            }
            catch { }
            return false;
        }

        public bool ValidateSingleSides()
        {
            return true;
        }
    }
}
