using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters
{
    /// <summary>
    /// Parameters that members placed by a custom joint take from the joint's items.
    /// </summary>
    public static class CustomJoinUpdaterUtils
    {
        /// <summary>
        /// The member's row: its order in the joint, from 1.
        /// </summary>
        public static void SetRowParameter(Element beam, CustomJoinItemAnalyzed item)
        {
            if (beam != null && item != null)
            {
                BeamCreator.SetRowNumber(beam, item.Index + 1);
            }
        }

        /// <summary>
        /// Each member of the segment is built in place as the joint item it was placed by says.
        /// </summary>
        public static void SetBuildInPlaceParameter(FrameSegment segment, Document doc, CustomConnectionBase block)
        {
            var beams = segment?.GetAllBeams(doc);
            if (beams == null || block == null)
            {
                return;
            }

            foreach (var kvp in CustomJoinToBeamsBinder.BindBeamsToCustomJoinItems(beams, block))
            {
                kvp.Value.BuildInPlaceSettings?.SetTo(beams[kvp.Key]);
            }
        }
    }
}
