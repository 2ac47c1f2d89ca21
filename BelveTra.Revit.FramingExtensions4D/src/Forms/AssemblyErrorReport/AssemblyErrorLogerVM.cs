/*
 * Builds the summary figures for an assembly error report from the static log kept by
 * AssemblyErrorLoger. The constructor reads that log's list, SDC name and name list. It then sets
 * the project label and the created, warning and OK counts, and removes the created entries from
 * the shared list. The field defaults remain only when the log list is null.
 */
using System.Collections.Generic;
using System.Linq;
using Ac.Mui;

namespace BelveTra.Revit.FramingExtensions4D.Forms.AssemblyErrorReport {
    public class AssemblyErrorLogerVM {
        /// <summary>
        /// Holds the same list object as AssemblyErrorLoger.LogItems, so the RemoveAll below also
        /// empties those entries from the static log.
        /// </summary>
        public List<AssemblyErrorLogItem> LogItems = AssemblyErrorLoger.LogItems;
        private string projectName = "";

        public string ProjectName {
            get { return projectName; }
            set { projectName = value; }
        }

        private string sdcName = "-Various-";

        public string SDCName {
            get { return sdcName;}
            set { sdcName = value; }
        }

        private int createdUpdatedCount = 6;
        public int CreatedUpdatedCount {
            get { return createdUpdatedCount; }
            set { createdUpdatedCount = value; }
        }

        private int warningCount = 3;
        public int WarningCount {
            get { return warningCount; }
            set { warningCount = value; }
        }

        private int okCount = 1;
        public int OkCount {
            get { return okCount;}
            set { okCount = value; }
        }

        public AssemblyErrorLogerVM() {
            if(LogItems != null) {
                SDCName = AssemblyErrorLoger.SDCName;

                if(AssemblyErrorLoger.SDCNames.Count > 1) {
                    // Duplicates are dropped on the static list itself. One name repeated keeps
                    // the logged SDC name, and only two or more distinct names replace it with
                    // -Various-.
                    AssemblyErrorLoger.SDCNames = AssemblyErrorLoger.SDCNames.Distinct().ToList();

                    if(AssemblyErrorLoger.SDCNames.Count > 1) { SDCName = "-Various-"; }
                }

                // The first entry with a non-blank project name supplies the label, and later
                // entries are ignored.
                AssemblyErrorLogItem itemWithProjectName = LogItems.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.GetProjectName()));
                if (itemWithProjectName != null) { ProjectName = Localization.GetString("labelCurrentProject", "Current Project") + " - " +  itemWithProjectName.GetProjectName(); }

                // The count is taken before the removal below, which would otherwise leave it at
                // zero.
                CreatedUpdatedCount = LogItems.Count(x => x.TypeOfLogItem == ReportItemType.AssemblyCreated);

                LogItems.RemoveAll(x => x.TypeOfLogItem == ReportItemType.AssemblyCreated);

                // Several warnings for one assembly count once, because the entries are grouped by
                // assembly name.
                WarningCount = LogItems.Select(x => x.AssemblyName).Distinct().Count();

                // For example, 6 created entries and remaining entries that name 3 distinct
                // assemblies give 6 - 3 = 3.
                OkCount = CreatedUpdatedCount - WarningCount;
            }
        }
    }
}
