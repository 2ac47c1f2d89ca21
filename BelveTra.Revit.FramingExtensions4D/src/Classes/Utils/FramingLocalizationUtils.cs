/*
 * Looks up localized text and prefers a host-specific variant of the key. For floor frames it
 * tries key+"Floor" and falls back to the key. For roofs it tries key+"Roof", then key+"Floor",
 * then the key, then the default; for example "Title" tries "TitleRoof", "TitleFloor", "Title" and
 * finally defaultValue. Other hosts use the key alone. A blank default is passed on only in the
 * roof branch; elsewhere the one-argument overload is used instead.
 */
using Ac.Mui;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using System.Runtime.CompilerServices;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class FramingLocalizationUtils
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetString(string key, string defaultValue = "")
        {
            if(GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.FloorFrame)
            {
                if (!string.IsNullOrWhiteSpace(defaultValue))
                {
                    return Localization.GetString(key + "Floor", Localization.GetString(key, defaultValue));
                }
                return Localization.GetString(key + "Floor", Localization.GetString(key));
            }
            if(GLOBAL_STATE.IsRoof())
            {
                string r = Localization.GetString(key + "Floor", Localization.GetString(key, defaultValue));
                return Localization.GetString(key + "Roof", r);
            }
            if (!string.IsNullOrWhiteSpace(defaultValue))
            {
                return Localization.GetString(key, defaultValue);
            }
            return Localization.GetString(key);
        }
    }
}
