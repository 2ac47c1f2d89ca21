namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig
{
    /// <summary>
    /// The rebar settings of a Smart Assemblies dimensioning configuration: whether rebars are
    /// dimensioned by a smart dimensions configuration (else by 017's RebarDimensionManager,
    /// which reads the rest of these settings).
    /// </summary>
    public class AllowRebars : SmartAssembliesSmartDimensionSettings
    {
    }
}
