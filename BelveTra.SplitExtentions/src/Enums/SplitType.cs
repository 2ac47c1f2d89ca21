/*
 * The labels show Panels as "Segments" and Regions as "Panels". HostSide treats None as "not yet
 * decided".
 */
using System.ComponentModel;

namespace BelveTra.SplitExtentions.Enums
{
    public enum SplitType
    {
        [Description("Segments")]
        Panels,
        [Description("Panels")]
        Regions,
        [Description("None")]
        None,
    }
}
