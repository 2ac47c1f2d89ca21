using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.MEP.SystemElementsWalker;
using BelveTra.Revit.Extentions.Utilities;

namespace BelveTra.Revit.Extentions.MEP.CompleteSystemElementsWalker
{
    /// <summary>
    /// Data of a walked system beyond the tree itself. Here: the shared parameter that the design
    /// point marking writes on the pipe fittings (SetDesignPoints), created before it writes.
    /// </summary>
    public class AdditionalDataManager
    {
        /// <summary>The sprinkler count above which a fitting is a design point (the older walker's value).</summary>
        public static int FireRatingMaxValue => SystemElementsWalker.SystemElementsWalkerManager.FireRatingMaxValue;

        private readonly SystemTreeElement _root;
        private readonly UIApplication _uiApp;

        public AdditionalDataManager(SystemTreeElement root, UIApplication uiApp)
        {
            _root = root;
            _uiApp = uiApp;
        }

        /// <summary>
        /// Binds the Yes/No design point parameter to the pipe fittings of the document, unless it
        /// is bound already (the walk's other parameters are named in no file); silent keeps a
        /// parameter bound with another type from being reported.
        /// </summary>
        public void CreateSharedParameters(bool onlyDesignPoint, bool silent)
        {
            Document doc = _uiApp.ActiveUIDocument.Document;
            CategorySet categories = new CategorySet();
            categories.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_PipeFitting));
            var definitions = new Dictionary<string, SharedParameters.Definition>
            {
                { SystemGlobalParameters.DesignPoint_ParameterName, new SharedParameters.Definition(SystemGlobalParameters.DesignPoint_ParameterName, SpecTypeId.Boolean.YesNo, categories, true) }
            };
            SharedParameters.CreateSharedParametersNew(doc, SharedParameters.tools4RevitSharedFile, null, definitions, false, !silent, false, true);
        }
    }
}
