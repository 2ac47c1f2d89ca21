using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock
{
    /// <summary>
    /// The members of an additional vertical element (a custom joint block) and where it is
    /// placed from the element it is locked to.
    /// </summary>
    public class AdditionalVerticalBlockSettings
    {
        public CustomConnectionBase Block { get; set; } = new CustomConnectionBase();
        public LockToElementSettings LockToElementSettings { get; set; } = new LockToElementSettings();

        public AdditionalVerticalBlockSettings()
        {
        }
    }
}
