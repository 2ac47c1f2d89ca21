using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// Puts an opening's framing back to a configuration's settings.
    /// </summary>
    public static class FrameOpeningSettingsApplier
    {
        /// <summary>
        /// Deletes the opening's members, takes the settings (their offsets too, as framing does)
        /// as the opening's own and rebuilds its headers, sill and stud managers from them; the
        /// next update frames the opening anew.
        /// </summary>
        public static void ApplyDefault(FrameOpening fOpening, DefaultOpeningFrameInfoBase settings, Document doc, TotalFrame frame)
        {
            if (fOpening == null || settings == null) return;

            DeleteMembers(fOpening, doc, true);
            fOpening.OpeningSettings = settings;
            fOpening.OpeningInfo.OffsetInfo = settings.OffsetInfo;
            fOpening.InitOpening(frame, settings, doc);
        }

        public static void ApplyDefaultToTopCrippleManager(CrippleStudManager crippleManager, CrippleSettingsBase settings)
        {
            crippleManager?.ApplySettings(settings);
        }

        /// <summary>
        /// Leaves an opening with cripples only: all other members are deleted and the kings and
        /// trimmers get no studs, so they are not placed again.
        /// </summary>
        public static void ClearOpeningElementsExceptCripples(FrameOpening fOpening, Document doc, TotalFrame frame)
        {
            if (fOpening == null) return;

            DeleteMembers(fOpening, doc, false);
            fOpening.ClearKingStudsOnSide(FrameSide.Left);
            fOpening.ClearKingStudsOnSide(FrameSide.Right);
            foreach (var trimmers in new TrimmerStudManager[] { fOpening.TrimmerStudsManager, fOpening.TopTrimmerStudsManager, fOpening.BottomTrimmerStudsManager })
            {
                if (trimmers == null) continue;
                trimmers.CountLeft = 0;
                trimmers.CountRight = 0;
            }
        }

        private static void DeleteMembers(FrameOpening fOpening, Document doc, bool includeCripples)
        {
            FrameDeleter.Delete(fOpening.OpeningHeader, doc);
            FrameDeleter.Delete(fOpening.TopSupportHeader, doc);
            FrameDeleter.Delete(fOpening.OpeningSill, doc);
            FrameDeleter.Delete(fOpening.HeaderFrame, doc);
            FrameDeleter.Delete(fOpening.SillFrame, doc);
            FrameDeleter.Delete(fOpening.KingStudsManager, doc);
            FrameDeleter.Delete(fOpening.TrimmerStudsManager, doc);
            FrameDeleter.Delete(fOpening.TopTrimmerStudsManager, doc);
            FrameDeleter.Delete(fOpening.BottomTrimmerStudsManager, doc);
            if (includeCripples)
            {
                FrameDeleter.Delete(fOpening.TopCrippleStudsManager, doc);
                FrameDeleter.Delete(fOpening.BottomCrippleStudsManager, doc);
            }
        }
    }
}
