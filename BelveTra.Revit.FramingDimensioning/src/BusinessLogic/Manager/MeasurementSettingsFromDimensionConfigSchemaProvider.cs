/*
 * Supplies the extensible storage schema under which dimension settings are saved on dimensions.
 * Each call builds a new schema object with the same fixed GUID and names, so every reader and
 * writer gets one schema identity.
 */
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PersistanceUtils;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Common.Persistance.ExtendedData;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;

public class MeasurementSettingsFromDimensionConfigSchemaProvider : IProvider<GeneralElementSchema<MeasurementSettingsFromDimensionConfig>>
{
    public GeneralElementSchema<MeasurementSettingsFromDimensionConfig> Provide()
    {
        return new GeneralElementSchema<MeasurementSettingsFromDimensionConfig>(
            new Guid("39532933-3CFF-4AC5-B013-1A44C2F42D2D"),
            "Tools4Revit_SmartDimensions_DimensionInfo_Schema",
            "Entity for persisting subset of dimension settings",
            "DimensionSettings"
            );
    }
}
