/*
 * Code-behind for a XAML resource dictionary; the constructor adds no setup.
 */
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    public partial class AdvancedSettingsTabTemplates : ResourceDictionary
    {
        public AdvancedSettingsTabTemplates() { }
    }
}
