/*
 * Splits and offsets the Revit parts that sit on the compound layers of a framed host such as a
 * wall, floor or roof. InitData must run first: it ties each layer to its parts, sorts the layers
 * into external, internal and non-sheathing lists, and reads the join at each host end. Apply then
 * walks one of those lists and, for every part that can be divided, builds a PartJoinInfo and
 * hands it to the virtual OffsetPart. SetPartOffsets is the shared helper behind that call: it
 * marks the part, moves its top, bottom, end and opening faces, trims it, and collects opening
 * outlines as split curves. The static finders walk the layer order to choose the frame whose
 * openings and studs drive the splitting.
 */
using Ac.ProgressBar;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using BelveTra.CollectionExtensions;
using BelveTra.CompoundStructureExtensions;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.ElementUtils.ReflectionUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Repository;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.Extentions.BID.WallJoins.Enums;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.OffsetSplit;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Sheathing;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.UnitUtilities;
using BelveTra.SplitExtentions;
using BelveTra.Utilities;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static Ac.ProgressBar.Progress;
using static BelveTra.Revit.FramingExtensions4D.Classes.Utils.EnumHellper;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts
{
    /// <summary>
    /// Base for the sheathing part managers. The fields set by InitData (FrameHost, _frameV,
    /// AllLayers, the layer lists and both join infos) are read by Apply, GetPartJoinInfo and
    /// SetPartOffsets, so InitData must run for a host before any of them.
    /// </summary>
    public class SheatingPartManagerBase
    {
        /// <summary>
        /// Direction set of the current host, copied in InitData. LeftToRight gives the
        /// start-to-end direction, BottomToTop gives "up", and Normal is used to find front faces
        /// and measure angles in the host plane.
        /// </summary>
        private FrameVectors _frameV;
        /// <summary>
        /// Set to _frameV.LeftToRight in InitData. GetPartJoinInfo uses it to find the extreme
        /// start and end points of each part.
        /// </summary>
        private XYZ _starToEndDirection;
        /// <summary>
        /// Join at the host's start end, worked out once per InitData by GetWallStartEndJoinInfo.
        /// GetPartJoinInfo gives each part the result of ReflectionUtils.CloneObject rather than
        /// this field, and RecalculateJoinInfo then runs on that result.
        /// </summary>
        private WallJoinInfo _startJoinInfo;
        private WallJoinInfo _endJoinInfo;
        /// <summary>
        /// Every compound layer of the parent host in the order GetAllLayers returns. A layer's
        /// position in this list becomes its LayerIndex, and the frame finders walk this order to
        /// look for neighbouring framed layers.
        /// </summary>
        protected List<CompoundStructureLayerInfo> AllLayers;
        protected FramingHost FrameHost;

        /// <summary>
        /// These three lists are filtered from SheathingLayersAndParts in InitData. A non-sheathing
        /// layer lands only in NonSheathingLayersAndParts. Every other layer lands in exactly one
        /// of the external or internal lists, because the two tests are complements of each other.
        /// </summary>
        public List<LayerAndParts> InternalSheathingLayersAndParts { get; set; } = new List<LayerAndParts>();
        public List<LayerAndParts> ExternalSheathingLayersAndParts { get; set; } = new List<LayerAndParts>();
        public List<LayerAndParts> NonSheathingLayersAndParts { get; set; } = new List<LayerAndParts>();

        /// <summary>
        /// Holds every layer that has parts bound to it, non-sheathing layers included.
        /// SetFrameOpeningOffsets searches it to find the layer of the part being offset.
        /// </summary>
        protected List<LayerAndParts> SheathingLayersAndParts = new List<LayerAndParts>();


        /// <summary>
        /// Frames of the host. SetFrameOpeningOffsets reads them through FindClosestFarmeToLayer,
        /// so this must hold a value before SetPartOffsets runs. An empty list makes that finder
        /// return null.
        /// </summary>
        protected List<TotalFrame> FramesInHost;
        /// <summary>
        /// Source of the panel layout and dimension configuration for each layer config, read by
        /// GetSheathingConfiguration.
        /// </summary>
        protected IPartOrSheathingConfigurationVirtualRepository SheathingConfigRepository =
            new PartOrSheathingConfigurationVirtualRepository();

        protected readonly Document Doc;
        /// <summary>
        /// Per-layer settings: AllowToSplitParts, HidePartsOfThisLayer, and the entry Apply passes
        /// to the repository. It is never assigned in this class, so it must be set before InitData
        /// and Apply use it.
        /// </summary>
        protected HostObjectAttrbutesAndLayerInfo SelectedFrameHostLayersConfig = null;
        /// <summary>
        /// Wood mark configuration with its link layer type set to Sheeting. SetPartMarkParameters
        /// draws the default mark parameters from it.
        /// </summary>
        private readonly MarkConfig _markConf;
        /// <summary>
        /// Mark of the parent host, read in InitData and passed to
        /// UpdateAssembly.SetPartsMarkParameters together with the part mark parameters.
        /// </summary>
        private string _wallMark = "";
        /// <summary>
        /// Largest distance at which an opening's projected location point still counts as lying on
        /// an outline curve. It is used both when offsetting opening faces and when collecting
        /// opening split curves.
        /// </summary>
        private const double Tolerance = 0.4;
        /// <summary>
        /// Replaced with a new list on every AddOpeningLoopsAsSplitLines call. After SetPartOffsets
        /// it holds the opening outline curves of the last part processed.
        /// </summary>
        protected List<SplittingCurve> OpeningProfileSplitCurves = new List<SplittingCurve>();
        protected PartResetManager ResetPartsManager = new PartResetManager();

        /// <summary>
        /// Only stores the document and loads the mark configuration. All host-dependent state
        /// waits for InitData.
        /// </summary>
        protected SheatingPartManagerBase(Document doc)
        {
            Doc = doc;
            _markConf = MarkConfig.GetConfig(Config.ConfigurationType.Wood);
            _markConf.FrameLinkInfoLayerType = Frame.Layers.FrameLayerType.Sheeting;
        }

        /// <summary>
        /// Lets the user pick hosts or studs and returns each host with its frames.
        /// </summary>
        public static List<WallAndFrames> GetWallsAndFrames(UIDocument uiDoc, 
            bool pickFrameHosts = false,
            bool skipFramedWallChecking = false, 
            string selectionMessage = "", 
            bool useFrameHostOnlyIfAvailable = true)
        {

            List<WallAndFrames> wallsAndFrames =
                FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(
                    uiDoc.ActiveView.Document,
                    uiDoc, selectionMessage,
                    false,
                    skipFramedWallChecking,
                    useFrameHostOnlyIfAvailable,
                    true,
                    false);

            // Sorting by level and then by Id gives a fixed processing order whatever order the
            // user picked in.
            wallsAndFrames = SortUtilities.SortByLevelAndId(wallsAndFrames);

            // The selection is cleared once the hosts are read, so the user's pick does not stay
            // highlighted while parts are changed.
            SelectionUtils.ClearSelection(uiDoc);

            return wallsAndFrames;
        }

        /// <summary>
        /// Fills the start and end join info of the host. For a Wall, the join types are looked up
        /// at each end point of the wall. Any other host gets two identical unjoined ends.
        /// </summary>
        private static void GetWallStartEndJoinInfo(FramingHost frameHost, out WallJoinInfo startJoinInfo,
            out WallJoinInfo endJoinInfo)
        {
            if (frameHost.ParentHost is Wall wall)
            {
                CoreConnectionInfo.GetWallStartEndPoints(wall, out var startPoint,
                    out var endPoint);
                startJoinInfo = WallCoreConnectionUtilities.GetWallJoinTypeExtendedRefactored(frameHost.Document, wall, null,
                    startPoint);
                endJoinInfo = WallCoreConnectionUtilities.GetWallJoinTypeExtendedRefactored(frameHost.Document, wall, null,
                    endPoint);

                // Only angled joins, those that are neither right angles nor straight in-line
                // joins, are switched with SetV. A 90 degree corner or a 0 or 180 degree join
                // keeps the type the lookup returned.
                if (!WallJoinInfo.Is90DegreeConnection(startJoinInfo))
                {
                    if (!WallJoinInfo.IsZeroOr180DegreeConnection(startJoinInfo))
                    {
                        startJoinInfo.SetV();
                    }
                }

                if (!WallJoinInfo.Is90DegreeConnection(endJoinInfo))
                {
                    if (!WallJoinInfo.IsZeroOr180DegreeConnection(endJoinInfo))
                    {
                        endJoinInfo.SetV();
                    }
                }
            }
            else
            {
                // A host that is not a Wall, such as a floor or roof, has no wall joins. Both ends
                // are therefore given UnjoinedEnd with every join type set to F.
                startJoinInfo = new WallJoinInfo
                {
                    _connectionType = WallConnectionType.UnjoinedEnd,
                    _wall0JoinType = WallJoinType.F,
                    _wall1JoinType = WallJoinType.F,
                    _wallJoinType = WallJoinType.F
                };
                endJoinInfo = new WallJoinInfo
                {
                    _connectionType = WallConnectionType.UnjoinedEnd,
                    _wall0JoinType = WallJoinType.F,
                    _wall1JoinType = WallJoinType.F,
                    _wallJoinType = WallJoinType.F
                };
            }
        }

        /// <summary>
        /// Builds the per-layer data for one host. It resets the three public lists, reads the host
        /// mark, and binds every part to its layer along BottomToTop. Then, for each layer with
        /// bound parts, it records which of those parts may be split and the layer's config flags.
        /// Last, it sets FrameHost and the join infos, sorts the entries into the three lists, and
        /// stores each layer's index in AllLayers. It returns the host it was given.
        /// </summary>
        protected FramingHost InitData(List<Part> partsToSplit, List<Part> allParts,
            FramingHost framingHost)
        {

            _frameV = framingHost.Fv;
            
            // The lists are replaced rather than cleared, so callers holding a list from the
            // previous host keep their old contents.
            ExternalSheathingLayersAndParts = new List<LayerAndParts>();
            InternalSheathingLayersAndParts = new List<LayerAndParts>();
            NonSheathingLayersAndParts = new List<LayerAndParts>();

            _wallMark = ParameterUtilsAc.GetMark(framingHost.ParentHost);

            // Only layers in this list count as sheathing. Any other layer with parts is flagged
            // IsFromNonSheathingLayer below.
            List<CompoundStructureLayerInfo> sheathingLayers =
                FrameAssemblyUtilities.GetSheetingLayers(framingHost);
            AllLayers = HostObjectProfileUtilities.GetAllLayers(framingHost.ParentHost);
            // Parts are matched to layers through their position along BottomToTop, using allParts
            // rather than partsToSplit, so each layer sees all of its parts here.
            List<Tuple<CompoundStructureLayerInfo, List<Part>>> layersBindWithParts =
                AllLayers.BindLayersWithParts(allParts, _frameV.BottomToTop);

            SheathingLayersAndParts = new List<LayerAndParts>();

            foreach (CompoundStructureLayerInfo layer in AllLayers)
            {
                try
                {
                    // The lookup uses EqualsTo, while the sheathing test below uses
                    // LayerComparer.IsEqual.
                    Tuple<CompoundStructureLayerInfo, List<Part>> ls =
                        layersBindWithParts.Find(x => x.Item1.EqualsTo(layer));
                    // A layer with no bound parts gets no entry at all. A layer whose parts are
                    // all outside partsToSplit still gets an entry, with an empty Parts list.
                    if (ls != null && ls.Item2 != null && ls.Item2.Count > 0)
                    {
                        // Parts keeps only the parts whose Id is in partsToSplit. SplitParts and
                        // HidePart come from SelectedFrameHostLayersConfig and fall back to false
                        // when the layer has no config.
                        LayerAndParts
                            layerAndParts = new LayerAndParts
                            {
                                Layer = ls.Item1,
                                Parts = ls.Item2.FindAll(x => partsToSplit.Any(y =>
                                    y.Id == x.Id)).ToList(),
                                SplitParts = IsPartSplittingAllowed(ls.Item1),
                                IsFromNonSheathingLayer = !sheathingLayers.Any(x =>
                                    LayerComparer.IsEqual(Doc, x, layer)),
                                HidePart = IsHidePart(ls.Item1)
                            };
                        // These two flags are set from the raw layer, even for non-sheathing
                        // layers. The list filters below ignore them for those layers.
                        layerAndParts.IsExternalSheathing =
                            IsExternalSheathing(layerAndParts.Layer, AllLayers, Doc);
                        layerAndParts.IsInternalSheathing =
                            IsInternalSheathing(layerAndParts.Layer, AllLayers, Doc);
                        SheathingLayersAndParts.Add(layerAndParts);
                    }
                }
                catch
                {
                    // ignored
                }
            }

            // Start-to-end always follows the host's left-to-right direction.
            _starToEndDirection = _frameV.LeftToRight;

            FrameHost = framingHost;

            // FrameHost must be assigned before this call, because the join lookup reads
            // FrameHost.Document and its parent host.
            GetWallStartEndJoinInfo(FrameHost, out _startJoinInfo, out _endJoinInfo);


            // The overloads taking a LayerAndParts return false for non-sheathing layers, so those
            // layers go only into NonSheathingLayersAndParts.
            ExternalSheathingLayersAndParts = SheathingLayersAndParts.FindAll(x => IsExternalSheathing(x, AllLayers, Doc));
            InternalSheathingLayersAndParts = SheathingLayersAndParts.FindAll(x => IsInternalSheathing(x, AllLayers, Doc));
            NonSheathingLayersAndParts = SheathingLayersAndParts.FindAll(x => x.IsFromNonSheathingLayer);

            // LayerIndex is the layer's position in AllLayers, or -1 if no layer compares equal.
            // GetPartJoinInfo compares these indexes to decide which layer is first.
            ExternalSheathingLayersAndParts.ForEach(x => x.Layer.LayerIndex = AllLayers.FindIndex(y => LayerComparer.IsEqual(Doc, x.Layer, y)));
            InternalSheathingLayersAndParts.ForEach(x => x.Layer.LayerIndex = AllLayers.FindIndex(y => LayerComparer.IsEqual(Doc, x.Layer, y)));
            NonSheathingLayersAndParts.ForEach(x => x.Layer.LayerIndex = AllLayers.FindIndex(y => LayerComparer.IsEqual(Doc, x.Layer, y)));

            return FrameHost;
        }

        /// <summary>
        /// A non-sheathing layer is never internal sheathing.
        /// </summary>
        private static bool IsInternalSheathing(LayerAndParts x, List<CompoundStructureLayerInfo> allLayers, Document doc)
        {
            if (!x.IsFromNonSheathingLayer)
                return IsInternalSheathing(x.Layer, allLayers, doc);

            return false;
        }
        /// <summary>
        /// Core layers are split by their position inside the core. Other layers follow
        /// IsExteriorFromCore, so the result is always the opposite of IsExternalSheathing.
        /// </summary>
        private static bool IsInternalSheathing(CompoundStructureLayerInfo currentLayer, List<CompoundStructureLayerInfo> allLayers, Document doc)
        {
            if (currentLayer.IsInCoreBoundary)
                return !IsCoreLayerExternal(currentLayer, allLayers, doc);
            else
                return !currentLayer.IsExteriorFromCore;
        }

        /// <summary>
        /// A non-sheathing layer is never external sheathing.
        /// </summary>
        private static bool IsExternalSheathing(LayerAndParts x, List<CompoundStructureLayerInfo> allLayers, Document doc)
        {
            if(!x.IsFromNonSheathingLayer)
                return IsExternalSheathing(x.Layer, allLayers, doc);

            return false;
        }
        private static bool IsExternalSheathing(CompoundStructureLayerInfo currentLayer, List<CompoundStructureLayerInfo> allLayers, Document doc)
        {
            if (currentLayer.IsInCoreBoundary)
                return IsCoreLayerExternal(currentLayer, allLayers, doc);
            else
                return currentLayer.IsExteriorFromCore;
        }

        /// <summary>
        /// Decides which side of the core a core layer belongs to by its position among the core
        /// layers. A layer that is not found, or any exception, gives false, so the layer counts as
        /// internal.
        /// </summary>
        private static bool IsCoreLayerExternal(CompoundStructureLayerInfo currentLayer, List<CompoundStructureLayerInfo> allLayers, Document doc)
        {
            try
            {
                // Indexes count core layers only, in AllLayers order, so non-core layers before
                // the core do not shift them. A lone core layer has index 0, middle 0, and is
                // therefore external.
                var coreLayersWithIndexes = allLayers
                    .Where(l => l.IsInCoreBoundary)
                    .Select((layer, index) => new { layer, index })
                    .ToList();

                int currentLayerIndex = coreLayersWithIndexes
                    .FindIndex(l => LayerComparer.IsEqual(doc, l.layer, currentLayer));

                if (currentLayerIndex == -1)
                {
                    return false;
                }

                int numberOfCoreLayers = coreLayersWithIndexes.Count;
                // Integer division picks the middle slot of the core layers: with 4 core layers
                // the middle is 1, so indexes 0 and 1 count as external and 2 and 3 count as
                // internal; with 3 core layers the middle is 1, so indexes 0 and 1 are external.
                int middleIndex = (numberOfCoreLayers - 1) / 2;

                return currentLayerIndex <= middleIndex;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Any failure in the lookup, such as a layer with no config entry or a value that is not
        /// set, yields false. The layer's parts are then not offset by Apply.
        /// </summary>
        private bool IsPartSplittingAllowed(CompoundStructureLayerInfo layer)
        {
            try
            {
                return SelectedFrameHostLayersConfig.FindInConfig(Doc, layer).AllowToSplitParts.Value;
            }
            catch
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// Falls back to false the same way, so a layer without config keeps its parts visible.
        /// </summary>
        private bool IsHidePart(CompoundStructureLayerInfo layer)
        {
            try
            {
                return SelectedFrameHostLayersConfig.FindInConfig(Doc, layer).HidePartsOfThisLayer.Value;
            }
            catch
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// Uses the HidePart flags and filtered Parts set by the last InitData, so only parts that
        /// were in partsToSplit can be hidden.
        /// </summary>
        public void HideNonSheathingParts(List<Part> allParts)
        {
            try
            {
                // Only layers whose config asks to hide parts are hidden, sheathing and
                // non-sheathing layers alike.
                SheathingLayersAndParts
                    .Where(x => x.HidePart)
                    .SelectMany(x => x.Parts)
                    .ForEachExt(x => PartUtilities.HidePart(x, true));
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Offsets the parts of each layer in the list by calling OffsetPart. Pass
        /// internalSheathing true for the internal list: GetPartJoinInfo then treats the lowest
        /// LayerIndex as the first layer instead of the highest.
        /// </summary>
        protected void Apply(FramingHost frameHost, List<LayerAndParts> sheathingLayersAndParts,
            bool internalSheathing = false)
        {
            foreach (var layerAndParts in sheathingLayersAndParts)
            {
                // Cancellation is checked once per layer, before its parts. A layer already
                // started runs to its end, and layers done before the stop keep their changes.
                if (IsShown && WasTerminatedByUser)
                {
                    return;
                }
                // Layers whose config does not allow splitting are skipped silently.
                if (layerAndParts.SplitParts)
                {
                    var layerConfig = SelectedFrameHostLayersConfig.FindInConfig(Doc, layerAndParts.Layer);
                    if (layerConfig != null)
                    {
                        PartOrSheathingConfiguration partTypeConfiguration =
                            GetSheathingConfiguration(layerConfig, layerAndParts);

                        // A missing configuration, or one that HasConfig rejects, skips the layer
                        // without a message.
                        if (partTypeConfiguration != null && partTypeConfiguration.HasConfig())
                        {
                            // Invalid panel dimensions show one warning per layer, and that
                            // layer's parts are left untouched.
                            if (!partTypeConfiguration.IsDimensionsValid())
                            {
                                MessageBoxUtilities.ShowMessage1(
                                    Ac.Mui.Localization.GetString("globalMessageSheathingOrPanelingDimensionsAreInvalid"),
                                    MessageBoxIcon.Warning);

                                continue;
                            }

                            // Each part is handled in its own try block, so a part that throws is
                            // skipped and the rest of the layer still runs.
                            foreach (Part part in layerAndParts.Parts)
                            {
                                try
                                {
                                    List<ElementId> idsList = new List<ElementId> { part.Id };
                                    // Parts that PartUtils reports as not valid for dividing get
                                    // no join info and no offset.
                                    if (PartUtils.ArePartsValidForDivide(Doc, idsList))
                                    {

                                        // The list being iterated is passed as the layer list. It
                                        // holds at least the current layer, so the Max and Min in
                                        // GetPartJoinInfo always have input.
                                        PartJoinInfo partJoinInfo = GetPartJoinInfo(frameHost, sheathingLayersAndParts,
                                            internalSheathing, layerAndParts, part);
                                        OffsetPart(part, partTypeConfiguration, partJoinInfo, _starToEndDirection);
                                    }
                                }
                                catch
                                {
                                    // ignored
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the repository configuration that matches the layer's config entry. Apply treats
        /// a null result as no configuration.
        /// </summary>
        protected PartOrSheathingConfiguration GetSheathingConfiguration(HostObjectLayerConfigVM layerConfig,
            LayerAndParts layerInfo)
        {
            return SheathingConfigRepository.GetConfiguration(layerConfig);
        }

        /// <summary>
        /// Packs the part's extreme points, a copy of each host end join, the wall and layer
        /// widths, and the side flags. With calculateOnlyOuterInnerData true, the point lookup and
        /// RecalculateJoinInfo are skipped and the four points stay null. Only the widths and the
        /// IsOuter and IsFirst flags are then meaningful.
        /// </summary>
        protected PartJoinInfo GetPartJoinInfo(FramingHost frameHost, List<LayerAndParts> externalSheathingLayersAndParts,
            bool internalSheathing, LayerAndParts sheathingLayerAndParts, Part sheetingPart, bool calculateOnlyOuterInnerData = false)
        {
            XYZ partStartPoint = null;
            XYZ partEndPoint = null;
            XYZ partTopStartPoint = null;
            XYZ partTopEndPoint = null;

            // Gives the bottom start, bottom end, top start and top end of the part along
            // start-to-end and BottomToTop.
            if (!calculateOnlyOuterInnerData)
            {
                ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(sheetingPart, _starToEndDirection,
                    _frameV.Normal,
                    _frameV.BottomToTop, out partStartPoint,
                    out partEndPoint,
                    out partTopStartPoint,
                    out partTopEndPoint);
            }

            // IsFromCoreLayer is filled from IsFromNonSheathingLayer.
            PartJoinInfo partJoinInfo = new PartJoinInfo()
            {
                PartStartPoint = partStartPoint,
                PartEndPoint = partEndPoint,
                PartTopStartPoint = partTopStartPoint,
                PartTopEndPoint = partTopEndPoint,
                StartJoinInfo =
                    ReflectionUtils.CloneObject(_startJoinInfo),
                EndJoinInfo =
                    ReflectionUtils.CloneObject(_endJoinInfo),
                WidthOfWall = HostObjectUtilities.GetThickness(frameHost.ParentHost),
                WidthOfLayer = sheathingLayerAndParts.Layer.Layer.Width,
                IsFromCoreLayer = sheathingLayerAndParts.IsFromNonSheathingLayer
            };

            // Runs only when the points were computed, since the recalculation works from the part
            // ends and the copied joins.
            if (!calculateOnlyOuterInnerData)
            {
                partJoinInfo.RecalculateJoinInfo();
            }
            partJoinInfo.IsOuter = sheathingLayerAndParts.IsExternalSheathing;
            // For external sheathing, the layer with the highest LayerIndex in the list is first.
            // With external layers at indexes 0 and 1, parts on index 1 get IsFirst true.
            partJoinInfo.IsFirst = externalSheathingLayersAndParts.Max(x => x.Layer.LayerIndex) == sheathingLayerAndParts.Layer.LayerIndex;
            // For internal sheathing the rule flips to the lowest index. With internal layers at 5
            // and 6, index 5 is first. SetPartMarkParameters later chooses the mark type from this
            // flag.
            if(internalSheathing)
            {
                partJoinInfo.IsFirst = externalSheathingLayersAndParts.Min(x => x.Layer.LayerIndex) == sheathingLayerAndParts.Layer.LayerIndex;
            }


            if(sheathingLayerAndParts.IsFromNonSheathingLayer)
            {
                sheathingLayerAndParts.IsFromNonSheathingLayer = true;
            }


            return partJoinInfo;
        }

        /// <summary>
        /// The base version does nothing, so Apply has no visible effect unless a derived type
        /// overrides this method.
        /// </summary>
        public virtual void OffsetPart(Part sheetingPart,
            PartOrSheathingConfiguration sheathingConfig, PartJoinInfo partJoinInfo,
            XYZ starToEndDirection)
        {
        }

        /// <summary>
        /// Applies all offsets to one part in a fixed order: marks, then edge faces, regeneration,
        /// opening faces, regeneration, the cut-off, opening split curves, and finally fresh end
        /// points in partJoinInfo. Everything runs in one try block. On an exception it returns
        /// whatever part it holds at that moment, and partJoinInfo may keep its old points.
        /// </summary>
        protected Part SetPartOffsets(Part sheetingPart, XYZ starToEndDirection, SheathingLayout sheathingLayout,
            PartConnectionSettings startConnectionSettings, PartConnectionSettings endConnectionSettings,
            PartJoinInfo partJoinInfo, SheathingOpeningOffset additionalOpeningOffset, StudMarkParameters markParameters)
        {

            try
            {
                // Marks are set first, from partJoinInfo.IsFirst, on the part as it enters the
                // method.
                SetPartMarkParameters(partJoinInfo, new List<Part> { sheetingPart }, markParameters);
                List<Autodesk.Revit.DB.Face> sheetingFacesAll =
                    FaceUtils.GetFacesAll(sheetingPart, out Autodesk.Revit.DB.Transform sheetingFacesTransform);

                var left = _frameV.LeftToRight;
                var topDir = _frameV.BottomToTop;

                // The front face is the one facing along the host normal. Its outline gives the
                // top, bottom and side curves used to classify the other faces.
                var partFrontFace =
                    PartUtilities.GetPartFrontFace(sheetingFacesAll, sheetingFacesTransform, FrameHost.Fv.Normal);
                var partProfileModel =
                    ProfileCurveModelAnalyzer.GetProfileCurveModel(
                        BaseProfileManager.CalculateProfileFromFace(partFrontFace), null, left, topDir);

                // Keeps only the top curves of each door virtual loop. A bottom face lying on one
                // of these is excluded from the bottom offset below.
                var partClosedLoops =
                    ProfileCurveUtils.CalculateDoorVirtualClosedLoops(partProfileModel, topDir)
                        .Select(x => BaseProfileManager.GetProfileCurveModel(CurveArrayUtils.GetCurveArray(x),
                            starToEndDirection, topDir))
                        .Select(x => x.TopCurves).ToList();

                // By default a configured distance is applied unchanged, which is the behaviour
                // used for walls.
                Func<XYZ, bool, double, double> getOffsetFromFaceDir = (vector, applyHorizontally, offset) => offset;

                // For floors and roofs, a distance meant to be measured horizontally or in the
                // host plane is converted to a distance along the face normal before it is
                // applied.
                if (GLOBAL_STATE.IsFloorRoof())
                {
                    getOffsetFromFaceDir = (faceNormal, applyHorizontally, offset) =>
                    {
                        // A face with a horizontal normal already moves horizontally. When the
                        // distance is not meant to be horizontal, it is converted to the direction
                        // rv instead.
                        if (faceNormal.IsHorizontal())
                        {
                            if (applyHorizontally)
                                return offset;
                            else
                            {
                                // rv is the face normal with its component along the host normal
                                // removed: normal × (faceNormal × normal). It is the in-plane
                                // direction the distance is measured in.
                                XYZ norm = faceNormal.CrossProduct(this.FrameHost.Fv.Normal).Normalize();
                                XYZ rv = this.FrameHost.Fv.Normal.CrossProduct(norm).Normalize();
                                return offset.ConvertDistanceInSrcVectorToDistanceInDestVectorDestIsSmaller(faceNormal, rv);
                            }
                        }
                        else
                        {
                            // For a face that is not horizontal, a horizontally meant distance is
                            // converted from the normal to the normal's horizontal projection,
                            // which has its Z set to 0.
                            if (applyHorizontally)
                                return offset.ConvertDistanceInSrcVectorToDistanceInDestVector(faceNormal, faceNormal.GetXYZWithZ(0).Normalize());
                            else
                                return offset;
                        }
                    };
                }

                // Only planar faces that Revit allows to be offset are considered. Each face gets
                // at most one offset, from the first matching case: top, bottom, then part ends.
                foreach (Autodesk.Revit.DB.Face face in sheetingFacesAll)
                {
                    if (sheetingPart.CanOffsetFace(face) && face is PlanarFace)
                    {
                        var pf = face as PlanarFace;
                        // A planar face has the same normal everywhere, so the UV chosen here does
                        // not change the result.
                        var faceNormal = pf.ComputeNormal(new UV(pf.Origin.X, pf.Origin.Y));


                        // A face is top when one of its edges lies on the profile's top curves and
                        // its normal points up.
                        if (IsFaceTop(pf, partProfileModel, topDir))
                        {
                            // A top face whose normal is not parallel to BottomToTop within the
                            // host plane is sloped, and takes the sloped offset and its horizontal
                            // flag.
                            bool topIsNotHorizontal = !DoubleUtilities.Is0Or180Or360Angle(AngleUtils.GetAngleOnPlane(pf.GetNormal(), topDir, FrameHost.Fv.Normal));

                            if (topIsNotHorizontal)
                            {
                                sheetingPart.SetFaceOffset(face, getOffsetFromFaceDir.Invoke(faceNormal, sheathingLayout.ApplyHorizontallyTopSloped, sheathingLayout.TopSlopedOffset));
                            }
                            else
                            {
                                sheetingPart.SetFaceOffset(face, getOffsetFromFaceDir.Invoke(faceNormal, sheathingLayout.ApplyHorizontallyTop, sheathingLayout.TopOffset));
                            }
                        }
                        else if (IsBottom(pf, partProfileModel, topDir) && !IsFaceOnDoorClosdLoop(pf, partClosedLoops))
                        {
                            // Bottom faces on a door virtual loop are skipped here and left to the
                            // opening pass. Bottom offsets are applied with the opposite sign to
                            // top offsets, the sloped case being chosen the same way against
                            // -topDir.
                            bool bottomIsNotHorizontal = !DoubleUtilities.Is0Or180Or360Angle(AngleUtils.GetAngleOnPlane(pf.GetNormal(), -topDir, FrameHost.Fv.Normal));

                            if (bottomIsNotHorizontal)
                            {
                                sheetingPart.SetFaceOffset(face, -getOffsetFromFaceDir.Invoke(faceNormal, sheathingLayout.ApplyHorizontallyBottomSloped, sheathingLayout.BottomSlopedOffset));
                            }
                            else
                            {
                                sheetingPart.SetFaceOffset(face, -getOffsetFromFaceDir.Invoke(faceNormal, sheathingLayout.ApplyHorizontallyBottom, sheathingLayout.BottomOffset));
                            }
                        }
                        else if (IsFaceOnPartEnds(pf, partJoinInfo))
                        {
                            // An end face whose normal runs along start-to-end gets the end
                            // connection extension. One facing the opposite way gets the start
                            // extension.
                            if (faceNormal.IsVectorsEqual(starToEndDirection))
                            {
                                sheetingPart.SetFaceOffset(face, endConnectionSettings.PartExtension);
                            }
                            else if (faceNormal.IsVectorsEqual(-starToEndDirection))
                            {
                                sheetingPart.SetFaceOffset(face, startConnectionSettings.PartExtension);
                            }
                            else if (IsFaceOnPartEndsAndIsVFace(pf, partJoinInfo, starToEndDirection, faceNormal) && GLOBAL_STATE.IsWall())
                            {
                                // On walls only, a slanted end face (a V face) takes the end or
                                // start extension by which side of start-to-end its normal points
                                // to.
                                if (faceNormal.IsVectorPointingToSide(starToEndDirection))
                                {
                                    sheetingPart.SetFaceOffset(face, endConnectionSettings.PartExtension);
                                }
                                else if (faceNormal.IsVectorPointingToSide(-starToEndDirection))
                                {
                                    sheetingPart.SetFaceOffset(face, startConnectionSettings.PartExtension);
                                }
                            }

                        }
                    }
                }

                // Regenerating makes the face offsets real before the geometry is read again. The
                // opening pass below then classifies faces of the offset shape.
                DocumentRefreshUtils.RegenerateDocument(sheetingPart.Document);

                sheetingFacesAll =
                    FaceUtils.GetFacesAll(sheetingPart, out sheetingFacesTransform);
                partFrontFace =
                    PartUtilities.GetPartFrontFace(sheetingFacesAll, sheetingFacesTransform, FrameHost.Fv.Normal);
                partProfileModel =
                    ProfileCurveUtils.GetFaceProfileModel(partFrontFace, left, topDir);

                // Returns the frame whose openings were matched, or null.
                // AddOpeningLoopsAsSplitLines uses that frame's openings to choose which outlines
                // to split along.
                var closestFrameToSplitBy = SetFrameOpeningOffsets(sheetingPart, partProfileModel, sheetingFacesAll,
                    sheetingFacesTransform, partFrontFace, left, topDir, additionalOpeningOffset);

                DocumentRefreshUtils.RegenerateDocument(sheetingPart.Document);

                // The special case needs a layout that asks for splits at opening sides and an
                // extra opening offset with a left or right value.
                bool specificCaseSpiltOnOpeningProfile = sheathingLayout.SplitOnOpeningSideIsRequired() && additionalOpeningOffset != null && additionalOpeningOffset.HasLeftRightOffset();
                TwoBoundingPlanes bpHeight = null;
                // bpHeight holds planes through the lowest and highest points of the part along
                // BottomToTop. If they cannot be found it stays null, and the plain outline curves
                // are used instead.
                if (specificCaseSpiltOnOpeningProfile)
                {
                    try
                    {
                        var topDirection = _frameV.BottomToTop;
                        ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(sheetingPart, topDirection, FrameHost.Fv.Normal, topDirection, out XYZ partBottomStartPoint, out XYZ partTopPoint);
                        bpHeight = new TwoBoundingPlanes()
                        {
                            Plane1 = PlaneUtils.NewPlane(topDirection, partBottomStartPoint),
                            Plane2 = PlaneUtils.NewPlane(topDirection, partTopPoint),
                            Plane1IsBottomOfOriginal = true,
                            Plane2IsTopOfOriginal = true
                        };
                    }
                    catch
                    {
                    }
                }

                // The cut-off may return a different Part. The variable is replaced and the
                // geometry is read again, so the split curves and end points below describe the
                // part actually returned.
                sheetingPart = new OffsetAsSplitOfParts(FrameHost).ApplyOffsetAsCutOff(sheetingPart, sheathingLayout);

                sheetingFacesAll =
                    FaceUtils.GetFacesAll(sheetingPart, out sheetingFacesTransform);
                partFrontFace =
                    PartUtilities.GetPartFrontFace(sheetingFacesAll, sheetingFacesTransform, FrameHost.Fv.Normal);
                partProfileModel =
                    ProfileCurveUtils.GetFaceProfileModel(partFrontFace, left, topDir);

                // Fills OpeningProfileSplitCurves from the openings of the chosen frame, using the
                // cut-off part's front face.
                AddOpeningLoopsAsSplitLines(partProfileModel, partFrontFace, closestFrameToSplitBy, partFrontFace.GetPlane(), Tolerance, specificCaseSpiltOnOpeningProfile, starToEndDirection, bpHeight, sheathingLayout.MinimalWidthOfOpeningForSplit);

                XYZ partStartPoint = null;
                XYZ partEndPoint = null;
                XYZ partTopStartPoint = null;
                XYZ partTopEndPoint = null;

                // End points are read again from the final part and written back into
                // partJoinInfo, so later steps see the trimmed extent instead of the points taken
                // before any offset.
                ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(sheetingPart, starToEndDirection,
                    _frameV.Normal,
                    _frameV.BottomToTop, out partStartPoint,
                    out partEndPoint,
                    out partTopStartPoint,
                    out partTopEndPoint);

                partJoinInfo.PartStartPoint = partStartPoint;
                partJoinInfo.PartEndPoint = partEndPoint;
                partJoinInfo.PartTopEndPoint = partTopEndPoint;
                partJoinInfo.PartTopStartPoint = partTopStartPoint;
            }
            catch
            {
            }

            return sheetingPart;
        }

        /// <summary>
        /// Needs an edge on the profile's top curves and a normal pointing along topDirection. If
        /// the check throws, isTop keeps its starting true value and the face is treated as top.
        /// </summary>
        private static bool IsFaceTop(PlanarFace pf, ProfileCurveModel partProfileModel,
            XYZ topDirection)
        {
            bool isTop = true;

            try
            {
                isTop = IsAnyCurveEqualToFaceEdge(partProfileModel.TopCurves, pf);
                if (isTop)
                {
                    isTop = isTop && pf.GetNormal().IsVectorPointingToSide(topDirection, 1e-06);
                }
            }
            catch
            {
                // ignored
            }

            return isTop;
        }

        /// <summary>
        /// True when any edge of the face matches a curve of any door loop. An exception yields
        /// false.
        /// </summary>
        private static bool IsFaceOnDoorClosdLoop(PlanarFace pf, List<List<Curve>> doorClosedLoops)
        {
            bool isTop = false;

            try
            {
                isTop = doorClosedLoops.Any(x => IsAnyCurveEqualToFaceEdge(x, pf));
            }
            catch
            {
                // ignored
            }

            return isTop;
        }

        /// <summary>
        /// Same pattern as IsFaceTop for any curve set and direction. An exception leaves the
        /// result true.
        /// </summary>
        private static bool IsFaceEdgeOnAnyCurveAndNormalValidToDirection(PlanarFace pf, List<Curve> curves,
            XYZ direction)
        {
            bool isEqual = true;

            try
            {
                isEqual = IsAnyCurveEqualToFaceEdge(curves, pf);
                if (isEqual)
                {
                    isEqual = isEqual && pf.GetNormal().IsVectorPointingToSide(direction, 1e-06);
                }
            }
            catch
            {
                // ignored
            }

            return isEqual;
        }

        /// <summary>
        /// A face matches when any of its edges equals a given curve in either direction, or lies
        /// within one. An empty curve list, or an exception, gives false.
        /// </summary>
        public static bool IsAnyCurveEqualToFaceEdge(List<Curve> curves, Autodesk.Revit.DB.Face face)
        {
            try
            {

                var edgeCurves = face.GetEdgesAsCurves();

                return edgeCurves.Any(edgeCurve =>
                    curves.Any(curve => edgeCurve.IsCurvesEqualAnyDirection(curve) || edgeCurve.IsCurvesSubsetOrEqual(curve))
                );
            }
            catch
            {
                // ignored
            }

            return false;
        }

        private static bool IsBottom(PlanarFace pf, ProfileCurveModel partProfileModel,
            XYZ topDirection)
        {
            bool isBottom = true;

            try
            {
                isBottom = IsAnyCurveEqualToFaceEdge(partProfileModel.BottomCurves, pf);
                if (isBottom)
                {
                    isBottom = isBottom && pf.GetNormal().IsVectorPointingToSide(-topDirection, 1e-06);
                }
            }
            catch
            {
                // ignored
            }

            return isBottom;
        }

        /// <summary>
        /// True only for a face touching a part end, at distance 0, whose normal is within Degres89
        /// of start-to-end or its reverse.
        /// </summary>
        protected static bool IsFaceOnPartEndsAndIsVFace(PlanarFace pf, PartJoinInfo partJoinInfo,
            XYZ startToEndDirection, XYZ faceNormal)
        {
            // minDist is the smaller of the start and end distances from IsFaceOnPartEnds.
            if (IsFaceOnPartEnds(pf, partJoinInfo, out var minDist))
            {
                if (DoubleUtilities.IsDoublesEqual(minDist, 0))
                {
                    // Degres89 is just under 90 degrees, so any face that is not
                    // nearly perpendicular to the wall direction qualifies. The face must also
                    // touch a part end, with a distance of 0.
                    if (AngleUtils.GetAngle(faceNormal, startToEndDirection) < AngleUtils.Degres89 ||
                        AngleUtils.GetAngle(faceNormal, -startToEndDirection) < AngleUtils.Degres89)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Discards the distance and keeps only the within-layer-width test.
        /// </summary>
        protected static bool IsFaceOnPartEnds(PlanarFace pf, PartJoinInfo partJoinInfo)
        {
            return IsFaceOnPartEnds(pf, partJoinInfo, out var minDistance);
        }

        /// <summary>
        /// Measures how far the part's start and end points lie from the face's plane, along that
        /// plane's normal. The face counts as an end face when either distance is less than the
        /// layer width. With a layer width of 0.05 and the start point 0.02 from the plane, the
        /// result is true.
        /// </summary>
        private static bool IsFaceOnPartEnds(PlanarFace pf, PartJoinInfo partJoinInfo,
            out double minDistance)
        {
            // If anything throws, the result is false and minDistance stays at Double.MaxValue, so
            // the V-face test cannot pass.
            minDistance = Double.MaxValue;
            bool isOnPartEnds = false;
            try
            {
                var p = pf.GetPlane();
                XYZ projectedStart = ProjectionUtils.PointProjectionOnPlane(p, partJoinInfo.PartStartPoint);
                XYZ projectedEnd = ProjectionUtils.PointProjectionOnPlane(p, partJoinInfo.PartEndPoint);

                // A point's distance to its own projection on the plane, taken along the normal,
                // is its distance from the plane.
                var distanceStart = partJoinInfo.PartStartPoint.GetDistance(projectedStart, p.Normal);
                var distanceEnd = partJoinInfo.PartEndPoint.GetDistance(projectedEnd, p.Normal);

                isOnPartEnds = distanceStart < partJoinInfo.WidthOfLayer ||
                               distanceEnd < partJoinInfo.WidthOfLayer;

                minDistance = new double[] { distanceStart, distanceEnd }.GetMin();
            }
            catch
            {
                // ignored
            }

            return isOnPartEnds;
        }


        /// <summary>
        /// Picks one frame whose openings will be matched to the part's openings. With two or more
        /// frames, it prefers a frame on the part's own layer, then searches outward from that
        /// layer. A single frame is returned whatever its layer, and no frames gives null.
        /// </summary>
        public static TotalFrame FindClosestFarmeToLayer(Document doc, List<CompoundStructureLayerInfo> allLayers,
            List<TotalFrame> framesInHost, CompoundStructureLayerInfo partLayer, bool ifFrameAvailableInLayerTakeIt = true)
        {
            TotalFrame closet = null;

            try
            {
                // With exactly one frame there is no choice to make, so the layer search is
                // skipped.
                if (framesInHost.Count > 1)
                {
                    if (ifFrameAvailableInLayerTakeIt)
                    {
                        closet = framesInHost.Find(
                            x => LayerComparer.IsEqual(doc, x.LayerInfo.MainLayer, partLayer));
                        if (closet != null)
                            return closet;
                    }

                    // toTheLeft turns true once a core layer is reached at or before the part's
                    // layer. Example: with layers [ext0, core1, core2, int3], a part on int3
                    // searches 2, 1, 0, while a part on ext0 searches 1, 2, 3.
                    bool toTheLeft = false;

                    int currentLayerIndex = 0;

                    // If the part's layer is not found, currentLayerIndex stays 0. The search then
                    // either runs from layer 1 upward or, when core layers exist, finds nothing.
                    for (int i = 0; i < allLayers.Count; i++)
                    {
                        CompoundStructureLayerInfo layer = allLayers[i];
                        if (toTheLeft == false)
                            toTheLeft = layer.IsInCoreBoundary;

                        if (LayerComparer.IsEqual(doc, layer, partLayer))
                        {
                            currentLayerIndex = i;
                            break;
                        }
                    }

                    // Searches back toward index 0, or forward to the last layer, and returns the
                    // first layer that has a frame.
                    if (toTheLeft)
                    {
                        for (int i = currentLayerIndex - 1; i >= 0; i--)
                        {
                            CompoundStructureLayerInfo pretenderLayer = allLayers[i];
                            closet = framesInHost.Find(x =>
                                LayerComparer.IsEqual(doc, x.LayerInfo.MainLayer, pretenderLayer));
                            if (closet != null)
                                return closet;
                        }
                    }
                    else
                    {
                        for (int i = currentLayerIndex + 1; i < allLayers.Count; i++)
                        {
                            CompoundStructureLayerInfo pretenderLayer = allLayers[i];
                            closet = framesInHost.Find(x =>
                                LayerComparer.IsEqual(doc, x.LayerInfo.MainLayer, pretenderLayer));
                            if (closet != null)
                                return closet;
                        }
                    }
                }
                else
                {
                    // With no frames at all, null is returned.
                    if (framesInHost.Any())
                    {
                        closet = framesInHost[0];
                    }
                }
            }
            catch
            {
                // ignored
            }

            return closet;
        }

        /// <summary>
        /// Returns split frames for a part layer and never returns null. The link-info search is
        /// tried first. Only when it finds nothing does the plain search run, with frames on the
        /// same layer used only when that layer's config asks to split by it. No frames gives an
        /// empty list.
        /// </summary>
        public static List<SplitByFrame> FindClosestFarmeToLayerA(FramingHost frameHost, List<CompoundStructureLayerInfo> allLayers,
            CompoundStructureLayerInfo partLayer)
        {


            List<TotalFrame> closet = null;

            try
            {
                // FindFramesToSplitByUsingLinkInfo returns null only when it found nothing, so any
                // list it returns, even an empty one, is final.
                var framesToSplitBy = FindFramesToSplitByUsingLinkInfo(frameHost, allLayers, partLayer);

                if (framesToSplitBy != null)
                {
                    return framesToSplitBy;
                }


                // A local config is loaded from the host type, because this static method cannot
                // read the instance field of the same name.
                Document doc = frameHost.Document;
                List<TotalFrame> framesInHost = TotalFrameUtils.GetAllTotalFramesFromElement(frameHost.ParentHost);
                if (framesInHost.Count >= 1)
                {


                    bool toTheLeft = true;

                    if (toTheLeft)
                    {
                        // Frames on the part's own layer are taken, flagged as same-layer, only if
                        // the layer's config sets SplitSheathingByThisLayer.
                        closet = framesInHost.FindAll(
                            x => LayerComparer.IsEqual(doc, x.LayerInfo.MainLayer, partLayer));
                        if (closet.Any())
                        {
                            Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes.HostObjectAttrbutesAndLayerInfo
                                SelectedFrameHostLayersConfig = Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes.HostObjectAttrbutesAndLayerInfo
                                .GetHostObjectLinkInfoUpdatedLightweightVersion(
                                    frameHost.ParentHost.GetHostObjectType());

                            var frameLayerConfig =
                                SelectedFrameHostLayersConfig.FindInConfig(frameHost.Document, partLayer);
                            if(frameLayerConfig?.SplitSheathingByThisLayer ?? false)
                                return ToSplitByFrame(frameHost, closet, true);
                        }
                    }


                    // toTheLeft1 records whether a core layer is reached at or before the part's
                    // layer. stopIfStructuralMaterialStartIsFound records whether a structural
                    // core layer is reached by then.
                    bool toTheLeft1 = false;
                    bool stopIfStructuralMaterialStartIsFound = false;

                    int currentLayerIndex = 0;

                    for (int i = 0; i < allLayers.Count; i++)
                    {
                        CompoundStructureLayerInfo layer = allLayers[i];
                        if (toTheLeft1 == false)
                            toTheLeft1 = layer.IsInCoreBoundary;

                        if (stopIfStructuralMaterialStartIsFound == false)
                            stopIfStructuralMaterialStartIsFound = layer.IsStructuralMaterialIndexInCoreBoundary;

                        if (LayerComparer.IsEqual(doc, layer, partLayer))
                        {
                            currentLayerIndex = i;
                            break;
                        }
                    }

                    // When the part is in or after the core but no structural core layer has been
                    // seen yet, the scan moves forward through the core to the structural layer.
                    // The start index is set one past it, so the backward search begins on that
                    // layer. Example: [ext0, core1 part, core2 structural, core3] searches 2, 1,
                    // 0.
                    if (toTheLeft1)
                    {
                        if (stopIfStructuralMaterialStartIsFound == false)
                        {
                            for (int i = currentLayerIndex + 1; i < allLayers.Count; i++)
                            {
                                CompoundStructureLayerInfo layer = allLayers[i];
                                if(layer.IsInCoreBoundary == false)
                                    break;
                                if (layer.IsStructuralMaterialIndexInCoreBoundary)
                                {
                                    currentLayerIndex = i + 1;
                                    break;
                                }
                            }
                        }

                    }


                    // Takes all frames on the first framed layer found, searching backward, or
                    // forward when no core layer was reached. They are flagged as not in the
                    // part's layer.
                    if (toTheLeft1)
                    {
                        for (int i = currentLayerIndex - 1; i >= 0; i--)
                        {
                            CompoundStructureLayerInfo pretenderLayer = allLayers[i];
                            closet = framesInHost.FindAll(x =>
                                LayerComparer.IsEqual(doc, x.LayerInfo.MainLayer, pretenderLayer));
                            if (closet.Any())
                            {
                                return ToSplitByFrame(frameHost, closet, false);
                            }
                        }
                    }
                    else
                    {
                        for (int i = currentLayerIndex + 1; i < allLayers.Count; i++)
                        {
                            CompoundStructureLayerInfo pretenderLayer = allLayers[i];
                            closet = framesInHost.FindAll(x =>
                                LayerComparer.IsEqual(doc, x.LayerInfo.MainLayer, pretenderLayer));
                            if (closet.Any())
                                return ToSplitByFrame(frameHost, closet, false);
                        }
                    }

                }
                else
                {
                    // A host without frames gives an empty list.
                    return ToSplitByFrame(frameHost, new List<TotalFrame>(), false);
                }
            }
            catch
            {
                // ignored
            }

            // Reached when no search returned. If no search loop ran at all, closet still holds
            // any same-layer frames that were rejected earlier, and they are returned here with
            // the same-layer flag false.
            return ToSplitByFrame(frameHost, closet);
        }

        /// <summary>
        /// Does the same layer walk as FindClosestFarmeToLayerA, but a framed layer is accepted
        /// only when its config sets SplitSheathingByThisLayer. Layers without that flag are
        /// skipped and the walk goes on. Returns null when nothing qualifies, when the host has no
        /// frames, or on an exception, which tells the caller to fall back.
        /// </summary>
        public static List<SplitByFrame> FindFramesToSplitByUsingLinkInfo(FramingHost frameHost, List<CompoundStructureLayerInfo> allLayers,
            CompoundStructureLayerInfo partLayer)
        {
            try
            {
                Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes.HostObjectAttrbutesAndLayerInfo
                    SelectedFrameHostLayersConfig = Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes.HostObjectAttrbutesAndLayerInfo
                    .GetHostObjectLinkInfoUpdatedLightweightVersion(
                        frameHost.ParentHost.GetHostObjectType());

                List<TotalFrame> closet = null;


                Document doc = frameHost.Document;
                // The frames are read from the parent host each time rather than from
                // FramesInHost, since this method is static.
                List<TotalFrame> framesInHost = TotalFrameUtils.GetAllTotalFramesFromElement(frameHost.ParentHost);
                if (framesInHost.Count >= 1)
                {


                    bool toTheLeft = true;

                    if (toTheLeft)
                    {
                        // A same-layer match is used only when its config allows splitting by it.
                        // Otherwise the walk continues to other layers.
                        closet = framesInHost.FindAll(
                            x => LayerComparer.IsEqual(doc, x.LayerInfo.MainLayer, partLayer));
                        if (closet.Any())
                        {


                            var frameLayerConfig =
                                SelectedFrameHostLayersConfig.FindInConfig(frameHost.Document, partLayer);
                            if (frameLayerConfig?.SplitSheathingByThisLayer ?? false)
                                return ToSplitByFrame(frameHost, closet, true);
                        }
                    }


                    bool toTheLeft1 = false;
                    bool stopIfStructuralMaterialStartIsFound = false;

                    int currentLayerIndex = 0;

                    for (int i = 0; i < allLayers.Count; i++)
                    {
                        CompoundStructureLayerInfo layer = allLayers[i];
                        if (toTheLeft1 == false)
                            toTheLeft1 = layer.IsInCoreBoundary;

                        if (stopIfStructuralMaterialStartIsFound == false)
                            stopIfStructuralMaterialStartIsFound = layer.IsStructuralMaterialIndexInCoreBoundary;

                        if (LayerComparer.IsEqual(doc, layer, partLayer))
                        {
                            currentLayerIndex = i;
                            break;
                        }
                    }

                    // As in FindClosestFarmeToLayerA, a part in or after the core with no
                    // structural layer seen yet moves the start to just past the next structural
                    // core layer.
                    if (toTheLeft1)
                    {
                        if (stopIfStructuralMaterialStartIsFound == false)
                        {
                            for (int i = currentLayerIndex + 1; i < allLayers.Count; i++)
                            {
                                CompoundStructureLayerInfo layer = allLayers[i];
                                if (layer.IsInCoreBoundary == false)
                                    break;
                                if (layer.IsStructuralMaterialIndexInCoreBoundary)
                                {
                                    currentLayerIndex = i + 1;
                                    break;
                                }
                            }
                        }

                    }


                    if (toTheLeft1)
                    {
                        for (int i = currentLayerIndex - 1; i >= 0; i--)
                        {
                            CompoundStructureLayerInfo pretenderLayer = allLayers[i];
                            closet = framesInHost.FindAll(x =>
                                LayerComparer.IsEqual(doc, x.LayerInfo.MainLayer, pretenderLayer));
                            if (closet.Any())
                            {
                                // A framed layer with no config entry, or with splitting by it
                                // turned off, is passed over, and the search tries the next layer.
                                var frameLayerConfig =
                                    SelectedFrameHostLayersConfig.FindInConfig(frameHost.Document, pretenderLayer);
                                if (frameLayerConfig == null || frameLayerConfig.SplitSheathingByThisLayer == false)
                                    continue;

                                return ToSplitByFrame(frameHost, closet, false);
                            }
                        }
                    }
                    else
                    {
                        for (int i = currentLayerIndex + 1; i < allLayers.Count; i++)
                        {
                            CompoundStructureLayerInfo pretenderLayer = allLayers[i];
                            closet = framesInHost.FindAll(x =>
                                LayerComparer.IsEqual(doc, x.LayerInfo.MainLayer, pretenderLayer));
                            if (closet.Any())
                            {
                                var frameLayerConfig =
                                    SelectedFrameHostLayersConfig.FindInConfig(frameHost.Document, pretenderLayer);
                                if (frameLayerConfig == null || frameLayerConfig.SplitSheathingByThisLayer == false)
                                    continue;
                                return ToSplitByFrame(frameHost, closet, false);
                            }
                        }
                    }

                }

            }
            catch
            {
                // ignored
            }

            // null, not an empty list, marks that link info selected no frame.
            return null;
        }

        /// <summary>
        /// Wraps each frame in a SplitByFrame carrying the same-layer flag. A null host, a null
        /// list or an empty list gives an empty list, so callers never get null.
        /// </summary>
        private static List<SplitByFrame> ToSplitByFrame(FramingHost frameHost, List<TotalFrame> closet, bool frameIsInSameLayerAsParts = false)
        {
            try
            {
                if (frameHost != null && closet != null && closet.Any())
                {
                    return closet.Select(x => new SplitByFrame(frameHost, x, frameIsInSameLayerAsParts)).ToList();
                }
            }
            catch
            {
                // ignored
            }

            return new List<SplitByFrame>();
        }

        /// <summary>
        /// Offsets the faces around each opening in the part's front face. With a frame near the
        /// part's layer, each frame opening is matched to an outline and that opening's offsets are
        /// used. Without one, every outline gets only the extra opening offset. It returns the
        /// frame used, or null when there is none, when the part's layer is not found, or on an
        /// exception.
        /// </summary>
        private TotalFrame SetFrameOpeningOffsets(Part sheetingPart,
            ProfileCurveModel partProfileModel, List<Autodesk.Revit.DB.Face> partFaces,
            Autodesk.Revit.DB.Transform partFacesTransform, PlanarFace partFrontFace, XYZ leftDir, XYZ topDir, SheathingOpeningOffset additionalOpeningOffset)
        {
            try
            {
                // The part is found by Id in SheathingLayersAndParts, so it must have been in
                // partsToSplit during InitData.
                LayerAndParts layerAndParts = SheathingLayersAndParts.Find(x =>
                    x.Parts.Any(y => y.Id == sheetingPart.Id));
                if (layerAndParts != null)
                {
                    CompoundStructureLayerInfo layer = layerAndParts.Layer;
                    // FramesInHost must be set, or no frame is found and the no-frame path below
                    // runs.
                    TotalFrame framesInChoosedLayer = FindClosestFarmeToLayer(Doc, AllLayers, FramesInHost, layer);

                    if (framesInChoosedLayer != null)
                    {
                        // Each outline gets its own flag object. The flags live for this call only
                        // and are shared by all openings, so a loop claimed by one opening is
                        // skipped by every later one.
                        var innerLoops = BaseProfileManager.CalculateInnerLoopsFromFace(partFrontFace);
                        var innerLoopsWithIsAssignedFlag = innerLoops.Select(x =>
                            new ClosedLoopAndIsAlreadyAssigned { ClosedLoop = x }).ToList();

                        var partPlane = partFrontFace.GetPlane();

                        // Door virtual loops are outlines ProfileCurveUtils derives from the
                        // profile's edge, used when an opening is not a closed hole in the face.
                        var doorVitrualClosedLoops = ProfileCurveUtils.CalculateDoorVirtualClosedLoops(partProfileModel, topDir);

                        var doorVitrualClosedLoopsWithIsAssignedFlag = doorVitrualClosedLoops.Select(x =>
                            new ClosedLoopAndIsAlreadyAssigned { ClosedLoop = x }).ToList();

                        foreach (var fOpening in framesInChoosedLayer.FrameOpenings)
                        {
                            // Single openings are ordered by the text of their category,
                            // descending. When several openings could claim the same loop, this
                            // string order decides which one takes it.
                            var singleOpenings = fOpening.GetSingleFrameOpenings();
                            if (singleOpenings.Count > 0)
                            {
                                singleOpenings = singleOpenings.OrderByDescending(x => x.OpeningInfo.CategoryOfOpening.ToString()).ToList();
                            }

                            foreach (var fOpeningS in singleOpenings)
                            {
                                // Inner holes are tried first, then door virtual loops by distance
                                // alone.
                                var isAssigned = OffsetOpeningByLoop(sheetingPart, partFaces, leftDir, topDir, innerLoopsWithIsAssignedFlag,
                                    partPlane, Tolerance, fOpeningS, additionalOpeningOffset);

                                if (isAssigned == false)
                                {
                                    isAssigned = OffsetOpeningByLoop(sheetingPart, partFaces, leftDir, topDir, doorVitrualClosedLoopsWithIsAssignedFlag,
                                        partPlane, Tolerance, fOpeningS, additionalOpeningOffset);
                                    if (isAssigned == false)
                                    {
                                        // The last try passes all openings, which enables the
                                        // vertical line test in IsOpeningBelongingToClosedLoop.
                                        // Its result is not used.
                                        OffsetOpeningByLoop(sheetingPart, partFaces, leftDir, topDir, doorVitrualClosedLoopsWithIsAssignedFlag,
                                            partPlane, Tolerance, fOpeningS, additionalOpeningOffset, singleOpenings);
                                    }
                                }
                            }
                        }

                        // The frame is returned even when no opening matched any loop.
                        return framesInChoosedLayer;
                    }

                    // No frame: a null opening fits every loop, so every inner hole is offset by
                    // the extra opening offset alone. Door virtual loops are used only when the
                    // face has no inner holes.
                    var curveLoops = BaseProfileManager.CalculateInnerLoopsFromFace(partFrontFace);

                    var plane = PlaneUtils.GetPlane(partFrontFace);
                    var cnnLoops = curveLoops.Select(x => new ClosedLoopAndIsAlreadyAssigned { ClosedLoop = x })
                        .ToList();

                    var isAssigned1 = OffsetOpeningByLoop(sheetingPart, partFaces, leftDir, topDir, cnnLoops, plane,
                        Tolerance, null, additionalOpeningOffset);

                    if (!isAssigned1)
                    {
                        var doorVitrualClosedLoops =
                            ProfileCurveUtils.CalculateDoorVirtualClosedLoops(partProfileModel, topDir);

                        var doorVitrualClosedLoopsWithIsAssignedFlag = doorVitrualClosedLoops.Select(x =>
                            new ClosedLoopAndIsAlreadyAssigned { ClosedLoop = x }).ToList();

                        OffsetOpeningByLoop(sheetingPart, partFaces, leftDir, topDir, doorVitrualClosedLoopsWithIsAssignedFlag, plane,
                            Tolerance, null, additionalOpeningOffset);
                    }
                }
            }
            catch
            {
                // ignored
            }

            // Reached when the part's layer is not found, when no frame was chosen, or on an
            // exception. In each case the caller gets no split curves.
            return null;
        }




        /// <summary>
        /// Collects split curves from the outlines that contain an opening of the chosen frame,
        /// first inner holes and then door virtual loops. When no frame was chosen, singleOpenings
        /// is null, nothing matches and the list stays empty.
        /// </summary>
        private void AddOpeningLoopsAsSplitLines(ProfileCurveModel partProfileModel,
            PlanarFace partFrontFace, TotalFrame closestFrameToSplitBy, Plane partPlane, double tolerance,
            bool specificCaseSpiltOnOpeningProfile, XYZ starToEndDirection, TwoBoundingPlanes bpHeight, double mimimalWidthForOpeningSplitOnSide)
        {
            // Cleared on each call, so only the current part's curves are kept.
            OpeningProfileSplitCurves = new List<SplittingCurve>();

            var innerLoops = BaseProfileManager.CalculateInnerLoopsFromFace(partFrontFace);

            var singleOpenings = closestFrameToSplitBy?.GetSingleFrameOpenings();

            foreach (var loop in innerLoops)
            {
                // Only the distance test applies here, because topDir and allOpenings are not
                // passed.
                var openingContainerLoop =
                    singleOpenings?.FirstOrDefault(x => IsOpeningBelongingToClosedLoop(x, partPlane, loop, tolerance));

                if (openingContainerLoop != null)
                {
                    // In the special case, outline curves perpendicular to start-to-end are
                    // replaced by a line at the curve's start point that spans the whole part
                    // height between the bpHeight planes. Other curves are kept as they are.
                    if (specificCaseSpiltOnOpeningProfile)
                    {
                        foreach (Curve loopCurve in loop)
                        {
                            if (loopCurve.GetVectorOfCurve().IsVectorsPerpendicular(starToEndDirection) && bpHeight != null)
                            {
                                // The split then runs the full height of the part instead of
                                // stopping at the opening's top and bottom.
                                Line lineHeigh = bpHeight.GetLineBetweenBounds(loopCurve.GetEndPoint(0));

                                OpeningProfileSplitCurves.Add(new SplittingCurve(lineHeigh, "Loop"));
                            }
                            else
                            {
                                OpeningProfileSplitCurves.Add(new SplittingCurve(loopCurve, "Loop"));
                            }
                        }
                    }
                    else
                    {
                        loop.ForEach(loopCurve => OpeningProfileSplitCurves.Add(new SplittingCurve(loopCurve, "Loop")));
                    }
                }
            }

            // The door loops use the chosen frame's own up direction instead of the host's.
            var doorVitrualClosedLoops =
                ProfileCurveUtils.CalculateDoorVirtualClosedLoops(partProfileModel, closestFrameToSplitBy?.CommonWallFrameInfo.FrameV.BottomToTop);

            foreach (var loop in doorVitrualClosedLoops)
            {
                var openingContainerLoop =
                    singleOpenings?.FirstOrDefault(x => IsOpeningBelongingToClosedLoop(x, partPlane, loop, tolerance));

                if (openingContainerLoop != null)
                {
                    if (specificCaseSpiltOnOpeningProfile)
                    {
                        foreach (Curve loopCurve in loop)
                        {
                            if (loopCurve.GetVectorOfCurve().IsVectorsPerpendicular(starToEndDirection) && bpHeight != null)
                            {
                                Line lineHeigh = bpHeight.GetLineBetweenBounds(loopCurve.GetEndPoint(0));

                                OpeningProfileSplitCurves.Add(new SplittingCurve(lineHeigh, "Loop"));
                            }
                            else
                            {
                                OpeningProfileSplitCurves.Add(new SplittingCurve(loopCurve, "Loop"));
                            }
                        }
                    }
                    else
                    {
                        loop.ForEach(loopCurve => OpeningProfileSplitCurves.Add(new SplittingCurve(loopCurve, "Loop")));
                    }
                }
            }
        }

        /// <summary>
        /// True when the opening's location point, projected onto the part plane, lies within
        /// tolerance of any loop curve. With tolerance 0.4, a point 0.3 from one curve fits.
        /// </summary>
        private static bool IsOpeningBelongingToClosedLoop(FrameOpening fOpening,
            Plane partPlane,
            List<Curve> loop,
            double tolerance,
            XYZ topDir = null,
            List<FrameOpening> allOpenings = null)
        {
            if (fOpening != null)
            {
                XYZ lcP = fOpening.OpeningInfo.LocationPoint.GetXYZ();
                lcP = ProjectionUtils.PointProjectionOnPlane(partPlane, lcP);

                // Each curve measures the distance to its own projection of the point, so the
                // nearest point on any curve decides.
                bool pointFits = loop.Any(x => PointUtils.GetDistance(ProjectionUtils.GetPointProjected(x, lcP), lcP, double.MaxValue) <= tolerance);

                // Fallback used only when both topDir and allOpenings are given: an unbounded line
                // through the point along topDir that crosses the loop also counts as a fit.
                if (!pointFits && allOpenings != null && topDir != null)
                {
                    var testLine = LineUtils.NewLineUnbound(lcP, topDir);

                    if (loop.Any(c => testLine.IsCurvesIntersectingInAnyWay(c)))
                    {
                        return true;
                    }
                }

                return pointFits;
            }

            // A null opening fits every loop. This is what lets the no-frame path offset all
            // outlines.
            return true;
        }

        /// <summary>
        /// Assigns the opening to every still-free loop it fits, marks those loops taken, and
        /// offsets the loop's faces. It returns true when at least one loop was taken.
        /// </summary>
        private bool OffsetOpeningByLoop(Part sheetingPart, List<Autodesk.Revit.DB.Face> partFaces, XYZ leftDir, XYZ topDir,
            List<ClosedLoopAndIsAlreadyAssigned> closedLoops, Plane partPlane, double tolerance, FrameOpening fOpening, SheathingOpeningOffset additionalOpeningOffset, List<FrameOpening> allOpenings = null)
        {
            bool isAssigned = false;
            foreach (var curveArrayWithFlag in closedLoops)
            {
                // A loop claimed earlier in the same call set is never offset twice.
                if (curveArrayWithFlag.IsOpeningAlreadyAssignedToLoop)
                {
                    continue;
                }

                bool pointFits = IsOpeningBelongingToClosedLoop(fOpening, partPlane, curveArrayWithFlag.ClosedLoop, tolerance, topDir, allOpenings);

                if (!pointFits)
                {
                    continue;
                }
                curveArrayWithFlag.IsOpeningAlreadyAssignedToLoop = true;
                isAssigned = true;

                // The loop's own profile splits its curves into top, bottom, left and right sides
                // for the face tests below.
                var curveArray = CurveArrayUtils.GetCurveArray(curveArrayWithFlag.ClosedLoop);
                var loopProfile = BaseProfileManager.GetProfileCurveModel(curveArray, leftDir, topDir);

                foreach (Autodesk.Revit.DB.Face face in partFaces)
                {
                    if (sheetingPart.CanOffsetFace(face) && face is Autodesk.Revit.DB.PlanarFace)
                    {
                        var pf = face as PlanarFace;
                        // Only faces with an edge on the loop are touched. Each face is then
                        // sorted by which side curve it lies on and which way it faces.
                        if (IsAnyCurveEqualToFaceEdge(curveArrayWithFlag.ClosedLoop, pf))
                        {
                            // The face above an opening faces down into it, so its normal is
                            // tested against -topDir. The bottom face tests against topDir, the
                            // left side against leftDir and the right side against -leftDir.
                            var isTop = IsFaceEdgeOnAnyCurveAndNormalValidToDirection(pf, loopProfile.TopCurves,
                                -topDir);
                            var isBottom = IsFaceEdgeOnAnyCurveAndNormalValidToDirection(pf, loopProfile.BottomCurves,
                                topDir);
                            var isLeft = IsFaceEdgeOnAnyCurveAndNormalValidToDirection(pf, loopProfile.LeftSideCurves,
                                leftDir);
                            var isRight = IsFaceEdgeOnAnyCurveAndNormalValidToDirection(pf, loopProfile.RightSideCurves,
                                -leftDir);

                            double topOffset = 0;
                            double bottomOffset = 0;
                            double leftOffset = 0;
                            double rightOffset = 0;

                            // Opening offsets are negated, and the extra offset is subtracted.
                            // Example: an opening top offset of 0.1 plus an extra 0.05 gives
                            // -0.15. A null opening with no extra offset applies 0.
                            if (fOpening != null)
                            {
                                topOffset = -fOpening.GetTopOffset();
                                bottomOffset = -fOpening.GetBottomOffset();
                                leftOffset = -fOpening.OpeningInfo.OffsetInfo.LeftOffset;
                                rightOffset = -fOpening.OpeningInfo.OffsetInfo.RightOffset;
                            }

                            if (additionalOpeningOffset != null)
                            {
                                topOffset -= additionalOpeningOffset.Offset.TopOffset;
                                bottomOffset -= additionalOpeningOffset.Offset.BottomOffset;
                                leftOffset -= additionalOpeningOffset.Offset.LeftOffset;
                                rightOffset -= additionalOpeningOffset.Offset.RightOffset;
                            }

                            // If a face matches more than one side, each matching offset is
                            // applied in turn: top, bottom, left, then right, and the last one
                            // stays.
                            if (isTop)
                            {
                                sheetingPart.SetFaceOffset(pf, topOffset);
                            }
                            if (isBottom)
                            {
                                sheetingPart.SetFaceOffset(pf, bottomOffset);
                            }
                            if (isLeft)
                            {
                                sheetingPart.SetFaceOffset(pf, leftOffset);
                            }
                            if (isRight)
                            {
                                sheetingPart.SetFaceOffset(pf, rightOffset);
                            }
                        }
                    }
                }
            }

            return isAssigned;
        }


        /// <summary>
        /// Writes mark parameters to the given parts. When none are supplied, they come from the
        /// mark config: SheetingWallOrPart for the first layer and Sheeting2 otherwise. Any
        /// exception leaves the parts unmarked, with no message.
        /// </summary>
        protected void SetPartMarkParameters(PartJoinInfo partJoinInfo, List<Part> allParts, StudMarkParameters markParameters, bool isCoreParts = false)
        {
            try
            {
                if (markParameters == null)
                {
                    // IsFirst comes from GetPartJoinInfo, so the highest or lowest layer index in
                    // the list decides the mark type.
                    if (partJoinInfo.IsFirst)
                    {
                        markParameters =
                            _markConf.GetMarkParameters(StudType.SheetingWallOrPart);
                    }
                    else
                    {
                        markParameters =
                            _markConf.GetMarkParameters(StudType.Sheeting2);
                    }

                    markParameters.FramingLayer = FrameLayerType.Sheeting.GetDescription();

                    // For core parts, MainFramePart replaces the object just chosen. Its
                    // FramingLayer is therefore not set to Sheeting here.
                    if(isCoreParts)
                    {
                        markParameters =
                            _markConf.GetMarkParameters(StudType.MainFramePart);
                    }

                }

                // The host mark read by InitData is written along with the part marks.
                UpdateAssembly.SetPartsMarkParameters(FrameHost, allParts, _wallMark, markParameters);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Pairs an outline with a flag. Within one SetFrameOpeningOffsets call, each outline is
        /// offset for at most one opening.
        /// </summary>
        public class ClosedLoopAndIsAlreadyAssigned
        {
            public List<Curve> ClosedLoop;
            public bool IsOpeningAlreadyAssignedToLoop;
        }
    }
}
