/*
 * Exposes the translation of one key as a bindable Value that is re-read when the language
 * changes. The instance registers with the language-changed weak event when constructed. Each
 * notification raises PropertyChanged for Value, whose getter asks TranslationManager again.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Translation
{
    /// <summary>
    /// The translated text of one key, for bindings: Value changes with the language.
    /// </summary>
    public class TranslationData : IWeakEventListener, INotifyPropertyChanged
    {
        private readonly string _key;

        public TranslationData(string key)
        {
            _key = key;
            // Registration goes through a weak event manager, so the manager's subscription alone
            // does not keep this instance alive.
            LanguageChangedEventManager.AddListener(TranslationManager.Instance, this);
        }

        public object Value => TranslationManager.Instance.Translate(_key);

        public event PropertyChangedEventHandler PropertyChanged;

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType != typeof(LanguageChangedEventManager)) return false;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            return true;
        }
    }
}
