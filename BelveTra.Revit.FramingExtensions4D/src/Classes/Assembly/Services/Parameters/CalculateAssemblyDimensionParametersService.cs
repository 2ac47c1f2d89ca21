/*
 * Runs the assembly dimension calculation on the assemblies that belong to the current tool.
 * Assemblies come from the selection or a prompt; if none of them match, every suitable assembly
 * in the document is used. They are sorted by level and Id, and a UI prompt supplies the member
 * predicate, the area calculator and a flag that decides whether the run goes ahead. Each assembly
 * is then passed to the shared calculator under a cancellable progress bar. A swallowed exception,
 * an empty set or a false flag all end as Cancelled.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Ac.ProgressBar;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Area;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Services.Parameters
{
    public class CalculateAssemblyDimensionParametersService
    {
        private readonly UIDocument _uiDoc;

        /// <summary>
        /// One calculator is reused for every assembly; it has no fields, so nothing carries over
        /// between calls.
        /// </summary>
        private AssemblyDimensionParametersCalculator _calculator = new AssemblyDimensionParametersCalculator();

        /// <summary>
        /// Read once when the service is created; IsCurrentToolAssembly compares against this value
        /// for the whole life of the instance.
        /// </summary>
        private readonly string _frameHostString = GLOBAL_STATE.GetToolFrameHostString();

        public CalculateAssemblyDimensionParametersService(UIDocument uiDoc)
        {
            _uiDoc = uiDoc;
        }

        public Result PromptToCalculateAssemblyDimensionParameters(string title)
        {
            try
            {
                var selectedAssemblies =
                    FramedHostObjectSelectionManager.GetSelectedAssembliesOrPrompt(_uiDoc).Where(IsCurrentToolAssembly)
                        .ToList();

                // Falls back to the whole document: every assembly that the framing filter allows
                // and the tool check accepts.
                if (!selectedAssemblies.Any())
                {
                    Autodesk.Revit.UI.Selection.ISelectionFilter assemblyFilter =
                        new FramingAssemblySelectionFilter(false);
                    selectedAssemblies = _uiDoc.Document.GetElementsOfCategory(BuiltInCategory.OST_Assemblies)
                        .Where(x => assemblyFilter.AllowElement(x))
                        .Where(IsCurrentToolAssembly)
                        .Cast<Autodesk.Revit.DB.AssemblyInstance>()
                        .ToList();
                }

                // Sorting fixes the processing order and so the counter shown in the progress bar.
                selectedAssemblies = selectedAssemblies.SortByLevelAndId();

                _uiDoc.ClearSelection();

                if (selectedAssemblies.Any())
                {
                    // Both initial values are overwritten, because the factory must assign its out
                    // arguments.
                    Predicate<Element> validToDimensionPredicate = x => true;
                    bool buildCutOpenings = false;
                    var assemblyAreaCalculator =
                        AssemblyAreaCalculatorFactory.CreateWitUiPrompt(title, _uiDoc.Document, out validToDimensionPredicate,
                            out buildCutOpenings);

                    // The loop runs only when the flag is true; otherwise the method writes
                    // nothing and returns Cancelled.
                    if (buildCutOpenings)
                    {
                        Progress.Show(BelveTra.Revit.FramingExtensions4D.Classes.Utils.FramingLocalizationUtils.GetString("messageCalculatingAssemblyDimensions"), true);
                        Progress.ShowCancelButton();

                        int counter = 0;
                        foreach (AssemblyInstance assemblyInstance in selectedAssemblies)
                        {
                            // Pre-increment makes the count start at 1: the first of five
                            // assemblies passes 1 and 5 as format arguments.
                            Progress.SetStatus(string.Format(BelveTra.Revit.FramingExtensions4D.Classes.Utils.FramingLocalizationUtils.GetString(
                                    "globalCaptionOneOfElements"),
                                ++counter, selectedAssemblies.Count));

                            _calculator.CalculateAssemblyDimensionParameters(assemblyInstance, assemblyAreaCalculator,
                                validToDimensionPredicate);


                            // Checked after each assembly, so stopping keeps the parameters
                            // already written for earlier assemblies.
                            if (Progress.WasTerminatedByUser)
                                return Result.Cancelled;
                        }

                        return Result.Succeeded;
                    }
                }
            }
            catch
            {
                
            }
            finally
            {
                // Runs on every exit, including the returns inside the loop, so the progress bar
                // is hidden on every path.
                if (Progress.IsShown)
                    Progress.Hide();
            }

            // Reached after a swallowed exception, an empty assembly set or a false flag from the
            // prompt.
            return Result.Cancelled;
        }

        /// <summary>
        /// Matches when either the instance parameter or the type parameter named "Framing" equals
        /// the tool string.
        /// </summary>
        public bool IsCurrentToolAssembly(Element element)
        {
            return element.GetParameterValueString("Framing") == _frameHostString ||
                   element.GetTypeParameterValueString("Framing") == _frameHostString;
        }
    }
}
