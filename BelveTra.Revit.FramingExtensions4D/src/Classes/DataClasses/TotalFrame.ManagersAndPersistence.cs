/*
 * Gathers the frame's data in one place: opening sills and sill frames, king and trimmer segments,
 * side-segment beams, T-joins, and the additional element that holds a given stud. It also builds
 * bottom and top profile models from the frame's segment groups and nodes. Nogging managers and
 * default frame info are created lazily on first read, and several older manager properties are
 * kept out of serialization. Frame data is written to and removed from extensible storage on the
 * Revit host element through the persistence helpers and TotalFrameUtils. Most methods swallow
 * exceptions and return whatever they had collected so far, or null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.Geometry;

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details.AdditionalDetails;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Header;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.T;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges.MiddleStudRidge;
using BelveTra.Revit.FramingExtensions4D.Classes.Peristance.Frame;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    public partial class TotalFrame
    {

        /// <summary>
        /// Returns an empty list when there are no openings. A joined opening adds one sill per
        /// shared segment of its sill pool, while a single opening adds its own OpeningSill as it
        /// is. If anything throws, the sills collected before the failure are still returned.
        /// </summary>
        internal List<OpeningSill> GetAllOpeningSils()
        {
            List<OpeningSill> sills = new List<OpeningSill>();

            try
            {
                if (HasFrameOpenings())
                {
                    foreach (FrameOpening opening in this.FrameOpenings)
                    {
                        if (opening.IsJoinedOpening())
                        {
                            opening.JoinedOpening.SillPool.SharedSegments.ForEach(x => sills.Add(x.Sill));
                        }
                        else
                        {
                            sills.Add(opening.OpeningSill);
                        }
                    }
                }
            }
            catch { }

            return sills;
        }
        /// <summary>
        /// Collects sill frames, typed as OpeningHeaderFrame, from single openings only. Openings
        /// without a SillFrame are left out, and an exception ends the scan but keeps the frames
        /// found so far.
        /// </summary>
        internal List<OpeningHeaderFrame> GetAllOpeningSillFrames()
        {
            List<OpeningHeaderFrame> frames = new List<OpeningHeaderFrame>();

            try
            {
                if (HasFrameOpenings())
                {
                    foreach (FrameOpening opening in this.FrameOpenings)
                    {
                        // Joined openings add nothing here, so their sill frames never show up in
                        // the result.
                        if (opening.IsJoinedOpening())
                        {
                        }
                        else
                        {
                            if (opening.SillFrame != null)
                            {
                                frames.Add(opening.SillFrame);
                            }
                        }
                    }
                }
            }
            catch { }

            return frames;
        }

        #region Noggings Managers
        //Manager for straight noggings on straight Frames.
        public NoggingManagers NoggingManagers
        {
            // Created on first read. The three NoggingManagers properties differ only in the two
            // flags passed: false/false here, true/false for vertical, false/true for cut
            // openings. Setting null causes a fresh manager to be built on the next read.
            get
            {
                if (_noggingManagers == null)
                {
                    _noggingManagers = new NoggingManagers(this, false, false);
                }

                return _noggingManagers;
            }
            set => _noggingManagers = value;
        }


        //Manager for vertical noggings on straight Frames.
        public NoggingManagers VerticalNoggingManagers
        {
            get
            {
                if (_verticalNoggingManagers == null)
                {
                    _verticalNoggingManagers = new NoggingManagers(this, true, false);
                }

                return _verticalNoggingManagers;
            }
            set => _verticalNoggingManagers = value;
        }

        /// <summary>
        /// Same lazy pattern as the two properties above, but with the third constructor flag set
        /// to true.
        /// </summary>
        public NoggingManagers CutOpeningNoggingManagers
        {
            get
            {
                if (_cutOpeningNoggingManagers == null)
                {
                    _cutOpeningNoggingManagers = new NoggingManagers(this, false, true);
                }

                return _cutOpeningNoggingManagers;
            }
            set => _cutOpeningNoggingManagers = value;
        }






        /// <summary>
        /// Its ShouldSerialize method below returns false, so serializers that honour the
        /// ShouldSerialize pattern, such as XmlSerializer, never write this property.
        /// </summary>
        public NoggingsManager VerticalNoggingManager { get; set; } = null;
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeVerticalNoggingManager()
        {
            return false;
        }

        public NoggingsManager VerticalFreeNoggingManager { get; set; } = null;



        /// <summary>
        /// Keeps CutOpeningsManager out of serialized output in the same way.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeCutOpeningsManager()
        {
            return false;
        }

        /// <summary>
        /// Each of these ShouldSerialize methods returns false for its matching NoggingManager
        /// property, so those eight managers are never written out. The lazily created
        /// NoggingManagers properties above are separate members and are not affected.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeNoggingManager()
        {
            return false;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeNoggingManager2()
        {
            return false;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeNoggingManager3()
        {
            return false;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeNoggingManager4()
        {
            return false;
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeNoggingManager5()
        {
            return false;
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeNoggingManager6()
        {
            return false;
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeNoggingManager7()
        {
            return false;
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeNoggingManager8()
        {
            return false;
        }

        /// <summary>
        /// Defaults to null. Because their ShouldSerialize methods return false, these values live
        /// only in memory and are never written out.
        /// </summary>
        public NoggingsManager NoggingManager { get; set; } = null;

        public NoggingsManager NoggingManager2 { get; set; } = null;

        public NoggingsManager NoggingManager3 { get; set; } = null;

        public NoggingsManager NoggingManager4 { get; set; } = null;

        public NoggingsManager NoggingManager5 { get; set; } = null;

        public NoggingsManager NoggingManager6 { get; set; } = null;

        public NoggingsManager NoggingManager7 { get; set; } = null;

        public NoggingsManager NoggingManager8 { get; set; } = null;
        #endregion Noggings Managers

        /// <summary>
        /// Searched in a fixed order of horizontal, vertical, support stud and vertical block
        /// elements by FindAdditionalElementByStud.
        /// </summary>
        public AdditionalElementManager AdditionalElementsManager { get; set; } = null;

        //Manager for Holes in Vertical Elements
        public VerticalHolesManager VerticalHoleManager { get; set; } = null;

        //Manager for Holes in Horizontal Elements
        public VerticalHolesManager DetailsOnHorizontalManager { get; set; } = null;
        public VerticalHolesManager DetailsOnStudsJoistsManager { get; set; } = null;
        public AdditionalDetailsManager AdditionalDetailsManager { get; set; } = null;

        /// <summary>
        /// Excluded from serialization by ShouldSerializeCutOpeningsManager.
        /// </summary>
        public NoggingsManager CutOpeningsManager { get; set; } = null;

        /// <summary>
        /// May be null. The collectors above call HasFrameOpenings before they iterate, but
        /// GetSingleFrameOpenings reads this property directly.
        /// </summary>
        public List<FrameOpening> FrameOpenings { get; set; }

        public List<BottomProfileNode> BottomProfileNodes { get; set; }
        public List<TopProfileNode> TopProfileNodes { get; set; }

        public CommonFrameInfo CommonWallFrameInfo { get; set; }
        /// <summary>
        /// Filtered by FrameSide to get start (Left) and end (Right) beams, and scanned by stud UID
        /// in FindEndSegmentByStud.
        /// </summary>
        public List<EndFrameSegment> SideSegments { get; set; }
        public List<VerticalFrameSegmentGroup> VerticalSegmentGroups { get; set; }

        public MiddleStudBlockManager MiddleStudManager { get; set; }

        public LeftProfileSegmentGroup<TopProfileSegment> TopLeftProfileSegmentGroup { get; set; }
        public RightProfileSegmentGroup<TopProfileSegment> TopRightProfileSegmentGroup { get; set; }

        public LeftProfileSegmentGroup<BottomProfileSegment> BottomLeftProfileSegmentGroup { get; set; }
        public RightProfileSegmentGroup<BottomProfileSegment> BottomRightProfileSegmentGroup { get; set; }
        /// <summary>
        /// Created on the first AddTJoin call when it is null.
        /// </summary>
        public TJoinManager TJoinsManger { get; set; }



        /// <summary>
        /// The getter never returns null, because it stores an empty DefaultFrameInfo the first
        /// time it is read. Reading this property before GetDefaultFrameInfo fills the backing
        /// field, and GetDefaultFrameInfo then no longer loads the current configuration.
        /// </summary>
        public DefaultFrameInfo DefaultFrameInfo
        {
            get
            {
                if (_defaultFrameInfo == null)
                {
                    _defaultFrameInfo = new DefaultFrameInfo();
                }
                return _defaultFrameInfo;
            }
            set => _defaultFrameInfo = value;
        }




        #region Get Profile Model
        /// <summary>
        /// Builds a new model on every call. It assigns the frame's own bottom groups and nodes and
        /// copies FrameV into MathModel.Fv, so CommonWallFrameInfo must be set first.
        /// </summary>
        public BottomProfileModel GetCurrentBottomPlatesBottomProfileModel()
        {
            BottomProfileModel profileModel = new BottomProfileModel();
            profileModel.MathModel.Fv = CommonWallFrameInfo.FrameV;
            profileModel.LeftSegmentGroup = this.BottomLeftProfileSegmentGroup;
            profileModel.RightSegmentGroup = this.BottomRightProfileSegmentGroup;
            profileModel.ProfileNodes = this.BottomProfileNodes;
            return profileModel;
        }
        /// <summary>
        /// Unlike the bottom model, this one gets no Fv value, only the top segment groups and the
        /// top profile nodes.
        /// </summary>
        public TopProfileModel GetCurrentTopPlatesProfileModel()
        {
            TopProfileModel profileModel = new TopProfileModel();
            profileModel.LeftSegmentGroup = this.TopLeftProfileSegmentGroup;
            profileModel.RightSegmentGroup = this.TopRightProfileSegmentGroup;
            profileModel.ProfileNodes = this.TopProfileNodes;
            return profileModel;
        }

        /// <summary>
        /// Takes the groups from TopCover when it exists. Any group still null is replaced by an
        /// empty one, so callers always get non-null groups. ProfileNodes is never set here.
        /// </summary>
        public TopProfileModel GetCurrentTopCoverProfileModel()
        {
            TopProfileModel profileModel = new TopProfileModel();
            if (TopCover != null)
            {
                profileModel.LeftSegmentGroup = TopCover.LeftSegmentGroup;
                profileModel.RightSegmentGroup = TopCover.RightSegmentGroup;
            }

            if (profileModel.LeftSegmentGroup == null)
            {
                profileModel.LeftSegmentGroup = new LeftProfileSegmentGroup<TopProfileSegment>();
            }

            if (profileModel.RightSegmentGroup == null)
            {
                profileModel.RightSegmentGroup = new RightProfileSegmentGroup<TopProfileSegment>();
            }


            return profileModel;
        }
        /// <summary>
        /// Same fallback as the top cover model, using BottomPad. It also sets Fv, which means
        /// CommonWallFrameInfo must not be null even when there is no pad.
        /// </summary>
        public BottomProfileModel GetCurrentBottomPadProfileModel()
        {
            BottomProfileModel profileModel = new BottomProfileModel();
            profileModel.MathModel.Fv = CommonWallFrameInfo.FrameV;
            if (BottomPad != null)
            {
                profileModel.LeftSegmentGroup = this.BottomPad.LeftSegmentGroup;
                profileModel.RightSegmentGroup = this.BottomPad.RightSegmentGroup;
            }

            if (profileModel.LeftSegmentGroup == null)
            {
                profileModel.LeftSegmentGroup = new LeftProfileSegmentGroup<BottomProfileSegment>();
            }

            if (profileModel.RightSegmentGroup == null)
            {
                profileModel.RightSegmentGroup = new RightProfileSegmentGroup<BottomProfileSegment>();
            }

            return profileModel;
        }
        #endregion Get Profile Model


        #region default Info

        /// <summary>
        /// Loads the current named configuration only when nothing is stored yet, then returns
        /// through the property. If that load gives null, the getter puts an empty DefaultFrameInfo
        /// in its place, so the result is never null.
        /// </summary>
        public DefaultFrameInfo GetDefaultFrameInfo()
        {
            if (_defaultFrameInfo == null)
            {
                _defaultFrameInfo = BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.DefaultConfigurationName.GetCurrentConfig();
            }
            return DefaultFrameInfo;
        }

        #endregion default Info


        #region GetDefaults
        /// <summary>
        /// Priority order: the nullable override, then the main layer width, then 0. For example,
        /// an override of 0.2 returns 0.2 whatever the main layer width is, and no override with no
        /// main layer returns 0.
        /// </summary>
        public double GetCurrentLayerWidth()
        {
            if (CurrentLayerWidthOverride != null)
            {
                return CurrentLayerWidthOverride.Value;
            }
            else if (LayerInfo?.MainLayer?.Layer != null)
            {
                return LayerInfo.MainLayer.Layer.Width;
            }

            return 0;
        }

        public IFamilySymbolAndDimensionDataProvider GetIFamilySymbolAndDimensionDataProvider()
        {
            return this.FamilySymbolAndDimensionProvider;
        }
        /// <summary>
        /// For each opening, king segments are added first and then trimmer segments.
        /// takeJoinedMiddleTrimmer is passed only to the trimmer lookup. Both kinds get
        /// TMP_KING_TAG written onto the segment objects themselves, so callers see that tag as a
        /// side effect. An exception returns the tuples gathered up to that point.
        /// </summary>
        public List<Tuple<VerticalFrameSegment, string, string>> GetAllOpeningVerticalSegmentsWithOpeningUid(bool takeJoinedMiddleTrimmer = true)
        {
            List<Tuple<VerticalFrameSegment, string, string>> segmentsTuples = new List<Tuple<VerticalFrameSegment, string, string>>();
            try
            {

                if (HasFrameOpenings())
                {
                    foreach (FrameOpening opening in this.FrameOpenings)
                    {
                        List<Tuple<VerticalFrameSegment, string, string>> kingSegments = opening.GetAllKingSegmentsWithOpeningUid();
                        List<Tuple<VerticalFrameSegment, string, string>> trimmerSegments = opening.GetAllTrimmerSegmentsWithOpeningUid(takeJoinedMiddleTrimmer);

                        kingSegments.ForEach(x => x.Item1.TMP_TAG = GLOBAL_PARAMETERS.TMP_KING_TAG);
                        trimmerSegments.ForEach(x => x.Item1.TMP_TAG = GLOBAL_PARAMETERS.TMP_KING_TAG);


                        segmentsTuples.AddRange(kingSegments);
                        segmentsTuples.AddRange(trimmerSegments);

                    }
                }
            }
            catch { }

            return segmentsTuples;
        }


        /// <summary>
        /// Flattens each opening into its single openings by calling GetSingleFrameOpenings(false)
        /// on it.
        /// </summary>
        public List<FrameOpening> GetSingleFrameOpenings()
        {
            return this.FrameOpenings.SelectMany(x => x.GetSingleFrameOpenings(false)).ToList();
        }


        #endregion GetDefaults


        #region Persistance


        /// <summary>
        /// False for both a null list and an empty list.
        /// </summary>
        public bool HasFrameOpenings()
        {
            return FrameOpenings != null && FrameOpenings.Count > 0;
        }

        /// <summary>
        /// Writes the FrameInformation extensible Storage on the wall.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="mainLayer"></param>
        public void PersistOn(FramingHost element, CompoundStructureLayerInfo mainLayer)
        {
            // A null host does nothing. Otherwise the main layer is turned into a layer config for
            // the host's document, and the whole frame is handed to
            // FramesToLayersAndPanelsPersistance, which writes it onto DirectFrameHost.
            if (element != null)
            {
                HostObjectLayerForConfig layerConfig = new HostObjectLayerForConfig(element.Document, mainLayer);

                new FramesToLayersAndPanelsPersistance().PersistOn(this, element.DirectFrameHost, layerConfig);

            }
        }


        #region Delete Frame
        /// <summary>
        /// Removes this frame's layer from the host's stored string map and deletes the framing
        /// elements. The whole entity is dropped when no framed layers remain, or when the layer
        /// config cannot be built. Revit needs an open transaction around SetEntity and element
        /// deletion. Every failure is swallowed.
        /// </summary>
        public void DeleteFrameFrom(FramingHost element)
        {
            try
            {
                HostObjectLayerForConfig mainLayerConfig = null;
                // If the layer config cannot be built, for example because LayerInfo is missing,
                // mainLayerConfig stays null and the whole storage entity is deleted further down.
                try
                {
                    mainLayerConfig = new HostObjectLayerForConfig(element.Document, this.LayerInfo.MainLayer);

                }
                catch { }

                Schema schema = BelveTra.Revit.FramingExtensions4D.Classes.Peristance.WallFrameDataPerisistance.GetOrCreateSchema();
                if (schema != null)
                {
                    // When the host has no valid entity, this new entity and the empty dictionary
                    // are used, so the later Set writes an entity built only from what is left
                    // after the removal.
                    Entity wallFrameData = new Entity(schema);
                    Entity existingFrameData = element.DirectFrameHost.GetEntity(schema);

                    IDictionary<string, string> layerFrames = new Dictionary<string, string>();
                    Field field = schema.GetField(BelveTra.Revit.FramingExtensions4D.Classes.Peristance.WallFrameDataPerisistance.FieldName);

                    if (existingFrameData.IsValid())
                    {
                        wallFrameData = existingFrameData;
                        layerFrames = wallFrameData.Get<IDictionary<string, string>>(field);

                    }

                    if (mainLayerConfig != null)
                    {
                        // The order matters here. The layer frames are parsed from the map first,
                        // this layer is removed from the parsed object, its keys are then deleted
                        // from the map, and finally the remaining layer frames are saved back into
                        // the map.
                        LayerFrames existingLayerFrames = TotalFrameUtils.GetLayerFramesInfo(layerFrames);
                        existingLayerFrames.Remove(mainLayerConfig);
                        TotalFrameUtils.DeleteLayerFromStringMap(layerFrames, mainLayerConfig);
                        TotalFrameUtils.SaveLayerFramesToStringMap(layerFrames, existingLayerFrames);

                        wallFrameData.Set(field, layerFrames);

                        // The storage is updated before the elements are deleted. A failing
                        // FrameDeleter is ignored, so the entity can already be changed while
                        // framing elements are still in the model.
                        element.DirectFrameHost.SetEntity(wallFrameData);
                        try
                        {
                            FrameDeleter dfd = new FrameDeleter(element.Document);

                            dfd.Delete(this);
                        }
                        catch
                        {
                        }

                        // Removing the last framed layer leaves nothing worth storing, so the
                        // entire entity is deleted.
                        if (existingLayerFrames.FramedLayers.Count == 0)
                        {
                            TotalFrameUtils.DeleteEntity(element);
                        }
                    }
                    else
                    {
                        TotalFrameUtils.DeleteEntity(element);
                    }
                }
            }
            catch { }
        }
        #endregion Delete Frame

        #endregion Persistance




        #region StudAnalysis





        /// <summary>
        /// Passes this frame and the host straight to TotalFrameUtils, which does all the work.
        /// </summary>
        public void AttachAdditionalDetailsAndFirstElementGroupToNewWallAndHostElement(FramingHost host)
        {
            TotalFrameUtils.AttachAdditionalDetailsAndFirstElementGroupToNewWallAndHostElement(this, host);
        }
        #endregion StudAnalysis

        #region EndBeams
        /// <summary>
        /// Start-side (Left) beams come first, followed by end-side (Right) beams.
        /// </summary>
        public List<FamilyInstance> GetWallEndBeams(Document doc)
        {
            List<FamilyInstance> beams = GetWallStartSegmentBeams(doc);

            beams.AddRange(GetWallEndSegmentBeams(doc));

            return beams;
        }
        public List<FamilyInstance> GetWallStartSegmentBeams(Document doc)
        {
            return GetWallStartEndSegmentBeams(doc, FrameSide.Left);
        }
        public List<FamilyInstance> GetWallEndSegmentBeams(Document doc)
        {
            return GetWallStartEndSegmentBeams(doc, FrameSide.Right);
        }
        /// <summary>
        /// Only segments whose Side equals the given side are read, so segments with any other
        /// FrameSide are never returned by the start and end wrappers. A segment that throws or
        /// returns null is skipped, and the other segments are still collected.
        /// </summary>
        public List<FamilyInstance> GetWallStartEndSegmentBeams(Document doc, FrameSide side)
        {
            List<FamilyInstance> beams = new List<FamilyInstance>();
            try
            {
                if (SideSegments != null)
                {
                    foreach (EndFrameSegment endSegment in this.SideSegments.Where(x => x.Side == side))
                    {
                        try
                        {
                            List<FamilyInstance> fis = endSegment.GetAllBeams(doc);
                            if (fis != null)
                            {
                                beams.AddRange(fis);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch { }

            return beams;
        }
        #endregion EndBeams

        #region TJoins
        /// <summary>
        /// Registers a T-join for the connecting wall and returns the new TJoinInfo. The
        /// intersection point is first projected onto the profile plane, and the center line of the
        /// cut wall becomes the T-join's center segment.
        /// </summary>
        public TJoinInfo AddTJoin(FramingHost frameHost, Wall connectingWall, XYZ intersectionPoint, WallAndInteger wai, HostObjectProfileInLayer currentWallProfile)
        {
            TJoinInfo info = new TJoinInfo();

            intersectionPoint = currentWallProfile.ProfilePlane.PointProjectionOnPlane(intersectionPoint);
            Line oriLine = BelveTra.Geometry.LineUtils.NewLineBound(intersectionPoint, intersectionPoint + XYZ.BasisZ * 10);

            Line cutWallLine = TotalFrameUtils.GetCenterLine(wai, frameHost.Document, frameHost, connectingWall, currentWallProfile);

            Wall mainWall = null;
            try
            {
                // For a cross join with a main core line, the start point of that line, projected
                // onto the profile plane, replaces the intersection point, and the connection type
                // becomes Cross. Otherwise TConnectionType keeps its default value.
                if (wai != null && wai.IsCrossJoin)
                {
                    Curve mainCoreLine = wai.GetCrossJoinMainCoreLine(out mainWall);
                    if (mainCoreLine != null)
                    {
                        intersectionPoint = currentWallProfile.ProfilePlane.PointProjectionOnPlane(BelveTra.Geometry.CurveUtils.GetEndPoint(mainCoreLine, 0));
                        oriLine = BelveTra.Geometry.LineUtils.NewLineBound(intersectionPoint, intersectionPoint + XYZ.BasisZ * 10);

                        cutWallLine = TotalFrameUtils.GetCenterLine(wai, frameHost.Document, frameHost, connectingWall, currentWallProfile);

                        info.TConnectionType = TJoinConnectionType.Cross;
                    }
                }
            }
            catch { }


            // Side is Undefined, so this center segment never matches the Left/Right filters used
            // for end beams.
            info.CenterSegment = new VerticalFrameSegment(cutWallLine, 0, FrameSide.Undefined);

            info.ConnectorWallUID = connectingWall.UniqueId;
            // mainWall is whatever the cross-join lookup returned through its out parameter. When
            // it is not null, its UniqueId replaces the connecting wall's UniqueId.
            if (mainWall != null)
            {
                info.ConnectorWallUID = mainWall.UniqueId;
            }
            // GetDefaultFrameInfo may load the current configuration at this point if no defaults
            // have been stored yet.
            info.JoinType = GetDefaultFrameInfo().DefaultWallFrame.TJoinType;

            // The manager and its list are created on first use. After that, each call adds
            // another entry without checking for duplicates.
            if (TJoinsManger == null)
            {
                TJoinsManger = new TJoinManager();
                TJoinsManger.TJoins = new List<TJoinInfo>();
                TJoinsManger.TJoins.Add(info);
            }
            else
            {
                TJoinsManger.TJoins.Add(info);
            }

            return info;
        }


        /// <summary>
        /// Returns the first side segment whose beam manager contains the stud, and sets index to
        /// its position in the list. A blank UID or no match returns null with index 0, so index is
        /// only meaningful when the segment returned is not null.
        /// </summary>
        public EndFrameSegment FindEndSegmentByStud(string studUid, out int index)
        {
            index = 0;
            EndFrameSegment segment = null;

            try
            {

                if (!string.IsNullOrWhiteSpace(studUid))
                {
                    if (this.SideSegments != null && this.SideSegments.Count > 0)
                    {
                        for (int i = 0; i < this.SideSegments.Count; i++)
                        {
                            EndFrameSegment sideSegment = this.SideSegments[i];
                            if (sideSegment?.ProfileCurve?.FramingBeamsMngr != null)
                            {
                                if (sideSegment.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid))
                                {
                                    index = i;
                                    return sideSegment;
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            return segment;

        }

        /// <summary>
        /// Finds TJoin Info by Stud UID
        /// </summary>
        /// <returns></returns>
        public TJoinInfo FindTJoinByStud(string studUid)
        {
            TJoinInfo tjoint = null;
            try
            {

                if (!string.IsNullOrWhiteSpace(studUid))
                {
                    if (TJoinsManger != null && TJoinsManger.TJoins != null)
                    {
                        tjoint = TJoinsManger.TJoins.Find(x => x?.CenterSegment?.ProfileCurve != null && x.CenterSegment.ProfileCurve.FramingBeamsMngr != null && x.CenterSegment.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid));
                    }
                }
            }
            catch { }

            return tjoint;

        }
        #endregion TJoins
        #region AdditionalElements
        /// <summary>
        /// Searches horizontal, vertical, support-stud and vertical-block elements in that order
        /// and stops at the first match. The out type names the last group that was searched, so
        /// when the result is null it can still read Horizontal or another group. Callers should
        /// check for null before trusting the type.
        /// </summary>
        public object FindAdditionalElementByStud(string studUid, out AdditionalElementType additionalElementType)
        {
            object element = null;

            additionalElementType = AdditionalElementType.Vertical;
            try
            {
                if (!string.IsNullOrWhiteSpace(studUid))
                {
                    // The guard tests Horizontal, but the search runs over GetAllHorizontal().
                    if (this.AdditionalElementsManager?.Horizontal != null)
                    {
                        //Horizontals
                        element = this.AdditionalElementsManager.GetAllHorizontal().Find(x => x?.CreatedSegment?.ProfileCurve?.FramingBeamsMngr != null && x.CreatedSegment.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid));
                        additionalElementType = AdditionalElementType.Horizontal;
                    }

                    if (element == null && this.AdditionalElementsManager?.Vertical != null)
                    {
                        element = this.AdditionalElementsManager.Vertical.Find(x => x?.CreatedSegment?.ProfileCurve != null && x.CreatedSegment.ProfileCurve.FramingBeamsMngr != null && x.CreatedSegment.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid));
                        additionalElementType = AdditionalElementType.Vertical;
                    }

                    if (element == null && this.AdditionalElementsManager?.VerticalSupportStuds != null)
                    {
                        element = this.AdditionalElementsManager.VerticalSupportStuds.Find(x => x?.CreatedSegment?.ProfileCurve?.FramingBeamsMngr != null && x.CreatedSegment.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid));
                        additionalElementType = AdditionalElementType.SupportStudVertical;
                    }

                    if (element == null && this.AdditionalElementsManager?.AdditionalVerticalBlocksManager?.Blocks != null)
                    {
                        element = this.AdditionalElementsManager?.AdditionalVerticalBlocksManager?.Blocks.Find(x => x?.CreatedSegment?.ProfileCurve?.FramingBeamsMngr != null && x.CreatedSegment.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid));
                        additionalElementType = AdditionalElementType.VerticalBlock;
                    }

                }
            }
            catch { }


            return element;

        }
        #endregion AdditionalElements

        #region Set Default
        /// <summary>
        /// Order matters, and an exception leaves the defaults only partly applied. Unless
        /// applyRealDefaults is set, the stud info step runs on the passed defaults first. Then
        /// CommonWallFrameInfo is rebuilt from those defaults, and the frame stores the result of
        /// CloneXML of the argument.
        /// </summary>
        public void SetDefault(DefaultFrameInfo defaultFrameInfo, bool applyRealDefaults = false, bool apllyInstanceToolSettings = false)
        {
            try
            {
                if (!applyRealDefaults)
                {
                    CopyCommonWallFrameInfoStudInfoToDefaultVerticalStudsInfo(defaultFrameInfo);
                }

                CommonWallFrameInfo = CommonFrameInfo.ApplyDefaults(CommonWallFrameInfo, defaultFrameInfo, true);

                DefaultFrameInfo = ObjectCopier.CloneXML(defaultFrameInfo);

                // Takes tool settings and filter from the stored DefaultFrameInfo, which is the
                // value cloned just above, not from the argument.
                if (apllyInstanceToolSettings)
                {
                    CommonWallFrameInfo.ToolsSettings = DefaultFrameInfo.DefaultWallFrame.ToolsSettings;
                    CommonWallFrameInfo.Filter = DefaultFrameInfo.DefaultWallFrame.Filter;
                }

            }
            catch { }
        }
        #endregion Set Default

    }

}
