namespace BelveTra.Revit.FramingExtensions4D.Frame.Layers
{
    /// <summary>
    /// Result of checking a host layer before it is framed.
    /// </summary>
    public enum PreFrameValidationError
    {
        Valid,
        NoLayerTypeInWallType,
        NoWallTypeInConfig,
        LayerHasNoConfigurationAssigned,
        LayerHasNoMaterialAssigned,
        ConfigurationNameFromParameterIsInvalid,
        ConfigurationNoLongerExists,
        LayerFramingIsDisabled,
        PartFramingIsDisabled
    }
}
