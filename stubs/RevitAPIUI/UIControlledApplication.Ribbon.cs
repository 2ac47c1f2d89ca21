// Stand-in for the Revit host (RevitAPIUI): the ribbon tabs and panels an add-in creates at start-up,
// and the Idling event. Tabs and panels are kept in the one ribbon (Autodesk.Windows.ComponentManager),
// so they can be read back there or through GetRibbonPanels.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI.Events;
using AdWindows = Autodesk.Windows;

namespace Autodesk.Revit.UI
{
    public partial class UIControlledApplication
    {
        /// <summary>The tab that panels created without a tab name go on.</summary>
        public const string AddInsTabName = "Add-Ins";
        private static readonly List<RibbonPanel> panels = new List<RibbonPanel>();

        public event EventHandler<IdlingEventArgs> Idling;

        /// <summary>Host side: Revit has nothing to do and raises Idling.</summary>
        public void RaiseIdling() => Idling?.Invoke(this, new IdlingEventArgs());
        /// <summary>Host side, as Revit does it: the running session is the sender.</summary>
        public void RaiseIdling(UIApplication session) => Idling?.Invoke(session, new IdlingEventArgs());

        public void CreateRibbonTab(string tabName)
        {
            if (FindTab(tabName) != null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("A tab named \"" + tabName + "\" already exists.");
            AdWindows.ComponentManager.Ribbon.Tabs.Add(new AdWindows.RibbonTab { Id = tabName, Title = tabName });
        }

        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            if (FindTab(AddInsTabName) == null) CreateRibbonTab(AddInsTabName);
            return CreateRibbonPanel(AddInsTabName, panelName);
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            AdWindows.RibbonTab tab = FindTab(tabName) ?? throw new Autodesk.Revit.Exceptions.ArgumentException("There is no tab named \"" + tabName + "\".");
            if (GetRibbonPanels(tabName).Any(p => p.Name == panelName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The tab \"" + tabName + "\" already has a panel named \"" + panelName + "\".");
            var adPanel = new AdWindows.RibbonPanel();
            adPanel.Source.Id = "CustomCtrl_%" + tabName + "%" + panelName;
            adPanel.Source.Title = panelName;
            tab.Panels.Add(adPanel);
            var panel = new RibbonPanel(tabName, panelName, adPanel);
            panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels() => GetRibbonPanels(AddInsTabName);

        public List<RibbonPanel> GetRibbonPanels(string tabName) => panels.Where(p => p.TabName == tabName).ToList();

        private static AdWindows.RibbonTab FindTab(string tabName) => AdWindows.ComponentManager.Ribbon.Tabs.FirstOrDefault(t => t.Id == tabName);
    }
}
