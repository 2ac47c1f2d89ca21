namespace BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem
{
    /// <summary>
    /// What a dimension of an assembly section view measures; each kind has its own equality
    /// split settings.
    /// </summary>
    public enum DimensioningType
    {
        MainElement,
        HostedMassesConrete,
        HostedDetailsSteel,
        Rebar,
        SmartDimensions
    }
}
