/*
 * Drives the ribbon menu builder end to end against Revit UI and ribbon objects. The nested
 * command classes give each push button a real type, and the button takes its name from that type.
 * A fluent Menu creates push, pull-down, stacked and split items and hands them to the builder.
 * BuildMenu then lays them onto a tab and panel. The first test checks both the Revit-level panel
 * items and the ribbon panel source beneath them, then hides a button by name. The second checks
 * that building a stack leaves out a pull-down that has no name.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using BelveTra.Revit.MenuBuilder.Ribbon;
using Xunit;

namespace BelveTra.Tests.MenuBuilder
{
    public class MenuBuilderTests
    {
        public class ExportCommand : FakeCommand { }
        public class ImportCommand : FakeCommand { }
        public class UpCommand : FakeCommand { }
        public class DownCommand : FakeCommand { }
        public class LeftCommand : FakeCommand { }
        public class RightCommand : FakeCommand { }
        /// <summary>
        /// Every command class shares this stub, and only its type matters: ExportCommand yields a
        /// button named ExportCommand whose ClassName is the type's full name.
        /// </summary>
        public abstract class FakeCommand : IExternalCommand
        {
            public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) => Result.Succeeded;
        }

        [Fact]
        public void FluentMenuIsBuiltAndLaidOutThroughTheRibbon()
        {
            var app = new UIControlledApplication();
            // Images stay empty: BitmapImage.Freeze (WPF's Freezable) is not implemented in Mono.
            var askedBitmaps = new List<string>();
            // Only the two Export keys resolve. Any other key comes back wrapped as $(key), so
            // text shown as $(...) marks a missing string.
            var strings = new Dictionary<string, string> { ["ExportCommandRibbon"] = "Export", ["ExportCommandTooltip"] = "Exports the model" };
            var builder = new Revit.MenuBuilder.Ribbon.MenuBuilder(app, "Framing.dll",
                k => strings.TryGetValue(k, out string s) ? s : "$(" + k + ")",
                k => { askedBitmaps.Add(k); return null; },
                () => null);
            var menu = new Menu(builder);
            builder.AddMenuItem(menu.CreatePushItem<ExportCommand>());
            builder.AddMenuItem(menu.CreatePullDownItem("MB.More", "More", new List<IMenuItem> { menu.CreatePushItem<ImportCommand>(), menu.CreateSeparator() }));
            // ShowMenuItemTitle false should reach the ribbon row as items with ShowText off,
            // which is checked further down.
            builder.AddMenuItem(menu.CreateStackMenuItem(new StackMenuItem { Name = "MB.Stack", ShowMenuItemTitle = false, Items = { menu.CreatePushItem<UpCommand>(), menu.CreatePushItem<DownCommand>() } }));
            builder.AddMenuItem(menu.CreateSplitMenuItem(new SplitMenuItem { Name = "MB.Split", Title = "Split", IsSynchronizedWithCurrentItem = false, Items = { menu.CreatePushItem<LeftCommand>(), menu.CreatePushItem<RightCommand>() } }));

            builder.BuildMenu("MB.Tab", "MB.Panel");

            // The stack contributes its two push buttons directly to the panel's item list, so
            // five names appear although four items were added.
            Autodesk.Revit.UI.RibbonPanel panel = Assert.Single(app.GetRibbonPanels("MB.Tab"));
            IList<Autodesk.Revit.UI.RibbonItem> items = panel.GetItems();
            Assert.Equal(new[] { "ExportCommand", "MB.More", "UpCommand", "DownCommand", "MB.Split" }, items.Select(i => i.Name));
            var export = (PushButton)items[0];
            Assert.Equal(typeof(ExportCommand).FullName, export.ClassName);
            Assert.Equal("Framing.dll", export.AssemblyName);
            Assert.Equal(new[] { "Export", "Exports the model" }, new[] { export.ItemText, export.ToolTip });
            Assert.Contains("ExportCommand16", askedBitmaps);
            Assert.Contains("ExportCommand32", askedBitmaps);
            Assert.Equal("https://vendor.example/products/bim-solutions/", export.GetContextualHelp().HelpPath);
            Assert.Equal(typeof(ImportCommand).FullName, Assert.Single(((PulldownButton)items[1]).GetItems()).ClassName);

            // On the ribbon source the stack stays a single row, unlike in GetItems above, so
            // index 2 is the row and index 3 is the split button.
            RibbonPanelSource source = ComponentManager.Ribbon.Tabs.Single(t => t.Id == "MB.Tab").Panels.Single().Source;
            var row = Assert.IsType<RibbonRowPanel>(source.Items[2]);
            Assert.Equal("%MB.Stack", row.Id);
            Assert.All(row.Items, i => Assert.False(i.ShowText));
            var split = Assert.IsType<RibbonSplitButton>(source.Items[3]);
            Assert.False(split.IsSynchronizedWithCurrentItem);
            Assert.EndsWith("%RightCommand", Assert.Single(split.Items).Id);

            // The visibility update takes the tab, the panel and the item name, and afterwards the
            // Export button reports itself as not visible.
            builder.UpdateMenuItemVisibility("MB.Tab", "MB.Panel", "ExportCommand");
            Assert.False(export.Visible);
        }

        [Fact]
        public void AnUnnamedPulldownInAStackIsLeftOut()
        {
            var builder = new Revit.MenuBuilder.Ribbon.MenuBuilder(new UIControlledApplication(), "Framing.dll", k => "$(" + k + ")", k => null, () => null);
            var menu = new Menu(builder);

            // A PulldownMenuItem created directly has no name, and CreateStackMenuItem drops it
            // rather than failing, so only UpCommand remains.
            var stack = (StackMenuItem)menu.CreateStackMenuItem(new StackMenuItem { Name = "MB.Stack", Items = { new PulldownMenuItem(), menu.CreatePushItem<UpCommand>() } });

            Assert.Equal(new[] { "UpCommand" }, stack.Items.Select(i => i.Name));
        }
    }
}
