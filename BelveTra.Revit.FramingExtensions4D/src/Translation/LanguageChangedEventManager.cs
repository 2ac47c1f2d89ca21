/*
 * Relays TranslationManager.LanguageChanged to listeners through the WPF weak-event pattern, so a
 * listener is not kept alive just because the source references it. AddListener and RemoveListener
 * go through one shared manager instance. WPF calls StartListening when a source gets its first
 * listener and StopListening when it has none left.
 */
using System;
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Translation
{
    public class LanguageChangedEventManager : WeakEventManager
    {
        private static LanguageChangedEventManager CurrentManager
        {
            get
            {
                var managerType = typeof(LanguageChangedEventManager);
                var manager = (LanguageChangedEventManager)GetCurrentManager(managerType);
                // at first use, create and register a new manager
                if (manager == null)
                {
                    manager = new LanguageChangedEventManager();
                    SetCurrentManager(managerType, manager);
                }

                return manager;
            }
        }

        public static void AddListener(TranslationManager source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(TranslationManager source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            // Forwards the event only to the listeners registered for this sender.
            DeliverEvent(sender, e);
        }

        protected override void StartListening(object source)
        {
            // The cast holds because listeners can only be added with a TranslationManager source.
            var tm = (TranslationManager)source;
            tm.LanguageChanged += OnLanguageChanged;
        }

        protected override void StopListening(object source)
        {
            var tm = (TranslationManager)source;
            tm.LanguageChanged -= OnLanguageChanged;
        }
    }
}
