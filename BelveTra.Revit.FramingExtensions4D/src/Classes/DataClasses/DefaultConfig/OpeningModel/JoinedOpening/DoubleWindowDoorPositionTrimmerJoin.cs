/*
 * Holds a custom connection block and reports the side width of its joined bottom trimmer, for
 * double window/door joins.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using Autodesk.Revit.DB;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.JoinedOpening
{

    public class DoubleWindowDoorPositionTrimmerJoin
    {
        public CustomConnectionBase Block { get; set; }

        public DoubleWindowDoorPositionTrimmerJoin()
        {
                
        }

        /// <summary>
        /// The right-side item with Count above zero is preferred, and the left-side one is used
        /// only if none exists. With no match, a null Block or any exception, the result is null.
        /// </summary>
        public double? GetFirstItemSideWidth(Document doc, double currentLayerWidth)
        {
            try
            {
                CustomJoinItemWithType t1 = Block.Definition.Items.FirstOrDefault(x => JoinItemPositionUtils.IsJoinedBottomTrimmerRightSide(x.JoinItemDefinition.Position) && x.JoinItemDefinition.Count > 0);
                if (t1 != null)
                {
                    return t1.GetItemSideWidth(doc, currentLayerWidth);
                }
                CustomJoinItemWithType t2 = Block.Definition.Items.FirstOrDefault(x => JoinItemPositionUtils.IsJoinedBottomTrimmerLeftSide(x.JoinItemDefinition.Position)  && x.JoinItemDefinition.Count > 0);
                if (t2 != null) 
                {
                    return t2.GetItemSideWidth(doc, currentLayerWidth);
                }

            }
            catch { }
            return null;
        }
    }
}
