/*
 * Filters end-connection values for a smart-detail rule: when the rule's
 * DetailSettings.ShowLaterVersion flag is set, eight listed kinds pass; otherwise only Free and TB
 * do.
 */
using BelveTra.GlobalConstants;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop
{
    public static class ElementConnectionEnumUtils
    {
        public static bool IsConnectionAllowed(EndConnections endConnectionEnum, SDRule rule)
        {
            if (rule.DetailSettings.ShowLaterVersion)
            {
                switch (endConnectionEnum)
                {
                    case EndConnections.LI:
                    case EndConnections.LO:
                    case EndConnections.LBI:
                    case EndConnections.LBO:
                    case EndConnections.Free:
                    case EndConnections.T:
                    case EndConnections.TB:
                    case EndConnections.V:
                        return true;
                }
            }
            else
            {
                // With the flag off the answer comes straight from this comparison, so the switch
                // above is never consulted.
                return endConnectionEnum == EndConnections.Free ||
                        endConnectionEnum == EndConnections.TB;
            }
            // Reached only with the flag on and a value outside the switch list.
            return false;
        }
    }
}
