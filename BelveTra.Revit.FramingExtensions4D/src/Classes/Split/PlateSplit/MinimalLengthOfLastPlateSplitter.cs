/*
 * Computes automatic split positions for a wall frame's top and bottom plates, top cover beams and
 * bottom pad beams, then adjusts them so the final piece keeps a minimal timber length where
 * possible. CalculateAutoSplitsOfPlates walks each beam group row by row and hands every beam to
 * CalculateAutoSplitInfo. That method steps along the beam's curve by the split length and builds
 * a split at each hit through CreateSplitInfo.
 * RearangeSplitsToAdhereToLastSplitMinimalDistaceSetting then moves the final split back when the
 * last piece is too short. Start and end extensions from SplitPlateStartEndLengthener are included
 * in every distance measured.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Repository;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit;
using BelveTra.Geometry;
using BelveTra.Utilities;
using BelveTra.Geometry.Extensions;
using Enumerable = System.Linq.Enumerable;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.PlateSplit
{
    public class MinimalLengthOfLastPlateSplitter : IAutoPlateSplitter
    {
        /// <summary>
        /// Supplies the document, frame settings, beam rows and datum plane used by every split
        /// calculation.
        /// </summary>
        private readonly WallFramingManager _frameManager;

        public MinimalLengthOfLastPlateSplitter(WallFramingManager frameManager)
        {
            _frameManager = frameManager;
        }

        public List<SegmentSplitInfo> CalculateAutoSplitsOfPlates()
        {
            var res = new List<SegmentSplitInfo>();
            // Any exception ends the whole scan, but splits gathered before it are still returned.
            try
            {
                var doc = _frameManager.FrameHost.Document;
                var toolSettings = _frameManager.Frame.CommonWallFrameInfo.ToolsSettings;
                // Top and bottom plates use these settings. Cover and pad beams get a second
                // settings object built with the extra true flag.
                var autoSplitSettings = new AutoSplitSettings(toolSettings);
                var topByRows = _frameManager.Frame.GetTopProfileBeamsInRows(doc);
                var bottomByRows = _frameManager.Frame.GetBottomProfileBeamsInRows(doc);
                var topCoverByRows = _frameManager.Frame.GetTopCoverBeamsInRows(doc);
                var bottomPadByRows = _frameManager.Frame.GetBottomPadBeamsInRows(doc);

                // Each row pairs a row number (Item1), stored as the plate number of its splits,
                // with nested groups of beam instances.
                foreach (var row in topByRows)
                {
                    foreach (var s in row.Item2)
                    {
                        foreach (var x in s)
                        {
                            var calculateAutoSplitInfo = CalculateAutoSplitInfo(x, autoSplitSettings, row.Item1);
                            if (calculateAutoSplitInfo.Any())
                            {                           
                                // Tags every split from this group as a top split, so the caller
                                // can tell it from bottom-plate splits.
                                calculateAutoSplitInfo.ForEach(z => z.Settings.Add(SettingsConstants.SplitTop, true));
                                res.AddRange(calculateAutoSplitInfo);
                            }
                           
                        }
                    }
                }
                foreach (var row in bottomByRows)
                {
                    foreach (var s in row.Item2)
                    {
                        foreach (var x in s)
                        {
                            var calculateAutoSplitInfo = CalculateAutoSplitInfo(x, autoSplitSettings, row.Item1);
                            if (calculateAutoSplitInfo.Any())
                            {                           
                                calculateAutoSplitInfo.ForEach(z => z.Settings.Add(SettingsConstants.SplitBottom, true));
                                res.AddRange(calculateAutoSplitInfo);
                            }
                           
                        }
                    }
                }              

                // Top cover and bottom pad beams are measured with settings created with the
                // second argument true. Otherwise they are tagged the same way as the plates.
                autoSplitSettings = new AutoSplitSettings(toolSettings,true);
                foreach (var row in topCoverByRows)
                {
                    foreach (var s in row.Item2)
                    {
                        foreach (var x in s)
                        {
                            var calculateAutoSplitInfo = CalculateAutoSplitInfo(x, autoSplitSettings, row.Item1);
                            if (calculateAutoSplitInfo.Any())
                            {                           
                                calculateAutoSplitInfo.ForEach(z => z.Settings.Add(SettingsConstants.SplitTop, true));
                                res.AddRange(calculateAutoSplitInfo);
                            }
                           
                        }
                    }
                }
                foreach (var row in bottomPadByRows)
                {
                    foreach (var s in row.Item2)
                    {
                        foreach (var x in s)
                        {
                            var calculateAutoSplitInfo = CalculateAutoSplitInfo(x, autoSplitSettings, row.Item1);
                            if (calculateAutoSplitInfo.Any())
                            {                           
                                calculateAutoSplitInfo.ForEach(z => z.Settings.Add(SettingsConstants.SplitBottom, true));
                                res.AddRange(calculateAutoSplitInfo);
                            }
                           
                        }
                    }
                }

            }
            catch
            {
                // ignored
            }

            return res;
        }

        /// <summary>
        /// Returns the splits for one beam. The list is empty when the beam is not longer than the
        /// split length or the split length is not positive. If a step throws, the splits collected
        /// so far are returned.
        /// </summary>
        private List<SegmentSplitInfo> CalculateAutoSplitInfo(FamilyInstance plate, AutoSplitSettings autoSplitSettings, int rowNumber)
        {
            var splits = new List<SegmentSplitInfo>();
            try
            {
                var plateLc = plate.GetLocationCurveCurve();
                double len = plateLc.ApproximateLength;
                if (len > autoSplitSettings.SplitLength)
                {
                    var measureDirection = plateLc.GetEndPoint(autoSplitSettings.SplitFromEndPoint).GetVector(plateLc.GetEndPoint((autoSplitSettings.SplitFromEndPoint + 1) % 2));
                    // Splits advance along this curve vector from the start point pushed back by
                    // the start lengthening, so distances count the extended plate.
                    var perpendicularDirection = plateLc.GetVectorOfCurve();
                    var lengthener = new SplitPlateStartEndLengthener(plate);
                    var currentPoint = plateLc.GetEndPoint(0) + perpendicularDirection.Negate() * lengthener.GetStartLengthen();
                    // A zero or negative step would never move past the curve end.
                    if (autoSplitSettings.SplitLength.IsMoreThenZero())
                    {
                        // A cross direction lying in the frame plane, perpendicular to the frame
                        // normal. It is used to build a line that cuts the plate at each step.
                        var secondMeasureDirection = perpendicularDirection.GetPerpendicularVectorToVectorInPlane(_frameManager.Frame.CommonWallFrameInfo.FrameV.Normal);
                        while (true)
                        {
                            currentPoint += perpendicularDirection*autoSplitSettings.SplitLength;
                            var ip =
                                plateLc.GetIntersectPointFirst(
                                    LineUtils.NewLineUnbound(currentPoint, 
                                    secondMeasureDirection));
                            // No intersection means the step passed the curve end, so the loop
                            // stops. For example, a plate 10 long with step 4 and no start
                            // lengthening gets splits at 4 and 8, and the step to 12 misses.
                            if (ip is null)
                            {
                                break;
                            }

                            var split = CreateSplitInfo(ip, rowNumber);
                            splits.Add(split);
                            // Hard limit: the loop stops once 51 splits exist, even if the curve
                            // keeps being hit.
                            if (splits.Count > 50)                            
                            {
                                break;
                            }
                        }

                        if (splits.Any())
                        {
                            var lastBeamMinDistance = autoSplitSettings.MinimalTimberLength;
                            RearangeSplitsToAdhereToLastSplitMinimalDistaceSetting(splits, perpendicularDirection, lastBeamMinDistance, plateLc, rowNumber, lengthener);

                        }
                        
                    }                    
                }
            }
            catch
            {
            }

            return splits;
        }
        
        /// <summary>
        /// Builds a split for all plate types whose plane passes through the split point and is
        /// built from the datum plane's LeftToRight vector. Its settings mark it as an automatic
        /// free-distance plate split and record the point and the row number.
        /// </summary>
        private SegmentSplitInfo CreateSplitInfo(XYZ splitPoint, int rowNumber)
        {
            var split = new SegmentSplitInfo()
            {
                SplitPlateType = SplitPlateTypes.All,
                SplitReason = SplitReasons.TopBottomPlateSplit,
                SplitPlane = new FrameDatumPlane(_frameManager.FrameHost, PlaneUtils.NewPlane(_frameManager.DatumPlane.LeftToRight, splitPoint))
            };
            split.Settings.Add(SettingsConstants.SplitReasonIsAutoPlateSplitWithFreeDistance, true);
            split.SetSerializedSetting(SettingsConstants.AutoPlateSplitWithFreeDistanceSplitPoint, new BelveTra.Revit.Extentions.Serialization.XYZ(splitPoint));
            split.Settings.Add(SettingsConstants.PlateNumber, rowNumber);
            split.Settings.Add(SettingsConstants.SplitReasonIsAutoPlateSplit, true);

            return split;
        }        

        /// <summary>
        /// Measures the last piece from the final split to the lengthened plate end. If that piece
        /// is below the minimum, the split is replaced by one exactly the minimum distance back
        /// from the end, and any splits at or beyond it are dropped. Example: plate 0..10 with
        /// splits at 4 and 8 and minimum 3 gives a last piece of 2. The split at 8 is removed, one
        /// at 7 is added and 4 stays, giving pieces 4, 3 and 3.
        /// </summary>
        private void RearangeSplitsToAdhereToLastSplitMinimalDistaceSetting(List<SegmentSplitInfo> splits, XYZ measureDirection, double minimalDistanceOfLastSplit,
            Curve plateLc, int rowNumber, SplitPlateStartEndLengthener lengthener)
        {
            var lastPointInMeasureDirection = plateLc.GetEndPoint(1) + measureDirection * (lengthener.GetEndLengthen());
            var firstPointInMeasureDirection = plateLc.GetEndPoint(0) + measureDirection.Negate() * (lengthener.GetStartLengthen());
            // Picks the last split in list order that still lies before the lengthened end along
            // the measure direction.
            var lastSplit = splits.LastOrDefault(x => x.SplitPlane.FramePlane.Origin.GetVector(lastPointInMeasureDirection).
                    IsVectorPointingToSide(measureDirection));

            if (lastSplit is null)
            {
                return;
            }

            var distance = lastSplit.SplitPlane.FramePlane.Origin.GetDistance(lastPointInMeasureDirection, measureDirection);
            // A last piece already at or above the minimum needs no change.
            if (distance >= minimalDistanceOfLastSplit)
            {
                return;
            }

            splits.Remove(lastSplit);
            
            var lastSplitPoint = lastPointInMeasureDirection + measureDirection.Negate() * minimalDistanceOfLastSplit;
            
            // The moved split must still lie after the lengthened start. Otherwise the removed
            // split is not replaced and the short piece merges with the previous one.
            var isValid = firstPointInMeasureDirection.GetVector(lastSplitPoint).IsVectorPointingToSide(measureDirection);
            if (isValid)
            {
                // Drops splits at or past the new point, including one coinciding with it, so the
                // new split ends up last.
                splits.RemoveAll(x =>
                {                    
                    var dirToLastPoint = x.SplitPlane.FramePlane.Origin.GetVector(lastSplitPoint);
                    return !dirToLastPoint.IsVectorPointingToSide(measureDirection) || dirToLastPoint.IsVectorsEqual(XYZ.Zero);
                });

                var newLastSplit = CreateSplitInfo(lastSplitPoint, rowNumber);
                splits.Add(newLastSplit);
            }
        }
    }
}
