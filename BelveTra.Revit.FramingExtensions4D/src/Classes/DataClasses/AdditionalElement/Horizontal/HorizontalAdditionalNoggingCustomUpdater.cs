/*
 * Places the beams of one horizontal additional nogging and sets their parameters. CreateUpdate
 * stores the center curve, projects a copy onto the frame plane and lets a CustomJoinAnalyzer
 * split the block into items, with item t paired to FramingBeams[t]. An unlocked beam whose curve
 * meets an opening is deleted; otherwise it is moved or created, then rotated and given start and
 * end data from the neighbouring members passed in. The static methods initialise segment data and
 * refresh slope, marks and formulas for a whole group.
 */
using System.Collections.Generic;
using System.Linq;

using Ac.ProgressBar;

using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.OpeningsUpdate.AdditionalElementsUpdate.AdditionalElementsUpdate.Horizontal;


namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Horizontal {
public class HorizontalAdditionalNoggingCustomUpdater {

    private readonly WallFramingManager _frameManager;
    private readonly Document _doc;
    private readonly NoggingSettings _settings;
    private readonly Level _level;
    private readonly List<OrientedXYZBox>? _openingBoxes;
    /// <summary>
    /// Members joined at the nogging's end and start; either may be null. They supply copied
    /// parameters and start/end data.
    /// </summary>
    private readonly FamilyInstance? _joinsToOnEnd;
    private readonly FamilyInstance? _joinsToOnStart;

    public HorizontalAdditionalNoggingCustomUpdater(WallFramingManager frameManager, Document doc, NoggingSettings settings, Level level, List<OrientedXYZBox>? openingBoxes, FamilyInstance? joinsToOnEnd, FamilyInstance? joinsToOnStart) {
        _frameManager = frameManager;
        _doc = doc;
        _settings = settings;
        _level = level;
        _openingBoxes = openingBoxes;
        _joinsToOnEnd = joinsToOnEnd;
        _joinsToOnStart = joinsToOnStart;
    }


    /// <summary>
    /// The curve is stored as calculated, before the copy below is moved onto the plane.
    /// </summary>
    public void CreateUpdate(AdditionalElementCreateData currentSegment, AdditionalElementCreateData mainGroupSegment, Curve blockCenterCurve) {
        currentSegment.CreatedSegment.ProfileCurve.SetCurve(blockCenterCurve);

        XYZ beamOffset = XYZ.Zero;
        double additionalSpace = 0;

        try {
            // Moves the curve along the negated plane normal by the signed distance of its start
            // point, which puts that point on the frame plane; a start point 0.1 above the plane
            // moves 0.1 toward it. If this throws, the curve is used as given.
            blockCenterCurve = blockCenterCurve.CreateTransformed(Transform.CreateTranslation(_frameManager.DatumPlane.FramePlane.Normal.Negate() * PointUtils.GetDistanceToPlaneWithSign(_frameManager.DatumPlane.FramePlane, blockCenterCurve.GetEndPoint(0))));
        } catch { }

        var creator = new CustomJoinAnalyzer(_settings.Block.Block, _frameManager.Frame.GetCurrentLayerWidth(), _doc);

        XYZ bottomToTop = _frameManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop;
        var items = creator.AnalyzeT(beamOffset, bottomToTop, _frameManager.Frame.CommonWallFrameInfo.FrameV.Normal, _frameManager.Frame.CommonWallFrameInfo.FrameV.Normal, additionalSpace);

        // t must follow the beam order in FramingBeams; an item with no entry at its index throws
        // inside the per-item method and is skipped there.
        int t = 0;
        foreach( var item in items ) {
            CreateUpdateHorizontalAdditionalNogging(item, t, blockCenterCurve, currentSegment, mainGroupSegment);
            t += 1;
        }

        CustomJoinUpdaterUtils.SetBuildInPlaceParameter(currentSegment.CreatedSegment, _doc, mainGroupSegment.NoggingSettings.Block.Block);
    }

    private void CreateUpdateHorizontalAdditionalNogging(CustomJoinItemAnalyzed item, int index, Curve centerCurve, AdditionalElementCreateData currentSegment, AdditionalElementCreateData mainGroupSegment) {
        try {
            // The item's two translations are applied one after the other to the projected center
            // curve.
            var insertCurve = centerCurve.CreateTransformed(Transform.CreateTranslation(item.TranslationFromZeroXAxis)).CreateTransformed(Transform.CreateTranslation(item.TranslationFromXAxisToYAxis));

            FamilyInstance? beam = currentSegment.CreatedSegment.ProfileCurve.FramingBeamsMngr.FramingBeams[index].GetBeam(_doc) as FamilyInstance;

            // A locked beam is neither moved, deleted nor given parameters, because the parameter
            // step below skips locked beams.
            bool isBeamLocked = BeamCreator.IsBeamLocked(beam);

            if( !isBeamLocked ) {
                // A curve crossing any opening box removes the beam and ends here, leaving its
                // FramingBeams entry as it is and skipping the parameter step.
                if( _openingBoxes?.Any(x => x.IsIntersecting(insertCurve, true)) == true ) {
                    DocumentUtils.DeleteElement(beam);
                    return;
                }

                // A missing DissallowJoins setting counts as false.
                bool dissallowJoins = _frameManager.Frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.HasValue && _frameManager.Frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value;
                if( beam != null ) {
                    UtilsWallPlus.AssignLocationCurve(beam, insertCurve, item.Symbol.Symbol, currentSegment.CreatedSegment.ProfileCurve.FramingBeamsMngr, dissallowJoins);
                } else {
                    // When the entry yields no FamilyInstance, a new beam is created and stored at
                    // the same index.
                    beam = BeamCreator.CreateBeam(_frameManager.Frame.GetCreateBeamData(), _frameManager.FrameHost.UniqueId, _doc, item.Symbol.Symbol, _level, insertCurve, dissallowJoins);
                    currentSegment.CreatedSegment.ProfileCurve.FramingBeamsMngr.FramingBeams[index] = new FramingBeam(beam);
                }
            }

            AfterCreateAdditionalElementCustom(item, _frameManager.Frame, currentSegment, mainGroupSegment, index, beam, _joinsToOnEnd, _joinsToOnStart, isBeamLocked);
        } catch {
        }
    }

    /// <summary>
    /// Only an existing, unlocked beam gets parameters. Start/end parameters are copied from the
    /// start join when it is present, otherwise from the end join. The insert left/right parameters
    /// are cleared only after that copy, so the clearing takes precedence. Start and end data are
    /// then set from both joins, either of which may be null.
    /// </summary>
    private void AfterCreateAdditionalElementCustom(CustomJoinItemAnalyzed item, TotalFrame frame, AdditionalElementCreateData currentSegment, AdditionalElementCreateData mainGroupSegment, int number, FamilyInstance? additionalElement, FamilyInstance? joinsToOnEnd, FamilyInstance? joinsToOnStart, bool isBeamLocked) {

        if( (additionalElement != null) && (isBeamLocked == false) ) {
                
            if( mainGroupSegment.SplitCrossedStuds ) {
                BeamCreator.DisallowJoins(additionalElement);
            }

            BeamCreator.SetCenterAndOtherCommonParameters(additionalElement, frame.GetCreateBeamData(), false);

            Rotate(additionalElement, item, frame);
            NoggingParametersUpdater.SetExtendedEnds(additionalElement, item.Item.JoinItemDefinition.ExtendEnds);    
            if( GLOBAL_STATE.IsFloorRoof() ) {
                BeamCreator.FixFloorRoofSectionRotationParameter(mainGroupSegment, additionalElement, frame.GetCreateBeamData(), frame);
            }

            SetRotatedParameter(additionalElement, item);

            if( joinsToOnStart != null!) {
                StartEndDataSetter.CopyParameters(additionalElement, joinsToOnStart, true);
            } else if( joinsToOnEnd != null! ) {
                StartEndDataSetter.CopyParameters(additionalElement, joinsToOnEnd, true);
            }

            BeamCreator.NullifyInsertLeftRightParameters(additionalElement);

            BeamCreator.SetStartData(additionalElement, joinsToOnStart, true);
            BeamCreator.SetEndData(additionalElement, joinsToOnEnd, true);
        }
    }

    /// <summary>
    /// Refreshes every horizontal additional element sharing groupUid: it collects their beams,
    /// updates slope, framing marks and formulas, then runs the horizontal nogging cutter over the
    /// whole frame.
    /// </summary>
    public static void ShortUpdate(WallFramingManager frameManager, string groupUid) {
        var horNoggings = frameManager.Frame.AdditionalElementsManager.GetAllHorizontal().FindAll(x => x.GroupUid == groupUid);
        var beams = horNoggings.SelectMany(x => x.GetAllBeams(frameManager.FrameHost.Document, true)).ToList();

        ShortUpdate(frameManager, beams, horNoggings);

        new AdditionalHorizontalNoggingsCutter(frameManager.Frame, frameManager.FrameHost.Document).Cut();
    }

    private static void ShortUpdate(WallFramingManager frameManager, List<FamilyInstance> beams, List<AdditionalElementCreateData> horNoggings) {
        SlopeAngleCalculator.SetSlopeWithGround(frameManager, beams);
        FrameMarker.GetFrameMarker(frameManager.Frame, frameManager.FrameHost).SetAdditionalHorNoggingsFramingMark(horNoggings);
        BeamAutoParameterFiller.AutoCalculateFormulasIfNeeded(beams, frameManager.Frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(), frameManager.Frame, frameManager.FrameHost.Document);
    }

    private static void Rotate(FamilyInstance beam, CustomJoinItemAnalyzed item, TotalFrame frame) {
        BeamRotator.Rotate(beam, item, frame);
    }

    private static void SetRotatedParameter(FamilyInstance additionalElement, CustomJoinItemAnalyzed item) {
        BeamCreator.SetIsRotatedWhenByDefaultElementIsRotated90(additionalElement, ObsoleteNoggingSettingsMigrator.GetRotate90InObsoleteSystem(item.Item.JoinItemDefinition.Rotate90));

        // Outside wall mode an item not rotated by 90 gets the inverted 180 flag, so on a floor
        // Rotate180 false marks the beam as rotated. Walls and Rotate90 items keep the flag as
        // defined.
        if( !GLOBAL_STATE.IsWall() && (item.Item.JoinItemDefinition.Rotate90 == false) ) {
            BeamCreator.SetIsRotated180(additionalElement, !item.Item.JoinItemDefinition.Rotate180);
        } else {
            BeamCreator.SetIsRotated180(additionalElement, item.Item.JoinItemDefinition.Rotate180);
        }

        NoggingUpdaterUtils.SetExternalInternal(additionalElement, item);
    }

    /// <summary>
    /// An already initialised segment keeps its curve and beams untouched. Otherwise the data is
    /// added to the horizontal list only when the flag is set and it is absent. With a null
    /// AdditionalElementsManager the check yields null rather than false, so nothing is added. The
    /// new segment starts with an empty FramingBeams list.
    /// </summary>
    public static void InitAdditionalIfEmpty(AdditionalElementCreateData createData, Line additionalElementMainCurve, TotalFrame frame, bool addToAdditionalManagerIfNotContains = true) {
        if( createData.CreatedSegment == null ) {
            if( addToAdditionalManagerIfNotContains && frame.AdditionalElementsManager?.GetAllHorizontal().Any(x => x == createData) == false ) {
                frame.AdditionalElementsManager.Horizontal.Add(createData);
            }

            createData.CreatedSegment = new FrameSegment(additionalElementMainCurve);
            createData.CreatedSegment.ProfileCurve.FramingBeamsMngr.FramingBeams = new List<FramingBeam>();
        }
    }
}

}
