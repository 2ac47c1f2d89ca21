using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame
{
    /// <summary>
    /// Marks a beam placed as a sill: the Sill flag that the formulas read, and the extended ends
    /// of its join item.
    /// </summary>
    public static class SillUpdaterBase
    {
        /// <summary>
        /// isTopSupport, fOpening and openingUid name where the sill belongs; the flag needs none
        /// of them.
        /// </summary>
        public static void OnSillAdded(Element beam, bool isTopSupport, FrameOpening fOpening, string openingUid, ExtendEndsData extendEnds)
        {
            if (beam == null) return;

            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.IsSill, true);
            NoggingParametersUpdater.SetExtendedEnds(beam, extendEnds);
        }
    }
}
