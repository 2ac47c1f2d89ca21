/*
 * Works out which template elements still need copying into a project after name clashes with
 * project elements are settled by the chosen CopyElementsBetweenProjectOptions. ApplyCopyOptions
 * splits both lists into families and remaining elements. It renames or deletes clashing project
 * items inside transactions and regenerates the project document. It then drops every template
 * item whose name still matches a project family symbol or remaining element. The order matters:
 * clashes are resolved and removed from the project lists before the name filter runs, so the
 * template items they clashed with pass through.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.FamilyUtils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using BelveTra.CollectionExtensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.TemplateProject.CopyStandarts {
    public class CopyOptionsAtFamilyLevel : ICopyOptions {
        private Document _projectDoc;
        /// <summary>
        /// Defaults to DoNotOverwriteExisting, but the constructor always replaces it with the
        /// caller's option.
        /// </summary>
        private CopyElementsBetweenProjectOptions _copyOption = CopyElementsBetweenProjectOptions.DoNotOverwriteExisting;

        public CopyOptionsAtFamilyLevel(CopyElementsBetweenProjectOptions copyOption, Document projectDoc) {
            _copyOption = copyOption;
            _projectDoc = projectDoc;
        }

        public List<Element> ApplyCopyOptions<T>(List<T> templateElements, List<T> projectElements) where T : Autodesk.Revit.DB.Element {
            List<Autodesk.Revit.DB.Element> result = new List<Element>();
            try {
                List<Element> templateExtractedElements;
                List<Family> templateFamilies = FamilyUtilities.ExtractFamilies(templateElements, out templateExtractedElements);
                List<Element> projectExtractedElements;
                List<Family> projectFamilies = FamilyUtilities.ExtractFamilies(projectElements, out projectExtractedElements);

                // Removing duplicate ids means a family reached through several of its elements is
                // renamed or deleted only once.
                templateFamilies = templateFamilies.DistinctByExt(x => x.Id).ToList();
                projectFamilies = projectFamilies.DistinctByExt(x => x.Id).ToList();

                ApplyCopyOption(projectFamilies, templateFamilies);
                ApplyCopyOption(projectExtractedElements, templateExtractedElements);
                // Regenerating here makes the renames and deletions visible before symbol ids are
                // read below.
                DocumentRefreshUtils.RegenerateDocument(_projectDoc);

                List<Element> projectElementsAll = new List<Element>();
                List<Element> templateElementsAll = new List<Element>();
                foreach (var item in projectFamilies) {
                    try {
                        // Each family has its own try, so one family that fails to resolve its
                        // symbols does not stop the others.
                        projectElementsAll.AddRange(item.GetFamilySymbolIds().ToList().Select(x => CollectorUtils.GetElement(_projectDoc, x)).Where(x => x != null).ToList());
                    }
                    catch { }
                }
                projectElementsAll.AddRange(projectExtractedElements);
                // Families themselves are offered for copying only when existing items may be
                // renamed or deleted; the caller's template elements are always offered.
                if (_copyOption != CopyElementsBetweenProjectOptions.DoNotOverwriteExisting) {
                    templateElementsAll.AddRange(templateFamilies);
                }
                templateElementsAll.AddRange(templateElements);

                // Example: with RenameExisting, project family "Beam" is renamed and removed from
                // projectFamilies, so its symbols are not collected and a template item named
                // "Beam" survives the filter. With DoNotOverwriteExisting nothing is removed, and
                // a template item whose name matches a collected project item is dropped.
                result = FilterOutExistingNamesInCurrentProject(templateElementsAll, projectElementsAll);
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Acts only for RenameExisting and DeleteExisting and leaves the lists untouched for other
        /// options. It changes the caller's projectElements list, and ApplyCopyOptions relies on
        /// that when it collects project names afterwards.
        /// </summary>
        private void ApplyCopyOption<T>(List<T> projectElements, List<T> templateElements) where T : Autodesk.Revit.DB.Element {
            if (_copyOption == CopyElementsBetweenProjectOptions.RenameExisting) {
                // Items clash by Name alone, whatever their element type.
                var sameNamesInProject = projectElements.Where(x => templateElements.Any(y => y.Name == x.Name)).ToList();
                if (sameNamesInProject.Any()) {
                    // remove the same elements from the list, because we don't need whem in the project
                    projectElements.RemoveAll(x => templateElements.Any(y => y.Name == x.Name));
                    using (Transaction t = new Transaction(_projectDoc)) {
                        t.Start("Rename");
                        foreach (var item in sameNamesInProject) {
                            // A failed rename skips only that element, and the transaction is
                            // still committed.
                            try {
                                // Example: "Stud" becomes "Stud renamed"; if that name is taken it
                                // becomes "Stud renamed1", then "Stud renamed11", and so on.
                                string newName = item.Name + " renamed";
                                while (projectElements.Any(x => x.Name == newName)) {
                                    newName += "1";
                                }
                                item.Name = newName;
                            }
                            catch { }
                        }
                        t.Commit();
                    }
                }
            }
            if (_copyOption == CopyElementsBetweenProjectOptions.DeleteExisting) {
                var sameNamesInProject = projectElements.Where(x => templateElements.Any(y => y.Name == x.Name)).ToList();
                if (sameNamesInProject.Any()) {
                    // remove the same elements from the list, because we don't need whem in the project
                    projectElements.RemoveAll(x => templateElements.Any(y => y.Name == x.Name));
                    using (Transaction t = new Transaction(_projectDoc)) {
                        t.Start("Delete");
                        // One try covers the whole loop, so a failed delete skips the rest, while
                        // the deletions before it are still committed.
                        try {
                            for (int i = 0; i < sameNamesInProject.Count; i++) {
                                DocumentUtils.DeleteElement(_projectDoc, sameNamesInProject[i]);
                            }
                        }
                        catch { }
                        t.Commit();
                    }
                }
            }
        }

        public static List<T> FilterOutExistingNamesInCurrentProject<T>(List<T> fromTemplate, List<T> toDocument) where T : Autodesk.Revit.DB.Element {
            try {
                return fromTemplate.FindAll(x => toDocument.Any(y => y.Name == x.Name) == false);
            }
            catch { }
            return fromTemplate;
        }
    }
}
