namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers
{
    /// <summary>
    /// The translation of captions (rule names); the host tool may set its own provider.
    /// </summary>
    public static class FramingDimensioningTranslationProvider
    {
        public static ITranslationProvider TranslationProvider { get; set; } = new LocalizationTranslationProvider();

        private class LocalizationTranslationProvider : ITranslationProvider
        {
            public object Translate(string key)
            {
                return Ac.Mui.Localization.GetString(key);
            }
        }
    }
}
