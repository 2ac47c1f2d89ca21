/*
 * Pairs the outer and inner corner connection settings of a single layer and forwards display
 * initialization to both of them with one shared V-join flag.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model
{
    public class SingleLayerCornerConnectionSet
    {
        private SingleLayerCornerConnectionSettings _outerCorner = new SingleLayerCornerConnectionSettings();
        private SingleLayerCornerConnectionSettings _innerCorner = new SingleLayerCornerConnectionSettings();

        public SingleLayerCornerConnectionSettings OuterCorner { get => _outerCorner; set => _outerCorner = value; }
        public SingleLayerCornerConnectionSettings InnerCorner { get => _innerCorner; set => _innerCorner = value; }

        /// <summary>
        /// Outer corner first, then inner, both with the same isVJoin. There is no null check, so
        /// neither property may be null here.
        /// </summary>
        public void InitDisplayAttributes(bool isVJoin)
        {
            OuterCorner.InitDisplayAttributes(isVJoin);
            InnerCorner.InitDisplayAttributes(isVJoin);
        }
    }
}
