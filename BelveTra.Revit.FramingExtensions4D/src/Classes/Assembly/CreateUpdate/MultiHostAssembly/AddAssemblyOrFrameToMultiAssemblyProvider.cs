/*
 * Asks the user to pick assemblies or studs in the model and turns each pick into a
 * MultiHostAssemblyInstanceInfo. The prompt accepts anything either filter allows, and each picked
 * element is then tested again with the assembly filter alone to decide how it is wrapped, so an
 * element passing both filters counts as an assembly.
 */
using System.Collections.Generic;
using Ac.Mui;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.FrameHost;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.Assembly;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly
{
    public class AddAssemblyOrFrameToMultiAssemblyProvider : IProvider<List<MultiHostAssemblyInstanceInfo>>
    {
        private readonly UIDocument _uiDoc;

        public AddAssemblyOrFrameToMultiAssemblyProvider(UIDocument uiDoc)
        {
            _uiDoc = uiDoc;
        }

        public List<MultiHostAssemblyInstanceInfo> Provide()
        {
            var res = new List<MultiHostAssemblyInstanceInfo>();

            SelectionUtils.ClearSelection(_uiDoc);

            ISelectionFilter assembliesFilter = new FramingAssemblySelectionFilter(false);
            ISelectionFilter framesFilter = new FrameHostStudSelectionFilter(null);
            var selectionFilter = new LogicalOrSelectionFilter(new[] { assembliesFilter, framesFilter });

            var preselectedElements = SelectionUtils.PromptUserToSelectInModelMulti(
                    _uiDoc, ObjectType.Element, selectionFilter, Localization.GetString("globalMessageSelectFramesToAddToAssembly"));

            foreach (var element in preselectedElements)
            {
                if (assembliesFilter.AllowElement(element))
                {
                    // Assemblies keep their instance and get their hosts looked up by the Frame
                    // assembly type.
                    res.Add(MultiHostAssemblyInstanceInfo.GetFromAssembly(element as AssemblyInstance, FrameAssemblyType.Frame));
                }
                else
                {
                    // Anything else passed the stud filter: it gets a null assembly and a single
                    // host-and-frames entry built from the stud.
                    res.Add(new MultiHostAssemblyInstanceInfo(null, new List<WallAndFrames> { ExtractFrameRelatedDataFromElement.GetAllFramesAndHostFromStud(element, null) } ));
                }   
            }

            // Holds one entry per picked element, in the order the prompt returned them.
            return res;
        }

    }
}
