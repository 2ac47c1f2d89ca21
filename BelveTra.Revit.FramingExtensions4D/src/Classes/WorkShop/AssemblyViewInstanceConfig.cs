/*
 * Bundles the settings used to configure views for one assembly: a workshop manager configuration,
 * dimensioning settings view models, measure configurations and the Revit assembly instance they
 * apply to. The parameterless constructor and public setters let XmlSerializer rebuild the object.
 * Element is excluded from XML, so it stays null after deserialization until a caller assigns it.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;
using System.Collections.Generic;

using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    public class AssemblyViewInstanceConfig
    {
        public AssemblyViewInstanceConfig()
        {
        }
        /// <summary>
        /// Builds a configuration that is not yet tied to an assembly by chaining to the full
        /// constructor with a null element.
        /// </summary>
        public AssemblyViewInstanceConfig(DefaultWorkShopmanager configuration,
            List<SmartAssembliesSettingsVM> dimensionConfigurations,
            List<MeasureConfiguration> smartDimensionsConfigurations) : this(configuration, dimensionConfigurations, null, smartDimensionsConfigurations)
        {
        }
        public AssemblyViewInstanceConfig(DefaultWorkShopmanager configuration, List<SmartAssembliesSettingsVM> dimensionConfigurations, Autodesk.Revit.DB.AssemblyInstance element, List<MeasureConfiguration> smartDimensionsConfigurations)
        {
            Configuration = configuration;
            DimensionConfigurations = dimensionConfigurations;
            Element = element;
            SmartDimensionsConfigurations = smartDimensionsConfigurations;
        }
        public DefaultWorkShopmanager Configuration { get; set; }
        public List<SmartAssembliesSettingsVM> DimensionConfigurations { get; set; }
        public List<MeasureConfiguration> SmartDimensionsConfigurations { get; set; }
        /// <summary>
        /// Neither constructor sets this flag, so it starts false unless a caller or the serializer
        /// sets it.
        /// </summary>
        public bool IsInstanceConfiguration { get; set; }
        [XmlIgnore]
        public Autodesk.Revit.DB.AssemblyInstance Element { get; set; }
    }
}
