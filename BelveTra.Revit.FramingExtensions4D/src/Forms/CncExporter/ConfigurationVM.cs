using System.ComponentModel;
using BelveTra.Revit.FramingExtensions4D.Forms.CncExporter.DataClasses;

namespace BelveTra.Revit.FramingExtensions4D.Forms.CncExporter
{
    /// <summary>
    /// Configuration shown in the CNC exporter tree window (ConfigTreeWindowCncExporterVM); its main
    /// node edits the export settings.
    /// </summary>
    public class ConfigurationVM : INotifyPropertyChanged
    {
        private CNCExportSettings _mainSettings = new CNCExportSettings();

        public CNCExportSettings MainSettings
        {
            get { return _mainSettings; }
            set
            {
                _mainSettings = value;
                OnPropertyChanged("MainSettings");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
