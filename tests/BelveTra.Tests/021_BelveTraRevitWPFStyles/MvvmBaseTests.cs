using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Revit.WPFStyles.Collections;
using BelveTra.Revit.WPFStyles.Events;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Xunit;

namespace BelveTra.Tests.WPFStyles
{
    public class MvvmBaseTests
    {
        private class Item : BindableBase
        {
            private string _name;
            public string Name { get => _name; set => SetProperty(ref _name, value); }
            public int Calls;
            public void Touch() => Calls++;
            public string Check(string a, int b) => a + b;
        }

        [Fact]
        public void ObservableCollectionsPassOnTheirItemsChanges()
        {
            Item a = new Item(), b = new Item();
            var ex = new ObservableCollectionEx<Item>(new[] { a });
            var seen = new List<object>();
            PropertyChangedEventHandler handler = (s, e) => seen.Add(s);
            ex.SetPropertyChanged(handler);
            ex.SetPropertyChanged(handler);
            var actions = new List<string>();
            ex.CollectionChanged += (s, e) => actions.Add(e.Action.ToString());
            ex.AddRange(new[] { b });
            a.Name = "x";
            a.Name = "x";
            ex.Remove(a);
            a.Name = "y";
            b.Name = "z";
            Assert.Equal(new object[] { a, b }, seen);
            Assert.Equal(new[] { "Reset", "Remove" }, actions);

            var truly = new TrulyObservableCollection<Item> { new Item(), a };
            NotifyCollectionChangedEventArgs replaced = null;
            truly.CollectionChanged += (s, e) => replaced = e;
            a.Name = "w";
            Assert.Equal(NotifyCollectionChangedAction.Replace, replaced.Action);
            Assert.Equal(1, replaced.NewStartingIndex);

            var withEvent = new ObservableCollectionWithItemChangeEvent<Item>(new[] { b });
            string changed = null;
            withEvent.ItemPropertyChanged += (s, e) => changed = e.PropertyName;
            withEvent.Clear();
            b.Name = "v";
            Assert.Null(changed);
            withEvent.Add(b);
            b.Name = "u";
            Assert.Equal("Name", changed);
        }

        [Fact]
        public void RelayCommandsAskTheirPredicateAndRunTheirAction()
        {
            object ran = null;
            var allow = false;
            var command = new RelayCommandWithRS(p => ran = p, p => allow);
            Assert.False(command.CanExecute(null));
            allow = true;
            Assert.True(command.CanExecute(null));
            command.Execute(5);
            Assert.Equal(5, ran);

            RelayCommand typed = new RelayCommand<string>(s => ran = s.Length);
            var raised = 0;
            typed.CanExecuteChanged += (s, e) => raised++;
            typed.OnCanExecuteChanged();
            Assert.True(typed.CanExecute(null));
            typed.Execute("abc");
            Assert.Equal(3, ran);
            Assert.Equal(1, raised);
        }

        [Fact]
        public void WeakActionsDoNotKeepTheirTargetAlive()
        {
            WeakAction kept = null, dropped = null;
            WeakFunc<string, int, string> func = null;
            WeakReference target = null, held = null;
            var source = new Item();
            var unregistered = 0;
            // Built on another thread, so no stack slot of this one still points at the targets.
            var thread = new Thread(() =>
            {
                var alive = new Item();
                var gone = new Item();
                target = new WeakReference(gone);
                held = new WeakReference(alive);
                kept = new WeakAction(alive.Touch, true);
                dropped = new WeakAction(gone.Touch);
                func = new WeakFunc<string, int, string>(gone.Check);
                Assert.Equal("a1", func.Execute("a", 1));
                source.PropertyChanged += EventHandlerUtils.MakeWeakSpecial<PropertyChangedEventHandler>(
                    (s, e) => gone.Touch(), h => { source.PropertyChanged -= h; unregistered++; });
            });
            thread.Start();
            thread.Join();
            for (var i = 0; i < 20 && target.IsAlive; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Thread.Sleep(10);
            }

            Assert.False(target.IsAlive);
            Assert.True(held.IsAlive);
            kept.Execute();
            Assert.Equal(1, ((Item)held.Target).Calls);
            dropped.Execute();
            Assert.Null(func.Execute("a", 1));
            source.Name = "first";
            source.Name = "second";
            Assert.Equal(1, unregistered);
        }

        [Fact]
        public void StylesAggregatorHandsPayloadsToSubscribers()
        {
            var aggregator = EventAgregatorProvider.GetWpfStylesEventAggregator();
            Assert.Same(aggregator, EventAgregatorProvider.GetWpfStylesEventAggregator());
            var keys = new List<string>();
            Action<UpdateToolTipHelpWindowPayload> onUpdate = p => keys.Add(p.HelpKey);
            aggregator.GetEvent<UpdateToolTipHelpWindowEvent>().Subscribe(onUpdate);
            aggregator.GetEvent<UpdateToolTipHelpWindowEvent>().Publish(new UpdateToolTipHelpWindowPayload { HelpKey = "walls" });
            aggregator.GetEvent<UpdateToolTipHelpWindowEvent>().Unsubscribe(onUpdate);
            aggregator.GetEvent<UpdateToolTipHelpWindowEvent>().Publish(new UpdateToolTipHelpWindowPayload { HelpKey = "roofs" });
            var synced = 0;
            aggregator.GetEvent<PressWindowsChromeSyncButtonEvent>().Subscribe(() => synced++);
            aggregator.GetEvent<PressWindowsChromeSyncButtonEvent>().Publish();
            Assert.Equal(new[] { "walls" }, keys);
            Assert.Equal(1, synced);
        }
    }
}
