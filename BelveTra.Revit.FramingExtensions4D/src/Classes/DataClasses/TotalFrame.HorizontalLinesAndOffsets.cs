using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.CommonOpeningConfiguration;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.BraceGroups;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    public partial class TotalFrame
    {
        public List<LineBeamAndSegmentUID> GetHorizontalLinesAndBeams(Document doc,
            bool includeAdditionalHorizonalNogging = false, bool includeTopBottomPads = false
            , bool includeLineIfNoBeam = false, bool includeOpenings = true)
        {
            List<LineBeamAndSegmentUID> horizontal = new List<LineBeamAndSegmentUID>();
            try
            {
                try
                {
                    if (HasFrameOpenings() && includeOpenings)
                    {
                        foreach (var frameOpening in FrameOpenings)
                        {
                            if (frameOpening != null)
                            {
                                if (frameOpening.OpeningHeader != null)
                                {
                                    try
                                    {
                                        var beams = frameOpening.OpeningHeader.GetAllBeams(doc, true);
                                        if (beams.Any())
                                        {
                                            foreach (var beam in beams)
                                            {
                                                horizontal.Add(new LineBeamAndSegmentUID(
                                                    beam.GetLocationCurveLineAsCopy(), frameOpening.OpeningHeader.TopSegment.UID,
                                                    beam, StudType.HeaderStud));
                                            }
                                        }
                                        else if (includeLineIfNoBeam)
                                        {
                                            var hLine = frameOpening.OpeningInfo.GetTopCurveWithBothOpeningOffsets(
                                                CommonWallFrameInfo.FrameV,
                                                frameOpening, true, true, true);
                                            if (hLine != null)
                                            {
                                                horizontal.Add(new LineBeamAndSegmentUID(
                                                    hLine,
                                                    frameOpening.OpeningHeader.TopSegment.UID, null,
                                                    StudType.HeaderStud));
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }

                                if (frameOpening.TopSupportHeader != null)
                                {
                                    try
                                    {
                                        var beams = frameOpening.TopSupportHeader.GetAllBeams(doc, true);
                                        foreach (var beam in beams)
                                        {
                                            horizontal.Add(new LineBeamAndSegmentUID(
                                                beam.GetLocationCurveLineAsCopy(), frameOpening.TopSupportHeader.TopSegment.UID,
                                                beam, StudType.INVALID));
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }

                                if (frameOpening.HeaderFrame != null)
                                {
                                    try
                                    {
                                        var segments = frameOpening.HeaderFrame.GetAllSegments(true);
                                        foreach (var segment in segments)
                                        {
                                            foreach (var beam in segment.GetAllBeams(doc))
                                            {
                                                horizontal.Add(new LineBeamAndSegmentUID(
                                                    beam.GetLocationCurveLineAsCopy(), segment.UID,
                                                    beam, StudType.HeaderFrameBottom));
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }

                                if (frameOpening.SillFrame != null)
                                {
                                    try
                                    {
                                        var segments = frameOpening.SillFrame.GetAllSegments(true);
                                        foreach (var segment in segments)
                                        {
                                            foreach (var beam in segment.GetAllBeams(doc))
                                            {
                                                horizontal.Add(new LineBeamAndSegmentUID(
                                                    beam.GetLocationCurveLineAsCopy(), segment.UID,
                                                    beam, StudType.SillFrameBottom));
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }

                                if (frameOpening.HasSills())
                                {
                                    try
                                    {
                                        var beams = frameOpening.OpeningSill.GetAllBeams(doc, true);
                                        if (beams.Any())
                                        {
                                            foreach (var beam in beams)
                                            {
                                                horizontal.Add(new LineBeamAndSegmentUID(
                                                    beam.GetLocationCurveLineAsCopy(), frameOpening.OpeningSill.BottomSegment.UID,
                                                    beam, StudType.SillStud));
                                            }
                                        }
                                        else if (includeLineIfNoBeam)
                                        {
                                            var hLine = frameOpening.OpeningInfo.GetBottomCurveWithBothOpeningOffsets(
                                                CommonWallFrameInfo.FrameV,
                                                frameOpening, true, true, true);
                                            if (hLine != null)
                                            {
                                                horizontal.Add(new LineBeamAndSegmentUID(
                                                    hLine,
                                                    frameOpening.OpeningSill.BottomSegment.UID, null,
                                                    StudType.SillStud));
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }

                                //add joined sills and headers if there are any
                                if (frameOpening.IsJoinedOpening())
                                {
                                    foreach (var sill in frameOpening.JoinedOpening.SillPool.SharedSegments)
                                    {
                                        var beams = sill.Sill.GetAllBeams(doc, true);
                                        foreach (var beam in beams)
                                        {
                                            horizontal.Add(new LineBeamAndSegmentUID(
                                                beam.GetLocationCurveLineAsCopy(), sill.Sill.BottomSegment.UID,
                                                beam, StudType.INVALID));
                                        }
                                    }

                                    foreach (var header in frameOpening.JoinedOpening.HeaderPool.SharedSegments)
                                    {
                                        var beams = header.Header.GetAllBeams(doc, true);
                                        foreach (var beam in beams)
                                        {
                                            horizontal.Add(new LineBeamAndSegmentUID(
                                                beam.GetLocationCurveLineAsCopy(), header.Header.TopSegment.UID,
                                                beam, StudType.INVALID));
                                        }
                                    }

                                    foreach (var topSupportHeader in frameOpening.JoinedOpening.TopSupportPool.SharedSegments)
                                    {
                                        var beams = topSupportHeader.Header.GetAllBeams(doc, true);
                                        foreach (var beam in beams)
                                        {
                                            horizontal.Add(new LineBeamAndSegmentUID(
                                                beam.GetLocationCurveLineAsCopy(), topSupportHeader.Header.TopSegment.UID,
                                                beam, StudType.INVALID));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }


                GetNoggingManagers(true).ForEach(nm => NoggingsManagerUtils.GetHozizontalLinesFromNoggingManager(nm, doc, ref horizontal));


                if (TopLeftProfileSegmentGroup?.Segments != null)
                {
                    try
                    {
                        foreach (var segment in TopLeftProfileSegmentGroup.Segments)
                        {
                            foreach (var beam in segment.GetAllBeams(doc))
                            {
                                horizontal.Add(new LineBeamAndSegmentUID(
                                    beam.GetLocationCurveLineAsCopy(), segment.UID,
                                    beam, StudType.TopStud));
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                if (TopRightProfileSegmentGroup?.Segments != null)
                {
                    try
                    {
                        foreach (var segment in TopRightProfileSegmentGroup.Segments)
                        {
                            foreach (var beam in segment.GetAllBeams(doc))
                            {
                                horizontal.Add(new LineBeamAndSegmentUID(
                                    beam.GetLocationCurveLineAsCopy(), segment.UID,
                                    beam, StudType.TopStud));
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                try
                {
                    if (BottomLeftProfileSegmentGroup?.Segments != null)
                    {
                        try
                        {
                            foreach (var segment in BottomLeftProfileSegmentGroup.Segments)
                            {
                                foreach (var beam in segment.GetAllBeams(doc))
                                {
                                    horizontal.Add(new LineBeamAndSegmentUID(
                                        beam.GetLocationCurveLineAsCopy(), segment.UID,
                                        beam, StudType.BottomStud));
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

                    if (BottomRightProfileSegmentGroup?.Segments != null)
                    {
                        try
                        {
                            foreach (var segment in BottomRightProfileSegmentGroup.Segments)
                            {
                                foreach (var beam in segment.GetAllBeams(doc))
                                {
                                    horizontal.Add(new LineBeamAndSegmentUID(
                                        beam.GetLocationCurveLineAsCopy(), segment.UID,
                                        beam, StudType.BottomStud));
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

                    var bottomSegments = GetBottomPlateUnCutSegments();

                    try
                    {
                        foreach (var segment in bottomSegments)
                        {
                            foreach (var beam in segment.GetAllBeams(doc))
                            {
                                horizontal.Add(new LineBeamAndSegmentUID(
                                    beam.GetLocationCurveLineAsCopy(), segment.UID,
                                    beam, StudType.BottomStud));
                            }
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        if (includeAdditionalHorizonalNogging)
                        {
                            if (AdditionalElementsManager?.Horizontal != null)
                            {
                                foreach (var managerElement in AdditionalElementsManager.GetAllHorizontal())
                                {
                                    if (managerElement.CreatedSegment != null)
                                        foreach (var beam in managerElement.CreatedSegment.GetAllBeams(doc))
                                        {
                                            horizontal.Add(new LineBeamAndSegmentUID(
                                                beam.GetLocationCurveLineAsCopy(), managerElement.CreatedSegment.UID,
                                                beam, StudType.HorAdditionalElementStud));
                                        }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

                    if (includeTopBottomPads)
                    {
                        if (BottomPad != null && BottomPad.LeftSegmentGroup != null &&
                            BottomPad.LeftSegmentGroup.Segments != null)
                        {
                            try
                            {
                                foreach (var segment in BottomPad.LeftSegmentGroup.Segments)
                                {
                                    foreach (var beam in segment.GetAllBeams(doc))
                                    {
                                        horizontal.Add(new LineBeamAndSegmentUID(
                                            beam.GetLocationCurveLineAsCopy(), segment.UID,
                                            beam, StudType.BottomPad));
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }

                        if (BottomPad != null && BottomPad.RightSegmentGroup != null &&
                            BottomPad.RightSegmentGroup.Segments != null)
                        {
                            try
                            {
                                foreach (var segment in BottomPad.RightSegmentGroup.Segments)
                                {
                                    foreach (var beam in segment.GetAllBeams(doc))
                                    {
                                        horizontal.Add(new LineBeamAndSegmentUID(
                                            beam.GetLocationCurveLineAsCopy(), segment.UID,
                                            beam, StudType.BottomPad));
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }

                        if (TopCover != null && TopCover.LeftSegmentGroup != null &&
                            TopCover.LeftSegmentGroup.Segments != null)
                        {
                            try
                            {
                                foreach (var segment in TopCover.LeftSegmentGroup.Segments)
                                {
                                    foreach (var beam in segment.GetAllBeams(doc))
                                    {
                                        horizontal.Add(new LineBeamAndSegmentUID(
                                            beam.GetLocationCurveLineAsCopy(), segment.UID,
                                            beam, StudType.TopCover));
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }

                        if (TopCover != null && TopCover.RightSegmentGroup != null &&
                            TopCover.RightSegmentGroup.Segments != null)
                        {
                            try
                            {
                                foreach (var segment in TopCover.RightSegmentGroup.Segments)
                                {
                                    foreach (var beam in segment.GetAllBeams(doc))
                                    {
                                        horizontal.Add(new LineBeamAndSegmentUID(
                                            beam.GetLocationCurveLineAsCopy(), segment.UID,
                                            beam, StudType.TopCover));
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            catch
            {
            }

            return horizontal;
        }

        public FrameConfigurationData GetFrameConfigurationData(FramingHost frameHost, WallOpeningType openingsType = WallOpeningType.Window)
        {
            var bearingType = frameHost.ParentHost.GetBearingType();
            var guid = "";

            try
            {
                guid = (DefaultFrameInfo as FrameConfigurationInfo).GUID;
            }
            catch
            {
            }

            var frameConfigurationData = CommonOpeningConfigurationManager.GetFrameConfigurationData(
                DefaultFrameInfo as FrameConfigurationInfo,
                guid, CommonWallFrameInfo.InitialConfigurationName, this.GetConfigurationType(), bearingType, openingsType,
                OpeningOpeningJoinType.Invalid);

            return frameConfigurationData;
        }

        public void InitAdditionalManagerIfEmpty()
        {
            try
            {
                var noggingInfo = new NoggingInfo(
                    PlateSegmentSeparateBlock.GetTopPlateRotateBySlope(this, StudType.TopStud).GetFirstCommonTypeInfoBase(),
                    true, true);
                var verticalInfo = new AdditionalVerticalInfo(DefaultFrameInfo.DefaultVerticalStudsInfo);

                if (AdditionalElementsManager == null)
                {
                    AdditionalElementsManager = new AdditionalElementManager
                    {
                        AdditionalHorizontalElementSettings = new NoggingSettings(noggingInfo, (TotalFrame)null),
                        AdditionalVerElementSettings = verticalInfo
                    };
                }

                if (AdditionalElementsManager.AdditionalHorizontalElementSettings == null)
                {
                    AdditionalElementsManager.AdditionalHorizontalElementSettings = new NoggingSettings(noggingInfo, (TotalFrame)null);
                }

                if (AdditionalElementsManager.AdditionalVerElementSettings == null)
                {
                    AdditionalElementsManager.AdditionalVerElementSettings = verticalInfo;
                }
            }
            catch
            {
            }
        }

        public void InitBracingManagerIfEmpty(DefaultFrameInfo defaultFrameInfo)
        {
            try
            {
                if (BracingManager == null)
                {
                    BracingManager = new BracingManager(defaultFrameInfo.DefaultBracingInfo,
                        defaultFrameInfo.DefaultCornerBracingInfo);
                }

                if (BracingManager.BracingSettings == null)
                {
                    BracingManager.BracingSettings = defaultFrameInfo.DefaultBracingInfo;
                }

                if (BracingManager.CornerBracingSettings == null)
                {
                    BracingManager.CornerBracingSettings = defaultFrameInfo.DefaultCornerBracingInfo;
                }
            }
            catch
            {
            }
        }

        public void InitBracingGroupManagerIfEmpty(DefaultFrameInfo defaultFrameInfo)
        {
            try
            {
                if (BracingGroupManager == null)
                {
                    BracingGroupManager = new BraceGroupManager(defaultFrameInfo.DefaultBracingGroupSettings);
                }

                if (BracingGroupManager.Settings == null)
                {
                    BracingGroupManager.Settings = defaultFrameInfo.DefaultBracingGroupSettings;
                }
            }
            catch
            {
            }
        }

        public StudType DefineBeamStudType(FamilyInstance beam, bool swapedBy90ClockWise)
        {
            try
            {
                if (swapedBy90ClockWise)
                {
                    if (GetRightEndFrameSegment().GetAllBeams(beam.Document).Any(x => x.UniqueId == beam.UniqueId))
                        return StudType.BottomStud;
                    if (GetLeftEndFrameSegment().GetAllBeams(beam.Document).Any(x => x.UniqueId == beam.UniqueId))
                        return StudType.TopStud;
                }
                else
                {
                    if (GetAllBottomPlateBeams(beam.Document, true).Any(x => x.UniqueId == beam.UniqueId))
                        return StudType.BottomStud;
                    if (GetAllTopPlateBeams(beam.Document, true).Any(x => x.UniqueId == beam.UniqueId))
                        return StudType.TopStud;
                }
            }
            catch
            {
            }

            return StudType.INVALID;
        }

        public double GetBottomOffset(bool getCalculatedOffset = true)
        {
            if (getCalculatedOffset)
                return GetBottomOffsetBase();
            return GetBottomOffsetBase();
        }

        private double GetBottomOffsetBase()
        {
            if (CommonWallFrameInfo.BottomOffsetIsNotOnFramePlane)
            {
                return CommonWallFrameInfo.BottomOffset / CommonWallFrameInfo.FrameHostSlope.SafeCos();
            }
            else
            {
                return CommonWallFrameInfo.BottomOffset;
            }
        }

        public double GetBottomSlopedOffset()
        {
            return CommonWallFrameInfo.BottomSlopedOffset;
        }

        public double GetTopOffset(bool getCalculatedOffset = true)
        {
            if (getCalculatedOffset)
                return GetTopOffsetBase();
            return GetTopOffsetBase();
        }

        private double GetTopOffsetBase()
        {
            if (CommonWallFrameInfo.TopOffsetIsNotOnFramePlane)
            {
                return CommonWallFrameInfo.TopOffset / CommonWallFrameInfo.FrameHostSlope.SafeCos();
            }
            else
            {
                return CommonWallFrameInfo.TopOffset;
            }
        }

        public double GetTopSlopedOffset()
        {
            return CommonWallFrameInfo.TopSlopedOffset;
        }

        public List<NoggingsManager> GetNoggingManagers(bool standartManagers = true, bool verticalManagers = false, bool cutOpeningManagers = false, bool onlyVerticalSimple = false)
        {
            var rez = new List<NoggingsManager>();

            if (onlyVerticalSimple)
            {
                rez.AddRange(VerticalNoggingManagers.Managers);
            }

            if (standartManagers)
            {
                rez.AddRange(NoggingManagers.Managers);
            }

            if (verticalManagers)
            {
                rez.AddRange(VerticalNoggingManagers.Managers);
                rez.Add(VerticalFreeNoggingManager);
            }

            if (cutOpeningManagers)
            {
                rez.AddRange(CutOpeningNoggingManagers.Managers);
            }

            return rez;
        }

        public double GetDistanceFromFrameHostExternalSideToTopOfThisFrameLayer(FramingHost frameHost)
        {
            return frameHost != null && frameHost.IsPart() ? 0 : LayerInfo.MainLayer.DistanceFromExternalToCenter;
        }

        public double GetDistanceFromFrameHostExternalSideToCenterOfThisFrameLayer(FramingHost frameHost)
        {
            return GetDistanceFromFrameHostExternalSideToTopOfThisFrameLayer(frameHost) + (LayerInfo.MainLayer.Layer.Width / 2.0);
        }

        public double GetDistanceFromFrameHostExternalSideToBottomOfThisFrameLayer(FramingHost frameHost)
        {
            return GetDistanceFromFrameHostExternalSideToTopOfThisFrameLayer(frameHost) + LayerInfo.MainLayer.Layer.Width;
        }

        public bool Get180()
        {
            if (GLOBAL_STATE.IsWoodWall())
            {
                return !CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements;
            }

#if REVIT2023 || REVIT2024 || REVIT2022
            return GLOBAL_SETTINGS.ROTATE180_BY_WALL_DRAW_DIRECTION;
#else
            return false;
#endif
        }

        /// <summary>
        /// The join block the frame's studs are placed by.
        /// </summary>
        public Joins.CustomFramingJoins.Model.CustomConnectionBase GetStudBlock()
        {
            return GetDefaultFrameInfo()?.DefaultVerticalStudsInfo?.Block;
        }

        public CreateBeamSettings GetCreateBeamData()
        {
            return new CreateBeamSettings
            {
                RotateFacingLeftToRight = Get180(),
                ZJusztification = CommonWallFrameInfo.ToolsSettings.ZJustification.GetRevitZJustification(),
                FrameType = this.GetConfigurationType()
            };
        }

        private Element GetTopCornerRidgeClosestTo(XYZ point, Document doc)
        {
            try
            {
                var ridge = GetTopRidgeBeams(doc, this, RidgeType.Any)
                    .Select(x => new
                    {
                        Ridge = x,
                        Distance = point.GetDistance(x.GetLocationCurveCurve().GetMiddlePointOfCurve(),
                            CommonWallFrameInfo.FrameV.LeftToRight, 0)
                    })
                    .OrderBy(x => x.Distance)
                    .FirstOrDefault();
                if (ridge is { Distance: < 0.3 }) return ridge.Ridge;
            }
            catch
            {
            }

            return null;
        }
    }
}
