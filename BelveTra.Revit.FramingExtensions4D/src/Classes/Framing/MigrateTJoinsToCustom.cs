using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing
{
    public static class MigrateTJoinsToCustom
    {
        /// <summary>
        /// The template item of a custom join made from older settings: one member in the standard
        /// position, with an empty type the caller fills in.
        /// </summary>
        public static CustomJoinItemWithType CreateStandard()
        {
            return new CustomJoinItemWithType
            {
                TypeDefinition = new SerializedTypeByDepth(),
                JoinItemDefinition = new ItemInJoinVm
                {
                    Count = 1,
                    Position = JoinItemPossition.Standart,
                    TypeDefinition = new SerializedTypeByDepth()
                }
            };
        }
    }
}
