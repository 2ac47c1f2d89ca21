/*
 * Adapter that lets a configuration manager bind the selected opening configuration to the main
 * window. It stores the window, a types filter and an extend-ends flag once at construction, then
 * forwards each BindCurrentConfig call to MainWindow.BindCurrentConfig with those stored values.
 */
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs;
using BelveTra.Revit.FramingExtensions4D.Forms;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel
{
    public class BindOpeningConfigToViewHellper : IBindCondigurationToFramingWindow
    {
        readonly MainWindow _form;
        readonly TypesFilter _typesFilter = null;
        readonly bool _extendEndsEnabled;
        public BindOpeningConfigToViewHellper(MainWindow form, TypesFilter typesFilter, bool? extendEndsEnabled)
        {
            // An explicit value wins. Otherwise the flag falls back to GLOBAL_STATE.IsWoodTool(),
            // evaluated once here and not on each bind.
            if(extendEndsEnabled.HasValue)
                _extendEndsEnabled = extendEndsEnabled.Value;
            else
                _extendEndsEnabled = GLOBAL_STATE.IsWoodTool();

            _form = form;
            // The filter may be null, and it is passed on unchanged.
            _typesFilter = typesFilter;
        }

        public void BindCurrentConfig(IXmlConfigurationBase configBase, StructuralMaterialType materialType, ConfigurationType ct)
        {
            _form.BindCurrentConfig(configBase, materialType, GetTypesFilter(), _extendEndsEnabled, ct);
            
        }

        private TypesFilter GetTypesFilter()
        {
            return _typesFilter;

        }
    }
}
