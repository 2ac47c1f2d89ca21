/*
 * Builds an AssemblyViewInstanceConfig for a workshop configuration, either from a given manager
 * and list of dimensioning settings or from an assembly whose stored configuration name selects
 * the manager. The assembly path takes its settings from SmartAssembliesCache without a document.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    public class AssemblyViewInstanceConfigFactory
    {

        public AssemblyViewInstanceConfigFactory()
        {
        }

        public AssemblyViewInstanceConfig Create(BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx.DefaultWorkShopmanager workshopConf, List<SmartAssembliesSettingsVM> allSaDimensioningConfigs)
        {
            // This list is passed on empty, because Create adds no measure configurations.
            List<MeasureConfiguration> measureConfsts = new List<MeasureConfiguration>();
            // Narrows all dimensioning settings to the distinct set returned by the workshop's
            // view configuration.
            var saDimensioningConfigsForAllViews = workshopConf.AssemblyViewsConfig.GetDistinctDimensionConfigs(allSaDimensioningConfigs);
            var instConfig = new AssemblyViewInstanceConfig(workshopConf, saDimensioningConfigsForAllViews, measureConfsts);

            return instConfig;
        }


        public AssemblyViewInstanceConfig CreateInstanceConfiguration(AssemblyInstance assembly)
        {
            var data = AssemblyInfo.Get(assembly);
            var confName = data.ConfigurationName;
            var workshopConf = BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.WorkShopmanagerBase.Get(confName);

            // An unknown configuration name yields null instead of an exception, so callers must
            // check for it.
            if (workshopConf == null)
            {
                return null;
            }

            return this.Create(workshopConf, SmartAssembliesCache.GetAllDimensioningConfigsFull());
        }
    }
}
