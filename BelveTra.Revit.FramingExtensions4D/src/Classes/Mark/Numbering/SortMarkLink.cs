using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Library;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering
{
    /// <summary>
    /// Where the Sort Mark configurations used by numbering are read from.
    /// </summary>
    public enum SortMarkConfigurationsLocation
    {
        /// <summary>The folder held in the link's first item.</summary>
        Custom,
        /// <summary>The folder the Sort Mark tool itself is set to.</summary>
        SortMarkTool
    }

    /// <summary>
    /// The link of a numbering setup to the Sort Mark configurations: a chosen folder (the first
    /// item) or the Sort Mark tool's own folder.
    /// </summary>
    public class SortMarkLink
    {
        public List<MultiSelectItemWithBrowseCommandModel> Items { get; set; } = new List<MultiSelectItemWithBrowseCommandModel>();

        public SortMarkConfigurationsLocation ConfigurationLocationType { get; set; }

        /// <summary>The Sort Mark tool's folder; empty when the tool is not found.</summary>
        public string GetUserSortMarkPath()
        {
            return NumberingSetupConfiguration.TryGetSortMarkConfigurationPath();
        }

        public string GetPath()
        {
            return ConfigurationLocationType == SortMarkConfigurationsLocation.SortMarkTool
                ? GetUserSortMarkPath()
                : Items.FirstOrDefault()?.Item ?? string.Empty;
        }
    }
}
