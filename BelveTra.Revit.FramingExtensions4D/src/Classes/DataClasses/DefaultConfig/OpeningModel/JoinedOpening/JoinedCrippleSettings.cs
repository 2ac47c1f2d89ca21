/*
 * Top-cripple settings extended with a start offset and a virtual-header placement flag. They can
 * be seeded from an existing TopCrippleSettings.
 */
using BelveTra.ElementUtils.ReflectionUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.JoinedOpening
{
    public class JoinedCrippleSettings : DataClasses.Opening.OpeningModel.Configurations.TopCrippleSettings
    {
        public double StartOffset { get; set; }

        public bool TopCripplesPlacingByVirtualHeader { get; set; } = false;

        public JoinedCrippleSettings()
        {

        }
        public JoinedCrippleSettings(DataClasses.Opening.OpeningModel.Configurations.TopCrippleSettings settings)
        {
            // The base-class values are copied by ReflectionUtils, so StartOffset keeps its
            // default of 0 and the flag stays false.
            ReflectionUtils.CopyBaseClassValuesToDerivedClass(settings, this);
        }
    }
}
