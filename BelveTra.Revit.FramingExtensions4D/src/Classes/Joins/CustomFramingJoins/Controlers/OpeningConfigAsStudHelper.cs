/*
 * Copies stud types from a frame's stud block into the custom connections of its openings after
 * deserialization, but only when common opening configurations are enabled. Connections are
 * gathered from every frame opening by reflection, without the link-flag filter. Each item whose
 * join definition asks for an external type receives the type fields of the stud block item at the
 * same index.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Controlers
{
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.CommonOpeningConfiguration;
    using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
    using System.Linq;

    /// <summary>
    /// Provides methods that initialize wall opening model with stud type
    /// </summary>
    public static class OpeningConfigAsStudHelper
    {
        /// <summary>
        /// Method should be invoked after the <paramref name="frame"/> is deserialized.
        /// </summary>
        /// <param name="frame"></param>
        public static void OnFrameDeserialized(TotalFrame frame)
        {
            OnFrameDeserializedFixAsStudInOpenings(frame);
        }

        private static void OnFrameDeserializedFixAsStudInOpenings(TotalFrame frame)
        {
            if (!CommonOpeningConfigurationManager.EnableCommonOpeningConfigurations)
                return;

            // Any exception stops the pass without being reported, leaving the remaining items
            // unchanged.
            try
            {
                var studBlockInOpenings = frame.FrameOpenings
                    .SelectMany(x => CustomConnectionLinkToConfiguration.GetCustomConnectionsFromObject(x)).ToList();

                // The stud block is read once and shared by every opening connection.
                var studBlock = frame.GetStudBlock();

                foreach (var connection in studBlockInOpenings)
                {
                    for (int i = 0; i < connection.Items.Count; i++)
                    {
                        var item = connection.Items[i];

                        // Passing the loop index lets ReplaceType match each item to the stud
                        // block item in the same position.
                        if (item.JoinItemDefinition.ReplaceTypeWithExternalType)
                        {
                            ReplaceType(item, i, studBlock);
                        }
                    }
                }
            }
            catch { }
        }

        private static void ReplaceType(CustomJoinItemWithType item,
            int index, CustomConnectionBase studBlock)
        {
            var stud = studBlock.Definition.Items.FirstOrDefault();
            // The matching stud item is used when it exists, with the first as fallback; with two
            // stud items, index 1 uses item 1, while index 3 uses item 0.
            if (studBlock.Definition.Items.Count > index)
            {
                stud = studBlock.Definition.Items[index];
            }

            // An empty stud block leaves stud null, so nothing is copied.
            if (stud != null)
            {
                item.TypeDefinition.CopyTypeFields(stud.TypeDefinition);

                // Both the item's own type and its join definition's type receive the stud fields;
                // the definition's type is skipped when null.
                if (item.JoinItemDefinition.TypeDefinition != null)
                {
                    item.JoinItemDefinition.TypeDefinition.CopyTypeFields(stud.TypeDefinition);
                }
            }
        }
    }
}
