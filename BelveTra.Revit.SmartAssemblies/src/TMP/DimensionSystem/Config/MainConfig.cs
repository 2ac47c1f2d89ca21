using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;

namespace BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem.Config
{
    /// <summary>The dimensioning configuration an assembly section view is dimensioned by.</summary>
    public class MainConfig
    {
        public MainConfig(SmartAssembliesSettingsVM settings)
        {
            Settings = settings;
        }

        public SmartAssembliesSettingsVM Settings { get; }
    }
}
