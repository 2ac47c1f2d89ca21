/*
 * Runs the multi-host assembly command: the user first picks a main framing assembly through its
 * host, then picks assemblies or studs to add, and MultiHostAssemblyCreator merges them. Selection
 * is cleared before each pick.
 */
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingDimensioning.Common.Providers;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AssemblyInfoByMultihost = BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance.MultiHostAssemblyInstanceInfo;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly
{
    public class MultiHostAssemblyCreatorService
    {
        private readonly UIDocument _uiDoc;

        private readonly FuncProvider<AssemblyInfoByMultihost> _mainAssembyProvider;
        private readonly AddAssemblyOrFrameToMultiAssemblyProvider _secondayAssemblyOrFramesProvider;

        public MultiHostAssemblyCreatorService(UIDocument uiDoc)
        {
            _uiDoc = uiDoc;
            // Wrapped in a lambda so the pick happens when Create calls Provide, not at
            // construction; only the first assembly found from the chosen hosts is used.
            _mainAssembyProvider = new FuncProvider<AssemblyInfoByMultihost>(() =>
            {
                SelectionUtils.ClearSelection(uiDoc);

                var assembliesFromHost = FramedHostObjectSelectionManager.GetAssembliesFromHosts(uiDoc.Document, uiDoc, FrameAssemblyType.Frame, null, null);
                return assembliesFromHost.FirstOrDefault();
            });
            _secondayAssemblyOrFramesProvider = new AddAssemblyOrFrameToMultiAssemblyProvider(_uiDoc);
        }

        /// <summary>
        /// Returns Succeeded only when a main assembly was picked, at least one secondary was
        /// picked and the creator added elements; every other path gives Failed, and the secondary
        /// prompt never runs without a main assembly.
        /// </summary>
        public Result Create()
        {
            var mainAssembly = _mainAssembyProvider.Provide();
            if (mainAssembly != null)
            {
                var secodnaryAssemblies = _secondayAssemblyOrFramesProvider.Provide();
                if (secodnaryAssemblies.Any())
                {
                    var succes = new MultiHostAssemblyCreator(_uiDoc.Document).Create(mainAssembly, secodnaryAssemblies);

                    if (succes)
                    {
                        return Result.Succeeded;
                    }
                    
                    return Result.Failed;
                }
            }

            return Result.Failed;
        }

    }
}
