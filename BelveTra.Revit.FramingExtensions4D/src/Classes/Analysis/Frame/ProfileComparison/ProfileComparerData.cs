/*
 * Holds the per-host inputs that ProfileComparer reads. The constructor computes the profile plane
 * and the profile curves with openings. The transform to zero, the uniqueness flags, the group
 * type id and the openings are computed on first read and then cached. Values read once therefore
 * do not follow later model changes unless they are reset through a setter. OpeningComparerData
 * pairs an opening element id with its edge loop. FrameHostComaringOptions carries the switch for
 * the uniqueness check.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.IdenticalHosts;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison
{
    public class ProfileComparerData
    {
        private FrameDatumPlane _profilePlane;
        public FrameDatumPlane ProfilePlane
        {
            get => _profilePlane;
            set => _profilePlane = value;
        }

        private List<Autodesk.Revit.DB.Curve> _profile;
        public List<Autodesk.Revit.DB.Curve> Profile
        {
            get => _profile;
            set => _profile = value;
        }

        /// <summary>
        /// Cached on first read. Null is the not-yet-computed marker, so if GetFinalTransform
        /// returns null after an exception, it is computed again on every read.
        /// </summary>
        private Autodesk.Revit.DB.Transform _transformToZero;
        public Autodesk.Revit.DB.Transform TransformToZero
        {
            get
            {
                if (_transformToZero == null)
                    _transformToZero = ProfileComparer.GetFinalTransform(this);
                return _transformToZero;
            }
            set => _transformToZero = value;
        }


        private List<Autodesk.Revit.DB.EdgeArray> _openingEdgeArrays;
        private CoreConnectionInfo _endConnectionInfo;

        private FramingHost _host;
        public FramingHost Host
        {
            get => _host;
            set => _host = value;
        }

        /// <summary>
        /// Computed once from Host through UniqueFrameFilter on first read. Null means not yet
        /// computed.
        /// </summary>
        private bool? _isUniqueFrame = null;

        public bool IsUniqueFrame
        {
            get
            {
                if (!_isUniqueFrame.HasValue ||
                    (_isUniqueFrame.HasValue && !_isUniqueFrame.HasValue))
                    _isUniqueFrame = UniqueFrameFilter.IsUniqueFrame(this.Host);
                return _isUniqueFrame.Value;
            }
        }

        /// <summary>
        /// This flag, unlike IsUniqueFrame, is computed from Host.ParentHost.
        /// </summary>
        private bool? _isUniqueFrameInGroup = null;

        public bool IsUniqueFrameInGroup
        {
            get
            {
                if (!_isUniqueFrameInGroup.HasValue ||
                    (_isUniqueFrameInGroup.HasValue && !_isUniqueFrameInGroup.HasValue))
                    _isUniqueFrameInGroup = UniqueFrameFilter.IsUniqueFrameInGroup(this.Host.ParentHost);
                return _isUniqueFrameInGroup.Value;
            }
        }

        public bool? IsSketchCounterClockwise = null;

        private Autodesk.Revit.DB.ElementId _groupTypeId = null;

        /// <summary>
        /// The profile plane and profile curves are computed here rather than lazily. A host that
        /// fails here fails at construction, not later during comparison.
        /// </summary>
        public ProfileComparerData(FramingHost frameHost)
        {
            _host = frameHost;
            this.ProfilePlane = new FrameDatumPlane(frameHost, frameHost.ParentHost.GetHostObjectPlane());
            this.Profile = FrameHostProfileReader.CalculateProfileWithOpenings(frameHost)
                             .ConvertCurveArrayToList();
        }

        /// <summary>
        /// Resolves to InvalidElementId when the parent host has no group or the group has no type.
        /// Null is left only as the not-yet-computed marker.
        /// </summary>
        public Autodesk.Revit.DB.ElementId GroupTypeId
        {
            get
            {
                if (_groupTypeId == null)
                {
                    var group = _host.ParentHost.GetGroup();
                    if (group != null && group.GroupType != null)
                    {
                        _groupTypeId = group.GroupType.Id;
                    }
                    else
                    {
                        _groupTypeId = Autodesk.Revit.DB.ElementId.InvalidElementId;
                    }
                }

                return _groupTypeId;
            }
        }

        private List<OpeningComparerData> _openingsData;

        /// <summary>
        /// Built on first read from ProfilePlane unless a caller has set it first. GetOpeningsData
        /// returns a list even after a failure, so a failed build is cached and not retried.
        /// </summary>
        public List<OpeningComparerData> OpeningsData
        {
            get
            {
                if (_openingsData == null)
                {
                    _openingsData = ProfileComparer.GetOpeningsData(this.ProfilePlane);
                }

                return _openingsData;
            }
            set => _openingsData = value;
        }

        /// <summary>
        /// Group membership is taken from the parent host or main element, the same element
        /// IsProfilesEqual uses for its identity check.
        /// </summary>
        public bool IsInGroup()
        {
            return this.Host.GetParentHostOrMainElement().GroupId != Autodesk.Revit.DB.ElementId.InvalidElementId;
        }
    }

    public class OpeningComparerData
    {
        private Autodesk.Revit.DB.ElementId _openingId = Autodesk.Revit.DB.ElementId.InvalidElementId;

        public Autodesk.Revit.DB.ElementId OpeningId
        {
            get { return _openingId; }
            set { _openingId = value; }
        }

        public Autodesk.Revit.DB.EdgeArray OpeningEdgeArray { get; set; }

        public OpeningComparerData(Autodesk.Revit.DB.ElementId openingId, Autodesk.Revit.DB.EdgeArray openingEdgeArray)
        {
            this.OpeningId = openingId;
            this.OpeningEdgeArray = openingEdgeArray;
        }

        /// <summary>
        /// Compares the edges of this single opening with those of another in the two normalized
        /// frames. Every curve here must match some curve there within 0.0001. Curve counts are not
        /// checked, and any exception returns false.
        /// </summary>
        public bool IsEqual(
            OpeningComparerData destOpeningData,
            Autodesk.Revit.DB.Transform finalTransformToProfile0,
            Autodesk.Revit.DB.Transform finalTransformToProfile1)
        {
            try
            {
                var openingProfilesProfile0 = this.OpeningEdgeArray.GetEdgesAsCurves();
                var openingProfilesProfile1 = destOpeningData.OpeningEdgeArray.GetEdgesAsCurves();
                return openingProfilesProfile0.All(
                    profile0Curve => openingProfilesProfile1.Any(
                        profile1Curve =>
                        profile0Curve.CreateTransformed(finalTransformToProfile0).IsCurvesEqual(profile1Curve.CreateTransformed(finalTransformToProfile1), 0.0001)));
            }
            catch { }
            return false;
        }
    }

    /// <summary>
    /// A new instance leaves CheckIsUniqueParameter false. GetFindIdenticalOptions turns it on, so
    /// IsProfilesEqual also compares IsUniqueFrame.
    /// </summary>
    public class FrameHostComaringOptions
    {
        public bool CheckIsUniqueParameter { get; set; }

        public static FrameHostComaringOptions GetFindIdenticalOptions()
        {
            return new FrameHostComaringOptions()
            {
                CheckIsUniqueParameter = true
            };
        }
    }
}
