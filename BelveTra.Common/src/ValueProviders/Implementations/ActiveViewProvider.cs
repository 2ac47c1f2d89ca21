using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.ValueProviders.Implementations
{
    /// <summary>
    /// Provides the view active in the document when asked.
    /// </summary>
    public class ActiveViewProvider : IProvider<View>
    {
        private readonly UIDocument _uiDoc;

        public ActiveViewProvider(UIDocument uiDoc)
        {
            _uiDoc = uiDoc;
        }

        public View Provide() => _uiDoc.ActiveView;
    }
}
