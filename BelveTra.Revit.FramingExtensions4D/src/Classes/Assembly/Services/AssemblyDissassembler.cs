/*
 * Disassembles assemblies and cleans up what belongs to them. For each assembly it collects the
 * gravity point elements among its members and clears assembly marker and mass parameters. It then
 * purges the host's free detail views, disassembles, and finally deletes the collected points. The
 * instance methods use the UI document for selection and for its document, while the static
 * overload works on a document it is given. The second constructor prepares a transaction with a
 * failure preprocessor for the disassembly.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.GravityPoint;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartAssemblies;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI.Selection;
using System.Windows.Forms;
namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services
{
    public class AssemblyDissassembler
    {
        private readonly UIDocument _uiDoc;

        public AssemblyDissassembler(UIDocument uiDoc)
        {
            _uiDoc = uiDoc;
        }
        
        /// <summary>
        /// Commits the caller's transaction if it is running, attaches the disassemble failure
        /// preprocessor and starts the transaction again, so the work that follows runs inside it
        /// with the preprocessor active. Errors here are swallowed, and the transaction stays
        /// unstarted if one occurs before Start.
        /// </summary>
        public AssemblyDissassembler(UIDocument uiDoc, Transaction transaction)
        {
            _uiDoc = uiDoc;

            try
            {
                if (TransactionUtilities.GetStatus(transaction) == TransactionStatus.Started)
                {
                    transaction.Commit();
                }

                SetAssemblyDisassembleTransactionPreprocessor(ref transaction);

                transaction.Start();
            }
            catch { }
        }

        /// <summary>
        /// The transaction is passed by ref so the preprocessor is set on the caller's transaction;
        /// the preprocessor is also returned.
        /// </summary>
        public static IFailuresPreprocessor SetAssemblyDisassembleTransactionPreprocessor(ref Transaction tr)
        {
            IFailuresPreprocessor failPre = new BelveTra.ElementExtentions.AssemblyDisassembleFailuresPreprocessor();
            FailureHandlingUtilities.SetFailureHandling(ref tr, failPre);
            return failPre;
        }

        public Result PrompToDisassembleAnyAssembly()
        {
            try
            {
                // Only elements of the assemblies category pass the filter, so the cast to
                // AssemblyInstance holds.
                var selectedAssemblies = _uiDoc.GetSelectedElementsOrPrompt(new BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter(new BuiltInCategory[] { BuiltInCategory.OST_Assemblies }, false), Ac.Mui.Localization.GetString("messageSelectAssemblyToDisassemble")).Cast<AssemblyInstance>().ToList();
                _uiDoc.ClearSelection();

                if (selectedAssemblies.Any())
                {
                    // The result is Cancelled when nothing was selected or when any step,
                    // including the disassembly itself, throws.
                    return DisassembleAssemblies(selectedAssemblies);
                }
            }
            catch { }

            return Result.Cancelled;
        }

        /// <summary>
        /// Returns Succeeded once the list is non-empty, whatever happens in the swallowed steps,
        /// and Cancelled for null or empty input. Exceptions from purging, Disassemble or point
        /// deletion are not caught here.
        /// </summary>
        public Result DisassembleAssemblies(List<AssemblyInstance> assemblies)
        {
            if (assemblies != null && assemblies.Count > 0)
            {
                foreach (var assembly in assemblies)
                {
                    //setup to be deleted points
                    var pointsgravList = new List<Element>();
                    // Members and their gravity points are read before Disassemble, while the
                    // assembly still exists, and deleted only afterwards.
                    var elementsInside = assembly.GetAllAssemblyElements();

                    try
                    {
                        var elementsOfList = elementsInside;
                        pointsgravList = GravityPointManager.FindGravityPoints(elementsOfList);
                    }
                    catch { }

                    try
                    {
                        // First throws on an assembly with no members, and the catch then skips
                        // the whole parameter reset.
                        var firstElement = elementsInside.First();

                        // Marker parameters are cleared only on the first member, while the mass
                        // values are zeroed on every member.
                        firstElement.SetParameterValue(GLOBAL_SETTINGS.ASSEMBLY_CREATED, "");
                        firstElement.SetParameterValue(GLOBAL_SETTINGS.SDC, "");
                        firstElement.SetParameterValue("Assembly Mass", 0);
                        firstElement.SetParameterValue("Framing Member Mass", 0);

                        elementsInside.ForEach(x => x.SetParameterValue("Assembly Mass", 0));
                        elementsInside.ForEach(x => x.SetParameterValue("Element Mass", 0));
                        elementsInside.ForEach(x => x.SetParameterValue("Framing Member Mass", 0));
                    }
                    catch { }

                    //delete the free rendering assembly views
                    var currentDoc = _uiDoc.Document;

                    var assViewer = new DetailViewMakeshiftAssemblyPurger(currentDoc);
                    // Purging runs before Disassemble, while the assembly that is passed in still
                    // exists.
                    assViewer.PurgeFreeViewsOfHostAndOtherViewsWithoutHost(assembly);

                    //disassemble

                    assembly.Disassemble();

                    //then delete the points.
                    ElementUtils.DocumentUtils.DeleteElements(pointsgravList, currentDoc);
                }

                return Result.Succeeded;
            }

            return Result.Cancelled;
        }

        /// <summary>
        /// Repeats the steps of the instance method on the given document instead of the UI
        /// document's, so it can run without a UIDocument.
        /// </summary>
        public static Result DisassembleAssemblies(List<AssemblyInstance> assemblies, Document doc)
        {
            if (assemblies != null && assemblies.Count > 0)
            {
                foreach (var assembly in assemblies)
                {
                    //setup to be deleted points
                    var pointsgravList = new List<Element>();
                    var elementsInside = assembly.GetAllAssemblyElements();

                    try
                    {
                        var elementsOfList = elementsInside;
                        pointsgravList = GravityPointManager.FindGravityPoints(elementsOfList);
                    }
                    catch { }

                    try
                    {
                        var firstElement = elementsInside.First();

                        firstElement.SetParameterValue(GLOBAL_SETTINGS.ASSEMBLY_CREATED, "");
                        firstElement.SetParameterValue(GLOBAL_SETTINGS.SDC, "");
                        firstElement.SetParameterValue("Assembly Mass", 0);
                        firstElement.SetParameterValue("Framing Member Mass", 0);

                        elementsInside.ForEach(x => x.SetParameterValue("Assembly Mass", 0));
                        elementsInside.ForEach(x => x.SetParameterValue("Element Mass", 0));
                        elementsInside.ForEach(x => x.SetParameterValue("Framing Member Mass", 0));
                    }
                    catch { }

                    //delete the free rendering assembly views

                    var assViewer = new DetailViewMakeshiftAssemblyPurger(doc);
                    assViewer.PurgeFreeViewsOfHostAndOtherViewsWithoutHost(assembly);

                    //disassemble

                    assembly.Disassemble();

                    //then delete the points.
                    ElementUtils.DocumentUtils.DeleteElements(pointsgravList, doc);
                }

                return Result.Succeeded;
            }

            return Result.Cancelled;
        }
    }
}
