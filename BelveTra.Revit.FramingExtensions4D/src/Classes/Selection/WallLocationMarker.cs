/*
 * Gives wood-frame logs in the selected walls location marks, then fills each log's start and end
 * marks from the location marks of the studs nearest each end. MarkWallLogs reads walls and their
 * frames from the current selection, sorts them, filters each frame down to logs that carry the
 * location mark field, and has StructuralFramingGrids number them. Every frame whose logs got
 * marks is kept as a pair of wall and log list; after a document regenerate those pairs go to
 * MarkStartEndLocationMarks. That method finds the studs connected to each log, picks the nearest
 * at each end, and writes their marks, built by GetLocationMarkValue. Progress and Logger are
 * shared static state that MarkWallLogs opens before both passes and closes after them, so the
 * start/end pass reports into the same logger.
 */
#region

using BelveTra.Revit.Extentions.Common.EventHandlers;
using BelveTra.BimCore;
using BelveTra.ElementExtentions.StorageClasses.CNC;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands;
using BelveTra.Revit.Extentions.Common;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Utilities;
using BelveTra.Utilities.Comparers;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Ac.ProgressBar;
using Ac.Mui;
using System.Windows.Forms;

#endregion

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    /// <summary>
    /// Holds only static members; the parameter names below are the keys for every read and write
    /// of marks in this class.
    /// </summary>
    public class WallLocationMarker
    {
        /// <summary>
        /// These names are public, static and not read-only, so each lookup here uses whatever
        /// value they hold at call time. This one is read on logs in the first pass and on studs
        /// when building start/end marks.
        /// </summary>
        public static string ParameterName_LocationMark = "Location Mark";
        /// <summary>
        /// Written on logs only by the start/end pass, from the stud nearest end 0 of the
        /// lengthened log line.
        /// </summary>
        public static string ParameterName_StartLocationMark = "Start Location Mark";
        /// <summary>
        /// Written on logs only by the start/end pass, from the stud nearest end 1 of the
        /// lengthened log line.
        /// </summary>
        public static string ParameterName_EndLocationMark = "End Location Mark";

        /// <summary>
        /// Returns true when at least one wall had its logs given location marks; the logger is
        /// shown and disposed even after a failure.
        /// </summary>
        public static bool MarkWallLogs(UIApplication uiApp)
        {
            // Stays false when the selection gives no hosts, when no frame passes the filters, or
            // when an exception is thrown before the first frame is marked.
            var hasMarked = false;
            // Any exception ends the run quietly; the finally block still hides the progress
            // window and the logger is still shown below.
            try
            {
                var doc = uiApp.ActiveUIDocument.Document;
                // Each entry pairs a wall's frame host with its frames, whether the user picked
                // studs or the hosts themselves.
                var hosts = FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(doc, uiApp.ActiveUIDocument);
                // Walls are processed, and logged, in level order and then by element id.
                hosts = SortUtilities.SortByLevelAndId(hosts);

                // The selection is cleared after hosts are read from it, so the picked studs or
                // hosts do not stay selected after the run.
                SelectionUtils.ClearSelection(uiApp.ActiveUIDocument);

                // An empty result shows an information message instead of marking, and the method
                // then returns false.
                if (hosts.Count > 0)
                {
                    Progress.Show(Localization.GetString("messageMarkingFrames"), true);

                    // One-based counter for the "n of total" status text.
                    var cnt = 0;
                    // Initialized once before the loop so entries written by both passes collect
                    // in one logger, shown at the end.
                    Logger.Init(true); ;
                    // Holds one entry per frame whose logs were marked, so a wall with two wood
                    // frames appears twice, each with its own log list.
                    var markedWalls = new List<Tuple<WallAndFrames, List<FamilyInstance>>>();
                    foreach (var host in hosts)
                    {
                        // The counter is incremented only after this check, so null entries make
                        // the status end below the total.
                        if (host == null)
                            continue;

                        Progress.SetStatus(string.Format(Localization.GetString("messageMarkingWallFrames"), ++cnt,
                            hosts.Count, host.FrameHost.ParentHost.Id.IntegerValue,
                            ParameterUtilsAc.GetMark(host.FrameHost.DirectFrameHost)));
                        // Only wood-configured frames are processed; other frames of the same host
                        // are skipped silently.
                        var frames = host.Frames.FindAll(x => x.GetConfigurationType() == Classes.DataClasses.DefaultConfig.Config.ConfigurationType.Wood);
                        foreach (var frame in frames)
                        {
                            Progress.SetComment(Localization.GetString("messageCollectingFrames"));
                            // The returned list is filtered in place below and, if marked, becomes
                            // the list handed to the start/end pass.
                            var beams = frame.GetAllFrameBeams(doc, true, false);
                            if (beams != null && beams.Count > 0)
                            {
                                // Nulls must go first because the next filter reads x.Symbol on
                                // every entry.
                                beams.RemoveAll(x => x == null);
                                if (beams != null && beams.Count > 0)
                                {
                                    // Only family instances whose type has Usage set to "Log" are
                                    // marked.
                                    beams.RemoveAll(x => x.Symbol.GetParameterValueString("Usage") != "Log");
                                    if (beams != null && beams.Count > 0)
                                    {
                                        // The count before the field filter lets the check below
                                        // tell whether any log lacked the field.
                                        var cntBeams = beams.Count;
                                        beams.RemoveAll(x => x.GetParameter(ParameterName_LocationMark) == null);
                                        // A frame is marked only when every log has the location
                                        // mark field; if even one lacks it, none are marked and
                                        // the wall is logged.
                                        if (beams != null && beams.Count > 0 && beams.Count == cntBeams)
                                        {
                                            Progress.SetComment(Localization.GetString("messageMarkingFrames"));
                                            // A new instance is created for each frame that passes
                                            // the filters.
                                            StructuralFramingGrids structLocationTasks = new StructuralFramingGrids(uiApp);
                                            // Marks are written only to this frame's logs, numbers
                                            // turned into letters.
                                            var markedBeams = structLocationTasks.SetLocationMarks(beams.Cast<Element>().ToList(), ParameterName_LocationMark, StructuralFramingGrids.LocationMarkType.ForceIntToAlpha, true);
                                            // A non-empty result is what counts as success for
                                            // both the return value and the start/end pass.
                                            if (markedBeams != null && markedBeams.Count > 0)
                                            {
                                                hasMarked = true;
                                                // The same list of logs is passed on and is trimmed
                                                // in place by the start and end pass.
                                                markedWalls.Add(new Tuple<WallAndFrames, List<FamilyInstance>>(host, beams));
                                            }
                                        }
                                        else
                                        {
                                            // The message names the missing field, the wall's name
                                            // and id, and the entry is tied to the direct frame
                                            // host element.
                                            Logger.WriteLine(string.Format(Localization.GetString("messageWallLogsDoesNotHaveLocationMarkParameter"), ParameterName_LocationMark, host.FrameHost.ParentHost.Name, host.FrameHost.ParentHost.Id), host.FrameHost.DirectFrameHost);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Regenerate before the start/end pass so the new location marks and geometry
                    // can be read back.
                    DocumentRefreshUtils.RegenerateDocument(doc);

                    if (hasMarked && markedWalls != null && markedWalls.Count > 0)
                    {
                        WallLocationMarker.MarkStartEndLocationMarks(markedWalls); ;
                    }
                }
                else
                {
                    // Shown when the selection yields no frame host; nothing is marked on this
                    // path.
                    System.Windows.Forms.MessageBox.Show(Utils.FramingLocalizationUtils.GetString("globalMessageSelectFrameHost"), Localization.GetString("messageMarkingFrames"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch
            {

            }
            finally
            {
                // Runs on success and after a swallowed exception alike, so the window is never
                // left open.
                if (Progress.IsShown)
                    Progress.Hide(true);
            }
            // Shown after the progress window is hidden; row selection is handled by the given
            // event handler.
            Logger.ShowLoggerWithElementSelection(Localization.GetString("messageMarkingFrames"), DataGridViewSelectionChangedEvents.LoggerDataGrid_SelectionChanged);
            // Disposed after showing, so a later run needs a new Init before writing entries.
            BelveTra.Revit.Extentions.Common.Logger.Dispose();
            return hasMarked;
        }

        /// <summary>
        /// For each log, the nearest studs within half its length from each end give its start and
        /// end marks.
        /// </summary>
        public static void MarkStartEndLocationMarks(List<Tuple<WallAndFrames, List<FamilyInstance>>> markedWallsAndItsLogs)
        {
            // An exception outside the per-wall try ends the whole pass silently and returns to
            // MarkWallLogs.
            try
            {
                // Null or empty input does nothing.
                if (markedWallsAndItsLogs != null && markedWallsAndItsLogs.Count > 0)
                {
                    var cnt = 0;
                    foreach (var tpl in markedWallsAndItsLogs)
                    {
                        // Status shows this wall's position among the marked walls, its parent
                        // host id and the frame host's mark.
                        ProgressUtilities.SetStatus(string.Format(Localization.GetString("messageMarkingWallFramesStartEndLocations"), ++cnt,
                            markedWallsAndItsLogs.Count, tpl.Item1.FrameHost.ParentHost.Id.IntegerValue,
                            ParameterUtilsAc.GetMark(tpl.Item1.FrameHost.DirectFrameHost)));
                        // A failure inside one wall skips the rest of that wall's logs but the
                        // loop moves on to the next wall.
                        try
                        {
                            if (tpl.Item2 != null && tpl.Item2.Count > 0)
                            {
                                // This is the same list object stored in the tuple, so the
                                // removals below also shrink the caller's list.
                                var beams = tpl.Item2;
                                var cntBeams = beams.Count;
                                // Logs without the start field are removed from the shared list in
                                // place; if none remain the wall is logged and skipped.
                                beams.RemoveAll(x => x.GetParameter(ParameterName_StartLocationMark) == null);
                                if (beams != null && beams.Count > 0)
                                {
                                    // A log lacking the end field is dropped even if it has the
                                    // start field, so a log needs both fields to get either mark.
                                    beams.RemoveAll(x => x.GetParameter(ParameterName_EndLocationMark) == null);

                                    if (beams != null && beams.Count > 0)
                                    {
                                        // Only elements of the log kind are turned into curves;
                                        // each carries its instance and curve.
                                        var logCurves = CncElementUtils.ExtractLocationCurvesForTrussMembers(beams, CNCElementType.log);
                                        if (logCurves != null && logCurves.Count > 0)
                                        {
                                            // Lengthening data must be collected first, since the
                                            // distances below are measured on the lengthened line.
                                            logCurves.ForEach(x => x.CollectLengheningData(false, true));
                                            foreach (var cncLogCurve in logCurves)
                                            {
                                                // Entries without an instance or a curve are skipped
                                                // with no log message.
                                                if (cncLogCurve != null && cncLogCurve.InstanceElement != null && cncLogCurve.CurveOfInstance != null)
                                                {
                                                    // Studs are gathered within the wall's direct frame
                                                    // host only, for this single log.
                                                    var logCurve = CNCElementCollection.CollectConnectedElementsForLog(tpl.Item1.FrameHost.DirectFrameHost, CNCElementType.stud, cncLogCurve, true);
                                                    if (logCurve != null && logCurve.ConnectedElements != null && logCurve.ConnectedElements.Count > 0)
                                                    {
                                                        // End 0 feeds the start mark and end 1 the end mark;
                                                        // both are taken on the lengthened line.
                                                        var endOfBeam = CurveUtils.GetEndPoint(logCurve.LenghtenedLine, 0);
                                                        var endOfBeam_1 = CurveUtils.GetEndPoint(logCurve.LenghtenedLine, 1);
                                                        // Starting at the largest double lets the first stud
                                                        // within range become the nearest for each end.
                                                        var distToPntMin = double.MaxValue;
                                                        var distToPntMax = double.MaxValue;
                                                        // Only studs within half the lengthened length of an
                                                        // end count for it; a 6.0 log accepts studs up to
                                                        // 3.0 from each end, so a stud exactly in the middle
                                                        // may feed both marks.
                                                        var halfLengthOfLog = logCurve.LenghtenedLine.Length / 2;
                                                        var startEndStuds = new List<CNCElement>();
                                                        var endStuds = new List<CNCElement>();
                                                        foreach (var cnc in logCurve.ConnectedElements)
                                                        {
                                                            // Studs with no point cannot be measured and are
                                                            // ignored for both ends.
                                                            if (cnc.PointOfInstance != null)
                                                            {
                                                                var d1 = endOfBeam.DistanceTo(cnc.PointOfInstance);
                                                                var d2 = endOfBeam_1.DistanceTo(cnc.PointOfInstance);
                                                                // Order of studs does not change the result: on a
                                                                // 6.0 log with studs at 2.0 and 0.5 from end 0, the
                                                                // 2.0 stud first sets the minimum to 2.0, then the
                                                                // 0.5 stud resets the list to hold only itself; in
                                                                // the other order the 2.0 stud fails the minimum
                                                                // test.
                                                                if (d1.IsLessOrEqual(halfLengthOfLog) && d1.IsLessOrEqual(distToPntMin))
                                                                {
                                                                    // A strictly closer stud restarts the list; a stud
                                                                    // at a tolerance-equal distance joins it, so ties
                                                                    // give several studs for one end.
                                                                    if (d1 < distToPntMin && !d1.IsDoublesEqual(distToPntMin))
                                                                        startEndStuds = new List<CNCElement>();
                                                                    distToPntMin = d1;
                                                                    startEndStuds.Add(cnc);
                                                                }

                                                                // Same rule as above, measured from end 1 and kept
                                                                // in its own minimum and list.
                                                                if (d2.IsLessOrEqual(halfLengthOfLog) && d2.IsLessOrEqual(distToPntMax))
                                                                {
                                                                    // Only a strictly smaller distance outside tolerance
                                                                    // clears the end list; an equal one appends.
                                                                    if (d2 < distToPntMax && !d2.IsDoublesEqual(distToPntMax))
                                                                        endStuds = new List<CNCElement>();
                                                                    distToPntMax = d2;
                                                                    endStuds.Add(cnc);
                                                                }
                                                            }
                                                        }

                                                        // Each end is written separately; a failed write for
                                                        // one end does not stop the other or the next log.
                                                        if (startEndStuds != null && startEndStuds.Count > 0)
                                                        {
                                                            try
                                                            {
                                                                // The mark combines every tied stud's location mark
                                                                // into one string.
                                                                var mark = GetLocationMarkValue(startEndStuds);
                                                                // Written on the log instance itself, not on the
                                                                // curve wrapper.
                                                                ParameterUtilsAc.SetParameterValue(logCurve.InstanceElement, ParameterName_StartLocationMark, mark);
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                        if (endStuds != null && endStuds.Count > 0)
                                                        {
                                                            try
                                                            {
                                                                var mark = GetLocationMarkValue(endStuds);
                                                                // Written on the same log instance as the start
                                                                // mark, in the end field.
                                                                ParameterUtilsAc.SetParameterValue(logCurve.InstanceElement, ParameterName_EndLocationMark, mark);
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // All logs lacked the end field; the message names that
                                        // field and the wall, and no marks are written for this
                                        // wall.
                                        Logger.WriteLine(string.Format(Localization.GetString("messageWallLogsDoesNotHaveLocationMarkParameter"), ParameterName_EndLocationMark, tpl.Item1.FrameHost.ParentHost.Name, tpl.Item1.FrameHost.ParentHost.Id), tpl.Item1.FrameHost.DirectFrameHost);
                                    }
                                }
                                else
                                {
                                    // All logs lacked the start field, so the end check is never
                                    // reached for this wall.
                                    Logger.WriteLine(string.Format(Localization.GetString("messageWallLogsDoesNotHaveLocationMarkParameter"), ParameterName_StartLocationMark, tpl.Item1.FrameHost.ParentHost.Name, tpl.Item1.FrameHost.ParentHost.Id), tpl.Item1.FrameHost.DirectFrameHost);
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
        /// <summary>
        /// Distinct stud marks are sorted alphanumerically and joined with no separator, so studs
        /// marked "B", "A" and "A" give "AB".
        /// </summary>
        private static string GetLocationMarkValue(List<CNCElement> endElements)
        {
            // Both callers pass non-empty lists, so at least one stud's mark is read.
            var mark = "";
            var TAGs_marksList = new List<string>();
            foreach (var studEnd in endElements)
            {
                // Studs are read through the same field name used for logs.
                var markVal = studEnd.InstanceElement.GetParameterValueString(ParameterName_LocationMark);
                // Duplicates are dropped so two tied studs carrying the same mark add it once.
                if (!TAGs_marksList.Any(x => x == markVal))
                    TAGs_marksList.Add(markVal);
            }

            // The alphanumeric sort puts "A2" before "A10", unlike plain string order.
            TAGs_marksList = TAGs_marksList.OrderBy(x => x, new AlphanumComparatorIvariantCultureInfo<string>()).ToList();
            // Tags are appended in sorted order, so marks "A10" and "A2" give "A2A10".
            foreach (var tag in TAGs_marksList)
            {
                mark += $"{tag}";
            }

            // The joined string is written as is to the start or end field by the caller.
            return mark;
        }
    }
}
