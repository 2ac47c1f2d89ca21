/*
 * Answers translation requests through ITranslationProvider by returning, for each key, the string
 * from the same localization lookup that GLOBAL_STATE uses for captions.
 */
using System.Runtime.CompilerServices;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers;

namespace BelveTra.Revit.FramingExtensions4D.Translation
{
    public class FramingExtensions4DResxTranslationProvider : ITranslationProvider
    {
        public FramingExtensions4DResxTranslationProvider()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Translate(string key)
        {
            return Ac.Mui.Localization.GetString(key);
        }
    }
}
