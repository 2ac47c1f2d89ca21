// Stand-in for the Revit host (RevitAPIUI): dockable panes. An add-in registers a pane with its provider at
// start-up (RegisterDockablePane); Revit asks the provider for the pane's content when it builds its window
// (SetupDockablePane; the host stand-in does that and reports it); commands show and hide the pane by its id.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.UI
{
    public enum DockPosition { Floating = 0, Left = 1, Right = 2, Top = 3, Bottom = 4, Tabbed = 5 }

    public class DockablePaneId
    {
        public DockablePaneId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
    }

    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; } = DockPosition.Tabbed;
    }

    public class DockablePaneProviderData
    {
        public DockablePaneState InitialState { get; set; } = new DockablePaneState();
        public System.Windows.FrameworkElement FrameworkElement { get; set; }
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class DockablePane
    {
        private static readonly List<DockablePane> registered = new List<DockablePane>();
        private bool _shown;

        private DockablePane(DockablePaneId id, string title, IDockablePaneProvider provider) { Id = id; _title = title; Provider = provider; }

        public DockablePaneId Id { get; }
        private readonly string _title;
        public string GetTitle() => _title;
        /// <summary>Host side: the provider that fills the pane.</summary>
        public IDockablePaneProvider Provider { get; }
        /// <summary>Every pane registered in this session, in order.</summary>
        public static IList<DockablePane> Registered => registered.ToList();

        public bool IsShown() => _shown;
        public void Show() => _shown = true;
        public void Hide() => _shown = false;

        internal static void Register(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            if (Find(id) != null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("A dockable pane with id " + id.Guid + " is already registered.");
            registered.Add(new DockablePane(id, title, provider));
        }

        internal static DockablePane Find(DockablePaneId id) => registered.FirstOrDefault(p => p.Id.Guid == id.Guid);

        internal static DockablePane Get(DockablePaneId id) =>
            Find(id) ?? throw new Autodesk.Revit.Exceptions.ArgumentException("No dockable pane with id " + id.Guid + " is registered.");
    }

    public partial class UIControlledApplication
    {
        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider) => DockablePane.Register(id, title, provider);
        public DockablePane GetDockablePane(DockablePaneId id) => DockablePane.Get(id);
    }

    public partial class UIApplication
    {
        public DockablePane GetDockablePane(DockablePaneId id) => DockablePane.Get(id);
    }
}
