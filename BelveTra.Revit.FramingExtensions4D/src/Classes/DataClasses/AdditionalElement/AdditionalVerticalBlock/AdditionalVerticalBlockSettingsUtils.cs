using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock
{
    public static class AdditionalVerticalBlockSettingsUtils
    {
        /// <summary>
        /// Block settings for an additional vertical element saved before they existed: one member
        /// of the element's own type, placed by its older flat lock values.
        /// </summary>
        public static AdditionalVerticalBlockSettings Migrate(AdditionalVerticalInfo info)
        {
            return new AdditionalVerticalBlockSettings()
            {
                Block = CustomConnectionBase.CreateSingleItemCustomConnection(info),
                LockToElementSettings = new LockToElementSettings()
                {
                    DirectionFromSelected = info.DirectionFromSelected,
                    LockDirectionForm = info.LockDirectionForm,
                    DistanceFromLock = info.DistanceFromLock,
                    Offset = info.Offset,
                    Spacing = info.Spacing,
                }
            };
        }
    }
}
