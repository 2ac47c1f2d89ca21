/*
 * Builds the workshop configuration window for wall frames, binds a configuration manager to it
 * with the document and the configuration to open first, and shows the window modally.
 */
using System;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies
{
    /// <summary>
    /// Opens the workshop drawing configurations in the configuration window, with the
    /// configuration manager bound to it.
    /// </summary>
    public class FramingWorkshopConfigShower
    {
        private readonly Document _doc;

        public FramingWorkshopConfigShower(Document doc)
        {
            _doc = doc;
        }

        public MainWindow Form { get; private set; }

        public ConfigManager ConfigManager { get; private set; }

        [Obsolete("The window is made and bound here; show it with ShowDialog.")]
        public FramingWorkshopConfigShower InitWorkshopDrawingForm(string activeConfigurationName, bool isEditWorkshopConfiguration)
        {
            // The window must exist before the manager is made, because the manager is given it.
            // Form and ConfigManager stay null until this method runs, so calling ShowDialog first
            // throws.
            Form = new MainWindow(FrameHostType.WallFrame);
            ConfigManager = new ConfigManager(Form, _doc, activeConfigurationName);
            return this;
        }

        public bool? ShowDialog() => Form.ShowDialog();
    }
}
