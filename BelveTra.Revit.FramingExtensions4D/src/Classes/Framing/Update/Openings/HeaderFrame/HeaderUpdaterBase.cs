using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame
{
    /// <summary>
    /// Marks a beam placed as a header: the Header or Top_Header flag that the formulas read, and
    /// the extended ends of its join item.
    /// </summary>
    public static class HeaderUpdaterBase
    {
        /// <summary>
        /// studType, fOpening and openingUid name the header's stud type and opening; the flags
        /// need none of them.
        /// </summary>
        public static void OnHeaderAdded(Element beam, bool isTopSupportHeader, StudType studType, FrameOpening fOpening, string openingUid, ExtendEndsData extendEnds)
        {
            if (beam == null) return;

            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.IsHeader, !isTopSupportHeader);
            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.IsTopSupportHeader, isTopSupportHeader);
            NoggingParametersUpdater.SetExtendedEnds(beam, extendEnds);
        }
    }
}
