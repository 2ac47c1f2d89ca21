/*
 * Tests the WPF base classes: observable collections that pass on their items' property changes,
 * relay commands, weak actions, weak funcs and weak event handlers, and the styles event
 * aggregator. Item derives from BindableBase and counts Touch calls, so a test can tell whether a
 * weakly held target still runs. The weak-reference test builds its objects on a separate thread
 * and forces collections before reading them.
 */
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
            /// <summary>
            /// SetProperty raises PropertyChanged only when the value changes. Setting "x" twice in
            /// the first test yields one notification.
            /// </summary>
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
            // The same handler is set twice, yet each item's change is seen once, so the second
            // call does not add a duplicate subscription.
            ex.SetPropertyChanged(handler);
            ex.SetPropertyChanged(handler);
            var actions = new List<string>();
            ex.CollectionChanged += (s, e) => actions.Add(e.Action.ToString());
            // AddRange raises a single Reset instead of one Add per item, and it hooks b's
            // changes.
            ex.AddRange(new[] { b });
            a.Name = "x";
            a.Name = "x";
            // Removing a unhooks it, so its later change to "y" is not seen.
            ex.Remove(a);
            a.Name = "y";
            b.Name = "z";
            Assert.Equal(new object[] { a, b }, seen);
            Assert.Equal(new[] { "Reset", "Remove" }, actions);

            // a sits at index 1, so its change is raised as a Replace at index 1.
            var truly = new TrulyObservableCollection<Item> { new Item(), a };
            NotifyCollectionChangedEventArgs replaced = null;
            truly.CollectionChanged += (s, e) => replaced = e;
            a.Name = "w";
            Assert.Equal(NotifyCollectionChangedAction.Replace, replaced.Action);
            Assert.Equal(1, replaced.NewStartingIndex);

            var withEvent = new ObservableCollectionWithItemChangeEvent<Item>(new[] { b });
            string changed = null;
            withEvent.ItemPropertyChanged += (s, e) => changed = e.PropertyName;
            // Clear unhooks b, so its change to "v" raises nothing. Adding b again hooks it, and
            // the property name comes through.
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
            // The predicate is asked on every CanExecute call, so changing allow flips the answer
            // without rebuilding the command.
            var command = new RelayCommandWithRS(p => ran = p, p => allow);
            Assert.False(command.CanExecute(null));
            allow = true;
            Assert.True(command.CanExecute(null));
            command.Execute(5);
            Assert.Equal(5, ran);

            // The typed command is held through its RelayCommand base. Without a predicate,
            // CanExecute is true, and each OnCanExecuteChanged call raises the event once.
            RelayCommand typed = new RelayCommand<string>(s => ran = s.Length);
            var raised = 0;
            typed.CanExecuteChanged += (s, e) => raised++;
            typed.OnCanExecuteChanged();
            Assert.True(typed.CanExecute(null));
            typed.Execute("abc");
            Assert.Equal(3, ran);
            Assert.Equal(1, raised);
        }

        /// <summary>
        /// Held tracks an Item that only Kept, made with true, refers to strongly. Target tracks an
        /// Item that only weak wrappers refer to. The test expects the first to survive collection
        /// and the second to go.
        /// </summary>
        private class WeakScene
        {
            public WeakAction Kept, Dropped;
            public WeakFunc<string, int, string> Func;
            public WeakReference Target, Held;
            public Item Source = new Item();
            public int Unregistered;

            public WeakScene()
            {
                var alive = new Item();
                Held = new WeakReference(alive);
                Kept = new WeakAction(alive.Touch, true);
                Watch(new Item());
            }

            /// <summary>
            /// After this method returns, gone is referenced only by Dropped, Func and the weak
            /// handler. The Func call runs while the target is still reachable and returns "a1".
            /// </summary>
            private void Watch(Item gone)
            {
                Target = new WeakReference(gone);
                Dropped = new WeakAction(gone.Touch);
                Func = new WeakFunc<string, int, string>(gone.Check);
                Assert.Equal("a1", Func.Execute("a", 1));
                // The weak handler runs TouchOn's delegate while the target lives. Once the target
                // is gone, it calls the unregister lambda, which removes the handler from Source
                // and counts the removal.
                Source.PropertyChanged += EventHandlerUtils.MakeWeakSpecial<PropertyChangedEventHandler>(
                    TouchOn(gone), h => { Source.PropertyChanged -= h; Unregistered++; });
            }

            // Apart from Watch, so the unregister lambda's closure does not also hold the target.
            private static PropertyChangedEventHandler TouchOn(Item gone) => (s, e) => gone.Touch();
        }

        [Fact]
        public void WeakActionsDoNotKeepTheirTargetAlive()
        {
            // Mono's conservative GC may keep a dead object alive through a stale stack word, so
            // several scenes are built and the test reads one whose target was collected; a
            // weak action that held its target strongly would keep every scene's target alive.
            var scenes = new WeakScene[16];
            // Built on another thread, so no stack slot of this one still points at the targets.
            var thread = new Thread(() =>
            {
                for (var i = 0; i < scenes.Length; i++)
                    scenes[i] = new WeakScene();
            });
            thread.Start();
            thread.Join();
            WeakScene scene = null;
            // Up to 20 rounds of collecting, finalizing and a short sleep, stopping at the first
            // scene whose Target was collected.
            for (var round = 0; round < 20 && scene == null; round++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Thread.Sleep(10);
                scene = Array.Find(scenes, s => !s.Target.IsAlive);
            }

            Assert.NotNull(scene);
            Assert.True(scene.Held.IsAlive);
            // Kept still runs on the live Item, so its call count becomes 1. Dropped's dead target
            // is not called, and Func returns null instead of a result.
            scene.Kept.Execute();
            Assert.Equal(1, ((Item)scene.Held.Target).Calls);
            scene.Dropped.Execute();
            Assert.Null(scene.Func.Execute("a", 1));
            // The first change finds the target dead and unregisters the handler. The second
            // change reaches no handler, so the unregister count stays 1.
            scene.Source.Name = "first";
            scene.Source.Name = "second";
            Assert.Equal(1, scene.Unregistered);
        }

        [Fact]
        public void StylesAggregatorHandsPayloadsToSubscribers()
        {
            var aggregator = EventAgregatorProvider.GetWpfStylesEventAggregator();
            // Repeated calls return the same aggregator instance, so subscribers and publishers in
            // different places meet on one object.
            Assert.Same(aggregator, EventAgregatorProvider.GetWpfStylesEventAggregator());
            var keys = new List<string>();
            Action<UpdateToolTipHelpWindowPayload> onUpdate = p => keys.Add(p.HelpKey);
            aggregator.GetEvent<UpdateToolTipHelpWindowEvent>().Subscribe(onUpdate);
            aggregator.GetEvent<UpdateToolTipHelpWindowEvent>().Publish(new UpdateToolTipHelpWindowPayload { HelpKey = "walls" });
            // After Unsubscribe, the "roofs" payload reaches no one, so keys holds only "walls".
            aggregator.GetEvent<UpdateToolTipHelpWindowEvent>().Unsubscribe(onUpdate);
            aggregator.GetEvent<UpdateToolTipHelpWindowEvent>().Publish(new UpdateToolTipHelpWindowPayload { HelpKey = "roofs" });
            var synced = 0;
            // This event carries no payload, so its subscriber is a parameterless action.
            aggregator.GetEvent<PressWindowsChromeSyncButtonEvent>().Subscribe(() => synced++);
            aggregator.GetEvent<PressWindowsChromeSyncButtonEvent>().Publish();
            Assert.Equal(new[] { "walls" }, keys);
            Assert.Equal(1, synced);
        }
    }
}
