/*
 * Clears the ReverseBeam flag on the rules of one configuration where it no longer applies. For
 * hosts other than structural framing, it clears the flag on every rule that has it set. For
 * structural framing hosts, it clears it only on rules with an LT-join type. Any exception is
 * caught and ignored, leaving whatever was already cleared.
 */
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop
{
    public class ReverseBeamTopByProjectMigrator
    {
        public void Migrate(SmartDetailsConfiguration config)
        {
            try
            {
                if (config != null)
                {
                    var allWithReverseSet = config.GetAllConfigRules().Where(rule => rule.DetailSettings.ReverseBeam).ToList();
                    if (allWithReverseSet.Any())
                    {
                        // Example: a configuration resolving to OST_Walls clears the flag on all
                        // its rules, while a framing one keeps it on a HorizontalConnections rule
                        // and clears it on StrFramingJoins.
                        var IsTopAndBottomAction = SmartDetailSupportedCategories.GetBuiltInCategoryFromName(config.ElementCategory) == BuiltInCategory.OST_StructuralFraming;
                        if (!IsTopAndBottomAction)
                        {
                            allWithReverseSet.ForEach(rule => rule.DetailSettings.ReverseBeam = false);
                        }
                        else
                        {
                            allWithReverseSet
                                .Where(rule => rule.ConnTypeSettings.ConnectionType.IsLtJoins())
                                .ForEachExt(rule => rule.DetailSettings.ReverseBeam = false);
                        }
                    }
                }
            }
            catch
            {

            }
        }
    }
}
