/*
 * Writes a MeasurementSettingsFromDimensionConfig onto a dimension, using the base class's
 * extended-data schema support with the schema built by
 * MeasurementSettingsFromDimensionConfigSchemaProvider.
 */
using BelveTra.Common.Persistance;
using BelveTra.Common.Persistance.ExtendedData;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PersistanceUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;

public class DimensionSettingsPersister :
    InfoFromExtendedDataSchemaProvider<MeasurementSettingsFromDimensionConfig>,
    IValueSetter<Dimension, MeasurementSettingsFromDimensionConfig>
{
    public DimensionSettingsPersister() :
        base(new MeasurementSettingsFromDimensionConfigSchemaProvider())
    {
    }

    public bool SetValue(Dimension element, MeasurementSettingsFromDimensionConfig info)
    {
        // The null-conditional skips saving when no schema provider is set; the method returns
        // true in either case.
        PersistanceSchemaProvider?.Provide().SaveInfo(element, info);
        return true;
    }
}
