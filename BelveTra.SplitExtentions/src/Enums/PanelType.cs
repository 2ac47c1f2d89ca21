/*
 * Marks a panel as Profile or Panel, with matching Description labels.
 */
using System.ComponentModel;

namespace BelveTra.SplitExtentions.Enums
{
    public enum PanelType
    {
        [Description("Profile")]
        Profile,
        [Description("Panel")]
        Panel
    }
}
