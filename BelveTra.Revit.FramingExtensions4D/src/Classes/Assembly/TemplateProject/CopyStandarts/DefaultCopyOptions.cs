/*
 * Applies a project-copy option to a template-to-project element transfer and returns the template
 * elements that still need copying. RenameExisting renames project elements whose names clash with
 * template names, and DeleteExisting deletes them. Each option runs in its own transaction on the
 * project document. The final list comes from FilterOutExistingNamesInCurrentProject, which
 * compares the template elements against projectElements as the option left it.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.TemplateProject.CopyStandarts
{
    public class DefaultCopyOptions : ICopyOptions
    {
        private Document _projectDoc;
        /// <summary>
        /// The constructor always replaces this initial value.
        /// </summary>
        private CopyElementsBetweenProjectOptions _copyOption = CopyElementsBetweenProjectOptions.DoNotOverwriteExisting;
        public DefaultCopyOptions(CopyElementsBetweenProjectOptions copyOption, Document projectDoc)
        {
            _copyOption = copyOption;
            _projectDoc = projectDoc;
        }
        /// <summary>
        /// Starts its own transactions, so no other transaction may be open on the project
        /// document. Any exception outside the inner catches returns an empty list.
        /// </summary>
        public List<Element> ApplyCopyOptions<T>(List<T> templateElements, List<T> projectElements) where T : Element
        {
            var result = new List<Element>();
            try
            {
                if (_copyOption == CopyElementsBetweenProjectOptions.RenameExisting)
                {
                    // This is a lazy query, evaluated while the renaming loop runs, and the match
                    // compares names only.
                    var existingInProject = projectElements
                        .Where(x => templateElements.Any(y => y.Name == x.Name));

                    if (existingInProject.Any())
                    {
                        using (Transaction tr = new Transaction(_projectDoc))
                        {
                            tr.Start("Rename");

                            foreach (var item in existingInProject)
                            {
                                try
                                {
                                    // Example: "Stud" becomes "Stud renamed"; if that name exists
                                    // it becomes "Stud renamed1", then "Stud renamed11". Names are
                                    // checked against projectElements, which includes items
                                    // already renamed.
                                    string newName = item.Name + " renamed";

                                    while (projectElements.Any(x => x.Name == newName))
                                    {
                                        newName = newName + "1";
                                    }

                                    // A rename that throws is skipped and leaves the original name
                                    // in place.
                                    item.Name = newName;
                                }
                                catch { }
                            }

                            tr.Commit();
                        }
                    }
                }

                if (_copyOption == CopyElementsBetweenProjectOptions.DeleteExisting)
                {
                    var existingInProject = projectElements
                        .Where(x => templateElements.Any(y => y.Name == x.Name))
                        .ToList();

                    if (existingInProject.Any())
                    {
                        // Dropped from the list first so the filter below no longer sees these
                        // names as taken; any that cannot be deleted are added back.
                        projectElements.RemoveAll(x => templateElements.Any(y => y.Name == x.Name));

                        using (Transaction tr = new Transaction(_projectDoc))
                        {
                            tr.Start("Delete");

                            try
                            {
                                for (int i = 0; i < existingInProject.Count; i++)
                                {
                                    // DeleteElement gives null when the element cannot be deleted.
                                    if (DocumentUtils.DeleteElement(_projectDoc, existingInProject[i]) == null)
                                    {
                                        projectElements.Add(existingInProject[i]);
                                    }
                                }
                            }
                            catch { }

                            tr.Commit();
                        }
                    }
                }

                // projectElements here reflects the renames and removals above.
                result = CopyOptionsAtFamilyLevel
                       .FilterOutExistingNamesInCurrentProject(templateElements, projectElements).Cast<Element>().ToList();
            }
            catch { }

            return result;
        }

    }
}
