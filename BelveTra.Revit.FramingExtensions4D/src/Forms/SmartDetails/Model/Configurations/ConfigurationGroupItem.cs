/*
 * Describes a configuration group entry, including an id "-1" placeholder for "not assigned",
 * treated as equal by Id but validated by name.
 */
using Ac.Mui;

using BelveTra.Common.Model;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations
{
    public class ConfigurationGroupItem : DisplayModel
    {
        public ConfigurationGroupItem() { }

        public ConfigurationGroupItem(string id, string name) : base(id, name) { }

        public bool IsEqualTo(ConfigurationGroupItem other)
        {
            // Compares by display name only, unlike Equals, which compares Id.
            return Name == other.Name;
        }

        public static ConfigurationGroupItem GetNotAssignedItem()
        {
            return new ConfigurationGroupItem("-1", Localization.GetString("labelNotAssigned"));
        }

        public bool IsValidConfigurationGroup()
        {
            // Any item whose name matches the localized not-assigned label is invalid, whatever
            // its Id.
            return !IsEqualTo(GetNotAssignedItem());
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ConfigurationGroupItem other)) return false;

            return Id == other.Id;
        }

        public override int GetHashCode()
        {
            // Hashes Id to stay consistent with Equals.
            return Id.GetHashCode();
        }
    }
}
