/*
 * Picks the container style for a rule parameter: ComoboxStyle when the parameter offers key
 * values, otherwise DefaultStyle. Both styles come from the public properties.
 */
using System.Windows;
using System.Windows.Controls;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
    public class ItemContainerStyleSelector : StyleSelector
    {
        public Style ComoboxStyle { get; set; }
        public Style DefaultStyle { get; set; }
        public override Style SelectStyle(object item, DependencyObject container)
        {
            var paramItem = item as RuleParameter;

            // A null KeyValues list and an empty one both fall through to DefaultStyle.
            if (paramItem.KeyValues != null && paramItem.KeyValues.Count > 0)
            {
                return ComoboxStyle;
            }

            return DefaultStyle;
        }
    }
}
