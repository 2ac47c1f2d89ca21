using System;
using System.Globalization;
using System.Threading;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers;

namespace BelveTra.Revit.FramingExtensions4D.Translation
{
    /// <summary>
    /// Translates the texts of the framing windows and tells them when the language changes.
    /// </summary>
    public class TranslationManager
    {
        public static TranslationManager Instance { get; } = new TranslationManager();

        public event EventHandler LanguageChanged;

        public ITranslationProvider TranslationProvider { get; set; } = new FramingExtensions4DResxTranslationProvider();

        public CultureInfo CurrentLanguage
        {
            get => Thread.CurrentThread.CurrentUICulture;
            set
            {
                if (value == null || Equals(value, Thread.CurrentThread.CurrentUICulture)) return;
                Thread.CurrentThread.CurrentUICulture = value;
                LanguageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The text for the key; without a provider the key itself.
        /// </summary>
        public object Translate(string key)
        {
            return TranslationProvider?.Translate(key) ?? key;
        }
    }
}
