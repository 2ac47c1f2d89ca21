/*
 * Writes the placement-direction flags on framing elements. The instance method hands the whole
 * frame to SetStudPlacementDirectionParameters, which picks the flags for each group of studs and
 * calls back into the static overload to write them.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingRules
{
    public class SetElementPlacementDirection
    {
        private readonly TotalFrame _frame;
        private readonly Document _doc;

        public SetElementPlacementDirection(TotalFrame frame, Document doc)
        {
            _frame = frame;
            _doc = doc;
        }


        public void SetPlacementDirection()
        {
            new SetStudPlacementDirectionParameters(_frame, _doc).SetParameters();
        }


        /// <summary>
        /// Writes the same pair of flags to every element through
        /// FramingParameterUtils.SetParameterValue. Both flags are written on each element, so a
        /// false value is still set.
        /// </summary>
        public static void SetPlacementDirection(IEnumerable<Element> elements, bool isFromStart, bool isFromEnd)
        {
            elements.ForEachExt
                ((el) =>
                    {
                        FramingParameterUtils.SetParameterValue(el, GLOBAL_PARAMETERS.PlacementIsFromStart, isFromStart);
                        FramingParameterUtils.SetParameterValue(el, GLOBAL_PARAMETERS.PlacementIsFromEnd, isFromEnd);
                    }
                );
        }
    }
}
