/*
 * Writes identification and quantity parameters onto the framing elements that one generated wall
 * frame placed in the Revit model. SetFramingMark(TotalFrame) walks the frame's parts in a fixed
 * order: plates, side segments, studs, openings, T joins, profile nodes, noggings, bracing,
 * additional elements, then details. Each part's overload drills down through managers and
 * segments to lists of Elements. There, the part's StudType picks a StudMarkParameters set from
 * the MarkConfig built in the constructor. SetElementMarkParameters writes that set with the host
 * mark, and then cut length and volume are written. Module parameters are written by separate
 * writer classes next to the marks, and most levels catch and drop their own exceptions, so a
 * failure usually ends only the part where it happened.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CompoundStructureExtensions.Classes;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Header;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.BraceGroups;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.T;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Parameters;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark
{
    /// <summary>
    /// The constructors set all state, and nothing in this class changes it afterwards. So the same
    /// host mark, configuration name, height definition and copy flag go onto each element marked
    /// through one instance.
    /// </summary>
    public class FrameMarker
    {
        /// <summary>
        /// Source of the StudMarkParameters. GetMarkParameters(studType) is called once per list of
        /// elements, or once per single element.
        /// </summary>
        private readonly MarkConfig _markConf;
        private readonly Document _doc;
        /// <summary>
        /// Written into both host sort mark parameters of each element. The frame constructor reads
        /// it from the host's mark; the configuration-type constructor takes it from the caller,
        /// and there it may be null.
        /// </summary>
        private readonly string? _frameHostMark;
        private readonly FramingHost _framingHost;
        /// <summary>
        /// Resolved once from the host's WALL_USER_HEIGHT_PARAM. It is null when the host has no
        /// such parameter, and then the "#Unconnected Height" write is skipped for every element.
        /// </summary>
        private string? _unconnectedHeightDefinitionName;

        /// <summary>
        /// Handed to a new ErpParametersCopier for each element. It stays false when the instance
        /// is built through the ConfigurationType constructor.
        /// </summary>
        private bool _copyParameters;

        /// <summary>
        /// For callers that have only a configuration type. The mark configuration is built with no
        /// host and no layer, and the frame configuration name and copy flag are left unset.
        /// </summary>
        public FrameMarker(ConfigurationType ct, FramingHost frameHost, string? frameFrameHostMark) : this(frameHost)
        {
            _markConf = MarkConfig.GetConfig(ct, null, null);
            _frameHostMark = frameFrameHostMark;
        }

        /// <summary>
        /// Only the TotalFrame constructor sets this. Elements marked through the other constructor
        /// therefore get no "Framing Configuration" write.
        /// </summary>
        private readonly string? _frameConfiguration;

        /// <summary>
        /// Runs first for both public constructors. It fixes the host, its document and the height
        /// definition name before the public constructor sets the mark configuration.
        /// </summary>
        private FrameMarker(FramingHost frameHost)
        {
            _framingHost = frameHost;
            _doc = _framingHost.Document;
            _unconnectedHeightDefinitionName = _framingHost.DirectFrameHost.GetParameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM)?.Definition.Name;
        }

        /// <summary>
        /// The frame's configuration type, the host and the given layer together select the mark
        /// configuration. The host's mark becomes the wall mark for every element.
        /// </summary>
        public FrameMarker(TotalFrame frame, FramingHost frameHost,CompoundStructureLayerInfo mainLayer) : this(frameHost)
        {
            _markConf = MarkConfig.GetConfig(frame.GetConfigurationType(), frameHost, mainLayer);

            _frameHostMark = frameHost.DirectFrameHost.GetMark();
            _frameConfiguration = frame.CommonWallFrameInfo.InitialConfigurationName;
            _copyParameters = frame.CommonWallFrameInfo.ToolsSettings.CopyParametersFromHost;
        }

        /// <summary>
        /// Takes the layer from frame.LayerInfo.MainLayer, so callers don't have to pass it.
        /// </summary>
        public static FrameMarker GetFrameMarker(TotalFrame frame, FramingHost frameHost)
        {
            return new FrameMarker(frame, frameHost, frame.LayerInfo.MainLayer);
        }

        /// <summary>
        /// Writes the shared identification set on one element. All writes sit in one try, so an
        /// exception in any write skips the remaining ones for that element, including the
        /// parameter copy at the end.
        /// </summary>
        private void SetElementMarkParameters(Element el, StudMarkParameters markParameters, string? wallMark)
        {
            try
            {
                el.SetParameterValue("Framing Member", markParameters.FramingMember);
                el.SetParameterValue("Framing Member Description", markParameters.FramingMemberDescription);
                el.SetParameterValue("Framing Member Mark", markParameters.FramingMemberMark);
                el.SetParameterValue("Framing Member Type", markParameters.FramingMemberType);
                el.SetParameterValue("CNC Configuration", markParameters.CncConfiguration);

                // The height is read from the host at each call rather than cached. Each element
                // gets the host value current when it is marked.
                if (!string.IsNullOrEmpty(_unconnectedHeightDefinitionName))
                {
                    double height = _framingHost.DirectFrameHost.GetParameterValueAsDoubleNotNullable(_unconnectedHeightDefinitionName);
                    el.SetParameterValue("#Unconnected Height", height);
                }


                // The wood grade is written only when the global tool state reports the wood tool.
                if (GLOBAL_STATE.IsWoodTool())
                {
                    el.SetParameterValue("FM Wood Grade", markParameters.FmWoodGrade);
                }

                el.SetParameterValue("Framing", markParameters.Framing);
                // The "FM HostSortMark" value depends on the assemblies setting. "FM
                // HostMemberSortMark" below always receives the wall mark.
                SetFmHostSortMarkIfCreateSameAssemblies(el, wallMark);
                el.SetParameterValue("FM HostMemberSortMark", wallMark);
                el.SetParameterValue("FM Wall Layer", markParameters.ConfigurationType.GetDescription());
                // A link framing type that is not blank takes precedence. A null, empty or
                // whitespace-only value falls back to FramingLayer.
                if (!string.IsNullOrWhiteSpace(markParameters.FrameHostLinkFramingType))
                {
                    el.SetParameterValue("Framing Layer", markParameters.FrameHostLinkFramingType);
                }
                else
                {
                    el.SetParameterValue("Framing Layer", markParameters.FramingLayer);
                }

                if (_frameConfiguration != null)
                {
                    el.SetParameterValue("Framing Configuration", _frameConfiguration);
                }

                // A new copier is built per element from the host and the copy flag. It runs after
                // the mark writes.
                ErpParametersCopier erpParametersCopier = new(_framingHost, _copyParameters);
                erpParametersCopier.Copy(el);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// With CREATE_SAME_ASSEMBLIES on, an empty string is written instead of the wall mark;
        /// with it off, the wall mark is written.
        /// </summary>
        public static void SetFmHostSortMarkIfCreateSameAssemblies(Element el, string? wallMark)
        {
            if (!GLOBAL_SETTINGS.CREATE_SAME_ASSEMBLIES)
            {
                el.SetParameterValue("FM HostSortMark", wallMark);
            }
            else
            {
                el.SetParameterValue("FM HostSortMark", "");
            }
        }

        /// <summary>
        /// Entry point for a whole frame; a null frame writes nothing. The steps run in the order
        /// below inside one try. An exception that reaches this catch skips every later step, and
        /// the method returns true either way. An element reached by more than one step is written
        /// again by each step, with that step's stud type.
        /// </summary>
        public bool SetFramingMark(TotalFrame frame, bool startProgress = true)
        {
            try
            {
                if (frame != null)
                {
                    // This step also writes the custom join module parameters for bottom plate and
                    // pad segments, before SetBottomPlateMarks marks those beams.
                    SetTopPlateMarks(frame);
                    SetBottomPlateMarks(frame);
                    SetFrameSideSegmentsMarks(frame);
                    // Vertical studs are marked first. Their module parameters are then written
                    // from the whole frame by a new FmModuleWriter.
                    if (frame.VerticalSegmentGroups != null)
                    {
                        SetFramingMark(frame.VerticalSegmentGroups, StudType.VerticalStud);
                        FmModuleWriter fmModuleWriter = new(_doc, _frameHostMark);
                        fmModuleWriter.SetStudsFmModule(frame);
                    }

                    // The middle stud segment is marked RidgeStud before its module parameters are
                    // written.
                    if (frame.MiddleStudManager?.Segment != null)
                    {
                        SetFramingMark(frame.MiddleStudManager.Segment, StudType.RidgeStud);
                        FmModuleWriter fmModuleWriter = new(_doc, _frameHostMark);
                        fmModuleWriter.SetMiddleStudsFmModule(frame);
                    }

                    // Openings write their module parameters before their own marks; see the frame
                    // openings overload.
                    if (frame.HasFrameOpenings())
                    {
                        SetFramingMark(frame.FrameOpenings, frame);
                    }

                    SetTJoinsMarks(frame);
                    // The ridges of both top and bottom profile nodes are marked RidgeStud.
                    if (frame.TopProfileNodes != null)
                    {
                        SetFramingMark(frame.TopProfileNodes, StudType.RidgeStud);
                    }

                    if (frame.BottomProfileNodes != null)
                    {
                        SetFramingMark(frame.BottomProfileNodes, StudType.RidgeStud);
                    }

                    // Only horizontal nogging managers get module parameters here. Vertical and
                    // cut-opening nogging managers are only marked.
                    frame.NoggingManagers?.Managers?.ForEach(noggingManager =>
                    {
                        SetFramingMark(noggingManager, StudType.NoggingStud);
                        FmModuleWriter fmModuleWriter = new(_doc, _frameHostMark);
                        fmModuleWriter.SetFmModule(noggingManager, frame);
                    });
                    frame.VerticalNoggingManagers?.Managers?.ForEach(noggingManager => { SetFramingMark(noggingManager, StudType.VerticalNoggingStud); });
                    frame.CutOpeningNoggingManagers?.Managers?.ForEach(noggingManager => { SetFramingMark(noggingManager, StudType.CutOpeningStud); });

                    SetFramingMark(frame.VerticalFreeNoggingManager, StudType.VerticalFreeNoggingStud);

                    if (frame.BracingManager != null)
                    {
                        SetFramingMark(frame.BracingManager, StudType.BracingStud);
                    }

                    SetBraceGroupsMarks(frame);

                    // Each helper below first writes module parameters and then marks the
                    // FamilyInstances the writer returns.
                    if (frame.AdditionalElementsManager != null)
                    {
                        SetAdditionalHorNoggingsFramingMark(frame);
                        SetAdditionalStudFramingMark(frame);
                        SetAdditionalVerticalSupportFramingMark(frame);
                        SetFramingMark(frame.AdditionalElementsManager.GetAllDetailsOnVerticalFace(_doc), StudType.DetailsOnVerticalFace);
                        SetFramingMark(frame.AdditionalElementsManager.AdditionalVerticalBlocksManager);
                    }

                    // Passing this marker gives the copied elements the same mark configuration
                    // and host mark.
                    frame.ExternalAdditionalFrameElements?.CopiedFrameElements?.SetFramingMark(this);

                    // Detail elements are marked last.
                    SetFramingMarkForDetails(frame);
                }
            }
            catch
            {
                // ignored
            }

            return true;
        }

        /// <summary>
        /// The module writer runs first, and the instances it returns are marked
        /// HorAdditionalElementStud. Without an additional elements manager, nothing is written.
        /// </summary>
        public void SetAdditionalHorNoggingsFramingMark(TotalFrame frame)
        {
            if (frame.AdditionalElementsManager != null)
            {
                FmModuleWriter fmWriter = new(_doc, _frameHostMark);
                List<FamilyInstance> noggings = fmWriter.SetAdditionalHorNoggingsFmModule(frame, _doc);
                SetFramingMark(noggings, StudType.HorAdditionalElementStud);
            }
        }

        /// <summary>
        /// Same flow as the frame overload, but it works from create data; a null list does
        /// nothing.
        /// </summary>
        public void SetAdditionalHorNoggingsFramingMark(List<AdditionalElementCreateData>? horNoggings)
        {
            if (horNoggings != null)
            {
                FmModuleWriter fmWriter = new(_doc, _frameHostMark);
                List<FamilyInstance> noggings = fmWriter.SetAdditionalHorNoggingsFmModule(horNoggings, _doc);
                SetFramingMark(noggings, StudType.HorAdditionalElementStud);
            }
        }

        /// <summary>
        /// A null frame passes null through and writes nothing. SetFramingMark(TotalFrame) calls
        /// this only after checking AdditionalElementsManager.
        /// </summary>
        public void SetAdditionalStudFramingMark(TotalFrame frame)
        {
            SetAdditionalStudFramingMark(frame?.AdditionalElementsManager.Vertical);
        }

        /// <summary>
        /// Module parameters come first; the returned studs are then marked
        /// VerAdditionalElementStud.
        /// </summary>
        public void SetAdditionalStudFramingMark(List<AdditionalVerticalCreateData>? additionalStuds)
        {
            if (additionalStuds != null)
            {
                FmModuleWriter fmWriter = new(_doc, _frameHostMark);
                List<FamilyInstance> studs = fmWriter.SetAdditionalStudFmModule(additionalStuds, _doc);
                SetFramingMark(studs, StudType.VerAdditionalElementStud);
            }
        }

        /// <summary>
        /// Same write-then-mark flow as the horizontal helper, with stud type
        /// VerAdditionalElementSupportStud.
        /// </summary>
        public void SetAdditionalVerticalSupportFramingMark(TotalFrame frame)
        {
            if (frame.AdditionalElementsManager != null)
            {
                FmModuleWriter fmWriter = new(_doc, _frameHostMark);
                List<FamilyInstance> noggings = fmWriter.SetAdditionalVerticalSupportFmModule(frame, _doc);
                SetFramingMark(noggings, StudType.VerAdditionalElementSupportStud);
            }
        }


        /// <summary>
        /// Any() is false for an empty block list, so null and empty managers both do nothing.
        /// </summary>
        public void SetFramingMark(AdditionalVerticalBlockManager? verticalBlocksManager)
        {
            if (verticalBlocksManager?.Blocks?.Any() == true)
            {
                foreach (AdditionalVerticalBlock additionalVerticalBlock in verticalBlocksManager.Blocks)
                {
                    SetFramingMark(additionalVerticalBlock);
                }
            }
        }

        /// <summary>
        /// Module parameters are written per block, and every beam returned for that block is
        /// marked PreassembledOpening.
        /// </summary>
        public void SetFramingMark(AdditionalVerticalBlock blockSegment)
        {
            FmModuleWriter fmModuleWriter = new(_doc, _frameHostMark);
            List<FamilyInstance> beams = fmModuleWriter.SetFmModule(blockSegment);
            SetFramingMark(beams, StudType.PreassembledOpening);
        }

        /// <summary>
        /// End segments are marked first. FrameEndsFMModuleWriter then writes their module
        /// parameters using the whole frame.
        /// </summary>
        public void SetFrameSideSegmentsMarks(TotalFrame frame)
        {
            if (frame.SideSegments != null)
            {
                SetFramingMark(frame.SideSegments);
                FrameEndsFMModuleWriter fmModuleWriter = new(frame, _doc, _frameHostMark);
                fmModuleWriter.SetFmModule(frame.SideSegments);
            }
        }

        /// <summary>
        /// T join center segments are marked TJoinStud before their module parameters are written.
        /// </summary>
        public void SetTJoinsMarks(TotalFrame totalWallFrame)
        {
            if (totalWallFrame.TJoinsManger != null)
            {
                SetFramingMark(totalWallFrame.TJoinsManger, StudType.TJoinStud);
                FmModuleWriter fmModuleWriter = new(_doc, _frameHostMark);
                fmModuleWriter.SetFmModule(totalWallFrame.TJoinsManger);
            }
        }

        public void SetBraceGroupsMarks(TotalFrame totalWallFrame)
        {
            if (totalWallFrame.BracingGroupManager != null)
            {
                SetFramingMark(totalWallFrame.BracingGroupManager, StudType.BracingGroupStud);
            }
        }

        /// <summary>
        /// Plate beams and pad beams get separate stud types, BottomStud and BottomPad.
        /// </summary>
        private void SetBottomPlateMarks(TotalFrame frame)
        {
            SetFramingMark(frame.GetAllBottomPlateBeams(_doc), StudType.BottomStud);
            SetFramingMark(frame.GetAllBottomPadBeams(_doc), StudType.BottomPad);
        }

        private void SetTopPlateMarks(TotalFrame frame)
        {
            SetFramingMark(frame.GetAllTopPlateBeams(_doc), StudType.TopStud);
            SetFramingMark(frame.GetAllTopCoverBeams(_doc), StudType.TopCover);

            // For each of the four plate kinds, the segment's plate setting for that stud type
            // supplies a Block. A missing setting or a null ProfileCurve passes null on to the
            // custom join manager.
            frame.GetTopPlateSegments().ForEach(x =>
                new CustomJoinFmModuleManager(x.GetSegmentPlateSetting(frame, StudType.TopStud)?.Block)
                    .SetFmModuleParameters(x.ProfileCurve?.GetAllFramingBeams(), _doc, _frameHostMark));
            frame.GetTopCoverPlateSegments().ForEach(x =>
                new CustomJoinFmModuleManager(x.GetSegmentPlateSetting(frame, StudType.TopCover)?.Block)
                    .SetFmModuleParameters(x.ProfileCurve?.GetAllFramingBeams(), _doc, _frameHostMark));
            frame.GetBottomPlateSegments().ForEach(x =>
                new CustomJoinFmModuleManager(x.GetSegmentPlateSetting(frame, StudType.BottomStud)?.Block)
                    .SetFmModuleParameters(x.ProfileCurve?.GetAllFramingBeams(), _doc, _frameHostMark));
            frame.GetBottomPadSegments().ForEach(x =>
                new CustomJoinFmModuleManager(x.GetSegmentPlateSetting(frame, StudType.BottomPad)?.Block)
                    .SetFmModuleParameters(x.ProfileCurve?.GetAllFramingBeams(), _doc, _frameHostMark));
        }

        /// <summary>
        /// Public wrapper that lets callers run only the detail step, without the rest of
        /// SetFramingMark(TotalFrame).
        /// </summary>
        public void WriteFramingMarkForDetails(TotalFrame totalWallFrame)
        {
            SetFramingMarkForDetails(totalWallFrame);
        }

        /// <summary>
        /// Each of the four detail managers is optional. The additional details manager shares
        /// DetailsOnVerticalFace with the additional elements' vertical face details.
        /// </summary>
        private void SetFramingMarkForDetails(TotalFrame totalWallFrame)
        {
            if (totalWallFrame.VerticalHoleManager != null)
            {
                SetFramingMark(totalWallFrame.VerticalHoleManager.GetAllBeams(_doc), StudType.VerHoleElement);
            }

            if (totalWallFrame.DetailsOnHorizontalManager != null)
            {
                SetFramingMark(totalWallFrame.DetailsOnHorizontalManager.GetAllBeams(_doc), StudType.DetailsOnHorizontal);
            }

            if (totalWallFrame.DetailsOnStudsJoistsManager != null)
            {
                SetFramingMark(totalWallFrame.DetailsOnStudsJoistsManager.GetAllBeams(_doc), StudType.DetailsOnStud);
            }

            if (totalWallFrame.AdditionalDetailsManager != null)
            {
                SetFramingMark(totalWallFrame.AdditionalDetailsManager.GetAllBeams(_doc), StudType.DetailsOnVerticalFace);
            }
        }

        /// <summary>
        /// Each item of each group is cast to HorizontalFrameSegment. A failed cast reaches the
        /// catch and ends marking for all remaining items and groups.
        /// </summary>
        private void SetFramingMark(BraceGroupManager bracingGroupManager, StudType studType)
        {
            try
            {
                if (bracingGroupManager is { Groups: not null })
                {
                    foreach (BraceGroup braceGroup in bracingGroupManager.Groups)
                    {
                        foreach (BraceGroupItem braceGroupItem in braceGroup.Items)
                        {
                            SetFramingMark((HorizontalFrameSegment)braceGroupItem, studType);
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        public void SetFramingMark(BracingManager bracingManager, StudType studType)
        {
            try
            {
                SetFramingMark(bracingManager.Braces, studType);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// The foreach takes each DiagonalFrameSegment as a HorizontalFrameSegment and marks it
        /// through that overload.
        /// </summary>
        private void SetFramingMark(List<DiagonalFrameSegment> braces, StudType studType)
        {
            try
            {
                if (braces != null)
                {
                    foreach (HorizontalFrameSegment segment in braces)
                    {
                        SetFramingMark(segment, studType);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Both nogging arrays are handled alike, each checked against its own array setting.
        /// Segments taken as top supports are marked inside FilterOutTopSupports and come back as
        /// an empty list.
        /// </summary>
        public void SetFramingMark(NoggingsManager noggingsManager, StudType studType)
        {
            try
            {
                if (noggingsManager != null)
                {
                    SetFramingMark(FilterOutTopSupports(noggingsManager.Noggings, noggingsManager.Settings?.Settings?.Array1, studType), studType);
                    SetFramingMark(FilterOutTopSupports(noggingsManager.Noggings2, noggingsManager.Settings?.Settings?.Array2, studType), studType);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// When the array counts as a top support, every segment is marked here and an empty list
        /// is returned, so the caller marks nothing twice. For beams [a, b, c], the reversal gives
        /// [c, b, a]: c is marked TopSupportHeaderStud, and b and a get studType. Otherwise the
        /// list is returned as it is.
        /// </summary>
        private List<HorizontalFrameSegment> FilterOutTopSupports(List<HorizontalFrameSegment> noggings, ArrayNoggings? array, StudType studType)
        {
            if (IsNoggingConsideredAsTopSupport(array))
            {
                foreach (HorizontalFrameSegment noggingSegment in noggings)
                {
                    var beams = noggingSegment.GetAllBeams(_doc);
                    beams.Reverse();
                    FamilyInstance? topSupport = beams.FirstOrDefault();
                    SetFramingMark(topSupport, StudType.TopSupportHeaderStud);
                    SetFramingMark(beams.Skip(1).ToList(), studType);
                }
                return new List<HorizontalFrameSegment>();
            }

            return noggings;
        }

        /// <summary>
        /// LastOrDefault picks the same beam that FilterOutTopSupports treats as the top support.
        /// Null segments and segments without beams add nothing, and a null list gives an empty
        /// result.
        /// </summary>
        public static List<FamilyInstance> GetTopSupportsFromNoggings(List<HorizontalFrameSegment>? noggings, Document doc)
        {
            var result = new List<FamilyInstance>();
            if (noggings != null)
            {
                foreach (HorizontalFrameSegment noggingSegment in noggings)
                {
                    FamilyInstance? topSupport = noggingSegment?.GetAllBeams(doc)?.LastOrDefault();
                    if (topSupport != null)
                    {
                        result.Add(topSupport);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A null array gives false. Otherwise the result is true only when the array is attached
        /// to the plate side and its direction is from the top.
        /// </summary>
        public static bool IsNoggingConsideredAsTopSupport(ArrayNoggings? array)
        {
            return array?.AttachToTopBottomPlateSide == true && array != null && array.ArrayDirection.IsFromTop();
        }

        private void SetFramingMark(List<HorizontalFrameSegment> horizontalSegments, StudType studType)
        {
            try
            {
                if (horizontalSegments != null)
                {
                    foreach (HorizontalFrameSegment segment in horizontalSegments)
                    {
                        SetFramingMark(segment, studType);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// A segment without a ProfileCurve is skipped, because its beams are not read.
        /// </summary>
        private void SetFramingMark(HorizontalFrameSegment segment, StudType studType)
        {
            try
            {
                if (segment?.ProfileCurve != null)
                {
                    SetFramingMark(segment.GetAllBeams(_doc), studType);
                }
            }
            catch
            {
                // ignored
            }
        }

        private void SetFramingMark(List<TopProfileNode> nodes, StudType studType)
        {
            try
            {
                if (nodes != null)
                {
                    foreach (TopProfileNode node in nodes)
                    {
                        SetFramingMark(node, studType);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        private void SetFramingMark(List<BottomProfileNode> nodes, StudType studType)
        {
            try
            {
                if (nodes != null)
                {
                    foreach (BottomProfileNode node in nodes)
                    {
                        SetFramingMark(node, studType);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// The ridge is cast to VerticalFrameSegment, so it gets the untagged, blocking and nogging
        /// passes of that overload.
        /// </summary>
        private void SetFramingMark(TopProfileNode node, StudType studType)
        {
            try
            {
                if (node != null)
                {
                    SetFramingMark((VerticalFrameSegment)node.Ridge, studType);
                }
            }
            catch
            {
                // ignored
            }
        }

        private void SetFramingMark(BottomProfileNode node, StudType studType)
        {
            try
            {
                if (node != null)
                {
                    SetFramingMark((VerticalFrameSegment)node.Ridge, studType);
                }
            }
            catch
            {
                // ignored
            }
        }

        private void SetFramingMark(TJoinManager tJoinManager, StudType studType)
        {
            try
            {
                if (tJoinManager is { TJoins: not null })
                {
                    foreach (TJoinInfo tJoin in tJoinManager.TJoins)
                    {
                        SetFramingMark(tJoin, studType);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Only the center segment of a T join is marked.
        /// </summary>
        private void SetFramingMark(TJoinInfo? tJoinInfo, StudType studType)
        {
            try
            {
                if (tJoinInfo != null)
                {
                    SetFramingMark(tJoinInfo.CenterSegment, studType);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Each segment is cast to ProfileSegment so the shared list overload can mark its beams.
        /// </summary>
        private void SetFramingMark(LeftProfileSegmentGroup<BottomProfileSegment> topProfileSegmentGroup, StudType studType)
        {
            try
            {
                if (topProfileSegmentGroup != null)
                {
                    SetFramingMark(topProfileSegmentGroup.Segments.Cast<ProfileSegment>().ToList(), studType);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// For each end segment, the untagged beams get the stud type mapped from the segment's
        /// JoinType, and beams carrying the blocking tag get BlockStud.
        /// </summary>
        private void SetFramingMark(List<EndFrameSegment> verticalSegments)
        {
            try
            {
                if (verticalSegments != null)
                {
                    foreach (EndFrameSegment segment in verticalSegments)
                    {
                        if (segment != null && segment.ProfileCurve != null)
                        {
                            SetFramingMark(segment.ProfileCurve.GetAllBeams(_doc, "", true), segment.JoinType.GetStudType());
                            SetFramingMark(segment.ProfileCurve.GetAllBeams(_doc, GLOBAL_PARAMETERS.BLOCKING_BEAM_TAG, true), StudType.BlockStud);
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// A null list throws at the foreach, and the catch turns that into no writes.
        /// </summary>
        private void SetFramingMark(List<VerticalFrameSegmentGroup> verticalSegmentGroup, StudType studType)
        {
            try
            {
                foreach (VerticalFrameSegmentGroup vsg in verticalSegmentGroup)
                {
                    if (vsg != null)
                    {
                        SetFramingMark(vsg, studType);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Module parameters for all openings are written first, outside this method's try, so an
        /// exception from them goes to the caller. A null list then throws at the foreach and is
        /// caught.
        /// </summary>
        public void SetFramingMark(List<FrameOpening>? frameOpenings, TotalFrame frame)
        {
            OpeningsFmModuleWriter.SetFmModuleParameters(frameOpenings, _doc, _framingHost.Fv.LeftToRight, frame, _markConf, _frameHostMark, _framingHost);
            try
            {
                foreach (FrameOpening fOpening in frameOpenings)
                {
                    SetFramingMark(fOpening);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Marks every sub-manager of one opening with its role. The header frame's top cripple
        /// ridges get TopCrippleStud, while the sill frame's get BottomCripleStud.
        /// </summary>
        private void SetFramingMark(FrameOpening fOpening)
        {
            try
            {
                if (fOpening != null)
                {
                    if (fOpening.KingStudsManager != null)
                    {
                        SetFramingMark(fOpening.KingStudsManager);
                    }

                    if (fOpening.OpeningHeader != null)
                    {
                        SetFramingMark(fOpening.OpeningHeader, StudType.HeaderStud);
                    }

                    if (fOpening.TopSupportHeader != null)
                    {
                        SetFramingMark(fOpening.TopSupportHeader, StudType.TopSupportHeaderStud);
                    }

                    // The header and sill frames are split into single frames, and each one's
                    // segments are marked.
                    if (fOpening.HeaderFrame != null)
                    {
                        foreach (OpeningHeaderFrame openingHeaderFrame in fOpening.HeaderFrame.GetSingleHeaderFrames())
                        {
                            SetFramingMark(openingHeaderFrame, StudType.HeaderStud);
                        }
                    }

                    if (fOpening.SillFrame != null)
                    {
                        foreach (OpeningHeaderFrame openingHeaderFrame in fOpening.SillFrame.GetSingleHeaderFrames())
                        {
                            SetFramingMark(openingHeaderFrame, StudType.SillStud);
                        }
                    }

                    if (fOpening.HasSills())
                    {
                        SetFramingMark(fOpening.OpeningSill, StudType.SillStud);
                    }

                    if (fOpening.TrimmerStudsManager != null)
                    {
                        SetFramingMark(fOpening.TrimmerStudsManager.GetAllSegments(), StudType.TrimmerStud);
                    }

                    if (fOpening.HasTopTrimmers())
                    {
                        // The top and bottom trimmer and cripple managers are cast to
                        // TrimmerStudManager, so their left and right studs are marked the same
                        // way.
                        SetFramingMark((TrimmerStudManager)fOpening.TopTrimmerStudsManager, StudType.TopTrimmerStud);
                    }

                    if (fOpening.BottomTrimmerStudsManager != null)
                    {
                        SetFramingMark((TrimmerStudManager)fOpening.BottomTrimmerStudsManager, StudType.BottomTrimmerStud);
                    }

                    if (fOpening.BottomCrippleStudsManager != null)
                    {
                        SetFramingMark((TrimmerStudManager)fOpening.BottomCrippleStudsManager, StudType.BottomCripleStud);
                    }

                    if (fOpening.TopCrippleStudsManager != null)
                    {
                        SetFramingMark((TrimmerStudManager)fOpening.TopCrippleStudsManager, StudType.TopCrippleStud);
                    }

                    if (fOpening.HeaderFrame?.TopCripleRidges != null)
                    {
                        SetFramingMark(fOpening.HeaderFrame.TopCripleRidges, StudType.TopCrippleStud);
                    }

                    if (fOpening.SillFrame?.TopCripleRidges != null)
                    {
                        SetFramingMark(fOpening.SillFrame.TopCripleRidges, StudType.BottomCripleStud);
                    }

                    // A joined opening has its own king, trimmer and cripple managers, and shared
                    // sill, header and top support pools. Each shared segment is marked once
                    // through its pool.
                    if (fOpening.IsJoinedOpening())
                    {
                        SetFramingMark((KingStudManager)fOpening.JoinedOpening.LeftKingManager);
                        SetFramingMark((KingStudManager)fOpening.JoinedOpening.RightKingManager);
                        SetFramingMark(fOpening.JoinedOpening.LeftTrimmerManager.GetAllSegments(), StudType.TrimmerStud);
                        SetFramingMark(fOpening.JoinedOpening.RightTrimmerManager.GetAllSegments(), StudType.TrimmerStud);
                        // Each of the other trimmer managers has four parts: left, middle, right
                        // and rotated center. All four are marked TrimmerStud.
                        fOpening.JoinedOpening.OtherTrimmerManagers.ForEach(x =>
                        {
                            SetFramingMark(x.Left.GetAllSegments(), StudType.TrimmerStud);
                            SetFramingMark(x.Middle.GetAllSegments(), StudType.TrimmerStud);
                            SetFramingMark(x.Right.GetAllSegments(), StudType.TrimmerStud);
                            SetFramingMark(x.RotatedCenter.GetAllSegments(), StudType.TrimmerStud);
                        });
                        fOpening.JoinedOpening.BottomTrimmerManagers.ForEach(x => SetFramingMark((TrimmerStudManager)x, StudType.BottomTrimmerStud));
                        fOpening.JoinedOpening.BottomCrippleManagers.ForEach(x => SetFramingMark((TrimmerStudManager)x, StudType.BottomCripleStud));
                        fOpening.JoinedOpening.TopTrimmerManagers.ForEach(x => SetFramingMark((TrimmerStudManager)x, StudType.TopTrimmerStud));
                        fOpening.JoinedOpening.TopCrippleManagers.ForEach(x => SetFramingMark((TrimmerStudManager)x, StudType.TopCrippleStud));
                        fOpening.JoinedOpening.SillPool.SharedSegments.ForEach(x => SetFramingMark(x.Sill, StudType.SillStud));
                        fOpening.JoinedOpening.HeaderPool.SharedSegments.ForEach(x => SetFramingMark(x.Header, StudType.HeaderStud));
                        fOpening.JoinedOpening.TopSupportPool.SharedSegments.ForEach(x => SetFramingMark(x.Header, StudType.TopSupportHeaderStud));
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        private void SetFramingMark(OpeningHeaderFrame openingHeaderFrame, StudType studType)
        {
            try
            {
                SetFramingMark(openingHeaderFrame.Segments, studType);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Left and right studs are both marked KingStud.
        /// </summary>
        private void SetFramingMark(KingStudManager kingStudManager)
        {
            try
            {
                if (kingStudManager != null)
                {
                    SetFramingMark(kingStudManager.LeftStuds, StudType.KingStud);
                    SetFramingMark(kingStudManager.RightStuds, StudType.KingStud);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Only the header's TopSegment is marked.
        /// </summary>
        private void SetFramingMark(OpeningHeader openingHeader, StudType studType)
        {
            try
            {
                if (openingHeader != null)
                {
                    SetFramingMark(openingHeader.TopSegment, studType);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Only the sill's BottomSegment is marked.
        /// </summary>
        private void SetFramingMark(OpeningSill openingSill, StudType studType)
        {
            try
            {
                if (openingSill != null)
                {
                    SetFramingMark(openingSill.BottomSegment, studType);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Left and right studs both get the stud type given by the caller.
        /// </summary>
        private void SetFramingMark(TrimmerStudManager trimmerStudManager, StudType studType)
        {
            try
            {
                if (trimmerStudManager != null)
                {
                    SetFramingMark(trimmerStudManager.LeftStuds, studType);
                    SetFramingMark(trimmerStudManager.RightStuds, studType);
                }
            }
            catch
            {
                // ignored
            }
        }

        private void SetFramingMark(TopRidgeCrippleManager crippleRidgeManager, StudType studType)
        {
            try
            {
                if (crippleRidgeManager != null)
                {
                    SetFramingMark(crippleRidgeManager.CrippleRidges, studType);
                }
            }
            catch
            {
                // ignored
            }
        }

        private void SetFramingMark(BottomFrameOpeningSegment bottomFrameOpeningSegment, StudType studType)
        {
            try
            {
                if (bottomFrameOpeningSegment != null)
                {
                    SetFramingMark(bottomFrameOpeningSegment.GetAllBeams(_doc), studType);
                }
            }
            catch
            {
                // ignored
            }
        }

        private void SetFramingMark(TopFrameOpeningSegment topFrameOpeningSegment, StudType studType)
        {
            try
            {
                if (topFrameOpeningSegment != null)
                {
                    SetFramingMark(topFrameOpeningSegment.GetAllBeams(_doc), studType);
                }
            }
            catch
            {
                // ignored
            }
        }

        private void SetFramingMark(VerticalFrameSegmentGroup vsg, StudType studType)
        {
            try
            {
                if (vsg != null)
                {
                    SetFramingMark(vsg.Segments, studType);
                }
            }
            catch
            {
                // ignored
            }
        }

        private void SetFramingMark(List<VerticalFrameSegment> verticalSegments, StudType studType)
        {
            try
            {
                if (verticalSegments != null)
                {
                    foreach (VerticalFrameSegment segment in verticalSegments)
                    {
                        SetFramingMark(segment, studType);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Three passes per segment: untagged beams get studType, blocking-tagged beams get
        /// BlockStud and nogging-tagged beams get NoggingStud. There is no try here, so an
        /// exception goes to the caller's catch.
        /// </summary>
        private void SetFramingMark(VerticalFrameSegment segment, StudType studType)
        {
            if (segment?.ProfileCurve != null)
            {
                SetFramingMark(segment.ProfileCurve.GetAllBeams(_doc, "", true), studType);
                SetFramingMark(segment.ProfileCurve.GetAllBeams(_doc, GLOBAL_PARAMETERS.BLOCKING_BEAM_TAG, true), StudType.BlockStud);
                SetFramingMark(segment.ProfileCurve.GetAllBeams(_doc, GLOBAL_PARAMETERS.NOGGING_BEAM_TAG, true), StudType.NoggingStud);
            }
        }

        /// <summary>
        /// Null segments in the list are skipped.
        /// </summary>
        private void SetFramingMark(List<ProfileSegment> segments, StudType studType)
        {
            try
            {
                if (segments != null)
                {
                    foreach (ProfileSegment segment in segments)
                    {
                        if (segment != null)
                        {
                            SetFramingMark(segment.GetAllBeams(_doc), studType);
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Any provider with GetAllBeams can be marked this way.
        /// </summary>
        public void SetFramingMark<T>(IBeamProvider<T> beamProvider, StudType studType) where T : Element
        {
            try
            {
                SetFramingMark(beamProvider.GetAllBeams(_doc), studType);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// The mark parameters are resolved once for the whole list. The per-element overload
        /// catches its own exceptions, so one failing element does not stop the others. A null
        /// list, or a failure in GetMarkParameters, skips the whole list.
        /// </summary>
        public void SetFramingMark<T>(List<T> elements, StudType studType) where T : Element
        {
            try
            {
                StudMarkParameters markParameters = _markConf.GetMarkParameters(studType);
                foreach (T el in elements)
                {
                    Element element = el;
                    SetFramingMark(element, markParameters);
                }
            }
            catch
            {
                // ignored
            }
        }

        public void SetFramingMark(Element element, StudType studType)
        {
            try
            {
                StudMarkParameters markParameters = _markConf.GetMarkParameters(studType);
                SetFramingMark(element, markParameters);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Because el is typed Element, this binds to the Element overload below and not to the
        /// Part overload, even when the runtime object is a Part.
        /// </summary>
        private void SetFramingMark(Element el, StudMarkParameters markParameters)
        {
            SetFramingMark(el, markParameters, _frameHostMark);
        }

        /// <summary>
        /// Chosen only when the argument's static type is Part. Cut length and volume come from the
        /// computed part parameters instead of the frame cut length and the sub-component sum.
        /// </summary>
        public void SetFramingMark(Part part, StudMarkParameters markParameters, string? wallMark)
        {
            try
            {
                SetElementMarkParameters(part, markParameters, wallMark);
                double cutLength = part.GetParameterValueAsDoubleNotNullable(BuiltInParameter.DPART_LENGTH_COMPUTED);
                part.SetParameterValue("Framing Member Cut Length", cutLength);
                part.SetParameterValue("Framing Member Volume", part.GetParameterValueAsDoubleNotNullable(BuiltInParameter.DPART_VOLUME_COMPUTED));
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Cut length is read from STRUCTURAL_FRAME_CUT_LENGTH for any element. Volume is written
        /// only for a FamilyInstance.
        /// </summary>
        public static void SetSortMarkCutAndVolumeForFrameElement(Element el)
        {
            double cutLength = el.GetParameterValueAsDoubleNotNullable(BuiltInParameter.STRUCTURAL_FRAME_CUT_LENGTH);
            el.SetParameterValue("Framing Member Cut Length", cutLength);
            if (el is FamilyInstance)
            {
                SetVolume(el as FamilyInstance);
            }
        }

        /// <summary>
        /// Writes the instance's own volume plus the volume of all its nested sub-components. For
        /// example, own 0.5 and one sub-component of 2 that has a child of 1: the sub-component
        /// gets 3, and this instance gets 3.5.
        /// </summary>
        private static void SetVolume(FamilyInstance? el)
        {
            try
            {
                double vol = 0;
                if (el != null)
                {
                    vol = el.GetVolume();
                    ElementSet subComponents = el.GetSubComponentsAsElementSet();

                    if (subComponents?.Size > 0)
                    {
                        vol += CalculateStudVolumeSubComponents(subComponents);
                    }

                    el.SetParameterValue("Framing Member Volume", vol);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Sums the volume of each nested sub-component, recursing through their own
        /// sub-components. Each sub-component's "Framing Member Volume" is written with its own
        /// volume plus that of its nested sub-components. With two siblings of 2 and 3 and no
        /// children, the first gets 2 and the second gets 3. Returns 0 for a null set.
        /// </summary>
        public static double CalculateStudVolumeSubComponents(ElementSet? subComponents)
        {
            double vol = 0;
            if (subComponents != null)
            {
                // The foreach casts each item of the non-generic ElementSet to FamilyInstance.
                // Each item must be one; otherwise the cast throws and SetVolume's catch skips the
                // outer write.
                foreach (FamilyInstance el in subComponents)
                {
                    double subVol = el.GetVolume();
                    ElementSet subSubComponents = el.GetSubComponentsAsElementSet();

                    if (subSubComponents?.Size > 0)
                    {
                        subVol += CalculateStudVolumeSubComponents(subSubComponents);
                    }

                    vol += subVol;
                    // This writes the member's own volume with its nested sub-components only.
                    el.SetParameterValue("Framing Member Volume", subVol);
                }
            }
            return vol;
        }

        /// <summary>
        /// Identification parameters are written first, then cut length and volume. An exception in
        /// the first step skips the second.
        /// </summary>
        private void SetFramingMark(Element el, StudMarkParameters markParameters, string? wallMark)
        {
            try
            {
                SetElementMarkParameters(el, markParameters, wallMark);

                SetSortMarkCutAndVolumeForFrameElement(el);
            }
            catch
            {
                // ignored
            }
        }
    }
}
