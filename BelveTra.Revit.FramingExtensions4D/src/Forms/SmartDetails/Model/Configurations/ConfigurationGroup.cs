/*
 * Holds a list of configuration groups and tests membership with IsEqualTo.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations

{
    public class ConfigurationGroup
    {
        public List<ConfigurationGroupItem> Groups { get; set; } = new List<ConfigurationGroupItem>();
     
        public ConfigurationGroup()
        {
        }



        public bool ContainsGroup(ConfigurationGroupItem group)
        {
            // A group with Id "-1" counts as contained when the list is null or empty; when items
            // are present it goes through the normal IsEqualTo check.
            if (group != null && group.Id == "-1")
            {
                if (Groups == null || !Groups.Any())
                {
                    return true;
                }
            }

            if (group == null || Groups == null)
            {
                return false;
            }

            return Groups.Any(x => x.IsEqualTo(group));
        }
    }
}
