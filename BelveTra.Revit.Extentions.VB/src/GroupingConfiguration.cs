using System.Collections.Generic;
using BelveTra.Revit.Extentions.Common.Controls.DataSerializations;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;

namespace BelveTra.Revit.Extentions.VB
{
    /// <summary>
    /// The fields the rules grid can be grouped by in its tree (the grid's columns) and the ones
    /// chosen, which are kept in "_RulesConfigurationGrouping.xml"; by default category, then rule.
    /// </summary>
    internal class GroupingConfiguration
    {
        internal void GetFilter(ref Common.Controls.DataSerializations.ElementFilter filter, ref ElementFilterSelected filterSelected)
        {
            filter = new Common.Controls.DataSerializations.ElementFilter
            {
                Fields = new List<Field>(),
                Groups = new List<Group>(),
                SerializationName = "_RulesConfigurationGrouping.xml"
            };
            foreach (string name in RulesConfiguration.ColumnNames)
                filter.Fields.Add(new Field { Name = name, mlCode = name });
            filterSelected = filter.DeserializeSelected();
            if (filterSelected == null)
            {
                filterSelected = new ElementFilterSelected
                {
                    Fields = new List<string> { RulesConfiguration.Category_ColumnName, RulesConfiguration.Rule_ColumnName },
                    Groups = new List<string>()
                };
                // Written back at once: the grid's tree reads the chosen fields from the file.
                filter.SerializeSelected(filterSelected);
            }
        }
    }
}
