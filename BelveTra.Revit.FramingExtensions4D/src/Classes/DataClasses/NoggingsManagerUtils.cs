/*
 * Keeps a frame's nogging managers in step with its DefaultFrameInfo and finds which manager and
 * which array placed a given beam. The horizontal, vertical and cut-opening lists are each matched
 * to their configured rows by index. Missing managers are created, and surplus managers are
 * dropped from the end after their beams are deleted from the document. That deletion changes the
 * Revit model, so callers that pass a document need an open transaction. The free vertical nogging
 * has a single manager that takes only the first configured row. The remaining helpers look up
 * managers by beam and collect straight nogging lines for the other framing services.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// Creates the nogging managers of a frame from its configuration and finds them by beam.
    /// </summary>
    public static class NoggingsManagerUtils
    {
        /// <summary>
        /// One manager per configured blocking row. Existing managers keep their noggings (so the
        /// updater can reuse or delete their beams); their settings are replaced when reset is set
        /// or when they have none.
        /// </summary>
        public static void InitAllNoggingsManagers(FramingHost frameHost, TotalFrame frame, DefaultFrameInfo defaultFrameInfo, Document doc, bool reset)
        {
            // Without a frame or frame info, nothing is changed.
            if (frame == null || defaultFrameInfo == null) return;
            // A missing configuration is replaced by a default built from the frame info. It is
            // not stored back, so the next call builds a new default again.
            Init(frame.NoggingManagers, (defaultFrameInfo.NoggingsConfiguration ?? new NoggingsConfiguration(defaultFrameInfo)).Noggings, StudType.NoggingStud, reset, doc);
            Init(frame.VerticalNoggingManagers, (defaultFrameInfo.VerticalNoggingsConfiguration ?? new NoggingsConfiguration(defaultFrameInfo, true)).Noggings, StudType.VerticalNoggingStud, reset, doc);
            // The cut-opening rows always come from a newly built configuration; no stored
            // configuration is read for them.
            Init(frame.CutOpeningNoggingManagers, new NoggingsConfiguration(defaultFrameInfo, false, true).Noggings, StudType.CutOpeningStud, reset, doc);

            // Only the first row is used. If Noggings is null or empty, free is null and the
            // existing manager is left untouched.
            var free = (defaultFrameInfo.VerticalFreeNoggingsConfiguration ?? new NoggingsConfiguration(defaultFrameInfo, false, false, true)).Noggings?.FirstOrDefault();
            if (free != null && (reset || frame.VerticalFreeNoggingManager?.Settings == null))
            {
                if (frame.VerticalFreeNoggingManager == null) frame.VerticalFreeNoggingManager = new NoggingsManager();
                frame.VerticalFreeNoggingManager.Settings = free;
            }
            // The stud type is set even when the settings were not replaced, so loaded managers
            // also carry VerticalFreeNoggingStud.
            if (frame.VerticalFreeNoggingManager?.Settings?.Settings != null)
            {
                frame.VerticalFreeNoggingManager.Settings.Settings.StudsType = StudType.VerticalFreeNoggingStud;
            }
        }

        private static void Init(NoggingManagers managers, List<NoggingSettings> rows, StudType studType, bool reset, Document doc)
        {
            rows = rows ?? new List<NoggingSettings>();
            // Rows and managers pair by index. For example, with 3 rows and 2 managers and reset
            // false, managers 0 and 1 keep their settings unless these are null, and a new manager
            // is added for row 2. With 5 managers, managers 4 and 3 are removed.
            for (int i = 0; i < rows.Count; i++)
            {
                if (i >= managers.Managers.Count)
                {
                    managers.Managers.Add(new NoggingsManager(rows[i]));
                }
                else if (reset || managers.Managers[i]?.Settings == null)
                {
                    if (managers.Managers[i] == null) managers.Managers[i] = new NoggingsManager();
                    managers.Managers[i].Settings = rows[i];
                }
                // The stud type is set on every pass, whether or not reset is set, so each
                // manager's settings carry the kind of the list it belongs to.
                if (managers.Managers[i].Settings?.Settings != null)
                {
                    managers.Managers[i].Settings.Settings.StudsType = studType;
                }
            }
            RemoveExtra(managers, rows.Count, doc);
        }

        private static void RemoveExtra(NoggingManagers managers, int count, Document doc)
        {
            // Removal goes from the end, so the remaining managers keep the indexes that match
            // their rows.
            while (managers.Managers.Count > count)
            {
                var last = managers.Managers[managers.Managers.Count - 1];
                // With no document, surplus managers are dropped without deleting their beams.
                if (doc != null && last != null)
                {
                    // Null and no-longer-valid beams are skipped, and Delete is called only when
                    // ids remain.
                    var ids = last.GetAllBeams(doc).Where(x => x != null && x.IsValidObject).Select(x => x.Id).ToList();
                    if (ids.Count > 0) doc.Delete(ids);
                }
                managers.Managers.RemoveAt(managers.Managers.Count - 1);
            }
        }

        /// <summary>
        /// Makes the number of standard managers equal to the number of configured rows.
        /// </summary>
        public static void SyncCount(Document doc, TotalFrame frame)
        {
            // Only the standard horizontal list is synced. Existing managers keep their settings;
            // managers are only added for missing rows or trimmed when there are too many.
            var dfi = frame?.GetDefaultFrameInfo();
            if (dfi == null) return;
            var rows = (dfi.NoggingsConfiguration ?? new NoggingsConfiguration(dfi)).Noggings ?? new List<NoggingSettings>();
            for (int i = frame.NoggingManagers.Managers.Count; i < rows.Count; i++)
            {
                frame.NoggingManagers.Managers.Add(new NoggingsManager(rows[i]));
            }
            RemoveExtra(frame.NoggingManagers, rows.Count, doc);
        }

        /// <summary>
        /// Migrates the settings of loaded managers stored before the join blocks.
        /// </summary>
        public static void RefreshNoggingsManagers(TotalFrame frame, FramingHost frameHost)
        {
            // Only managers that have old-style NoggingSettings and no Settings are converted;
            // settings that already exist are never overwritten.
            foreach (var nm in frame.GetNoggingManagers(true, true, true, false).Where(x => x != null))
            {
                if (nm.Settings == null && nm.NoggingSettings != null)
                {
                    nm.Settings = new NoggingSettings(nm.NoggingSettings, frame);
                }
            }
        }

        public static bool HasNoggings(NoggingsManager nm)
        {
            // False for a null manager, a null list or an empty list.
            return nm?.Noggings != null && nm.Noggings.Count > 0;
        }

        public static bool HasNoggings2(NoggingsManager nm)
        {
            return nm?.Noggings2 != null && nm.Noggings2.Count > 0;
        }

        /// <summary>
        /// The manager (of any kind) that holds the beam.
        /// </summary>
        public static NoggingsManager GetNoggingManagerByBeam(this TotalFrame frame, FamilyInstance beam)
        {
            // When several managers could match, the first one in GetNoggingManagers order is
            // returned.
            if (frame == null || beam == null) return null;
            return frame.GetNoggingManagers(true, true, true, false)
                .FirstOrDefault(nm => nm != null && frame.SearchInNoggingManager(nm, beam.UniqueId) != null);
        }

        /// <summary>
        /// The array settings the beam was placed by: the second array for the second list.
        /// </summary>
        public static ArrayNoggings GetArraySettingsByBeam(NoggingsManager nm, FamilyInstance beam)
        {
            var info = nm?.Settings?.Settings;
            if (info == null || beam == null) return null;
            // If any second-list segment holds the beam, Array2 is returned. Any other beam gets
            // Array1, including a beam found in neither list.
            if (nm.Noggings2 != null && nm.Noggings2.Any(x => x.ProfileCurve?.FramingBeamsMngr?.IsBeamPresent(beam.UniqueId) == true))
            {
                return info.Array2;
            }
            return info.Array1;
        }

        public static void GetHozizontalLinesFromNoggingManager(NoggingsManager nm, Document doc, ref List<LineBeamAndSegmentUID> horizontal)
        {
            if (nm == null) return;
            // If the manager has no settings, its lines are tagged NoggingStud.
            var studType = nm.Settings?.Settings?.StudsType ?? StudType.NoggingStud;
            foreach (var segment in nm.GetAllSegments())
            {
                foreach (var beam in segment.GetAllBeams(doc))
                {
                    // Only beams with a straight location line are added; others are skipped. The
                    // list is appended to and never cleared, so it must not be null.
                    if (beam.GetLocationCurveCurve() is Line line)
                    {
                        horizontal.Add(new LineBeamAndSegmentUID(line, segment.UID, beam, studType));
                    }
                }
            }
        }
    }
}
