/*
 * Checks two WPF UI helpers. One is the shared event aggregator that carries window chrome help
 * and sync presses to subscribers. The other is NotifyDataErrorInfoBase, which holds errors per
 * property and raises ErrorsChanged when they change.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Wpf.UI.Events;
using BelveTra.Wpf.UI.ValidationBase;
using Xunit;

namespace BelveTra.Tests.WpfUI
{
    public class WpfUITests
    {
        /// <summary>
        /// Form writes errors straight into the base's Errors dictionary, one list per property,
        /// and forwards to ClearErrors.
        /// </summary>
        private class Form : NotifyDataErrorInfoBase
        {
            public void Fail(string property, string error) => Errors[property] = new List<string> { error };
            public void Clear() => ClearErrors();
        }

        [Fact]
        public void ChromeButtonsReachTheirSubscribersThroughTheLibraryAggregator()
        {
            // What OnHelpClick and OnSyncClick publish (the window chrome itself needs WPF).
            var aggregator = EventAgregatorProvider.GetWpfUIEventAggregator();
            var views = new List<string>();
            var synced = 0;
            aggregator.GetEvent<PressWindowsChromeHelpButtonEvent>().Subscribe(p => views.Add(p.ViewId));
            aggregator.GetEvent<PressWindowsChromeSyncButtonEvent>().Subscribe(() => synced++);
            // Publishing through a second GetWpfUIEventAggregator call still reaches the
            // subscribers added through the first call.
            EventAgregatorProvider.GetWpfUIEventAggregator().GetEvent<PressWindowsChromeHelpButtonEvent>()
                .Publish(new PressWindowsChromeHelpButtonPayload { ViewId = "FramingSettings" });
            EventAgregatorProvider.GetWpfUIEventAggregator().GetEvent<PressWindowsChromeSyncButtonEvent>().Publish();
            Assert.Equal(new[] { "FramingSettings" }, views);
            Assert.Equal(1, synced);
        }

        [Fact]
        public void ClearingErrorsTellsListenersOncePerProperty()
        {
            var form = new Form();
            form.Fail("Width", "too small");
            form.Fail("Height", "missing");
            Assert.True(form.HasErrors);
            Assert.Equal(new[] { "too small" }, form.GetErrors("Width").Cast<string>());
            // A null property name gets an empty list rather than all the errors.
            Assert.Empty(form.GetErrors(null).Cast<string>());
            var cleared = new List<string>();
            // The handler records whether errors remain at the moment of notification, so a
            // missing "!" shows each property is emptied before its event fires.
            form.ErrorsChanged += (s, e) => cleared.Add(e.PropertyName + (form.GetErrors(e.PropertyName).Cast<string>().Any() ? "!" : ""));
            form.Clear();
            // One event is raised per property, in the order the errors were added.
            Assert.Equal(new[] { "Width", "Height" }, cleared);
            Assert.False(form.HasErrors);
        }
    }
}
