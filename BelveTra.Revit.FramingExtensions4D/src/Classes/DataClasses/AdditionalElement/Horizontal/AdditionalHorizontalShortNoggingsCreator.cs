/*
 * Builds the short horizontal noggings of one additional-element segment along that segment's
 * insert line. The constructor caches the document and two sets of opening boxes, and every later
 * call reuses them. Create asks a TwoArrayNoggingsManager for the pieces along the line. It sizes
 * NestedElements to hold every piece but the first, then gives each piece its own
 * HorizontalAdditionalNoggingCustomUpdater. Update rebuilds the segment the same way, or reports
 * it for deletion when it has no insert line. Every public method swallows exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ac.ProgressBar;

using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

using Autodesk.Revit.DB;


namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Horizontal {

public class AdditionalHorizontalShortNoggingsCreator {

    private readonly Document _doc;

    private readonly FramingHost _currentHostObject;
    private readonly WallFramingManager _frameManager;
    private readonly FramingUpdater _framingUpdater;
    /// <summary>
    /// Opening boxes taken with false; they feed the nogging calculation and are also the boxes
    /// each placed beam is tested against.
    /// </summary>
    private readonly List<OrientedXYZBox>? _openignBoxes;

    private readonly List<OrientedXYZBox>? _openingBoxesRealHeight;

    public AdditionalHorizontalShortNoggingsCreator(FramingHost currentHostObject, WallFramingManager frameManager, FramingUpdater framingUpdater) {
        _currentHostObject = currentHostObject;
        _doc = _currentHostObject.Document;
        
        _frameManager = frameManager;
        _framingUpdater = framingUpdater;

        _openingBoxesRealHeight = FrameBoxes.GetOpeningBoxesRealHeight(framingUpdater._frameManager, out _);
        _openignBoxes = _frameManager.GetOpeningBoxes(false);
    }

    /// <summary>
    /// Returns at once when the shown progress bar was cancelled by the user; any failure below is
    /// swallowed instead of propagating.
    /// </summary>
    public void Create(AdditionalElementCreateData currentSegment, AdditionalElementCreateData mainSegment, int number) {
        try {
            if( Progress.IsShown && Progress.WasTerminatedByUser ) {
                return;
            }

            Create(currentSegment, mainSegment, number, _frameManager);
        } catch {
        }
    }

    /// <summary>
    /// Nothing happens without an insert line. The passed manager supplies the line, the frame and
    /// the updaters, while the nogging calculation itself uses the cached _frameManager.
    /// </summary>
    public void Create(AdditionalElementCreateData currentSegment, AdditionalElementCreateData mainSegment, int number, WallFramingManager frameManager) {
        try {
            var inserCurve = AdditionalHorizontalLongNoggingsCreator.GetInsertLine(currentSegment, frameManager);

            if( inserCurve != null ) {
                if( Progress.IsShown && Progress.WasTerminatedByUser ) {
                    return;
                }

                // Only a segment without CreatedSegment is initialised and added to the frame's
                // horizontal list, so repeated calls keep existing beams.
                HorizontalAdditionalNoggingCustomUpdater.InitAdditionalIfEmpty(currentSegment, inserCurve, frameManager.Frame);

                // The beam count of the main segment's block definition is applied to this segment
                // here, and to every new nested entry in SyncCount.
                int customConnectionBeamCount = mainSegment.NoggingSettings.Block.Block.Definition.GetTotalBeamCount();
                UtilsWallPlus.RemoveAddSegmentFramingBeams(currentSegment.CreatedSegment.ProfileCurve, customConnectionBeamCount, _doc);

                var level = LevelUtils.GetLevel(currentSegment.StartSegment.SegmentBeam, false);

                // Pieces without a profile curve are dropped before counting, so the count matches
                // the pieces actually built.
                var additionalElements = CalculateAdditionalElements(currentSegment.NoggingSettings, inserCurve).Where(x => x.ProfileCurve?.GetCurve() != null).ToList();

                // The first piece lives in currentSegment itself, so only the rest need nested
                // entries: 3 pieces give 2 NestedElements.
                SyncCount(currentSegment, additionalElements.Count - 1, customConnectionBeamCount, frameManager, inserCurve);

                int i = 0;
                foreach( var item in additionalElements ) {
                    var curve = item.ProfileCurve.GetCurve();
                    AdditionalElementCreateData crSeg = currentSegment;

                    // Index 0 maps to currentSegment and index i to NestedElements[i - 1], which
                    // relies on SyncCount having sized the list.
                    if( i > 0 ) {
                        crSeg = currentSegment.NestedElements[i - 1];
                    }

                    var updater = new HorizontalAdditionalNoggingCustomUpdater(frameManager, _doc, mainSegment.NoggingSettings, level, _openignBoxes, item.JoinsToOnEnd, item.JoinsToOnStart);
                    updater.CreateUpdate(crSeg, mainSegment, curve);

                    i += 1;
                }
            }
        } catch {
        }
    }

    /// <summary>
    /// Makes NestedElements hold exactly virtualNoggingsCount entries, creating the list when null.
    /// Growing appends entries built from currentSegment, initialised on the same curve without
    /// being added to the frame's manager. Shrinking works from the end, deleting each entry's
    /// beams from the document before removing it: 4 entries and a target of 2 remove indices 3
    /// then 2.
    /// </summary>
    private void SyncCount(AdditionalElementCreateData currentSegment, int virtualNoggingsCount, int customConnectionBeamCount, WallFramingManager frameManager, Curve additionalElementCurve) {
        try {
            if( currentSegment.NestedElements == null ) {
                currentSegment.NestedElements = new List<AdditionalElementCreateData>();
            }

            if( currentSegment.NestedElements.Count != virtualNoggingsCount ) {
                if( currentSegment.NestedElements.Count < virtualNoggingsCount ) {
                    for( int i = currentSegment.NestedElements.Count; i < virtualNoggingsCount; i++ ) {
                        var nest = new AdditionalElementCreateData(currentSegment);                            
                        currentSegment.NestedElements.Add(nest);

                        HorizontalAdditionalNoggingCustomUpdater.InitAdditionalIfEmpty(nest, additionalElementCurve as Line, frameManager.Frame, false);

                        UtilsWallPlus.RemoveAddSegmentFramingBeams(nest.CreatedSegment.ProfileCurve, customConnectionBeamCount, _doc);
                    }
                } else {
                    for( int i = currentSegment.NestedElements.Count - 1; i >= virtualNoggingsCount; i-- ) {
                        DocumentUtils.Delete(currentSegment.NestedElements[i].CreatedSegment.GetAllBeams(_doc), _doc);

                        currentSegment.NestedElements.RemoveAt(i);
                    }
                }
            }
        } catch {
        }
    }

    /// <summary>
    /// A segment whose insert line is gone is only added to deleteThese, and deleting it is left to
    /// the caller. Otherwise it is rebuilt through Create, which also honours cancellation.
    /// </summary>
    public void Update(AdditionalElementCreateData mainGroupSegment, AdditionalElementCreateData currentSegment, ref List<AdditionalElementCreateData> deleteThese) {
        try {
            var inserCurve = AdditionalHorizontalLongNoggingsCreator.GetInsertLine(currentSegment, _frameManager);

            if( inserCurve != null ) {
                Create(currentSegment, mainGroupSegment, 1);
            } else {
                deleteThese.Add(currentSegment);
            }
        } catch {
        }
    }

    /// <summary>
    /// Runs the two-array nogging calculation along the insert curve and keeps only segments with a
    /// join target at both ends. If building the manager or the calculation throws, the empty list
    /// created first is returned.
    /// </summary>
    private List<HorizontalFrameSegment> CalculateAdditionalElements(NoggingSettings additionalElementsCreateInfo, Curve inserCurve) {
        List<HorizontalFrameSegment> noggingLines = new List<HorizontalFrameSegment>();

        try {
            var twoArrayNoggingsManager = new TwoArrayNoggingsManager(new NoggingsManager(additionalElementsCreateInfo), _frameManager.FrameHost, _framingUpdater.GetFramePolygon(), _frameManager.Frame, _frameManager.Frame.GetConfigurationType());
            twoArrayNoggingsManager.InitData(_frameManager.FrameHostProfile, _openignBoxes, _openingBoxesRealHeight, _frameManager, _framingUpdater);
            noggingLines = twoArrayNoggingsManager.CalculateNeededNoggings(inserCurve);                

            noggingLines = noggingLines.FindAll(x => x.JoinsToOnStart != null && x.JoinsToOnEnd != null).ToList();
        } catch {
        }

        return noggingLines;
    }
}

}
