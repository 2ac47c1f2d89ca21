/*
 * Forwards a resource key to the Ac.Mui Localization.GetString and returns its text; NoInlining
 * keeps the call a separate method.
 */
using Ac.Mui;
using System.Runtime.CompilerServices;

namespace BelveTra.Revit.FramingDimensioning.Plugin
{
    public static class LocalizationManager
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetLocalizedString(string key)
        {
            return Localization.GetString(key);
        }
    }
}
