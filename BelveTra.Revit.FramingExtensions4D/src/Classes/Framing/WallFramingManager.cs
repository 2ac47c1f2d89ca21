/*
 * Frames one layer of a host element. It derives profile curve models for the layer, analyses
 * openings and builds top and bottom plate profile models, and FrameWall then runs the whole
 * sequence of plates, openings, T-joins, ridges, studs, noggings, miters, cuts, marks and
 * persistence. Most inputs are lazy properties whose backing fields act as caches: a null field is
 * rebuilt on the next read, so setting a property to null forces recomputation, and the openings
 * callback does this when the analysis changes the profile. The constructor must settle Frame and
 * create TmpFrame before Init, because Init and the profile models read TmpFrame and the top
 * center point. One FramingUpdater per manager is shared by every step, so splits and boxes stored
 * in it carry through FrameWall. The static helpers trim top and bottom plate segments to side
 * ends or triangle ends, set their slopes, and re-close profile curves after offsetting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ac.ProgressBar;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.Analyzers;
using static BelveTra.GeometryAnalyzer.Analyzers.ReintersectOnLayerByPlane;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.AnalyticalModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Features.ConnectStudToPlateSolidNotLocationLine;
using BelveTra.Revit.FramingExtensions4D.Classes.Features.Materials;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Allign;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.T;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameIntersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingManager;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingRules;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Service;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Parameters;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Extend;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges.DeleteRidge;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges.MiddleStudRidge;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile.CurtainWallModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Split;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.ConnectedSegmentsHelpers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing
{
    public partial class WallFramingManager : FramingManagerBase
    {
        /// <summary>
        /// Backing point for ProfileTopCenterPoint. Null means it has not been computed yet.
        /// GetProfileTopCenterPoint can itself return null, and in that case the field stays null
        /// and every later read of the property tries the computation again instead of caching the
        /// failure.
        /// </summary>
        private Autodesk.Revit.DB.XYZ _profileTopCenterPoint;

        /// <summary>
        /// Cached profile models. Each getter rebuilds its model only while the field is null, so
        /// assigning null through the property is the way to force a rebuild. The FrameHostOpenings
        /// callback and the ridge branch of FrameWall both do this.
        /// </summary>
        private BelveTra.Geometry.DataClasses.ProfileCurveModel _frameHostProfileCurveModel;
        private DataClasses.Profile.TopProfileModel _neededTopProfileModel;
        private DataClasses.Profile.BottomProfileModel _neededBottomProfileModel;

        /// <summary>
        /// if null create profile of frameHost
        /// 
        /// Can change
        /// </summary>
        public XYZ ProfileTopCenterPoint
        {
            // Lazy: the first read computes the point from the side segments and profile available
            // at that moment. FrameWall later assigns a fresh value through the setter once the
            // side segments are rebuilt, so a value read during construction can differ from the
            // one used for the plates.
            get
            {
                if (_profileTopCenterPoint == null)
                {
                    _profileTopCenterPoint = GetProfileTopCenterPoint();
                }

                return _profileTopCenterPoint;
            }
            // Writes are ignored while the point is locked. A written point is moved onto the
            // datum plane. If the projection throws or gives null, the raw value is kept.
            set
            {
                if (!ProfileTopCenterPointIsLocked)
                {
                    XYZ projectedOnPlanePoint = null;

                    try
                    {
                        projectedOnPlanePoint = DatumPlane.PointProjectionOnPlane(value);
                    }
                    catch { }

                    if (projectedOnPlanePoint != null)
                    {
                        _profileTopCenterPoint = projectedOnPlanePoint;
                    }
                    else _profileTopCenterPoint = value;
                }
            }
        }

        /// <summary>
        /// SetUp from frame manager
        /// </summary>
        public FrameSymbols FramingSymbols { get; internal set; }

        /// <summary>
        /// Direction set for the frame. It is created from the parent host on first read of
        /// FramesVectors. Its LeftToRight drives Init, the profile curve models and the offsetting
        /// of curves along the frame.
        /// </summary>
        private FrameVectors _framesVectors;

        public FrameVectors FramesVectors
        {
            get
            {
                if (_framesVectors == null)
                {
                    // Built from ParentHost, the same element CreateParts passes to PartUtils,
                    // rather than from DirectFrameHost, which other members test for being a Wall
                    // or a Part.
                    _framesVectors = new FrameVectors(FrameHost.ParentHost);
                }
                return _framesVectors;
            }
            set
            {
                // Replacing the vectors only swaps the field. Profile models, the top center point
                // and TmpFrame directions already derived from the old LeftToRight stay cached
                // until something clears or recomputes them.
                _framesVectors = value;
            }
        }

        /// <summary>
        /// Public zone collection owned by this manager. FrameWall passes this same instance to
        /// DeleteRidgeReconnectPlates. Other steps also receive the whole manager, so they can
        /// reach and fill the same collection during one run.
        /// </summary>
        public ProtectionZones ProtectionBounds = new ProtectionZones();
        /// <summary>
        /// Two cached core connection results for wall hosts. They differ only in the sixth
        /// argument given to GetWallCoreStartEndPoint: false for this one, true for the lengthening
        /// variant. Both stay null for any host that is not a Wall.
        /// </summary>
        private Utils.CoreConnectionInfo _wallConnectionInfo;
        private Utils.CoreConnectionInfo _wallConnectionInfoValidForLenthenAnalytical;
        /// <summary>
        /// The single FramingUpdater of this manager, created by GetFramingUpdater.
        /// HasGapsInLayerAndGapHasExtendTopBottomPlateSettings reads its T-join splits and answers
        /// false while this is still null.
        /// </summary>
        private FramingUpdater _reUpdater;
        /// <summary>
        /// Cached by GetFramePolygon and never cleared in this class, so the polygon reflects the
        /// updater state at its first request.
        /// </summary>
        private FramePolygon _framePolygon;
        /// <summary>
        /// Created on first read of CurtainWallModel for any host, curtain wall or not, and then
        /// kept for the life of the manager.
        /// </summary>
        private Classes.CurtainWall.CurtainWallProfileCurveModelCalculator _curtainWallModel;
        
        /// <summary>
        /// Side output of FixHackProfileCurveModel for the main profile: a copy taken before the
        /// sloped offsets are applied. It is filled only when FrameHostProfileCurveModel is built
        /// through a branch that calls FixHackProfileCurveModel. If that branch is skipped, the
        /// field keeps its earlier value, or null.
        /// </summary>
        private BelveTra.Geometry.DataClasses.ProfileCurveModel _modifiedByRotateBySlopeButNotByOffsets;
        public BelveTra.Geometry.DataClasses.ProfileCurveModel ModifiedByRotateBySlopeButNotByOffsets => _modifiedByRotateBySlopeButNotByOffsets;
        /// <summary>
        /// Set only while FrameHostProfileCurveModel is built in current layer profile mode.
        /// Otherwise it stays null or keeps an older value, and the top and bottom profile
        /// calculators receive it as it stands.
        /// </summary>
        public ProfileEdgeCurvesWithSlopedFaceInfo ProfileCurvesWithJoinedSlopedFaceInfo { get; private set; }
        /// <summary>
        /// Top bottom Profile from frameHost using DatumLevel, FrameSettings, OffsetFromEdge
        /// </summary>
        public BelveTra.Geometry.DataClasses.ProfileCurveModel FrameHostProfileCurveModel
        {
            get
            {
                if (_frameHostProfileCurveModel == null)
                {
                    // The raw model is built from the host profile in the LeftToRight direction.
                    // The steps below may replace it with an offset-adjusted model before it is
                    // cached.
                    _frameHostProfileCurveModel = Profile.ProfileCurveModelUtils.GetProfileCurveModel(FrameHost, FrameHostProfile, FramesVectors.LeftToRight);
                    if (Frame.CommonWallFrameInfo.ToolsSettings.FrameLayersByCurrentLayerProfile)
                    {
                        // Edge slope info is taken from the model before FixHackProfileCurveModel
                        // runs. FixHackProfileCurveModel changes the curves of the same model
                        // object in place, so this call must come first to see the unmodified
                        // edges.
                        ProfileCurvesWithJoinedSlopedFaceInfo = new ReintersectOnLayerByPlane().SetProfileModelEdgeSlopes(FrameHost.DirectFrameHost, FrameHostProfile.ProfilePlane.FramePlane, _frameHostProfileCurveModel);

                        // AllowFixHackProfileDifOffsetsToFrameLayersByCurrentLayerProfile is a
                        // public static flag shared by every manager, and it is read only here.
                        // Turning it off leaves the current-layer model without the offset
                        // adjustment, and also leaves the rotated-only copy unset.
                        if (AllowFixHackProfileDifOffsetsToFrameLayersByCurrentLayerProfile)
                        {
                            // Also fills ModifiedByRotateBySlopeButNotByOffsets as a side output.
                            _frameHostProfileCurveModel = FixHackProfileCurveModel(_frameHostProfileCurveModel, out _modifiedByRotateBySlopeButNotByOffsets);
                        }
                    }
                    else
                    {
                        // Outside current layer profile mode the adjustment always runs.
                        // FixHackProfileCurveModel itself still decides whether any curve actually
                        // changes.
                        _frameHostProfileCurveModel = FixHackProfileCurveModel(_frameHostProfileCurveModel, out _modifiedByRotateBySlopeButNotByOffsets);
                    }
                }
                return _frameHostProfileCurveModel;
            }
            set
            {
                // Setting null forces a rebuild on the next read. Dependent values such as the top
                // and bottom plate models, the openings and the top center point are not cleared
                // here.
                _frameHostProfileCurveModel = value;
            }
        }

        /// <summary>
        /// Cache for the profile model that includes openings. It is built lazily like the plain
        /// model, and the openings callback also clears it.
        /// </summary>
        private BelveTra.Geometry.DataClasses.ProfileCurveModel _frameHostWithOpeningsProfileCurveModel;

        /// <summary>
        /// Both branches apply the same modification; the discarded out value is not kept here.
        /// </summary>
        public BelveTra.Geometry.DataClasses.ProfileCurveModel FrameHostWithOpeningsProfileCurveModel
        {
            get
            {
                if (_frameHostWithOpeningsProfileCurveModel == null)
                {
                    // Unlike the plain model, this one goes through the analyzer on
                    // ProfileWithOpenings and also receives BottomToTop. It does not set
                    // ProfileCurvesWithJoinedSlopedFaceInfo.
                    _frameHostWithOpeningsProfileCurveModel = Classes.Profile.ProfileCurveModelAnalyzer.GetProfileCurveModel(FrameHostProfile.ProfileWithOpenings, null, FramesVectors.LeftToRight, FramesVectors.BottomToTop, true);
                    if (Frame.CommonWallFrameInfo.ToolsSettings.FrameLayersByCurrentLayerProfile)
                    {
                        _frameHostWithOpeningsProfileCurveModel = FixHackProfileCurveModel(_frameHostWithOpeningsProfileCurveModel, out BelveTra.Geometry.DataClasses.ProfileCurveModel _);
                    }
                    else
                    {
                        _frameHostWithOpeningsProfileCurveModel = FixHackProfileCurveModel(_frameHostWithOpeningsProfileCurveModel, out BelveTra.Geometry.DataClasses.ProfileCurveModel _);
                    }
                }
                return _frameHostWithOpeningsProfileCurveModel;
            }
            set
            {
                _frameHostWithOpeningsProfileCurveModel = value;
            }
        }

        /// <summary>
        /// Top plate model for the current layer. The first read builds it from
        /// ProfileTopCenterPoint and TmpFrame.Center. It stays cached until FrameWall's ridge
        /// branch or the openings callback sets it to null.
        /// </summary>
        public DataClasses.Profile.TopProfileModel NeededTopProfileModel
        {
            get
            {
                if (_neededTopProfileModel == null)
                {
                    // Building this can also compute ProfileTopCenterPoint and
                    // FrameHostProfileCurveModel for the first time, because the calculator reads
                    // both.
                    _neededTopProfileModel = GetNeededTopProfileModel();
                }

                return _neededTopProfileModel;
            }
            internal set
            {
                _neededTopProfileModel = value;
            }
        }

        public DataClasses.Profile.BottomProfileModel NeededBottomProfileModel
        {
            get
            {
                if (_neededBottomProfileModel == null)
                {
                    // Built from FrameHostProfileCurveModel and TmpFrame.Center. It is cleared
                    // together with the top model whenever a rebuild is forced.
                    _neededBottomProfileModel = GetNeededBottomProfileModel();
                }

                return _neededBottomProfileModel;
            }
            set
            {
                _neededBottomProfileModel = value;
            }
        }

        /// <summary>
        /// Openings found on the host for this layer. The list is computed once, then filtered and
        /// cached. The internal setter can replace it without running the analysis.
        /// </summary>
        private List<DataClasses.Opening.FrameOpening> _frameHostOpenings;

        /// <summary>
        /// Computed once. Opening analysis can change the host profile, so the callback below
        /// compares the profile size before and after. When the size differs, it drops every cached
        /// profile model and rebuilds them.
        /// </summary>
        public List<DataClasses.Opening.FrameOpening> FrameHostOpenings
        {
            get
            {
                if (_frameHostOpenings == null)
                {
                    // Taken before GetOpeningsForFraming runs, so the callback can tell whether
                    // the analysis changed the profile. Only a change of Size triggers the
                    // rebuild; if the size stays equal, the cached models are reused even when the
                    // geometry changed in some other way.
                    int profileSizePriorOpeningAnalysis = FrameHostProfile.Profile.Size;
                    Func<Classes.Profile.HostObjectProfileInLayer, Tuple<ProfileCurveModel, ProfileCurveModel>> updateProfileDataAfterOpeningAnalysis = modifiedProfile =>
                    {
                        // Setting the properties to null clears their backing fields. The
                        // following reads then rebuild both models from the changed profile.
                        // Nothing else uses the two locals; they exist only to run the getters.
                        if (profileSizePriorOpeningAnalysis != FrameHostProfile.Profile.Size)
                        {
                            FrameHostProfileCurveModel = null;
                            FrameHostWithOpeningsProfileCurveModel = null;

                            NeededBottomProfileModel = null;
                            NeededTopProfileModel = null;

                            var recalculatedProfileCurveModel = FrameHostProfileCurveModel;
                            var recalculatedWithOpeningsProfileCurveModel = FrameHostWithOpeningsProfileCurveModel;
                        }

                        // The models are returned to the analysis so it keeps working with the
                        // rebuilt geometry.
                        return new Tuple<ProfileCurveModel, ProfileCurveModel>(FrameHostProfileCurveModel, FrameHostWithOpeningsProfileCurveModel);
                    };

                    // The analysis receives the vertical stud symbol, the current profile models
                    // and the callback. Reading FramingSymbols here requires the constructor to
                    // have created them already.
                    _frameHostOpenings = Classes.DataClasses.Opening.FrameOpeningUtils.GetOpeningsForFraming(FrameHost,
                        FramingSymbols.VerticalStudSymbol.Symbol, Frame, FrameHostProfile,
                        null,
                        FrameHostProfileCurveModel,
                        FrameHostWithOpeningsProfileCurveModel,
                        updateProfileDataAfterOpeningAnalysis);

                    // The filter runs only if the settings chain exists. If any link is missing,
                    // the unfiltered openings list is kept.
                    _frameHostOpenings = Frame?.CommonWallFrameInfo?.ToolsSettings?.OpeningSizeLimits?.Filter(_frameHostOpenings) ?? _frameHostOpenings;

                    // Writes identity data onto each opening element. A failure is swallowed
                    // inside, so framing continues even if some openings are left without it.
                    SetOpeningExtendedDataForCopyFrameReasons(_frameHostOpenings);

                    // Sides are cleared after filtering, so openings that were filtered out do not
                    // affect the sides.
                    Classes.Framing.Update.Openings.SideCutOutOpening.SideCutOutOpeningManager.NulifySidesIfHasSideCutOutOpening(_frameHostOpenings, Frame);
                }
                return _frameHostOpenings;
            }
            internal set
            {
                _frameHostOpenings = value;
            }
        }

        /// <summary>
        /// Use For Lenghenning and Ray Projection
        /// Only wall
        /// </summary>
        public Classes.Utils.CoreConnectionInfo WallConnectionInfoValidForLenthenAnalytical
        {
            get
            {
                // Cached only for wall hosts. For any other host the condition fails, and every
                // read returns null and tries nothing.
                if (_wallConnectionInfoValidForLenthenAnalytical == null && FrameHost.DirectFrameHost is Wall)
                {
                    // Same arguments as WallConnectionInfo except the sixth, which is true here.
                    // The fifth is 0 in both.
                    _wallConnectionInfoValidForLenthenAnalytical = WallCoreConnectionUtilities.GetWallCoreStartEndPoint(FrameHost.DirectFrameHost as Wall,
                                                                                                FrameHostProfile,
                                                                                                Frame,
                                                                                                FramingSymbols.VerticalStudSymbol.B,
                                                                                                0,
                                                                                                true,
                                                                                                true);
                }

                return _wallConnectionInfoValidForLenthenAnalytical;
            }
        }

        /// <summary>
        /// Use For Lenghenning and Ray Projection
        /// Only wall
        /// </summary>
        public Classes.Utils.CoreConnectionInfo WallConnectionInfo
        {
            get
            {
                // GetFrameStartEndPointSimple reads CoreStart and CoreEnd from this result for
                // wall hosts, so these points define the stud placement ends on walls.
                if (_wallConnectionInfo == null && FrameHost.DirectFrameHost is Wall)
                {
                    _wallConnectionInfo = WallCoreConnectionUtilities.GetWallCoreStartEndPoint(FrameHost.DirectFrameHost as Wall,
                                                                                                 FrameHostProfile,
                                                                                                 Frame,
                                                                                             FramingSymbols.VerticalStudSymbol.B, 0,
                                                                                             false,
                                                                                             true);
                }

                return _wallConnectionInfo;
            }
        }

        public Classes.CurtainWall.CurtainWallProfileCurveModelCalculator CurtainWallModel
        {
            get
            {
                if (_curtainWallModel == null)
                {
                    // The calculator gets the host, the datum plane and the frame. Later changes
                    // to Frame settings do not rebuild it, because the field is never cleared in
                    // this class.
                    _curtainWallModel = new Classes.CurtainWall.CurtainWallProfileCurveModelCalculator(FrameHost, DatumPlane, Frame);
                }
                return _curtainWallModel;
            }
        }

        /// <summary>
        /// The bottomPad argument is accepted but never passed on, so pad and plate calls build the
        /// same model from the current profile.
        /// </summary>
        public DataClasses.Profile.BottomProfileModel GetNeededBottomProfileModel(bool bottomPad = false)
        {
            // The bottom calculator receives null in the slot where the top calculator gets
            // ProfileTopCenterPoint, so reading the bottom model never computes the top center
            // point.
            var calculator = new DataClasses.Profile.BottomProfileModelCalculator(DatumPlane, null,
                FrameHostProfile.GetCurrentLayer(), Frame, FrameHost,
                FrameHostProfile.GetCurrentLayerWidth(), ProfileCurvesWithJoinedSlopedFaceInfo);

            // FrameHostProfileCurveModel is read here and built if not yet cached. TmpFrame must
            // exist; the constructor creates it before Init.
            return calculator.GetBottomProfileModel(FrameHostProfileCurveModel, TmpFrame.Center, false, null, null, false, false);
        }

        /// <summary>
        /// topCover and topWithExternal are not passed to the calculator either. The result depends
        /// on ProfileTopCenterPoint and TmpFrame.Center.
        /// </summary>
        public DataClasses.Profile.TopProfileModel GetNeededTopProfileModel(bool topCover = false, double topWithExternal = 0)
        {
            // Reads ProfileTopCenterPoint, which may compute the point now, so the top model
            // depends on the side segments present at the time of the call.
            var calculator = new DataClasses.Profile.TopProfileModelCalculator(DatumPlane, ProfileTopCenterPoint,
                FrameHostProfile.GetCurrentLayer(), Frame, FrameHost,
                FrameHostProfile.GetCurrentLayerWidth(), ProfileCurvesWithJoinedSlopedFaceInfo);

            // Each call builds a new model. Only the NeededTopProfileModel property caches its
            // result; the cover model FrameWall requests is never cached.
            return calculator.GetTopProfileModel(FrameHostProfileCurveModel, TmpFrame.Center, false);
        }

        /// <summary>
        /// Acts only on curtain wall hosts. It adds support elements using the opening boxes plus
        /// the gap T-join boxes. Noggings are updated only when at least one curtain wall vertical
        /// is not a stud. Any exception is swallowed, so a failure here never stops the framing
        /// run.
        /// </summary>
        internal void AddCurtainWallsShortStudsAsSupportStuds(List<OrientedXYZBox> tJoinBoxes, FramingUpdater reUpdater)
        {
            try
            {
                if (CurtainWallAnalyzer.IsCurtainWall(FrameHost))
                {
                    // Opening boxes for the curtain wall are combined with only the gap T-join
                    // boxes. Boxes of other T-joins are left out of the additional element update.
                    List<OrientedXYZBox> boxes = Classes.Bounding.OrientedXyzBoxUtils.GetOpeningBoxes(Frame, FrameHost.Document, false, false, false, true, null);
                    boxes.AddRange(tJoinBoxes.FindAll(x => x.IsGap));

                    // Element-based opening boxes come from the updater passed in, which in
                    // FrameWall is the shared updater of this manager.
                    List<OrientedBoundingBoxFromElements> elementBoxes = reUpdater.GetOpeningBoxesFromElements(false);
                    reUpdater.UpdateAdditionalElements(Frame, this, boxes, elementBoxes);

                    if (CurtainWallModel.IsAtLeastOneVerticalNotStud)
                    {
                        // Uses only the first nogging manager of the frame, which is null if there
                        // are none. All box lists are empty and no element boxes are given, so
                        // this nogging pass ignores openings.
                        new UpdateNoggingsProcessManager(reUpdater).UpdateNoggings(Frame.NoggingManagers.Managers.FirstOrDefault(),
                            Frame,
                            this,
                            new List<OrientedXYZBox>(),
                            new List<OrientedXYZBox>(),
                            false,
                            FramingSymbols.VerticalStudSymbol.Symbol,
                            new List<OrientedBoundingBoxFromElements>(),
                            null);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns true only when the detail update reports true; FrameWall then stops early.
        /// Existing details are deleted before the update, so a failed update can leave the frame
        /// with no details. A missing configuration skips the whole step.
        /// </summary>
        private bool CreateDetails(FramingUpdater updater)
        {
            try
            {
                if (GLOBAL_SETTINGS.AddDetailsWithFrameCommand)
                {
                    FrameDetailsConfigurationRepository repository = FrameDetailsConfigurationRepository.GetRepository();
                    FrameDetailsConfiguration configuration = repository.GetConfiguration(Frame.CommonWallFrameInfo.InitialConfigurationName);

                    if (configuration != null)
                    {
                        // The returned validity result is discarded. The configuration is assigned
                        // and applied even if the check reports invalid types.
                        FrameDetailsConfigurationUtils.IsAllTypesValid(configuration, GLOBAL_SETTINGS.GlobalDetailsStatic);
                        AddDetailsInFrame.AssignDetailsConfiguration(Frame, configuration);
                        FramingUpdater.DeleteAllDetails(Frame, FrameHost.Document);

                        if (updater.UpdateDetails(true))
                        {
                            return true;
                        }
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Parts are created only when the host has no part maker yet. The document is regenerated
        /// before hiding, so the new parts exist when the hide runs. Existing parts are only
        /// hidden.
        /// </summary>
        private void CreateParts()
        {
            try
            {
                if (GLOBAL_SETTINGS.CreatePartsWithFrameCommand)
                {
                    // Parts are made from ParentHost. Both the part maker lookup and the part
                    // creation use that element's id, not DirectFrameHost.
                    ElementId hostId = ((Element)FrameHost.ParentHost).Id;
                    PartMaker partMaker = PartUtils.GetAssociatedPartMaker(FrameHost.Document, hostId);

                    if (partMaker == null)
                    {
                        PartUtils.CreateParts(FrameHost.Document, new List<ElementId>() { hostId });

                        if (GLOBAL_SETTINGS.ExcludePartWithFrameWallCommand)
                        {
                            DocumentRefreshUtils.RegenerateDocument(FrameHost.Document);
                            HidePartsOfFrameHost();
                        }
                    }
                    else if (GLOBAL_SETTINGS.ExcludePartWithFrameWallCommand)
                    {
                        HidePartsOfFrameHost();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds a manager for an existing frame, using the frame's main layer and default frame
        /// info.
        /// </summary>
        public static WallFramingManager GetFrameManager(FramingHost frameHost, TotalFrame frame)
        {
            return new WallFramingManager(frameHost, frame.LayerInfo.MainLayer, frame.DefaultFrameInfo, frame);
        }

        public static WallFramingManager GetFrameManager(TotalFrame frame, Document doc)
        {
            // Resolves the host from the frame's stored common info in the given document, then
            // builds the manager with the frame's main layer.
            return GetFrameManager(frame.CommonWallFrameInfo.GetFrameHost(doc), frame);
        }

        /// <summary>
        /// The frame comes from the caller when given, otherwise from data stored on the host
        /// layer, otherwise it is created from default settings. Only a newly created frame gets
        /// the full default setup and an info refresh; a stored frame is refreshed from its own
        /// defaults.
        /// </summary>
        public WallFramingManager(FramingHost frameHost, CompoundStructureLayerInfo layer, DataClasses.DefaultConfig.DefaultFrameInfo defaultSettings = null,
            TotalFrame frame = null) : base(frameHost, layer)
        {
            if (frame != null)
            {
                Frame = frame;
            }
            else
            {
                // Looks for a frame stored on the host for this layer. Null means none was found,
                // and a new frame is built below.
                Frame = DataClasses.TotalFrameUtils.GetTotalFrameFromElement(frameHost, layer);

                if (Frame == null)
                {
                    // A new frame starts with only the host's unique id. Layer info, defaults and
                    // derived info are filled below in that order, because SetDefault and
                    // RefreshInfo need the layer info.
                    Frame = new DataClasses.TotalFrame()
                    {
                        CommonWallFrameInfo = new DataClasses.CommonFrameInfo()
                        {
                            WallUID = frameHost.UniqueId
                        }
                    };

                    // The current configuration is used only when the caller passed no defaults.
                    if (defaultSettings == null)
                    {
                        defaultSettings = DataClasses.DefaultConfig.DefaultConfigurationName.GetCurrentConfig();
                    }

                    // The layer info must be set before SetDefault, which runs with both flags
                    // true only for a newly created frame.
                    Frame.LayerInfo = new HostObjectLayerForConfig(frameHost.Document, layer);
                    Frame.SetDefault(defaultSettings, true, true);
                    DataClasses.TotalFrameUtils.RefreshInfo(Frame, frameHost, null);
                }
                else
                {
                    Frame.SetDefault(Frame.GetDefaultFrameInfo(), false, false);
                }
            }

            // Symbols need the manager with its Frame already settled. They must exist before
            // anything reads FramingSymbols, such as FrameHostOpenings or the wall connection
            // info.
            FramingSymbols = new FrameSymbols(this);

            // If the user cancels here, TmpFrame is never created and Init is not run, so the
            // manager is left only partly set up.
            if (Progress.IsShown && Progress.WasTerminatedByUser)
            {
                return;
            }

            // TmpFrame must exist before Init, because Init writes directions and the center point
            // into it.
            TmpFrame = new FrameInfo(Frame.GetDefaultFrameInfo().RidgeSettings.IsAnyCornerRidges());//create frame for manager
            // The setting is copied from the frame onto TmpFrame before Init, so the first profile
            // model built through TmpFrame already sees it.
            TmpFrame.DisableDLRCalculation = Classes.DataClasses.Profile.TopProfileModelCalculator.IsDlrCalculationDisabled(Frame);

            // Both out directions are discarded; only the writes to TmpFrame matter here.
            Init(out _, out _);
        }

        /// <summary>
        /// The right direction is always the exact negation of the left one. Reading
        /// ProfileTopCenterPoint here can compute it for the first time, and that computation
        /// depends on Frame and the side segments already being set.
        /// </summary>
        public void Init(out XYZ leftDir, out XYZ rightDir)
        {
            // Reading FramesVectors builds the vectors from the parent host if they are not cached
            // yet.
            leftDir = FramesVectors.LeftToRight;
            rightDir = leftDir.Negate();

            // TmpFrame is overwritten on every call, so GetAdditionalVerticalFrameSegment can call
            // Init again to refresh the directions and center.
            TmpFrame.Left = leftDir;
            TmpFrame.Right = rightDir;
            TmpFrame.Center = ProfileTopCenterPoint;
        }

        /// <summary>
        /// Frames one layer end to end. The order matters: openings, then top and bottom profile
        /// models, then side segments, plates, openings, T-joins, ridges, studs, noggings, miters,
        /// cuts and marks, then persisting. Later steps read boxes and segments that earlier steps
        /// produce. A return of true means the run stopped early, either because the user cancelled
        /// or a step asked to stop. False means the run finished or an exception was swallowed. If
        /// plate auto-splitting is enabled, the splitter's result is returned instead.
        /// </summary>
        public bool FrameWall()
        {
            try
            {
                // Runs before the openings are read, so any common opening configuration sync
                // happens first. It has no effect on openings that were already cached before
                // FrameWall.
                BeforeFrameStarted();

                // A copy, so later changes to the frame's list do not change the cached openings.
                Frame.FrameOpenings = FrameHostOpenings.ToList();

                Classes.DataClasses.Opening.FrameOpeningUtils.RecalculateJoinedOpenings(Frame.FrameOpenings,
                    Frame,
                        FrameHost,
                        DatumPlane,
                        true);

                // ToList copies only the list. The FrameOpening objects are shared, so UpdateInfo
                // on them also changes the items in FrameHostOpenings.
                foreach (var op in Frame.FrameOpenings)
                {
                    op.UpdateInfo(FrameHost.Document,
                        Frame,
                        FrameHostProfile,
                        op.OpeningInfo.ProfileOfOpening,
                        true);
                }

                Classes.Joins.CustomFramingJoins.Controlers.OpeningConfigAsStudHelper.OnFrameDeserialized(Frame);

                // Read only to create and cache the curtain wall model before the profile models
                // use it.
                _ = CurtainWallModel;
                // The first read of NeededTopProfileModel usually builds it here, from the
                // TmpFrame center that Init set in the constructor.
                Frame.TopProfileNodes = NeededTopProfileModel.ProfileNodes;

                // Cancellation is checked only while a progress window is shown. Any true return
                // leaves the frame partly built and not persisted by this method.
                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return true;
                }

                // The main plate groups come from the cached models. The pad and cover models
                // below are separate uncached instances held only in locals.
                Frame.TopLeftProfileSegmentGroup = NeededTopProfileModel.LeftSegmentGroup;
                Frame.TopRightProfileSegmentGroup = NeededTopProfileModel.RightSegmentGroup;

                Frame.BottomLeftProfileSegmentGroup = NeededBottomProfileModel.LeftSegmentGroup;
                Frame.BottomRightProfileSegmentGroup = NeededBottomProfileModel.RightSegmentGroup;

                // Pad and cover models go into separate segment groups. Their own updaters below
                // are created with the last flag set to true.
                var bottomPadModel = GetNeededBottomProfileModel(true);
                Frame.BottomPad.LeftSegmentGroup = bottomPadModel.LeftSegmentGroup;
                Frame.BottomPad.RightSegmentGroup = bottomPadModel.RightSegmentGroup;

                var topCoverModel = GetNeededTopProfileModel(true, TmpProfileSideDataUtils.GetProfileSideData(Frame , true).SideWidth);
                Frame.TopCover.LeftSegmentGroup = topCoverModel.LeftSegmentGroup;
                Frame.TopCover.RightSegmentGroup = topCoverModel.RightSegmentGroup;
               

                // Bottom profile nodes are read from the same cached bottom model that provided
                // the main bottom segment groups.
                Frame.BottomProfileNodes = NeededBottomProfileModel.ProfileNodes;

                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return true;
                }

                // The center is stored on the frame so it persists with the frame data.
                Frame.CommonWallFrameInfo.TopProfileCenterPoint = new BelveTra.Revit.Extentions.Serialization.XYZ(TmpFrame.Center);

                // Gets or creates the shared updater. On creation it captures the opening boxes as
                // they are now, before the opening update further down.
                FramingUpdater updater = GetFramingUpdater();
                NoggingsManagerUtils.InitAllNoggingsManagers(FrameHost, Frame, Frame.GetDefaultFrameInfo(), FrameHost.Document, false);

                Frame.SideSegments = new List<EndFrameSegment>();
                // Side segments are rebuilt from an empty list; everything below reads them.
                updater.UpdateSideSegments(Frame, this, true, false); //create framing endings

                // Second pass of the side cut-out clearing, now with the manager and with the
                // rebuilt side segments. The first pass ran when the openings list was built.
                Classes.Framing.Update.Openings.SideCutOutOpening.SideCutOutOpeningManager.NulifySidesIfHasSideCutOutOpening(this);

                // Recomputed after the side segments exist, because the center lies midway between
                // the side stud nodes. While ProfileTopCenterPoint is locked, the setter ignores
                // this.
                ProfileTopCenterPoint = GetProfileTopCenterPoint();//create ProfileTopCenterPoint
                // Alignment with the main frame uses the same shared updater, so its state carries
                // into the T-join split calculation that follows.
                FrameAllignUtils.AllignWithMainFrame(this, updater);
                // With ridges, the cached top and bottom models are dropped. The next read then
                // rebuilds them from the new center point and the aligned frame.
                if (Frame.GetDefaultFrameInfo().RidgeSettings.IsAnyRidges())
                {
                    _neededTopProfileModel = null;
                    _neededBottomProfileModel = null;
                }

                AllignFramingByBasePointIfNeeded();

                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return true;
                }

                // T-join splits must be known before the plate updaters are created, because every
                // updater receives them.
                updater._neededTJoinSplits = updater.RecalculateNeedSplits(WallConnectionInfo);

                // Both top updaters share the same boxes and split lists and differ only in the
                // last flag: false here for the main plates, true for the cover.
                TopProfileUpdater topUpdater = TopProfileUpdaterFactory.Create(this,
                                                                    updater.OpeningBoxes,
                                                                    updater._neededTJoinSplits,
                                                                    updater._neededTopBottomPlateSplits,
                                                                    updater.SetFlangeForTop, false);

                TopProfileUpdater topBottomPlateUpdater = TopProfileUpdaterFactory.Create(this,
                                                        updater.OpeningBoxes,
                                                        updater._neededTJoinSplits,
                                                        updater._neededTopBottomPlateSplits,
                                                        updater.SetFlangeForTop, true);

                // Updates the main top plates from the frame's current top plate model to the
                // needed model. All five flags are true, while the cover pass passes false in the
                // fourth.
                topUpdater.Update(
                    Frame.GetCurrentTopPlatesProfileModel(),
                    NeededTopProfileModel,
                    true, true, true, true, true);

                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return true;
                }


                // The cover pass uses the uncached cover model from above and the frame's current
                // cover model.
                topBottomPlateUpdater.Update(
                         Frame.GetCurrentTopCoverProfileModel(),
                         topCoverModel,
                         true, true, true, false, true);



                BottomProfileUpdater bottomUpdater = BottomProfileUpdaterFactory.Create(Frame, //frame setted earlier
                                                                this,
                                                                updater.OpeningBoxes,
                                                                updater._neededTJoinSplits,
                                                                updater._neededTopBottomPlateSplits,
                                                                updater.SetFlangeForTop, false);

                BottomProfileUpdater bottomBottomPlateUpdater = BottomProfileUpdaterFactory.Create(Frame, //frame setted earlier
                                                                this,
                                                                updater.OpeningBoxes,
                                                                updater._neededTJoinSplits,
                                                                updater._neededTopBottomPlateSplits,
                                                                updater.SetFlangeForTop, true);

                // Main bottom plates. This pass mirrors the top one, with all five flags true.
                bottomUpdater.UpdateBottomSegments(
                    Frame.GetCurrentBottomPlatesBottomProfileModel(),
                    NeededBottomProfileModel, true, true, true, true, true);

                bottomBottomPlateUpdater.UpdateBottomSegments(
                   Frame.GetCurrentBottomPadProfileModel(),
                   bottomPadModel, true, true, true, false, true);

                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return true;
                }

                // VJoin parameters are set once plates exist, and again after the plates may have
                // been rebuilt by the split pass.
                updater.UpdateVJoinParameters(Frame);

                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return true;
                }

                // An opening update that returns true stops the whole run. The last argument is
                // true here, and false in the second pass after the studs are created.
                if (Classes.Framing.Update.OpeningUpdater.UpdateOpenings(FrameHost, FrameHost.Document,
                    Frame.FrameOpenings, FramingSymbols.VerticalStudSymbol.Symbol,
                    FrameHostLevel, Frame, updater, FrameHostProfile, updater._frameManager, true))
                {
                    return true;
                }

                // Updates the frame's DGR1 from the current side segments. IsAddStudOnCenter later
                // adds DGR1 into the right side offset when deciding on a center stud.
                Frame.RecalculateDGR1(FrameHost.Document, Frame.SideSegments, FrameHostProfile, Frame);

                // Taken after the opening update, so these boxes reflect the updated openings. The
                // updater's OpeningBoxes still hold the ones captured when it was created.
                var openingBoxes = GetOpeningBoxes();

                var openingBoxesWithJoins = new List<OrientedXYZBox>();

                // The real opening boxes and protection bounds are set before the sides are
                // updated again and the plates are shortened to them. The frame is realigned in
                // between, since the boxes may move studs.
                FrameBoxes.GetRealOpeningBoxesAndSetProtectionBounds(this);
                AllignFramingByBasePointIfNeeded();
                updater.ReUpdateSides(Frame, this);
                topUpdater.ShorthenToSide(NeededTopProfileModel);
                bottomUpdater.ShorthenToSide(NeededBottomProfileModel);

                openingBoxesWithJoins.AddRange(openingBoxes);

                Wall wall = FrameHost.ParentHost as Wall;
                if (wall != null)
                {
                    try
                    {
                        // Wall end boxes are optional; a failure leaves only the opening boxes.
                        var wallBoxes = OrientedXyzBoxUtils.GetWallEndBoxes(FrameHost.Document, wall,
                            Frame.SideSegments, Frame, FrameHostProfile);

                        openingBoxesWithJoins.AddRange(wallBoxes);
                    }
                    catch { }
                }

                // A separate list, so openingBoxesWithJoins keeps only opening and wall-end boxes
                // for FixTJoinsAndExtendIfNeeded, while this list also collects T-join and ridge
                // boxes.
                List<OrientedXYZBox> allOpeningBoxesForUpdater = new List<OrientedXYZBox>();
                allOpeningBoxesForUpdater.AddRange(openingBoxesWithJoins);

                List<OrientedXYZBox> TJoinBoxes = new List<OrientedXYZBox>();

                // T-join boxes are filled by reference and then added, so later steps avoid the
                // joins.
                if(new TJoinCreator(this).CreateTJoins(allOpeningBoxesForUpdater, updater, 
                    ref TJoinBoxes))
                {
                    return true;
                }
                allOpeningBoxesForUpdater.AddRange(TJoinBoxes);

                // Ridge studs are created against every box collected so far. The deleted-ridge
                // manager is handed to the updater before the profile nodes are updated, and
                // plates are reconnected only after that.
                if (Frame.GetDefaultFrameInfo().RidgeSettings.IsAnyRidges())
                {
                    _deletedRidgeManager = new DeleteRidgeReconnectPlates(FrameHost.Document,
                        Frame.CommonWallFrameInfo.FrameV, allOpeningBoxesForUpdater, ProtectionBounds);

                    new Classes.Framing.Update.Ridges.RidgeStudUpdater(this, allOpeningBoxesForUpdater,
                        _deletedRidgeManager).AutoCreateRidgeStuds(FrameHostProfile.Profile);

                    updater.DeletedRidgeManager = _deletedRidgeManager;

                    updater.UpateProfileNodes(Frame);

                    _deletedRidgeManager.Reconnect(FrameHost.Document);
                }

                // Ridge boxes are read from the top profile nodes for every frame, not only when
                // ridge settings are on. Without ridges the result depends only on the existing
                // nodes.
                var ridges = OrientedXyzBoxUtils.GetRidgeBoxes(FrameHost.Document, Frame.TopProfileNodes, Frame.CommonWallFrameInfo.FrameV.LeftToRight, FramesVectors.Normal,FrameHost);

                allOpeningBoxesForUpdater.AddRange(ridges);

                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return true;
                }

                // Only gap T-join boxes limit where studs are created; other T-join boxes do not.
                var leftRightBoxesForStudCreationBoxesForUpdater = FrameBoxes.GetBoxesForStudCreationBoxes(this,
                    TJoinBoxes.FindAll(x => x.IsGap));

                // Middle studs are created first. Their boxes are then added to the same
                // collection, so the general stud creator receives them.
                new MiddleStudUpdater(this, leftRightBoxesForStudCreationBoxesForUpdater).CreateUpdate();

                leftRightBoxesForStudCreationBoxesForUpdater.AddMiddleStudBoxes(this);
                var studsCreator = StudCreatorFactory.Create(this, leftRightBoxesForStudCreationBoxesForUpdater);
                // A true result from stud creation stops the run before regeneration, noggings and
                // persistence.
                if (studsCreator.CreateStuds())
                {
                    return true;
                }

                // Regenerated so the new studs have geometry before opening extension is measured.
                DocumentRefreshUtils.RegenerateDocument(FrameHost.Document);

                // Openings are updated a second time when cripples must align to the nearest stud
                // or an opening needs extending. Studs are then updated against fresh boxes, and
                // headers and sills are extended.
                bool extendOpeningRequired = new ExtendOpeningUtils(Frame, FrameHostProfile.ProfilePlane,
                    Frame.FrameOpenings, FrameHost, updater)
                    .AtLeastOneOpeningRequiresExtension();

                // The second opening pass runs when cripple alignment is enabled or at least one
                // opening needs extension. The stud refresh below runs only for extension.
                if (Frame.CommonWallFrameInfo.ToolsSettings.AutoAllignCriplesWithNearestLeftStud ||
                    extendOpeningRequired)
                {
                    if (Classes.Framing.Update.OpeningUpdater.UpdateOpenings(FrameHost, FrameHost.Document,
                    Frame.FrameOpenings, FramingSymbols.VerticalStudSymbol.Symbol,
                    FrameHostLevel, Frame, updater, FrameHostProfile, updater._frameManager, false))
                    {
                        return true;
                    }

                    if (extendOpeningRequired)
                    {
                        // Boxes are rebuilt from scratch because the openings changed. The
                        // collection from the first stud pass is replaced, not extended.
                        leftRightBoxesForStudCreationBoxesForUpdater = FrameBoxes.GetBoxesForStudCreationBoxes(this,
                            TJoinBoxes.FindAll(x => x.IsGap));

                        leftRightBoxesForStudCreationBoxesForUpdater.AddMiddleStudBoxes(this);

                        var updaterStudk = StudUpdaterFactory.Create(this, leftRightBoxesForStudCreationBoxesForUpdater);

                        updaterStudk.UpdateStuds();

                        // The extension check above used the profile plane, while this call passes
                        // DatumPlane.
                        new ExtendOpeningUtils(Frame, DatumPlane,
                        Frame.FrameOpenings, FrameHost, updater)
                        .ExtendHeaderSillIfNeeded(true);
                    }
                }

                // Noggings receive every T-join box and the post-update opening boxes. A true
                // result stops the run.
                if (new CreateUpdateNoggingsProcessManagerMixup().CreateNoggings(this,
                    TJoinBoxes,
                updater, openingBoxes))
                {
                    return true;
                }

              
                // Top and bottom beams are mitred after noggings and before the king stud check,
                // so a frame saved by that early exit is already mitred.
                MiterUtils.MiterTopBottomBeams(Frame, FrameHost.Document);

                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return true;
                }

                // When a king stud is intersected, the frame is saved in its current state and the
                // run returns false at once. Noggings for support, plate splits, marks, cuts and
                // parts are skipped.
                if (OpeningUpdater.OverlayManagerSingelton != null && OpeningUpdater.OverlayManagerSingelton.IsKingIntersected(FrameHost.Document))
                {
                    Frame.PersistOn(FrameHost, FrameLayer);
                    return false;
                }

                DataClasses.Opening.AdditionalOpeningUpdaters.OpeningUpdaterSupportNoggingsOnTop statement = new DataClasses.Opening.AdditionalOpeningUpdaters.OpeningUpdaterSupportNoggingsOnTop(Frame, FrameHost, this);

                statement.UpdateTopCripplesIfHasSupportNoggingsAbove(Frame.FrameOpenings);

                // End split settings are applied through the updater's manager, which
                // GetFramingUpdater set to this instance.
                List<SegmentSplitInfo> platesSplits = new Split.PlateSplitFromFrameEnds.PlateSplitFromFrameEnds(updater._frameManager).ApplyFrameEndsSplitSettings();

                // Plates are updated again only when there are end splits, gaps whose split
                // settings lengthen plates, or side cut-out connections. New splits replace the
                // list stored in both updaters.
                if (platesSplits.Any() ||
                    HasGapsInLayerAndGapHasExtendTopBottomPlateSettings() ||
                    PlatesHasSideCutOpeningConnection())
                {
                    if (platesSplits.Any())
                    {
                        // The same list object is given to both updaters, replacing the
                        // T-join-time splits they were created with.
                        topUpdater._neededTopBottomPlateSplits = platesSplits;
                        bottomUpdater._neededTopBottomPlateSplits = platesSplits;
                    }

                    topUpdater.Update(
                        Frame.GetCurrentTopPlatesProfileModel(),
                        NeededTopProfileModel,
                        true, true, true, true, true);

                    bottomUpdater.UpdateBottomSegments(
                            Frame.GetCurrentBottomPlatesBottomProfileModel(),
                            NeededBottomProfileModel, true, true, true, true, true);
                }

                // Repeated here because the plates may have been rebuilt by the split pass just
                // above.
                updater.UpdateVJoinParameters(Frame);

                new TJoinFrameExtensions(this).FixTJoinsAndExtendIfNeeded(updater, openingBoxesWithJoins);
                
                var frameIntersector = new FrameIntersector(Frame,
                FrameHost.Document);

                // Start and end data are recalculated only when there are openings or ridges,
                // since only the intersection joins use them.
                if (Frame.HasFrameOpenings()
                || Frame.GetDefaultFrameInfo().RidgeSettings.IsAnyRidges())
                {
                    //used by intersections joins , so skip if user no gen openings
                    frameIntersector.RecalculateStartEndData(false);
                }


                // Vertical elements are sorted after all studs and plates exist, before formulas
                // and parameters are filled.
                new VerticalElementNumbering().SortVerticalElements(Frame, FrameHost.Document);

                BeamCreator.FixSlopedFloorHorizontalsSectionRotationParameter(Frame, FrameHost.Document, false, "");

                AddCurtainWallsShortStudsAsSupportStuds(TJoinBoxes, updater);

                // The result is not used; the call is made for the plate position changes.
                bool isAllExtremePointsFramed = new Update.TopBottomTriangleManager(this).FixTopBottomPlatesPositionsForTriangle();

                SlopeAngleCalculator.SetSlopeWithGround(this, FrameHost.Document);

                new NulifyBuildInPlaceParameters(Frame, FrameHost.Document).SetBuildInPlaceToFalse();

                // Regenerated before and after the formulas, so they read current geometry and the
                // widths below see the results.
                DocumentRefreshUtils.RegenerateDocument(FrameHost.Document);

                BeamAutoParameterFiller.AutoCalculateFormulas(Frame, FrameHost.Document);

                DocumentRefreshUtils.RegenerateDocument(FrameHost.Document);

                // Written after the second regeneration, so the formulas have already run when the
                // layer width and distance parameters are set.
                SetCurrentlayerWidthToVerticalBeams();

                new SetElementPlacementDirection(Frame, FrameHost.Document).SetPlacementDirection();

                if (CreateDetails(updater))
                {
                    return true;
                }

                // Cutting needs the final split frame, so it runs after details and before
                // marking.
                if (new FrameCutter(Frame, FrameHost).CutFrame()) //Need full frame splits for correct cut
                {
                    return true;
                }

                // Marking runs after cutting, because cutting needs the final split frame.
                new FrameMarker(Frame, FrameHost, FrameHostProfile.NeededLayer).SetFramingMark(Frame, true);

                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return true;
                }

                // The frame is saved before parts are created, and before the elements are flagged
                // with "OK".
                Frame.PersistOn(FrameHost, FrameLayer);

                CreateParts();

                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return true;
                }

                //close elements framer parameter
                Frame.GetAllFrameBeams(FrameHost.Document, true, false)
                    .ForEach(x => FramingParameterUtils.SetParameterValue(x, "OK", true));

                // Runs after PersistOn and part creation. The splitting, numbering, parameter
                // copying, analytical line, reconnection and material steps act on elements after
                // the frame data is stored.
                OnLayerFrameFinishedOrUpdated();

                // When plates will also be split, the stud splitter is told not to handle plates.
                if (GLOBAL_SETTINGS.SplitStudsWithFrameCommand)
                {
                    new AllFrameStudSplitter(Frame, FrameHost, !GLOBAL_SETTINGS.SplitTopBottomPlatesWithFrameCommand)
                        .Split();
                }

                if (GLOBAL_SETTINGS.SplitTopBottomPlatesWithFrameCommand)
                {
                    // The transaction is committed and the parameter persistor is reset before
                    // splitting, so the splitter starts from a saved frame.
                    BelveTra.Revit.Extentions.InsertElements.GlobalTransaction.CommitTransactionWallPlus();
                    GLOBAL_STATE.ResetParameterPersistor();
                    return AutoPlateSplitter.AutoSplitAndUpdate(this, false);
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// True if any top or bottom plate segment has a side cut-out opening connection. A null
        /// connection counts as none.
        /// </summary>
        private bool PlatesHasSideCutOpeningConnection()
        {
            return Frame.GetBottomPlateSegments(true).Any(segment => segment.SideCutOpeningConnection?.HasConnection() ?? false) ||
                Frame.GetTopPlateSegments().Any(segment => segment.SideCutOpeningConnection?.HasConnection() ?? false);
        }

        private void BeforeFrameStarted()
        {
            // Gated by a static switch. The default info is cast with "as", so a default info of
            // another type passes null to the configuration manager.
            if (DataClasses.Opening.CommonOpeningConfiguration.CommonOpeningConfigurationManager.EnableCommonOpeningConfigurations)
            {
                new Classes.DataClasses.Opening.CommonOpeningConfiguration.CommonOpeningConfigurationManager(Frame.DefaultFrameInfo as
                    Classes.DataClasses.DefaultConfig.FrameConfigurationInfo, null)
                    .SynchOpeningConfigsBeforeFraming();
            }
        }

        /// <summary>
        /// True when a gap-in-layer T-join split carries a non-zero lengthen distance. Returns
        /// false before the updater exists or on any error.
        /// </summary>
        private bool HasGapsInLayerAndGapHasExtendTopBottomPlateSettings()
        {
            if (_reUpdater != null)
            {
                try
                {
                    // Only splits with reason GapInLayer are checked. The first one with stored
                    // join settings and a non-zero lengthen distance returns true.
                    foreach (SegmentSplitInfo ts in _reUpdater._neededTJoinSplits.FindAll(x => x.SplitReason == SplitReasons.GapInLayer))
                    {
                        // Settings are read from the split under the T-join instance key; a split
                        // without stored settings gives null and is skipped.
                        Split.PlateSplitFromFrameEnds.FrameJoinSplitData ft =
                            ts.GetSerializedSetting<Split.PlateSplitFromFrameEnds.FrameJoinSplitData>(SettingsConstants.SettingsFromTJoinInstance);

                        if (ft != null)
                        {
                            if (!ft.LengthenDistance.IsZero())
                            {
                                return true;
                            }
                        }
                    }
                }
                catch { }
            }

            return false;
        }

        /// <summary>
        /// Order matters: parts are split and cut first, then frame and part numbering. After that,
        /// nogging parameters are copied, analytical lines are placed on the frame plane, studs are
        /// reconnected, and materials are applied.
        /// </summary>
        public void OnLayerFrameFinishedOrUpdated()
        {
            //we only split starter framing
            //as result updated frame always at once creates only with no need to update splits 
            SplitPartsAndCutIfNeeded(FrameHost, Frame);
            // Numbering runs after parts are split and cut, so part numbers see the final part
            // set.
            NumberFrameAndPartsByNumberingSetup();

            new ParameterCopierFromAnyStudInstanceToHorizonatalNoggings(Frame, FrameHost.Document).Copy();
            new FrameElementsAnalyticalLinesOnFramePlane(Frame, DatumPlane, FrameHost.Document).SetAnalyticalCurvesOnFramePlane();
            new ReconnectStudToPlateSolidInSteeped(this).Reconnect();
            new LayerMaterialToElements(this).CopyMaterialToAllElements();
        }

        /// <summary>
        /// Parts are split only for hosts that are not parts. A part host is instead cut by every
        /// frame beam. Cut parts are not rebuilt automatically when the frame is updated later.
        /// </summary>
        public static void SplitPartsAndCutIfNeeded(FramingHost frameHost, TotalFrame frame)
        {
            if (GLOBAL_SETTINGS.SplitPartsWithFrameCommand &&
                !(frameHost.DirectFrameHost is Part))
            {
                // Part hosts are never split here; for them only the cut below can apply, and only
                // if its own setting is on.
                SplitPartsOfFrameHost(frameHost, frame);
            }

            if (frame.CommonWallFrameInfo.ToolsSettings.CutPartHostWithFrameElements &&
                frameHost.DirectFrameHost is Part)
            {
                //Contains No split building side task:
                //But After Frame Update need to be edit manually(delete and reCut part which would be auto splitted!).
                CutPartHostWithFrameBeams(frameHost.DirectFrameHost as Part,
                   frame.GetAllFrameBeams(frameHost.Document, false, false));
            }
        }

        // The parts steps are implemented in pieces: hiding the host's parts in
        // WallFramingManager.PartHiding.cs (PartResetManager), splitting parts by the frame and
        // cutting a part host with the frame beams in WallFramingManager.Parts.cs (PartSplitter).
        // Built without a piece, its calls are removed by the compiler.
        partial void HidePartsOfFrameHost();

        static partial void SplitPartsOfFrameHost(FramingHost frameHost, TotalFrame frame);

        static partial void CutPartHostWithFrameBeams(Part part, List<FamilyInstance> frameBeams);

        // Frame and part numbering after framing (SortMarkSingleFrameByNumberingSetup,
        // SingleHostPartSorter) is implemented in WallFramingManager.Numbering.cs, which needs the
        // Mark/Sort numbering subsystem. Built without that piece, the call is removed by the
        // compiler and the frame is left unnumbered.
        partial void NumberFrameAndPartsByNumberingSetup();

        /// <summary>
        /// Real box width is on by default. The flags differ from the ones GetFramingUpdater
        /// passes.
        /// </summary>
        public List<OrientedXYZBox> GetOpeningBoxes(bool calculateRealBoxWidth = true)
        {
            return Classes.Bounding.OrientedXyzBoxUtils.GetOpeningBoxes(Frame, FrameHost.Document, false,
                calculateRealBoxWidth, true, false, null);
        }

        public void SetCurrentlayerWidthToVerticalBeams()
        {
            //to facilitate searching and enumeration of all layers in framings and sheathings
            double width = FrameHostProfile.GetCurrentLayerWidth(); 
            double distanceFromExternlaToLayerCenter = Frame.GetDistanceFromFrameHostExternalSideToCenterOfThisFrameLayer(FrameHost);
            // Both values are computed once and then written to every frame beam returned with
            // flags false, false.
            Frame.GetAllFrameBeams(FrameHost.Document, false, false)
                    .ForEach(x => SetLayerWidth(x, width, distanceFromExternlaToLayerCenter));
        }

        /// <summary>
        /// "Distance To" receives the distance from the external side of the host to the center of
        /// this layer.
        /// </summary>
        private static void SetLayerWidth(FamilyInstance x, double currentLayerWidth, double distanceFromExternlaToLayerCenter)
        {
            // Sets the layer width on the beam. The distance parameter is written next, to the
            // same beam.
            BeamCreator.SetCurentLayerWidth(x, currentLayerWidth);

            FramingParameterUtils.SetParameterValue(x, "Distance To", distanceFromExternlaToLayerCenter);
        }

        /// <summary>
        /// Converts a plate offset measured across the plate into the offset along the slope. It
        /// divides by the cosine of the roof slope and then by the cosine of the pitch. The pitch
        /// on the Z plane replaces the pitch when plates are not rotated by slope. Example: offset
        /// 1, roof slope 0 and pitch 60° give 1 / 0.5 = 2.
        /// </summary>
        public static double GetTopPlateAppliedOffset(ProfileSegment segment, double offset, bool rotateBySlope)
        {
            double pitch = segment.Pitch;
            if (!rotateBySlope)
            {
                pitch = segment.PitchOnZPlane;
            }
            // Roof slope is divided out first. Example: offset 1, roof slope 60° and pitch 0 give
            // 1 / 0.5 / 1 = 2. With both at 60° the result is 4.
            offset /= segment.RoofSlope.SafeCos();
            double newOffset = offset / pitch.SafeCos();
            return newOffset;
        }

        /// <summary>
        /// Same formula as the top plate. For example, pitch 45° and roof slope 0 turn 1 into about
        /// 1.414.
        /// </summary>
        public static double GetBottomPlateAppliedOffset(ProfileSegment segment, double offset, bool rotateBySlope)
        {
            double pitch = segment.Pitch;
            if (!rotateBySlope)
            {
                pitch = segment.PitchOnZPlane;
            }

            // Example with rotateBySlope false: PitchOnZPlane replaces Pitch. A PitchOnZPlane of 0
            // and a roof slope of 0 return the offset unchanged.
            offset /= segment.RoofSlope.SafeCos();
            double newOffset = offset / pitch.SafeCos();
            return newOffset;
        }

        /// <summary>
        /// FreeBoth spacing forces a center stud when alignment requires it. Otherwise it uses the
        /// count rule only if the global switch allows it. Both spacing always uses the count rule,
        /// and every other spacing type returns false.
        /// </summary>
        public bool IsStudInCenterNeeded(double distanceBetween, TotalFrame totalWallFrame, double distance)
        {
            if (totalWallFrame.CommonWallFrameInfo.StudSpacingType == DataClasses.DefaultConfig.Config.SpacingType.FreeBoth)
            {
                // Alignment forces the center stud even when the global switch is off.
                if (totalWallFrame.CommonWallFrameInfo.StudOnCenterIsRequiredByAllign)
                {
                    return true;
                }

                if (GLOBAL_SETTINGS.ALLOW_CENTER_FOR_FREE_BOTH)
                {
                    return IsAddStudOnCenter(distanceBetween, totalWallFrame, distance);
                }
            }

            // A FreeBoth frame that passes neither check above falls through here and returns
            // false, since its type is not Both.
            if (totalWallFrame.CommonWallFrameInfo.StudSpacingType == DataClasses.DefaultConfig.Config.SpacingType.Both)
            {
                return IsAddStudOnCenter(distanceBetween, totalWallFrame, distance);
            }

            return false;
        }

        /// <summary>
        /// Side offsets are converted to distances on the surface and removed from the span; the
        /// rest is divided by the spacing. The result is rounded to three decimals before the
        /// ceiling, so a ratio like 4.0000001 still counts as 4. An odd stud count, or a span
        /// shorter than both offsets (count 0), needs a center stud. Example: distance 10, offsets
        /// 1 and 1, spacing 2: 8 / 2 = 4, ceil 4 + 1 = 5, which is odd, so true. With spacing 2.5:
        /// 3.2, ceil 4 + 1 = 5, also true.
        /// </summary>
        private bool IsAddStudOnCenter(double distanceBetween, TotalFrame totalWallFrame, double distance)
        {
            bool toReturn = false;
            int count;

            // Each side offset is the stored DG value of that side plus the frame side offset.
            // Both are then converted by the datum plane before being subtracted.
            double leftSideOffset = totalWallFrame.CommonWallFrameInfo.DGL1 +
                                    totalWallFrame.GetSideOffset(FrameSide.Left);

            double rightSideOffset = totalWallFrame.CommonWallFrameInfo.DGR1 +
                                     totalWallFrame.GetSideOffset(FrameSide.Right);

            leftSideOffset = DatumPlane.GetDistanceOnSurface(leftSideOffset);
            rightSideOffset = DatumPlane.GetDistanceOnSurface(rightSideOffset);

            double distanceFreeSpace = distance - leftSideOffset - rightSideOffset;

            // count 0 arises only here. Otherwise the ratio is at least 0, so count is at least 1.
            // Example: free space exactly 0 gives count 1, which is odd, so a center stud is
            // added.
            if (distanceFreeSpace < 0)
            {
                count = 0;
            }
            else
            {
                count = (int)Math.Ceiling(Math.Round(distanceFreeSpace / distanceBetween, 3)) + 1;
            }

            // Even counts need no center stud. Example: distance 10, offsets 1 and 1, spacing 8/3
            // give 3, then ceil 3 + 1 = 4, so false.
            if (count == 0 || count % 2 == 1)
            {
                //add one at center
                toReturn = true;
            }

            return toReturn;
        }

        /// <summary>
        /// sideSegment left/right = left/right dir
        /// It is lenghen with layerWidth from external side
        /// 
        /// This Method use sideSegmentsLefRight, but don`t use Sides Offsets
        /// </summary>
        /// <param name="frame"></param>
        /// <param name="leftDir"></param>
        public void GetFloorStartEndPointsWithNoOffset(TotalFrame frame, XYZ leftDir, out XYZ leftP, out XYZ rightP)
        {
            // If no side segment of that side exists, Find gives null and this throws before the
            // try. GetFrameStartEndPointSimple catches it and leaves both points null.
            leftP = frame.SideSegments.Find(x => x.Side == FrameSide.Left).ProfileCurve.GetStartPoint();
            rightP = frame.SideSegments.Find(x => x.Side == FrameSide.Right).ProfileCurve.GetStartPoint();

            try
            {
                if (!frame.GetLeftEndFrameSegment().IsEmptyWallEndConfig())
                {
                    // The ends move outward: the left point against leftDir, the right one along
                    // it, by the side symbol offset taken from this manager's Frame. An empty wall
                    // end config leaves the point at the segment start.
                    leftP = leftP + leftDir.Negate() * FrameEnds.FrameEndUtils.GetSideFamilySymbolOffset(FrameSide.Left, Frame, FrameHostProfile, FrameHost.Document, 0);
                }

                if (!frame.GetRightEndFrameSegment().IsEmptyWallEndConfig())
                {
                    rightP = rightP + leftDir * FrameEnds.FrameEndUtils.GetSideFamilySymbolOffset(FrameSide.Right, Frame, FrameHostProfile, FrameHost.Document, 0);
                }
            }
            catch { }
        }

        /// <summary>
        /// Only ne recalculated if no profileCenterPointIsLocked
        /// </summary>
        /// <param name="startP"></param>
        /// <param name="leftDir"></param>
        /// <returns></returns>
        public XYZ GetProfileTopCenterRecalculated(XYZ startP, XYZ leftDir)
        {
            try
            {
                // When locked, the stored point is kept and reaches the projection at the end
                // unchanged.
                if (ProfileTopCenterPointIsLocked)
                {
                }
                else if (Frame.CommonWallFrameInfo.TopProfileCenterPointDistanceFromStart > 0)
                {
                    // Only FreeBoth spacing with a positive stored distance moves the center.
                    // Example: start (0,0,0), leftDir (1,0,0) and distance 6 give (6,0,0), then
                    // projected onto the plane.
                    if (Frame.CommonWallFrameInfo.StudSpacingType == DataClasses.DefaultConfig.Config.SpacingType.FreeBoth)
                    {
                        XYZ newPoint = startP + leftDir * Frame.CommonWallFrameInfo.TopProfileCenterPointDistanceFromStart;
                        return DatumPlane.PointProjectionOnPlane(newPoint);
                    }
                }
            }
            catch { }

            // Also reached after any exception above. Reading ProfileTopCenterPoint may compute it
            // lazily if it is still null.
            return DatumPlane.PointProjectionOnPlane(ProfileTopCenterPoint);
        }

        /// <summary>
        /// Returns 0 unless the current layer is an arc. Then it returns the offset to the
        /// outermost sheathing arc layer: the distance between the arcs at the middle of the
        /// current layer, plus half that layer's width. Only layers with a larger radius than the
        /// current one count.
        /// </summary>
        public static double GetDistanceFromCurentLayerCenterToExternalArcLastSheating(HostObjectProfileInLayer frameHostProfile)
        {
            // A null host info, or a current layer not found in its config, returns 0 before any
            // arc test.
            var hostObjectInfo = Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes.HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(
                ElementUtils.HostObjectUtilities.GetHostObjectType(frameHostProfile.Host.ParentHost), null);

            if (hostObjectInfo != null)
            {
                var beamLayerLevelInfo = hostObjectInfo.FindInConfig(frameHostProfile.Host.Document, frameHostProfile.GetCurrentLayer());
                if (beamLayerLevelInfo != null)
                {
                    double rr = 0;
                    try
                    {
                        // A current layer that is not an arc leaves rr at 0, so straight layers
                        // return 0 even when the host info is found.
                        Autodesk.Revit.DB.Arc currentArc = frameHostProfile.GetCurrentLayer().CenterCurve as Autodesk.Revit.DB.Arc;
                        if (currentArc != null)
                        {
                            XYZ frameHostPoint = CurveUtils.GetMiddlePointOfCurve(currentArc);
                            // Tracks the largest sheathing radius seen. Each larger one replaces
                            // rr, so the final value belongs to the outermost sheathing arc, not
                            // the first found.
                            double maxSheathingRadius = 0;
                            foreach (CompoundStructureLayerInfo l in frameHostProfile.GetAllLayers(true))
                            {
                                Autodesk.Revit.DB.Arc externalArc = l.CenterCurve as Autodesk.Revit.DB.Arc;
                                //external centers should be baseLayer
                                if (externalArc != null && externalArc.Radius > currentArc.Radius)
                                {
                                    var lrr = hostObjectInfo.FindInConfig(frameHostProfile.Host.Document, l);
                                    if (lrr != null && lrr.FramingLayerType.IsSheathing())
                                    {
                                        if (externalArc.Radius > maxSheathingRadius)
                                        {
                                            // Example for concentric arcs: the current layer at
                                            // radius 10 and a sheathing arc at radius 11 with
                                            // width 0.2 give rr = 1 + 0.1 = 1.1.
                                            maxSheathingRadius = externalArc.Radius;
                                            //apply offset
                                            rr = PointUtils.GetDistance(ProjectionUtils.GetPointProjected(externalArc, frameHostPoint), frameHostPoint, 0);

                                            //sum with first external arc width
                                            rr = rr + l.Layer.Width / 2;
                                        }
                                    }
                                }
                            }

                        }
                    }
                    catch { }

                    return rr;
                }
            }

            return 0;
        }

        /// <summary>
        /// Starts from the simple core points. A triangular end replaces its point with the start
        /// of its profile curve on the plane, since a triangle end has a single vertical there.
        /// </summary>
        public void GetStartEndPointsForVerticalStudPlacement(TotalFrame frame, XYZ leftDir, ref XYZ leftP, ref XYZ rightP)
        {
            // The ref values are overwritten at once by the out call, so incoming values are
            // ignored.
            GetFrameStartEndPointSimple(frame, leftDir, out leftP, out rightP);

            //signle vertical situation
            try
            {
                EndFrameSegment rightSegment = frame.GetRightEndFrameSegment();
                if (rightSegment != null)
                {
                    // A triangle end replaces the simple point with its own curve start projected
                    // onto the plane. A null segment or a non-triangle end keeps the simple point.
                    if (rightSegment.IsTriangle())
                    {
                        var firstJoinPoint = rightSegment.ProfileCurve.GetStartPoint();
                        if (firstJoinPoint != null)
                        {
                            rightP = DatumPlane.PointProjectionOnPlane(firstJoinPoint);
                        }
                    }
                }

                EndFrameSegment leftSegmet = frame.GetLeftEndFrameSegment();
                if (leftSegmet != null)
                {
                    if (leftSegmet.IsTriangle())
                    {
                        var firstJoinPoint = leftSegmet.ProfileCurve.GetStartPoint();
                        if (firstJoinPoint != null)
                        {
                            leftP = DatumPlane.PointProjectionOnPlane(firstJoinPoint);
                        }
                    }
                }
            }
            catch { }
        }

        /// <param name="frame"></param>
        /// <param name="leftDir"></param>
        /// <param name="leftP"></param>
        /// <param name="rightP"></param>
        public void GetFrameStartEndPointSimple(TotalFrame frame, XYZ leftDir,
            out XYZ leftP, out XYZ rightP)
        {
            leftP = null;
            rightP = null;

            try
            {
                if (FrameHost.DirectFrameHost is Wall)
                {
                    // A failure keeps whatever was assigned before it, so a point may be left
                    // unprojected or null. Callers must check both points.
                    try
                    {
                        //must be without offset
                        leftP = WallConnectionInfo.CoreStart;
                        rightP = WallConnectionInfo.CoreEnd;

                        //top/bottom points
                        leftP = DatumPlane.PointProjectionOnPlane(leftP);
                        rightP = DatumPlane.PointProjectionOnPlane(rightP);
                    }
                    catch { }
                }
                else
                {
                    // Hosts that are not walls take their ends from the side segments, moved
                    // outward by the side symbol offsets when the wall end config is not empty.
                    try
                    {
                        GetFloorStartEndPointsWithNoOffset(frame, leftDir, out leftP, out rightP);

                        //top/bottom points
                        leftP = DatumPlane.PointProjectionOnPlane(leftP);
                        rightP = DatumPlane.PointProjectionOnPlane(rightP);
                    }
                    catch { }

                }
            }
            catch { }
        }

        /// <summary>
        /// Creates a left-side vertical on the given line, joined to the start segment at the
        /// bottom and the end segment at the top. Returns null on any error.
        /// </summary>
        internal VerticalFrameSegment GetAdditionalVerticalSupportStudFrameSegment(AdditionalVerticalAdditionalStudCreateData createData,
           Autodesk.Revit.DB.Line insertCurve)
        {
            try
            {
                return new VerticalFrameSegment(insertCurve,
                    99,
                    FrameSide.Left)
                {
                    TopUID = createData.EndSegment.SegmentUID,
                    BottomUID = createData.StartSegment.SegmentUID
                };
            }
            catch { }

            // Reached when any creation step throws, for example when createData has no start or
            // end segment.
            return null;
        }



        /// <summary>
        /// Only wall
        /// </summary>
        /// <returns></returns>
        public VerticalFrameSegment GetAdditionalVerticalFrameSegment(TotalFrame frame, XYZ startPoint)
        {
            VerticalFrameSegment additionalVertical = null;

            try
            {
                try
                {
                    // Init refreshes TmpFrame directions and center before the start point for the
                    // vertical is calculated.
                    Init(out _, out _);

                    XYZ topDir = DatumPlane.BottomToTop;
                    // The calculated point only sets the search length. The caller's startPoint,
                    // projected below, sets where the vertical line runs.
                    AdditionalStudInsertLineCalculator.GetStartPointForAdditionalVertical(this,
                        out XYZ startEnd, out _);

                    startEnd = DatumPlane.PointProjectionOnPlane(startEnd);

                    IntersectManager intersector = new IntersectManager(FrameHostProfile.Profile, DatumPlane);

                    double length;

                    XYZ node = ProfileUtilities.GetClosestPoint(FrameHostProfile.Profile, startEnd, true);

                    node = DatumPlane.PointProjectionOnPlane(node);
                    startPoint = DatumPlane.PointProjectionOnPlane(startPoint);

                    XYZ endPoint = startEnd;
                    // Example: a closest node 2.5 away in 2D gives a length of 2.51. The same
                    // length goes to the intersector and to the connection helper.
                    length = PointUtils.Get2DDistance(node, endPoint) + 0.01;

                    // Unbound line upward from startPoint. The profile intersections along it
                    // become the candidate bottom and top of the stud.
                    Line insertCurve = LineUtils.NewLineUnbound(startPoint, topDir);

                    List<XYZ> points =
                        intersector.Intersect(insertCurve, length);

                    XYZ_ByDirectionComparer comparerDir = new XYZ_ByDirectionComparer(topDir);

                    if (points != null && points.Count > 0)
                    {
                        //sort by distance 
                        points.Sort(comparerDir);
                        //push to plane
                        points = DatumPlane.PushPointsOnPlane(points);
                        // At least two points are required after pushing onto the plane. Points
                        // between the first and the last are ignored.
                        if (points != null && points.Count >= 2)
                        {
                            // Sorted again because pushing onto the plane can change the order.
                            // The lowest point becomes the bottom and the highest the top.
                            points.Sort(comparerDir);

                            var fromTo = points;
                            VerticalFrameSegment result = new VerticalFrameSegment(LineUtils.NewLineBound(fromTo.First(), fromTo.Last()), 99,
                               FrameSide.Left);

                            // Connected top and bottom segment ids are looked up at the two end
                            // points, using the same search length.
                            var c = ConnectsToTopBottomProfileHelper.GetFromFrame(frame, length);
                            result.TopUID = c.GetConnectedTopSegmentUid(fromTo.Last());
                            result.BottomUID = c.GetConnectedBottomSegmentUid(fromTo.First());

                            additionalVertical = result;
                        }
                    }
                }
                catch { }
            }
            catch { }

            // Null when there are fewer than two intersection points or any step throws.
            return additionalVertical;
        }


        /// <summary>
        /// Segments of the left group are tried first, then the right group. The first segment the
        /// point lies on, at zero distance after projection, wins. If none matches, the search
        /// falls back to a king stud join.
        /// </summary>
        public static T FindJoinsToProfile<T>(XYZ point,
            DataClasses.LeftProfileSegmentGroup<T> leftSegmentGroup,
            DataClasses.RightProfileSegmentGroup<T> rightSegmentGroup,
            XYZ bottomToTop,
            out XYZ intersectionPoint, double lengthenDist = 0) where T : ProfileSegment
        {
            // Each test resets the out point, so it is null after a failed search. The king stud
            // search at the end then assigns it.
            intersectionPoint = null;

            //INTERSECT SEGMENTS TO CREATE TRIANGLE FIRST
            try
            {
                if (leftSegmentGroup != null)
                {
                    foreach (T segment in leftSegmentGroup.Segments)
                    {
                        // A segment matches only if the point lies on its curve, lengthened by
                        // lengthenDist when that is non-zero. The left group wins when both groups
                        // contain a match.
                        if (IsPointPerpendicularAndZeroDistanceToSegment(point, segment.ProfileCurve, out intersectionPoint, lengthenDist))
                        {
                            return segment;
                        }
                    }
                }

                if (rightSegmentGroup != null)
                {
                    foreach (T segment in rightSegmentGroup.Segments)
                    {
                        if (IsPointPerpendicularAndZeroDistanceToSegment(point, segment.ProfileCurve, out intersectionPoint, lengthenDist))
                        {
                            return segment;
                        }
                    }
                }
            }
            catch { }


            //EXTEND THE NEW KING STUD TO JOIN
            return DataClasses.Opening.FrameOpeningUtils.FindJoinsToKingStud
                <T>(point, leftSegmentGroup, rightSegmentGroup, out intersectionPoint, bottomToTop, lengthenDist);
        }

        /// <summary>
        /// 
        /// Bug for curves of length zero!!
        /// </summary>
        /// <returns></returns>
        static bool IsPointPerpendicularAndZeroDistanceToSegment(XYZ point, Classes.Profile.ProfileCurve profileCurve, out XYZ projectionPoint, double lengthenDist = 0)
        {
            // Null curves, failed projections and errors all return false with a null projection
            // point.
            projectionPoint = null;

            try
            {
                if (profileCurve != null)
                {
                    Curve worldCurve = profileCurve.GetCurve();
                    // The same lengthenDist is applied at both ends. Zero skips the lengthening,
                    // so the curve is tested as stored.
                    if (!lengthenDist.IsZero())
                    {
                        worldCurve = worldCurve.LenthenCurve(lengthenDist, lengthenDist);
                    }
                    var intersectionV = ProjectionUtils.GetPointProjected(worldCurve, point);//sheathing have 0.00390625 thickness (in feet unit)
                    if (intersectionV != null)
                    {

                        var v = VectorUtils.GetVector(point, intersectionV);
                        // IsAlmostEqualTo compares the gap vector to zero within Revit's default
                        // tolerance, so a point that is nearly on the curve still matches.
                        if (v.IsAlmostEqualTo(XYZ.Zero))
                        {
                            projectionPoint = intersectionV;
                            return true;
                        }
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Shorten Top to Bottom
        /// Only with WallEnds
        /// Doesn't shorten bottom to TOP
        /// 
        /// EndFrameSegments  L/R already Exists
        /// </summary>
        public static void ShortehnTopToSide(Autodesk.Revit.DB.Document doc,
            HostObjectProfileInLayer frameHostProfile, DataClasses.Profile.TopProfileModel neededTop,
            DataClasses.Profile.BottomProfileModel neededBottom,
            TotalFrame totalWallFrame, WallFramingManager frameManager)
        {
            try
            {
                // The vectors come from the frame's stored info, not from a manager's
                // FramesVectors.
                FrameVectors frameVectors = totalWallFrame.CommonWallFrameInfo.FrameV;
                // Roof hosts trim the top plates with rotation by slope; other host types do not.
                bool rotateBySlopeTop = GLOBAL_STATE.IsRoof();
                try
                {
                    EndFrameSegment leftWallEndSegment = totalWallFrame.SideSegments
                                .FirstOrDefault(x => x.Side == FrameSide.Left);

                    if (leftWallEndSegment != null)
                    {
                        // A side with a framing beam trims the top plate at that beam. A side
                        // without one falls to the triangle routine, which works only for triangle
                        // ends.
                        FamilyInstance leftHorizontal = leftWallEndSegment.GetFirstFramingBeam(doc);
                        if (leftHorizontal != null)
                        {
                            // The plane normal is the beam direction crossed with the frame
                            // normal, which gives a plane across the beam through its start.
                            Plane startPlane = PlaneUtils.NewPlane(leftHorizontal.GetVectorOfElementLocationLine().CrossProduct(frameVectors.Normal),
                                leftHorizontal.GetLocationCurveCurve().GetEndPoint(0));

                           

                            DataClasses.LeftProfileSegmentGroup<DataClasses.Plate.Segments.TopProfileSegment> leftSegmentGroup = neededTop.LeftSegmentGroup;
                            DataClasses.RightProfileSegmentGroup<DataClasses.Plate.Segments.TopProfileSegment> rightSegmentGroup = neededTop.RightSegmentGroup;
                            // The top segment closest to the plane, from either group, is the one
                            // trimmed.
                            DataClasses.Plate.Segments.TopProfileSegment profileSegment = Utils.ProfileSegmentUtils.GetSegmentClosestToPlane
                                <DataClasses.Plate.Segments.TopProfileSegment>(startPlane, leftSegmentGroup.Segments, rightSegmentGroup.Segments);

                            if (profileSegment != null)
                            {
                                // A segment already lengthened at its start is not trimmed. Unless
                                // the side is a V-join, half of GetB of the beam is added instead.
                                // Example: GetB 0.15 adds 0.075.
                                if (profileSegment.LengthenAnalyticalLines0.IsDoublesEqual(0))
                                {
                                    Utils.ProfileSegmentUtils.ShothenLenghenSegmentToPlane(
                                    startPlane,
                                    profileSegment,
                                    false,
                                    false,
                                    null,
                                    rotateBySlopeTop);
                                }
                                else
                                {
                                    if (!leftWallEndSegment.JoinType.IsVJoin())
                                    {
                                        profileSegment.LengthenAnalyticalLines0 += leftHorizontal.GetB() / 2;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The triangle routine ignores sides that are not triangles, so such a
                            // side is left untouched.
                            ShorthenTopToBottom(frameVectors, frameHostProfile,
                           neededTop, neededBottom,
                           totalWallFrame, leftWallEndSegment, frameManager);
                        }
                    }
                }
                catch { }

                // The right side repeats the left logic using the end values
                // (LengthenAnalyticalLines1). Each side has its own try, so a failure on the left
                // does not skip the right.
                try
                {
                    EndFrameSegment rightWallEndSegment = totalWallFrame.SideSegments
                                .FirstOrDefault(x => x.Side == FrameSide.Right);

                    if (rightWallEndSegment != null)
                    {
                        FamilyInstance rightHorizontal = rightWallEndSegment.GetFirstFramingBeam(doc);
                        if (rightHorizontal != null)
                        {
                            Plane startPlane = PlaneUtils.NewPlane(rightHorizontal.GetVectorOfElementLocationLine().CrossProduct(frameVectors.Normal),
                                rightHorizontal.GetLocationCurveCurve().GetEndPoint(0));

                            DataClasses.LeftProfileSegmentGroup<DataClasses.Plate.Segments.TopProfileSegment> leftSegmentGroup = neededTop.LeftSegmentGroup;
                            DataClasses.RightProfileSegmentGroup<DataClasses.Plate.Segments.TopProfileSegment> rightSegmentGroup = neededTop.RightSegmentGroup;
                            DataClasses.Plate.Segments.TopProfileSegment profileSegment = Utils.ProfileSegmentUtils.GetSegmentClosestToPlane
                                <DataClasses.Plate.Segments.TopProfileSegment>(startPlane, leftSegmentGroup.Segments, rightSegmentGroup.Segments);

                            if (profileSegment != null)
                            {
                                if (profileSegment.LengthenAnalyticalLines1.IsDoublesEqual(0))
                                {
                                    Utils.ProfileSegmentUtils.ShothenLenghenSegmentToPlane(
                                    startPlane,
                                    profileSegment,
                                    false,
                                    false,
                                    null,
                                    rotateBySlopeTop);
                                }
                                else
                                {
                                    if (!rightWallEndSegment.JoinType.IsVJoin())
                                    {
                                        profileSegment.LengthenAnalyticalLines1 += rightHorizontal.GetB() / 2;
                                    }
                                }
                            }
                        }
                        else
                        {
                            ShorthenTopToBottom(frameVectors, frameHostProfile,
                          neededTop, neededBottom,
                          totalWallFrame, rightWallEndSegment, frameManager);
                        }
                    }
                }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// Only if triangle
        /// 
        /// </summary>
        /// <param name="wallEndSegment"></param>
        /// <returns></returns>
        public static DataClasses.Plate.Segments.BottomProfileSegment GetBottomIntersectingSegmentTriangleSituation(EndFrameSegment wallEndSegment,
            DataClasses.Profile.TopProfileModel neededTop, DataClasses.Profile.BottomProfileModel neededBottom, FrameVectors frameVectors)
        {
            if (wallEndSegment.IsTriangle())
            {
                // Plane through the start of the end segment curve, with normal BottomToTop
                // crossed with the frame normal.
                Plane curvePlane = PlaneUtils.NewPlane(frameVectors.BottomToTop.CrossProduct(frameVectors.Normal),
                    wallEndSegment.ProfileCurve.GetStartPoint());

                DataClasses.LeftProfileSegmentGroup<DataClasses.Plate.Segments.TopProfileSegment> leftSegmentGroup = neededTop.LeftSegmentGroup;
                DataClasses.RightProfileSegmentGroup<DataClasses.Plate.Segments.TopProfileSegment> rightSegmentGroup = neededTop.RightSegmentGroup;
                DataClasses.Plate.Segments.TopProfileSegment profileSegment = Utils.ProfileSegmentUtils.
                    GetSegmentClosestToPlane<DataClasses.Plate.Segments.TopProfileSegment>(curvePlane,
                                                                                                leftSegmentGroup.Segments,
                                                                                                rightSegmentGroup.Segments);

                // The top segment only gates the result. The bottom segment closest to the same
                // plane is what gets returned.
                if (profileSegment != null)
                {
                    DataClasses.LeftProfileSegmentGroup<DataClasses.Plate.Segments.BottomProfileSegment> leftSegmentGroupB = neededBottom.LeftSegmentGroup;
                    DataClasses.RightProfileSegmentGroup<DataClasses.Plate.Segments.BottomProfileSegment> rightSegmentGroupB = neededBottom.RightSegmentGroup;

                    return Utils.ProfileSegmentUtils.GetSegmentClosestToPlane<DataClasses.Plate.Segments.BottomProfileSegment>(curvePlane,
                       leftSegmentGroupB.Segments,
                       rightSegmentGroupB.Segments);
                }
            }

            return null;
        }

        /// <summary>
        /// Only triangle ends. The top segment is shortened to where the insert lines of the top
        /// and bottom plates intersect.
        /// </summary>
        static void ShorthenTopToBottom(FrameVectors frameVectors, HostObjectProfileInLayer frameHostProfile,
           DataClasses.Profile.TopProfileModel neededTop, DataClasses.Profile.BottomProfileModel neededBottom,
           TotalFrame frame, EndFrameSegment wallEndSegment,
                WallFramingManager frameManager)
        {
            if (wallEndSegment.IsTriangle())
            {
                // The bottom segment may be null; the inner overload then does nothing.
                DataClasses.Plate.Segments.BottomProfileSegment bottomSegment = GetBottomIntersectingSegmentTriangleSituation(
                    wallEndSegment, neededTop, neededBottom, frameVectors);

                Plane curvePlane = PlaneUtils.NewPlane(frameVectors.BottomToTop.CrossProduct(frameVectors.Normal),
                        wallEndSegment.ProfileCurve.GetStartPoint());

                DataClasses.LeftProfileSegmentGroup<DataClasses.Plate.Segments.TopProfileSegment> leftSegmentGroup = neededTop.LeftSegmentGroup;
                DataClasses.RightProfileSegmentGroup<DataClasses.Plate.Segments.TopProfileSegment> rightSegmentGroup = neededTop.RightSegmentGroup;
                DataClasses.Plate.Segments.TopProfileSegment topSegment = Utils.ProfileSegmentUtils.
                    GetSegmentClosestToPlane<DataClasses.Plate.Segments.TopProfileSegment>(curvePlane,leftSegmentGroup.Segments, rightSegmentGroup.Segments);

                // A null top segment also ends the routine without changes.
                if (topSegment != null)
                {
                    ShorthenTopToBottom(frameVectors, frameHostProfile,
                   neededTop, neededBottom,
                    frame, bottomSegment, topSegment, curvePlane, wallEndSegment, frameManager);
                }
            }
        }

        /// <summary>
        /// Only triangle ends with both a top and a bottom segment. Left ends write the start
        /// slope, flange and lengthen face. Right ends write the end slope and flange only.
        /// </summary>
        public static void SetSlopeTopTriangle(EndFrameSegment wallEndSegment,
            TotalFrame frame, DataClasses.Profile.TopProfileModel neededTop,
            DataClasses.Profile.BottomProfileModel neededBottom, FrameVectors frameVectors, Document doc)
        {
            if (wallEndSegment.IsTriangle())
            {
                DataClasses.Plate.Segments.BottomProfileSegment bottomSegment =
                    GetBottomIntersectingSegmentTriangleSituation(
                    wallEndSegment, neededTop, neededBottom, frameVectors);

                Plane curvePlane = PlaneUtils.NewPlane(frameVectors.BottomToTop.CrossProduct(frameVectors.Normal),
                        wallEndSegment.ProfileCurve.GetStartPoint());

                DataClasses.LeftProfileSegmentGroup<DataClasses.Plate.Segments.TopProfileSegment> leftSegmentGroup = neededTop.LeftSegmentGroup;
                DataClasses.RightProfileSegmentGroup<DataClasses.Plate.Segments.TopProfileSegment> rightSegmentGroup = neededTop.RightSegmentGroup;
                DataClasses.Profile.ProfileSegment topSegment = Utils.ProfileSegmentUtils.
                    GetSegmentClosestToPlane<DataClasses.Plate.Segments.TopProfileSegment>(curvePlane,leftSegmentGroup.Segments, rightSegmentGroup.Segments);

                if (topSegment != null && bottomSegment != null)
                {
                    // The slope is computed once from both segments and written to the start or
                    // the end depending on the side.
                    double val = Utils.MitterByParameters.GetStartSlopeNewWay(DataClasses.TotalFrameExtensionMethods.IsTopRotateBySlope(frame, topSegment), frame, topSegment, bottomSegment,
                         frame.CommonWallFrameInfo.FrameV.BottomToTop);

                    if (wallEndSegment.Side == FrameSide.Left)
                    {
                        topSegment.SlopeP0 = val;
                        topSegment.SlopeP0onZPlane = BeamCreator.GetSlopeOnZPlaneFromPerpendicularV1(bottomSegment.ProfileCurve.GetVector(), topSegment.ProfileCurve.GetVector());

                        // The left lengthen takes the bottom segment's face plane only when it
                        // exists. Otherwise the segment keeps its previous value.
                        if (bottomSegment.CurveFacePlane != null)
                        {
                            topSegment.LeftLengthen = bottomSegment.CurveFacePlane;
                        }

                        topSegment.StartFlange = PlateFrameExtensionUtils.GetLastConnectableElementFlangeBottomPlate(frame, doc, bottomSegment, true);
                        topSegment.StartFlangeType = StartFlangeType.External;
                    }
                    else
                    {
                        topSegment.SlopeP1 = val;
                        topSegment.SlopeP1onZPlane = BeamCreator.GetSlopeOnZPlaneFromPerpendicularV1(bottomSegment.ProfileCurve.GetVector(), topSegment.ProfileCurve.GetVector());
                        topSegment.EndFlange = PlateFrameExtensionUtils.GetLastConnectableElementFlangeBottomPlate(frame, doc, bottomSegment, true);
                        topSegment.EndFlangeType = StartFlangeType.External;
                    }
                }
            }
        }

        /// <summary>
        /// The plane normal points to the left for right ends and to the right for left ends.
        /// </summary>
        public static void SetSlopeBottomTriangle(EndFrameSegment wallEndSegment, Document doc,
            TotalFrame frame, DataClasses.Profile.TopProfileModel neededTop,
          DataClasses.Profile.BottomProfileModel neededBottom, FrameVectors frameVectors)
        {
            if (wallEndSegment.IsTriangle())
            {
                // The top segment is found first. If none is found, the calls below that read its
                // curve throw.
                DataClasses.Plate.Segments.TopProfileSegment topSegment =
                    GetTopIntersectingSegmentTriangleSituation(
                    wallEndSegment, neededBottom, neededTop, frameVectors);

                // Plane normal LeftToRight for left ends, replaced by its negation for right ends,
                // through the end segment's curve start.
                Plane curvePlane = PlaneUtils.NewPlane(frameVectors.LeftToRight,
                        wallEndSegment.ProfileCurve.GetStartPoint());

                if (wallEndSegment.Side == FrameSide.Right)
                {
                    curvePlane = PlaneUtils.NewPlane(frameVectors.LeftToRight.Negate(),
                        wallEndSegment.ProfileCurve.GetStartPoint());
                }

                DataClasses.LeftProfileSegmentGroup<DataClasses.Plate.Segments.BottomProfileSegment> leftSegmentGroup = neededBottom.LeftSegmentGroup;
                DataClasses.RightProfileSegmentGroup<DataClasses.Plate.Segments.BottomProfileSegment> rightSegmentGroup = neededBottom.RightSegmentGroup;
                DataClasses.Profile.ProfileSegment bottomSegment = Utils.ProfileSegmentUtils.
                    GetSegmentClosestToPlane<DataClasses.Plate.Segments.BottomProfileSegment>(curvePlane,
                                                                                                leftSegmentGroup.Segments,
                                                                                                rightSegmentGroup.Segments);

                if (bottomSegment != null)
                {
                    // The bottom direction is captured before any slope is written. It is used for
                    // the Z-plane slopes and the second-segment angles below.
                    var origionalX = bottomSegment.ProfileCurve.GetVector();

                    // GetEndSlopeNewWay here, while the top routine uses GetStartSlopeNewWay. The
                    // value goes to the end for right ends and to the start for left ends.
                    double val = Utils.MitterByParameters.GetEndSlopeNewWay(DataClasses.TotalFrameExtensionMethods.IsBottomRotateBySlope(frame, bottomSegment), frame, bottomSegment, topSegment, frame.CommonWallFrameInfo.FrameV.BottomToTop);

                    if (wallEndSegment.Side == FrameSide.Right)
                    {
                        bottomSegment.SlopeP1 = val;
                        bottomSegment.SlopeP1onZPlane = BeamCreator.GetSlopeOnZPlaneFromPerpendicularV1(topSegment.ProfileCurve.GetVector(), origionalX);

                        bottomSegment.EndFlange = PlateFrameExtensionUtils.GetLastConnectableElementFlangeTopPlate(frame, topSegment, doc, true);
                        bottomSegment.EndFlangeType = StartFlangeType.External;
                    }
                    else
                    {
                        bottomSegment.SlopeP0 = val;
                        bottomSegment.SlopeP0onZPlane = BeamCreator.GetSlopeOnZPlaneFromPerpendicularV1(topSegment.ProfileCurve.GetVector(), origionalX);
                        bottomSegment.StartFlange = PlateFrameExtensionUtils.GetLastConnectableElementFlangeTopPlate(frame, topSegment, doc, true);
                        bottomSegment.StartFlangeType = StartFlangeType.External;
                    }

                    //miter flange bug with contstant `sum(miter,pitch) on pad
                    if (!frame.CommonWallFrameInfo.ToolsSettings.MitterTopBottomPlates.Value &&
                        GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                    {
                        // The second segment is the first other segment in the left group, or else
                        // in the right group. With only one bottom segment nothing more happens.
                        DataClasses.Plate.Segments.BottomProfileSegment secondBottomSegment = neededBottom.LeftSegmentGroup.Segments.Find(x => x.UID != bottomSegment.UID);
                        if (secondBottomSegment == null)
                        {
                            secondBottomSegment = neededBottom.RightSegmentGroup.Segments.Find(x => x.UID != bottomSegment.UID);
                        }

                        if (secondBottomSegment != null)
                        {
                            var pp = secondBottomSegment.ProfileCurve.GetVector();
                            XYZ pC = pp.CrossProduct(frame.CommonWallFrameInfo.FrameV.Normal);
                            XYZ originalPerpendicular = origionalX.CrossProduct(frame.CommonWallFrameInfo.FrameV.Normal);

                            // Each minimum takes the nearer of the two normal directions. If the
                            // two segments are perpendicular, each vector is parallel to the
                            // other's normal, so both minima are 0.
                            double min = Math.Min(AngleUtils.GetRealAngle(pC, origionalX), AngleUtils.GetRealAngle(pC.Negate(), origionalX));

                            double min2 = Math.Min(AngleUtils.GetRealAngle(originalPerpendicular, pp), AngleUtils.GetRealAngle(originalPerpendicular.Negate(), pp));

                            // The signs differ by side. Right ends write -min2 at this segment's
                            // start and +min at the other segment's end. Left ends write +min2 and
                            // -min at the mirrored ends.
                            if (wallEndSegment.Side == FrameSide.Right)
                            {
                                bottomSegment.SlopeP0 = -min2;
                                secondBottomSegment.SlopeP1 = min;
                            }
                            else
                            {
                                bottomSegment.SlopeP1 = min2;
                                secondBottomSegment.SlopeP0 =-min;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Angle between the bottom segment and the normal to the top segment, taking the smaller
        /// of the two normal directions, so it never exceeds 90°. When not rotated by slope, both
        /// vectors are flattened to Z = 0 first. Returns 0 on error.
        /// </summary>
        public static double GetSlopeBetweetTopAndBottomSegment(DataClasses.TotalFrame frame, bool rotateBySlope, ProfileSegment bottomSegment, ProfileSegment topSegment)
        {
            double val = 0;
            try
            {
                var origionalX = bottomSegment.ProfileCurve.GetVector();
                var pp = topSegment.ProfileCurve.GetVector();

                XYZ perpendicular = pp.CrossProduct(frame.CommonWallFrameInfo.FrameV.Normal);
                // When not rotated by slope, the perpendicular is recomputed with world Z instead
                // of the frame normal, after both vectors are flattened.
                if (!rotateBySlope)
                {
                    origionalX = PointUtils.GetXYZWithZ(origionalX, 0);
                    pp = PointUtils.GetXYZWithZ(pp, 0);
                    perpendicular = pp.CrossProduct(XYZ.BasisZ);
                }

                val = Math.Min(AngleUtils.GetRealAngle(perpendicular, origionalX), AngleUtils.GetRealAngle(perpendicular.Negate(), origionalX));
            }
            catch { }

            return val;
        }

        /// <summary>
        /// Moves the plane to the insert line intersection, then shortens the top segment to it.
        /// The lengthened end is tagged with the bottom segment's face normal. A triangle side
        /// curve is projected onto the same plane so it stays consistent with the segment.
        /// </summary>
        static void ShorthenTopToBottom(FrameVectors frameVectors, HostObjectProfileInLayer frameHostProfile,
           DataClasses.Profile.TopProfileModel neededTop, DataClasses.Profile.BottomProfileModel neededBottom,
           TotalFrame frame, DataClasses.Plate.Segments.BottomProfileSegment bottomSegment,
           DataClasses.Plate.Segments.TopProfileSegment topSegment, Plane startPlane,
           EndFrameSegment wallEndSegment,
                WallFramingManager frameManager)
        {
            if (bottomSegment != null && topSegment != null)
            {
                // Both insert lines use the last connectable beam center, with 0 passed to each
                // calculator.
                PlateInsertLineType insertLineType = PlateInsertLineType.LastConnectableBeamCenter;
                Curve topLine = new TopProfileInsertLineCalculator(frameManager, 0).GetTopInsertCurve(topSegment, insertLineType);
                Curve bottomLine =
                      new BottomProfileInsertLineCalculator(frameManager, 0).GetBottomSegmentInsertCurve2(bottomSegment, insertLineType);

                //should be curve otherwise mess can appear
                if (topLine != null && bottomLine != null)
                {
                    // The lines are made unbound, so the intersection may lie beyond either
                    // plate's ends.
                    XYZ intersectionPoint = IntersectionUtils.GetCurvesIntersectionPoint(CurveUtils.MakeUnbound(topLine),
                        CurveUtils.MakeUnbound(bottomLine));

                    if (intersectionPoint != null)
                    {
                        startPlane = PlaneUtils.NewPlane(startPlane.Normal, intersectionPoint);
                        // Skipped when the start already has analytical lengthening, mirroring the
                        // side-trimming rule.
                        if (topSegment.LengthenAnalyticalLines0.IsDoublesEqual(0))
                        {
                            Utils.ProfileSegmentUtils.ShothenLenghenSegmentToPlane(
                            startPlane,
                            topSegment,
                            false,
                            false,
                            (seg, startLengthened) =>
                            {
                                // The callback reports which end was lengthened. That end records
                                // the bottom face normal and the start of the bottom insert line
                                // as an external lengthening.
                                if (startLengthened)
                                {
                                    seg.LeftLengthen = new EndLengthen(new BottomProfileSegmentsFacePlaneFiller(frameManager.Frame).GetNormal(bottomSegment), bottomLine.GetEndPoint(0),
                                            EndLengthenType.ExternallyLengthenedByOtherElements);
                                }
                                else
                                {
                                    seg.RightLengthen = new EndLengthen(new BottomProfileSegmentsFacePlaneFiller(frameManager.Frame).GetNormal(bottomSegment), bottomLine.GetEndPoint(0),
                                            EndLengthenType.ExternallyLengthenedByOtherElements);
                                }
                            },
                            false);

                            if (wallEndSegment != null)
                            {
                                if (wallEndSegment.IsTriangle())
                                {
                                    wallEndSegment.ProfileCurve.SetCurve(ProjectionUtils.CurveProjectionOnPlane(wallEndSegment.ProfileCurve.GetCurve(), startPlane));
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Only triangle ends. The bottom plate is shortened to the top plate intersection.
        /// </summary>
        static void ShorthentBottomToTop(FrameVectors frameVectors, HostObjectProfileInLayer frameHostProfile,
           DataClasses.Profile.BottomProfileModel neededBottom, DataClasses.Profile.TopProfileModel neededTop,
           DataClasses.TotalFrame totalWallFrame, EndFrameSegment wallEndSegment,
                WallFramingManager frameManager)
        {
            if (wallEndSegment.IsTriangle())
            {
                // The top segment may be null; the inner overload then does nothing.
                DataClasses.Plate.Segments.TopProfileSegment intersectedSegment = GetTopIntersectingSegmentTriangleSituation(
                    wallEndSegment, neededBottom, neededTop, frameVectors);
                Plane curvePlane = PlaneUtils.NewPlane(frameVectors.LeftToRight,
                        wallEndSegment.ProfileCurve.GetStartPoint());

                if (wallEndSegment.Side == FrameSide.Right)
                {
                    curvePlane = PlaneUtils.NewPlane(frameVectors.LeftToRight.Negate(),
                        wallEndSegment.ProfileCurve.GetStartPoint());
                }

                DataClasses.LeftProfileSegmentGroup<DataClasses.Plate.Segments.BottomProfileSegment> leftSegmentGroup = neededBottom.LeftSegmentGroup;
                DataClasses.RightProfileSegmentGroup<DataClasses.Plate.Segments.BottomProfileSegment> rightSegmentGroup = neededBottom.RightSegmentGroup;
                DataClasses.Plate.Segments.BottomProfileSegment bottomSegment = Utils.ProfileSegmentUtils.
                    GetSegmentClosestToPlane<DataClasses.Plate.Segments.BottomProfileSegment>(curvePlane,
                                                                                                leftSegmentGroup.Segments,
                                                                                                rightSegmentGroup.Segments);

                if (bottomSegment != null)
                {
                    // Runs only with a bottom segment found. The closest-to-plane search is
                    // repeated here, independent of the one inside the helper.
                    ShorthentBottomToTop(frameHostProfile,
                    neededBottom, neededTop,
                    totalWallFrame, intersectedSegment, bottomSegment, curvePlane, wallEndSegment, frameManager);
                }
            }
        }

        private static DataClasses.Plate.Segments.TopProfileSegment GetTopIntersectingSegmentTriangleSituation(EndFrameSegment wallEndSegment,
            DataClasses.Profile.BottomProfileModel neededBottom, DataClasses.Profile.TopProfileModel neededTop, FrameVectors frameVectors)
        {
            if (wallEndSegment.IsTriangle())
            {
                // The same side-dependent plane as the bottom slope routine. The bottom segment
                // closest to it only gates the search, and the closest top segment is returned.
                Plane curvePlane = PlaneUtils.NewPlane(frameVectors.LeftToRight,
                    wallEndSegment.ProfileCurve.GetStartPoint());

                if (wallEndSegment.Side == FrameSide.Right)
                {
                    curvePlane = PlaneUtils.NewPlane(frameVectors.LeftToRight.Negate(),
                        wallEndSegment.ProfileCurve.GetStartPoint());
                }

                DataClasses.LeftProfileSegmentGroup<DataClasses.Plate.Segments.BottomProfileSegment> leftSegmentGroup = neededBottom.LeftSegmentGroup;
                DataClasses.RightProfileSegmentGroup<DataClasses.Plate.Segments.BottomProfileSegment> rightSegmentGroup = neededBottom.RightSegmentGroup;
                DataClasses.Plate.Segments.BottomProfileSegment bottomSegment = Utils.ProfileSegmentUtils.
                    GetSegmentClosestToPlane<DataClasses.Plate.Segments.BottomProfileSegment>(curvePlane,
                                                                                                leftSegmentGroup.Segments,
                                                                                                rightSegmentGroup.Segments);

                // Without a bottom segment the method returns null even if top segments exist.
                if (bottomSegment != null)
                {
                    DataClasses.LeftProfileSegmentGroup<DataClasses.Plate.Segments.TopProfileSegment> leftSegmentGroupT = neededTop.LeftSegmentGroup;
                    DataClasses.RightProfileSegmentGroup<DataClasses.Plate.Segments.TopProfileSegment> rightSegmentGroupT = neededTop.RightSegmentGroup;
                    return Utils.ProfileSegmentUtils.GetSegmentClosestToPlane<DataClasses.Plate.Segments.TopProfileSegment>(curvePlane,
                       leftSegmentGroupT.Segments,
                       rightSegmentGroupT.Segments);
                }
            }

            return null;
        }

        /// <summary>
        /// Mirror of the top routine. It only acts on a segment with no analytical lengthening at
        /// the start.
        /// </summary>
        static void ShorthentBottomToTop(HostObjectProfileInLayer frameHostProfile,
           DataClasses.Profile.BottomProfileModel neededBottom, DataClasses.Profile.TopProfileModel neededTop,
           TotalFrame frame, DataClasses.Plate.Segments.TopProfileSegment topSegment,
           DataClasses.Plate.Segments.BottomProfileSegment bottomSegment, Plane startPlane,
           EndFrameSegment wallEndSegment,
                WallFramingManager frameManager)
        {
            // bottomSegment is not checked here; the only caller passes it only when it is not
            // null.
            if (topSegment != null)
            {
                PlateInsertLineType insertLineType = PlateInsertLineType.LastConnectableBeamCenter;
                Curve topLine =
                    new TopProfileInsertLineCalculator(frameManager, 0).GetTopInsertCurve(topSegment, insertLineType);
                Curve bottomLine = new BottomProfileInsertLineCalculator(frameManager, 0).GetBottomSegmentInsertCurve2(bottomSegment, insertLineType);
                if (topLine != null && bottomLine != null)
                {
                    XYZ intersectionPoint = IntersectionUtils.GetCurvesIntersectionPoint(CurveUtils.MakeUnbound(topLine),
                        CurveUtils.MakeUnbound(bottomLine));

                    if (intersectionPoint != null)
                    {
                        startPlane = PlaneUtils.NewPlane(startPlane.Normal, intersectionPoint);

                        // Only the start lengthening is tested, for left and right ends alike.
                        if (bottomSegment.LengthenAnalyticalLines0.IsDoublesEqual(0))
                        {
                            Utils.ProfileSegmentUtils.ShothenLenghenSegmentToPlane(
                                startPlane,
                                bottomSegment,
                                false,
                                false,
                                (seg, startLengthened) =>
                                {
                                    if (startLengthened)
                                    {
                                        seg.LeftLengthen = new EndLengthen(new TopProfileSegmentsFacePlaneFiller(frameManager.Frame).GetNormal(topSegment),
                                             topLine.GetEndPoint(0), EndLengthenType.ExternallyLengthenedByOtherElements);//Normal must be correct
                                    }
                                    else
                                    {
                                        seg.RightLengthen = new EndLengthen(new TopProfileSegmentsFacePlaneFiller(frameManager.Frame).GetNormal(topSegment),
                                            topLine.GetEndPoint(0), EndLengthenType.ExternallyLengthenedByOtherElements);
                                    }
                                },
                                false);

                            if (wallEndSegment != null)
                            {
                                if (wallEndSegment.IsTriangle())
                                {
                                    wallEndSegment.ProfileCurve.SetCurve(ProjectionUtils.CurveProjectionOnPlane(wallEndSegment.ProfileCurve.GetCurve(), startPlane));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For There are several solutions for exact same start and end elements
        /// Always shorthen to closest
        /// Not for Wall
        /// </summary>
        /// <param name="frameHostProfile"></param>
        /// <param name="neededBottom"></param>
        /// <param name="neededTop"></param>
        public static void ShortehnBottomToSide(Autodesk.Revit.DB.Document doc,
            HostObjectProfileInLayer frameHostProfile, DataClasses.Profile.BottomProfileModel neededBottom,
            DataClasses.Profile.TopProfileModel neededTop,
            TotalFrame totalWallFrame, WallFramingManager frameManager)
        {
            try
            {
                try
                {
                    EndFrameSegment leftWallEndSegment = totalWallFrame.SideSegments
                            .FirstOrDefault(x => x.Side == FrameSide.Left);

                    if (leftWallEndSegment != null)
                    {
                        FamilyInstance leftHorizontal = leftWallEndSegment.GetFirstFramingBeam(doc);
                        if (leftHorizontal != null)
                        {
                            // Unlike the top routine, the plane normal is the stored start-to-end
                            // direction, negated on the right side, through the beam start.
                            Plane startPlane = PlaneUtils.NewPlane(totalWallFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(),
                                leftHorizontal.GetLocationCurveCurve().GetEndPoint(0));

                            DataClasses.LeftProfileSegmentGroup<DataClasses.Plate.Segments.BottomProfileSegment> leftSegmentGroup = neededBottom.LeftSegmentGroup;
                            DataClasses.RightProfileSegmentGroup<DataClasses.Plate.Segments.BottomProfileSegment> rightSegmentGroup = neededBottom.RightSegmentGroup;
                            DataClasses.Plate.Segments.BottomProfileSegment profileSegment = Utils.ProfileSegmentUtils.GetSegmentClosestToPlane
                                <DataClasses.Plate.Segments.BottomProfileSegment>(startPlane, leftSegmentGroup.Segments, rightSegmentGroup.Segments);

                            if (profileSegment != null)
                            {
                                // The first trim is followed by a search for a second uncut
                                // segment touching the same plane, so a mitred second plate is
                                // trimmed to the same plane.
                                if (profileSegment.LengthenAnalyticalLines0.IsDoublesEqual(0))
                                {
                                    Utils.ProfileSegmentUtils.ShothenLenghenSegmentToPlane(
                                    startPlane,
                                    profileSegment,
                                    false,
                                    false,
                                    null, false);

                                    //Plate => horizontal1 => Plate => Horizontal2(miter case, after creation second plate shorten toplate)
                                    DataClasses.Plate.Segments.BottomProfileSegment profileSegment2 = Utils.ProfileSegmentUtils
                                        .GetUnsiplitedSegmentClosestToPlaneCheckIfItTouchesThatPlane<DataClasses.Profile.ProfileSegment>(startPlane, neededBottom.GetBottomPlateUnCutSegments(), profileSegment)
                                                as DataClasses.Plate.Segments.BottomProfileSegment;

                                    // The second segment is the uncut one closest to the plane
                                    // other than the first. It is trimmed only if it touches the
                                    // plane.
                                    if (profileSegment2 != null)
                                    {
                                        Utils.ProfileSegmentUtils.ShothenLenghenSegmentToPlane(
                                        startPlane,
                                        profileSegment2,
                                        false,
                                        false,
                                        null, false);
                                    }
                                }
                                else
                                {
                                    if (!leftWallEndSegment.JoinType.IsVJoin())
                                    {
                                        profileSegment.LengthenAnalyticalLines0 += leftHorizontal.GetB() / 2;
                                    }
                                }
                            }
                        }
                        else
                        {
                            ShorthentBottomToTop(totalWallFrame.CommonWallFrameInfo.FrameV, frameHostProfile,
                         neededBottom, neededTop,
                         totalWallFrame, leftWallEndSegment, frameManager);
                        }
                    }
                }
                catch { }

                try
                {
                    EndFrameSegment rightWallEndSegment = totalWallFrame.SideSegments
                            .FirstOrDefault(x => x.Side == FrameSide.Right);

                    if (rightWallEndSegment != null)
                    {
                        FamilyInstance rightHorizontal = rightWallEndSegment.GetFirstFramingBeam(doc);
                        if (rightHorizontal != null)
                        {
                            Plane startPlane = PlaneUtils.NewPlane(totalWallFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ().Negate(),
                                rightHorizontal.GetLocationCurveCurve().GetEndPoint(0));

                            DataClasses.LeftProfileSegmentGroup<DataClasses.Plate.Segments.BottomProfileSegment> leftSegmentGroup = neededBottom.LeftSegmentGroup;
                            DataClasses.RightProfileSegmentGroup<DataClasses.Plate.Segments.BottomProfileSegment> rightSegmentGroup = neededBottom.RightSegmentGroup;
                            DataClasses.Plate.Segments.BottomProfileSegment profileSegment = Utils.ProfileSegmentUtils.GetSegmentClosestToPlane
                                <DataClasses.Plate.Segments.BottomProfileSegment>(startPlane, leftSegmentGroup.Segments, rightSegmentGroup.Segments);

                            if (profileSegment != null)
                            {
                                if (profileSegment.LengthenAnalyticalLines1.IsDoublesEqual(0))
                                {
                                    Utils.ProfileSegmentUtils.ShothenLenghenSegmentToPlane(
                                    startPlane,
                                    profileSegment,
                                    false,
                                    false,
                                    null, false);

                                    DataClasses.Plate.Segments.BottomProfileSegment profileSegment2 = Utils.ProfileSegmentUtils
                                           .GetUnsiplitedSegmentClosestToPlaneCheckIfItTouchesThatPlane<DataClasses.Profile.ProfileSegment>(startPlane, neededBottom.GetBottomPlateUnCutSegments(), profileSegment)
                                                   as DataClasses.Plate.Segments.BottomProfileSegment;

                                    if (profileSegment2 != null)
                                    {
                                        Utils.ProfileSegmentUtils.ShothenLenghenSegmentToPlane(
                                        startPlane,
                                        profileSegment2,
                                        false,
                                        false,
                                        null, false);
                                    }
                                }
                                else
                                {
                                    if (!rightWallEndSegment.JoinType.IsVJoin())
                                    {
                                        profileSegment.LengthenAnalyticalLines1 += rightHorizontal.GetB() / 2;
                                    }
                                }
                            }
                        }
                        else
                        {
                            ShorthentBottomToTop(totalWallFrame.CommonWallFrameInfo.FrameV, frameHostProfile,
                         neededBottom, neededTop,
                         totalWallFrame, rightWallEndSegment, frameManager);
                        }
                    }
                }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// Created once with opening boxes. Later calls return the same updater, so the splits
        /// stored in it are shared.
        /// </summary>
        private FramingUpdater GetFramingUpdater()
        {
            if (_reUpdater == null)
            {
                // Opening boxes are captured once at creation with these flags. Later calls return
                // the same updater without refreshing them.
                _reUpdater = new FramingUpdater(FrameHost.Document, FrameHost,
                    this.Frame.GetConfigurationType(),
                    FrameHostProfile)
                {
                    _frameManager = this,
                    _frame = Frame,
                    OpeningBoxes = Classes.Bounding.OrientedXyzBoxUtils.GetOpeningBoxes(Frame, FrameHost.Document, false, true, false, true, null),
                };
            }

            return _reUpdater;
        }

        public FramePolygon GetFramePolygon()
        {
            if (_framePolygon == null)
            {
                // Builds the updater first if needed, so calling this before FrameWall fixes the
                // opening boxes the updater keeps.
                _framePolygon = FramePolygon.GetFramePolygon(GetFramingUpdater());
            }
            return _framePolygon;
        }

        /// <summary>
        /// Runs only for main frames aligned to the grid.
        /// </summary>
        public void AllignFramingByBasePointIfNeeded()
        {
            if (Frame.GetConfigurationType().IsMainFrame() && Frame.DefaultFrameInfo.DefaultVerticalStudsInfo.AllignWithGrid)
            {
                Update.Allign.FrameAllignByProjectBasePointUtils.UpdateStudAllignemenByProjectBasePoint(this);
            }
        }

        /// <summary>
        /// Midway between the side stud nodes, moved up to the top of the profile. If that fails,
        /// the midpoint of the highest profile points is used. Floors are first transformed into a
        /// wall-like position. With a single top point, that point is used. Returns null when
        /// everything fails.
        /// </summary>
        public XYZ GetProfileTopCenterPoint()
        {
            XYZ result = null;
            try
            {
                try
                {
                    // The stored start-to-end direction serves as leftDir for both end points.
                    XYZ leftDir = Frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
                    XYZ left = null;
                    XYZ right = null;
                    GetStartEndPointsForVerticalStudPlacement(Frame, leftDir, ref left, ref right);

                    // The stud nodes are the end points moved inward by the side offsets. Example
                    // on a flat plane: ends at 0 and 10 along the direction with offsets 1 and 2
                    // give nodes at 1 and 8, middle 4.5.
                    XYZ nodeForStudStart = left + Frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ() * Frame.GetSideOffset(FrameSide.Left);
                    XYZ nodeForStudEnd = right + Frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ().Negate() * Frame.GetSideOffset(FrameSide.Right);

                    XYZ middle = DatumPlane.GetMiddlePoint(nodeForStudStart, nodeForStudEnd, Frame.CommonWallFrameInfo.FrameV.Normal);
                    // The middle is moved along BottomToTop onto the top curves of the profile
                    // model. This read may build the model.
                    middle = (FrameHostProfileCurveModel.IntersectWithTop(middle, FramesVectors.BottomToTop, false));

                    return middle;
                }
                catch { }

                // Wall fallback: the middle of the highest profile points, adjusted for arcs. With
                // one point, that point is used; a null or empty list throws and the method
                // returns null.
                if (FrameHost.ParentHost is Wall)
                {
                    var p = BaseProfileManager.GetMaxZProfilePoints(FrameHostProfile.Profile);
                    // Other hosts are mapped into a wall-like position, the highest points are
                    // found there, and the middle is mapped back by the same transform.
                    if (p != null && p.Count > 1)
                    {
                        result = (DatumPlane.RecalculateMiddlePointIfArc(BaseProfileManager.GetMiddlePoint(p), Frame.CommonWallFrameInfo.FrameV.Normal));
                    }
                    else result = p[0];
                }
                else
                {
                    var trans = FloorUtils.GetFloorTransformToWallPossiton(DatumPlane.BottomToTop, DatumPlane.LeftToRight);
                    var p = BaseProfileManager.GetMaxZProfilePointsFloor(FrameHostProfile.Profile, trans);
                    if (p != null && p.Count > 1)
                    {
                        var m = BaseProfileManager.GetMiddlePoint(p);
                        m = trans.OfPoint(m);
                        result = DatumPlane.RecalculateMiddlePointIfArc(m, Frame.CommonWallFrameInfo.FrameV.Normal);
                    }
                    else result = DatumPlane.RecalculateMiddlePointIfArc(trans.OfPoint(p[0]), Frame.CommonWallFrameInfo.FrameV.Normal);
                }
            }
            catch
            { }

            return result;
        }

        private void SetOpeningExtendedDataForCopyFrameReasons(List<DataClasses.Opening.FrameOpening> _frameHostOpenings)
        {
            try
            {
                // Each opening element is persisted in order. The first failure stops the rest and
                // is swallowed.
                _frameHostOpenings.ForEach(x => FrameOpeningidentityInfo.Persist
                    (x.OpeningInfo.GetOpening(FrameHost.Document)));
            }
            catch { }
        }

        /// <summary>
        /// The copy is taken before the curves are changed, and replaced by the rotated-only copy
        /// when recalculation runs. The top difference is negated and the bottom one is not, so
        /// each side moves in its own direction. In current layer mode, plates placed by the host
        /// face skip rotation by slope.
        /// </summary>
        private ProfileCurveModel FixHackProfileCurveModel(ProfileCurveModel frameHostProfileCurveModel, out ProfileCurveModel modifiedByRotateBySlopeButNotByOffsets)
        {
            // The copy is built from the four curve lists before any change. It is what the caller
            // receives when no recalculation is needed.
            modifiedByRotateBySlopeButNotByOffsets =  new ProfileCurveModel(frameHostProfileCurveModel.BottomCurves,
               frameHostProfileCurveModel.LeftSideCurves, frameHostProfileCurveModel.RightSideCurves,
               frameHostProfileCurveModel.TopCurves);
            // When no recalculation is needed, the model is returned unchanged.
            if (IsProfileRecalculationRequred(frameHostProfileCurveModel))
            {
                //apply not rotate by
                ModifyProfileIfNotRotateBySlope(frameHostProfileCurveModel);

                // Taken after the rotation step and before the offset fixes below, so it holds
                // rotated curves without the sloped offsets.
                modifiedByRotateBySlopeButNotByOffsets = new ProfileCurveModel(frameHostProfileCurveModel);
                //change createPlate setting
                double sum = Frame.GetTopOffset(false) - Frame.GetTopSlopedOffset();
                // Example: a top offset of 0.3 and a sloped offset of 0.5 give -0.2, which becomes
                // 0.2 here.
                sum = -sum;
                bool isTopRotateBySlope = DataClasses.TotalFrameExtensionMethods.IsTopRotateBySlope(Frame);

                // In current layer profile mode, a top plate placed by the host face is treated as
                // not rotated by slope for the offset fix.
                if (Frame.CommonWallFrameInfo.ToolsSettings.FrameLayersByCurrentLayerProfile &&
                    Classes.DataClasses.DefaultConfig.ViewModel.TopBottomPlateOnFacePlaneRotationExtensions.AllowTopPlate(Frame.CommonWallFrameInfo.ToolsSettings.RotatePlateByHostFace))
                {
                    isTopRotateBySlope = false;
                }

                FrameProfileRecalulatorDifferentSlopedOffsets rec = new FrameProfileRecalulatorDifferentSlopedOffsets(this);
                // Applied twice, first to the cut top curves and then to the uncut ones, with the
                // last flag true and then false.
                rec.FixHackProfileCurveModelInner(Frame, frameHostProfileCurveModel, frameHostProfileCurveModel.TopCurves,
                    sum, true, isTopRotateBySlope, true);
                rec.FixHackProfileCurveModelInner(Frame, frameHostProfileCurveModel, frameHostProfileCurveModel.TopCurvesUnCut,
                    sum, true, isTopRotateBySlope, false);


                //change placePlateByPitch setting
                double sum2 = Frame.GetBottomOffset(false) - Frame.GetBottomSlopedOffset();
                bool isBottomRotateBySlope = DataClasses.TotalFrameExtensionMethods.IsBottomRotateBySlope(Frame);

                if (Frame.CommonWallFrameInfo.ToolsSettings.FrameLayersByCurrentLayerProfile &&
                    Classes.DataClasses.DefaultConfig.ViewModel.TopBottomPlateOnFacePlaneRotationExtensions.AllowBottomPlate(Frame.CommonWallFrameInfo.ToolsSettings.RotatePlateByHostFace))
                {
                    isBottomRotateBySlope = false;
                }

                // sum2 is not negated. Example: a bottom offset of 0.3 and a sloped offset of 0.5
                // pass -0.2.
                rec.FixHackProfileCurveModelInner(Frame, frameHostProfileCurveModel, frameHostProfileCurveModel.BottomCurves,
                  sum2, false, isBottomRotateBySlope, true);
                rec.FixHackProfileCurveModelInner(Frame, frameHostProfileCurveModel, frameHostProfileCurveModel.BottomCurvesUnCut,
                sum2, false, isBottomRotateBySlope, false);
            }

           

            return frameHostProfileCurveModel;
        }

        /// <summary>
        /// Hosts that are not walls are first moved onto the datum plane. A 10-unit line, 5 on each
        /// side, crosses the plane through the first curve start. Then the curves of unrotated
        /// plates are offset. Last, the changed top or bottom curves are re-closed against the side
        /// curves so the corners meet.
        /// </summary>
        private void ModifyProfileIfNotRotateBySlope(ProfileCurveModel frameHostProfileCurveModel)
        {
            try
            {
                // Only hosts that are not walls are moved. The translation is built from the first
                // curve's start and its intersection with the datum plane.
                if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame)
                {
                    XYZ pointNN = frameHostProfileCurveModel.AllCurves[0].GetEndPoint(0);
                    Line line = LineUtils.NewLineBound(pointNN + DatumPlane.Normal * 5, pointNN + DatumPlane.Normal.Negate() * 5);
                    XYZ projection = DatumPlane.CurvePlaneIntersection(line, true);
                    Transform move = Transform.CreateTranslation((VectorUtils.GetVector(pointNN, projection) * pointNN.DistanceTo(projection)));

                    frameHostProfileCurveModel.ApplyTransform(move);
                }
            }
            catch { }

            // The flags record which side changed, so only the changed corners are re-closed
            // below.
            bool isAnyTopPlateChanged = false;
            bool isAnyBottomPlateChanged = false;
            bool isPart = FrameHost.IsPart();

            // Protects side cut-out curves from the offsets below.
            var filter = new SideCutOutProfileProtectorFromTopBottomPlateChanges(
                frameHostProfileCurveModel.GetAllCurvesInContiniousManerLikeInCurveArray(),
                frameHostProfileCurveModel.LeftSideCurves?.FirstOrDefault(),
                frameHostProfileCurveModel.RightSideCurves?.FirstOrDefault(),
                Frame.CommonWallFrameInfo.FrameV.BottomToTop);

            try
            {
                // Unrotated bottoms shift by the layer center distance. Rotated bottoms on hosts
                // that are neither walls nor parts shift by the layer top distance, skipping
                // curves along the frame.
                bool bottomNotPlacedByHostFace = !Frame.CommonWallFrameInfo.ToolsSettings.FrameLayersByCurrentLayerProfile ||
                    !Classes.DataClasses.DefaultConfig.ViewModel.TopBottomPlateOnFacePlaneRotationExtensions.AllowBottomPlate(Frame.CommonWallFrameInfo.ToolsSettings.RotatePlateByHostFace);

                if (bottomNotPlacedByHostFace)
                {
                    if (!DataClasses.TotalFrameExtensionMethods.IsBottomRotateBySlope(Frame))
                    {
                        isAnyBottomPlateChanged = true;
                        OffsetCurvesByAngleWithGround(frameHostProfileCurveModel.BottomCurves,
                            GetDistanceFromFrameHostExternalSideToCenterOfThisFrameLayer(), filter, false);
                    }
                    else if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame && !isPart)
                    {
                        isAnyBottomPlateChanged = true;
                        OffsetCurvesByAngleWithGround(frameHostProfileCurveModel.BottomCurves,
                            GetDistanceFromFrameHostExternalSideToTopOfThisFrameLayer(), filter, true);
                    }
                }
            }
            catch { }

            try
            {
                // The top mirrors the bottom. Rotated tops use the layer bottom distance and never
                // skip curves along the frame.
                bool topNotPlacedByHostFace = !Frame.CommonWallFrameInfo.ToolsSettings.FrameLayersByCurrentLayerProfile ||
                    !Classes.DataClasses.DefaultConfig.ViewModel.TopBottomPlateOnFacePlaneRotationExtensions.AllowTopPlate(Frame.CommonWallFrameInfo.ToolsSettings.RotatePlateByHostFace);

                if (topNotPlacedByHostFace)
                {
                    if (!DataClasses.TotalFrameExtensionMethods.IsTopRotateBySlope(Frame))
                    {
                        isAnyTopPlateChanged = true;
                        OffsetCurvesByAngleWithGround(frameHostProfileCurveModel.TopCurves,
                            GetDistanceFromFrameHostExternalSideToCenterOfThisFrameLayer(), filter, false);
                    }
                    else if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame && !isPart)
                    {
                        isAnyTopPlateChanged = true;
                        OffsetCurvesByAngleWithGround(frameHostProfileCurveModel.TopCurves,
                            GetDistanceFromFrameHostExternalSideToBottomOfThisFrameLayer(), filter, false);
                    }
                }
            }
            catch { }

            try
            {
                if (isAnyTopPlateChanged | isAnyBottomPlateChanged)
                {
                    Curve leftLeftSide = frameHostProfileCurveModel.LeftSideCurves.FirstOrDefault();
                    Curve rightLeftSide = frameHostProfileCurveModel.RightSideCurves.FirstOrDefault();

                    if (leftLeftSide != null)
                    {
                        // Side curves are made to run bottom to top, so CloseTwoLines keeps the
                        // correct ends.
                        if (!VectorUtils.IsVectorsEqual(leftLeftSide.GetVectorOfCurve(), DatumPlane.BottomToTop))
                        {
                            leftLeftSide = leftLeftSide.ReverseCurve();
                        }

                        if (isAnyTopPlateChanged)
                        {

                            Curve topTopCurve = frameHostProfileCurveModel.TopCurves.FirstOrDefault();
                            if (topTopCurve != null)
                            {
                                // Left corner with the top: the side keeps its start and the top
                                // keeps its end, so both meet at their intersection.
                                CloseTwoLines(leftLeftSide, topTopCurve,
                                    out Line onLeftSide, out Line onTop, false, false);

                                if (onLeftSide != null && onTop != null)
                                {
                                    frameHostProfileCurveModel.LeftSideCurves[0] = onLeftSide;
                                    frameHostProfileCurveModel.TopCurves[0] = onTop;
                                }
                            }
                        }

                        if (isAnyBottomPlateChanged)
                        {
                            Curve bottomBottomCurve = frameHostProfileCurveModel.BottomCurves.FirstOrDefault();
                            if (bottomBottomCurve != null)
                            {
                                CloseTwoLines(leftLeftSide, bottomBottomCurve,
                                    out Line onLeftSide, out Line onBottom, false, true);

                                if (onLeftSide != null && onBottom != null)
                                {
                                    frameHostProfileCurveModel.LeftSideCurves[0] = onLeftSide;
                                    frameHostProfileCurveModel.BottomCurves[0] = onBottom;
                                }
                            }
                        }

                    }
                    else
                    {
                        // Without a left side curve, the first top and bottom curves are closed
                        // directly to each other.
                        Curve topTopCurve = frameHostProfileCurveModel.TopCurves.FirstOrDefault();
                        Curve bottomBottomCurve = frameHostProfileCurveModel.BottomCurves.FirstOrDefault();

                        if (bottomBottomCurve != null && topTopCurve != null)
                        {
                            CloseTwoLines(topTopCurve, bottomBottomCurve,
                                out Line onTop, out Line onBottom, false, true);

                            if (onTop != null && onBottom != null)
                            {
                                frameHostProfileCurveModel.TopCurves[0] = onTop;
                                frameHostProfileCurveModel.BottomCurves[0] = onBottom;
                            }
                        }
                    }

                    // The right side uses the last top and bottom curves, with onRight true so the
                    // side keeps its bottom end.
                    if (rightLeftSide != null)
                    {
                        if (!VectorUtils.IsVectorsEqual(rightLeftSide.GetVectorOfCurve(), DatumPlane.BottomToTop))
                        {
                            rightLeftSide = rightLeftSide.ReverseCurve();
                        }

                        Curve topTopCurve = frameHostProfileCurveModel.TopCurves.LastOrDefault();

                        if (isAnyTopPlateChanged)
                        {
                            if (topTopCurve != null)
                            {
                                CloseTwoLines(rightLeftSide, topTopCurve,
                                    out Line onLeftSide, out Line onTop, true, false);

                                if (onLeftSide != null && onTop != null)
                                {
                                    frameHostProfileCurveModel.RightSideCurves[0] = onLeftSide;
                                    frameHostProfileCurveModel.TopCurves[frameHostProfileCurveModel.TopCurves.Count - 1] = onTop;
                                }
                            }
                        }

                        if (isAnyBottomPlateChanged)
                        {
                            Curve bottomBottomCurve = frameHostProfileCurveModel.BottomCurves.LastOrDefault();
                            if (bottomBottomCurve != null)
                            {
                                CloseTwoLines(rightLeftSide, bottomBottomCurve,
                                    out Line onLeftSide, out Line onBottom, true, true);

                                if (onLeftSide != null && onBottom != null)
                                {
                                    frameHostProfileCurveModel.RightSideCurves[0] = onLeftSide;
                                    frameHostProfileCurveModel.BottomCurves[frameHostProfileCurveModel.BottomCurves.Count - 1] = onBottom;
                                }
                            }
                        }
                    }
                    else
                    {
                        Curve topTopCurve = frameHostProfileCurveModel.TopCurves.LastOrDefault();
                        Curve bottomBottomCurve = frameHostProfileCurveModel.BottomCurves.LastOrDefault();

                        if (bottomBottomCurve != null && topTopCurve != null)
                        {
                            CloseTwoLines(topTopCurve, bottomBottomCurve,
                                out Line onTop, out Line onBottom, true, false);

                            if (onTop != null && onBottom != null)
                            {
                                frameHostProfileCurveModel.TopCurves[frameHostProfileCurveModel.TopCurves.Count - 1] = onTop;
                                frameHostProfileCurveModel.BottomCurves[frameHostProfileCurveModel.BottomCurves.Count - 1] = onBottom;
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Each curve is moved across itself by distance × tan(angle to ground). Example: distance
        /// 0.5 and a 45° angle give a shift of 0.5. Protected curves are skipped. So are curves
        /// along the frame when asked. Afterwards the neighbours are re-closed.
        /// </summary>
        private void OffsetCurvesByAngleWithGround(List<Curve> curves, double distance,
            SideCutOutProfileProtectorFromTopBottomPlateChanges filter, bool skipCurvesAlongFrame)
        {
            // Joins are computed before any curve moves, so the join flags reflect the original
            // layout.
            List<ProfileCurvesJoins> joins = FrameProfileRecalulatorDifferentSlopedOffsets.GetIsCurvesIsConnectedMatrix(curves, Frame.CommonWallFrameInfo.FrameV.LeftToRight);

            for (int i = 0; i < curves.Count; i++)
            {
                // Protected side cut-out curves keep their place and are only touched by the
                // re-closing step.
                if (filter.IsCurveProtectedSideCutOutCurve(curves[i]))
                {
                    continue;
                }

                Curve curve = curves[i];
                XYZ direction = VectorUtils.GetVectorOfCurve(curve);

                // With skipping on, curves running along the frame in either direction are not
                // moved.
                if (skipCurvesAlongFrame && VectorUtils.IsVectorsEqualAnySide(FramesVectors.LeftToRight, direction))
                {
                    continue;
                }

                // Example: distance 0.5 and a 45° angle with the ground give a shift of 0.5 × tan
                // 45° = 0.5. A 0° angle gives no shift.
                double shift = distance * Math.Tan(BeamCreator.GetAnglePerpendicularyWithGround(Frame.CommonWallFrameInfo.FrameV, direction));
                // The shift direction lies in the plane, across the curve, as the curve direction
                // crossed with the plane normal.
                XYZ shiftDirection = direction.CrossProduct(DatumPlane.Normal);
                curves[i] = curve.CreateTransformed(Transform.CreateTranslation(shiftDirection * shift));
            }

            CloseLines(curves, joins);
        }

        /// <summary>
        /// In current layer mode the profile already is the layer, so the distances are 0 or ±half
        /// the layer width.
        /// </summary>
        private double GetDistanceFromFrameHostExternalSideToCenterOfThisFrameLayer()
        {
            //currentLayerMode
            if(Frame.CommonWallFrameInfo.ToolsSettings.FrameLayersByCurrentLayerProfile)
            {
                return 0;
            }

            return Frame.GetDistanceFromFrameHostExternalSideToCenterOfThisFrameLayer(FrameHost);
        }

        private double GetDistanceFromFrameHostExternalSideToTopOfThisFrameLayer()
        {
            //currentLayerMode
            if (Frame.CommonWallFrameInfo.ToolsSettings.FrameLayersByCurrentLayerProfile)
            {
                // Example: a layer width of 0.4 gives -0.2 for the top distance and 0.2 for the
                // bottom distance.
                return -Frame.GetCurrentLayerWidth() / 2;
            }

            return Frame.GetDistanceFromFrameHostExternalSideToTopOfThisFrameLayer(FrameHost);
        }

        private double GetDistanceFromFrameHostExternalSideToBottomOfThisFrameLayer()
        {
            //currentLayerMode
            if (Frame.CommonWallFrameInfo.ToolsSettings.FrameLayersByCurrentLayerProfile)
            {
                return Frame.GetCurrentLayerWidth() / 2;
            }

            return Frame.GetDistanceFromFrameHostExternalSideToBottomOfThisFrameLayer(FrameHost);
        }

        /// <summary>
        /// Each pair of neighbours is extended to their intersection if they are joined. Otherwise
        /// the free ends are trimmed to the vertical planes stored for them. Then the first and
        /// last curves are trimmed to their planes. A join list shorter than the curve list leaves
        /// the missing curves counted as joined.
        /// </summary>
        public static void CloseLines(List<Autodesk.Revit.DB.Curve> list, List<ProfileCurvesJoins> areConnected)
        {
            try
            {
                // Pairs are processed left to right. A curve replaced at step i is the one used at
                // step i + 1.
                for (int i = 0; i < list.Count - 1; i++)
                {
                    // The intersection of the unbound neighbours, or null when none is found.
                    XYZ close = IntersectionUtils.GetCurvesIntersectionPoint(CurveUtils.MakeUnbound(list[i]),
                        CurveUtils.MakeUnbound(list[i + 1]));

                    if (close != null)
                    {
                        // Pairs default to joined. A missing join list, or a list too short for
                        // index i, keeps them joined.
                        bool thisAndNextConnected = true;

                        if (areConnected != null)
                        {
                            if (areConnected.Count - 1 >= i)
                            {
                                thisAndNextConnected = areConnected[i].IsThisAndNextConnected;
                            }
                        }

                        if (thisAndNextConnected)
                        {
                            // Example: curve i from A to B and the next from C to D, meeting at X,
                            // become A-X and X-D.
                            Line line = LineUtils.NewLineBound(list[i].GetEndPoint(0), close);
                            Line line1 = LineUtils.NewLineBound(close, list[i + 1].GetEndPoint(1));

                            // A null line falls back to the other end, for curves running the
                            // opposite way.
                            if (line == null)
                            {
                                line = LineUtils.NewLineBound(list[i].GetEndPoint(1), close);
                            }

                            if (line1 == null)
                            {
                                line1 = LineUtils.NewLineBound(close, list[i + 1].GetEndPoint(0));
                            }

                            list[i] = line;
                            list[i + 1] = line1;
                        }
                        else
                        {
                            // Reaching this branch means areConnected is not null and has an entry
                            // at i, since the flag can only become false that way.
                            if (!areConnected[i].IsThisAndNextConnected)
                            {
                                if (areConnected[i].OriginalEndPointVerticalPlane != null)
                                {
                                    list[i] = (list[i] as Line).
                                        TrimExtendLineEndPointToPlane(areConnected[i].OriginalEndPointVerticalPlane, 1);
                                }
                            }

                            if (!areConnected[i].IsThisAndPreviousConnected)
                            {
                                if (areConnected[i].OriginalStartPointVerticalPlane != null)
                                {
                                    list[i] = (list[i] as Line).
                                        TrimExtendLineEndPointToPlane(areConnected[i].OriginalStartPointVerticalPlane, 0);
                                }
                            }
                        }
                    }
                    else
                    {
                        // No intersection: unjoined ends are trimmed or extended to their stored
                        // vertical planes, as in the unjoined case above.
                        if (areConnected != null)
                        {
                            if (areConnected.Count - 1 >= i)
                            {
                                if (!areConnected[i].IsThisAndNextConnected)
                                {
                                    if (!areConnected[i].IsThisAndNextConnected)
                                    {
                                        if (areConnected[i].OriginalEndPointVerticalPlane != null)
                                        {
                                            list[i] = (list[i] as Line).
                                                TrimExtendLineEndPointToPlane(areConnected[i].OriginalEndPointVerticalPlane, 1);
                                        }
                                    }

                                    if (!areConnected[i].IsThisAndPreviousConnected)
                                    {
                                        if (areConnected[i].OriginalStartPointVerticalPlane != null)
                                        {
                                            list[i] = (list[i] as Line).
                                        TrimExtendLineEndPointToPlane(areConnected[i].OriginalStartPointVerticalPlane, 0);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The last curve, then the first, are trimmed to their planes, so the outer ends
                // meet their stored planes. A single curve is handled once.
                if (areConnected != null)
                {
                    if (areConnected.Any() && list.Any())
                    {
                        //close last an first
                        int last = list.Count - 1;
                        CloseToPlanes(list, areConnected, last);

                        if (last != 0)
                        {
                            CloseToPlanes(list, areConnected, 0);
                        }
                    }
                }
            }
            catch { }
        }

        private static void CloseToPlanes(List<Curve> list, List<ProfileCurvesJoins> areConnected, int i)
        {
            // Nothing happens when the join list has no entry for index i.
            if (areConnected.Count - 1 >= i)
            {
                if (!areConnected[i].IsThisAndPreviousConnected)
                {
                    if (areConnected[i].OriginalStartPointVerticalPlane != null)
                    {
                        list[i] = (list[i] as Line).
                             TrimExtendLineEndPointToPlane(areConnected[i].OriginalStartPointVerticalPlane, 0);
                    }
                }

                if (!areConnected[i].IsThisAndNextConnected)
                {
                    if (!areConnected[i].IsThisAndNextConnected)
                    {
                        if (areConnected[i].OriginalEndPointVerticalPlane != null)
                        {
                            list[i] = (list[i] as Line).
                                TrimExtendLineEndPointToPlane(areConnected[i].OriginalEndPointVerticalPlane, 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unbound and
        /// close
        /// bound
        /// </summary>
        /// <param name="c"></param>
        /// <param name="c1"></param>
        /// <param name="onRight">c1 = (c point - c1point)</param>
        /// <param name="firstOnRight">c = (c point - c1point)</param>
        public static void CloseTwoLines(Curve c, Curve c1, out Line l, out Line l1, bool onRight = false, bool firstOnRight = false)
        {
            // Both outputs stay null on null input, when there is no intersection, or on any
            // failure. The callers in this class replace curves only when both are set.
            l = null;
            l1 = null;

            try
            {
                if (c != null && c1 != null)
                {
                    XYZ close = IntersectionUtils.GetCurvesIntersectionPoint(CurveUtils.MakeUnbound(c), CurveUtils.MakeUnbound(c1));

                    if (close != null)
                    {
                        // Example: c from (0,0) to (0,5) and c1 from (-1,4) to (3,6) meet at
                        // (0,4.5). With both flags false, l is (0,0)-(0,4.5) and l1 is
                        // (0,4.5)-(3,6).
                        if (firstOnRight)
                        {
                            l = LineUtils.NewLineBound(close, c.GetEndPoint(1));
                        }
                        else
                        {
                            l = LineUtils.NewLineBound(c.GetEndPoint(0), close);
                        }

                        // onRight keeps c1's start and ends it at the intersection; otherwise c1
                        // starts at the intersection and keeps its end.
                        if (onRight)
                        {
                            l1 = LineUtils.NewLineBound(c1.GetEndPoint(0), close);
                        }
                        else
                        {
                            l1 = LineUtils.NewLineBound(close, c1.GetEndPoint(1));
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Hosts that are not walls always need recalculation.
        /// </summary>
        public bool IsProfileRecalculationRequred(ProfileCurveModel frameHostProfileCurveModel)
        {
            // The specific checks run first. Only when they report false does the host type
            // decide.
            bool b = IsProfileRecalculationRequiredBecauseOfDifferentSlopedHorOffsetsOrBottomTopRotateBySlope(frameHostProfileCurveModel);
            if (!b)
            {
                if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame)
                {
                    return true;
                }
            }

            return b;
        }

        public bool IsProfileRecalculationRequiredBecauseOfDifferentSlopedHorOffsetsOrBottomTopRotateBySlope(ProfileCurveModel frameHostProfileCurveModel)
        {
            return IsProfileRecalculationRequiredBecauseOfDifferentSlopedHorOffsetsOrBottomTopRotateBySlope(frameHostProfileCurveModel, Frame);
        }

        public static bool IsProfileRecalculationRequiredBecauseOfDifferentSlopedHorOffsetsOrBottomTopRotateBySlope(ProfileCurveModel frameHostProfileCurveModel, TotalFrame frame)
        {
            bool b = IsProfileRecalcutationRequiedBecauseOfDifferentHorAndSlopedOffsets(frameHostProfileCurveModel, frame);
            if (!b)
            {
                b = IsProfileRecalculationRequiredBecauseOfTopBottomRotateBySlope(frame);
            }

            return b;
        }

        /// <summary>
        /// True if either the top or the bottom is not rotated by slope.
        /// </summary>
        private static bool IsProfileRecalculationRequiredBecauseOfTopBottomRotateBySlope(TotalFrame frame)
        {
            // Example: a top rotated by slope and a bottom that is not give true.
            bool isTopRotateBySlope = frame.IsTopRotateBySlope();
            bool isBottomRotateBySlope = frame.IsBottomRotateBySlope();
            bool b = !isTopRotateBySlope || !isBottomRotateBySlope;
            return b;
        }

        /// <summary>
        /// Checked only when sloped offsets are on and they differ from the horizontal ones. A mix
        /// of curves along and across the frame forces recalculation. For walls, any curve not
        /// along the frame does too.
        /// </summary>
        private static bool IsProfileRecalcutationRequiedBecauseOfDifferentHorAndSlopedOffsets(ProfileCurveModel frameHostProfileCurveModel, TotalFrame frame)
        {
            bool b = false;
            try
            {
                // With sloped offsets disabled, the result is false whatever the curves are.
                if (frame.CommonWallFrameInfo.ToolsSettings.EnableTopSlopedOffset)
                {
                    try
                    {
                        //BOTTOM
                        if (!frame.GetBottomOffset(false).IsDoublesEqual(frame.GetBottomSlopedOffset()))
                        {
                            // Distinct over the along-frame flags counts 2 only when some bottom
                            // curves run along LeftToRight and some do not.
                            bool isKeelProfileInNotAcceptableRotation = frameHostProfileCurveModel.BottomCurves.Select(x => VectorUtils.IsVectorsEqualAnySide(x.GetVectorOfCurve(), frame.CommonWallFrameInfo.FrameV.LeftToRight)).Distinct().Count() > 1;
                            if (isKeelProfileInNotAcceptableRotation)
                            {
                                b = true;
                            }

                            if ((GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame) && !b)
                            {
                                // For walls, a single bottom curve that does not run along the
                                // frame is enough, even when all curves share that direction.
                                b = frameHostProfileCurveModel.BottomCurves.Any(x => !VectorUtils.IsVectorsEqualAnySide(x.GetVectorOfCurve(), frame.CommonWallFrameInfo.FrameV.LeftToRight));
                            }
                        }

                        //TOP
                        if (!frame.GetTopOffset(false).IsDoublesEqual(frame.GetTopSlopedOffset()))
                        {
                            // The top check mirrors the bottom one, and it can only turn the
                            // result true, never back to false.
                            bool isProfileInNotAcceptableRotation = frameHostProfileCurveModel.TopCurves.Select(x => VectorUtils.IsVectorsEqualAnySide(x.GetVectorOfCurve(), frame.CommonWallFrameInfo.FrameV.LeftToRight)).Distinct().Count() > 1;
                            if (isProfileInNotAcceptableRotation)
                            {
                                b = true;
                            }

                            if ((GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame) && !b)
                            {
                                b = frameHostProfileCurveModel.TopCurves.Any(x => !VectorUtils.IsVectorsEqualAnySide(x.GetVectorOfCurve(), frame.CommonWallFrameInfo.FrameV.LeftToRight));
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }

            return b;
        }

        /// <summary>
        /// For Debugging
        /// </summary>
        public static bool AllowFixHackProfileDifOffsetsToFrameLayersByCurrentLayerProfile = true;
    }
}
