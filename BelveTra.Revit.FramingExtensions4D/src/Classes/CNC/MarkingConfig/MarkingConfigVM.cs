using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelveTra.Common.Filtering.Model;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig
{
    /// <summary>
    /// A CNC marking configuration (one XML file of the marking configurations folder): which
    /// framing members, parts and wooden details are marked, by their filter rules.
    /// </summary>
    public partial class MarkingConfigVM : INotifyPropertyChanged
    {
        public string GUID { get; set; } = Guid.NewGuid().ToString();

        public string ConfigurationName { get; set; } = "";

        /// <summary>The saved filter rules of the structural framing, the parts and the wooden details.</summary>
        public FilteringRules FilterRules { get; set; } = new FilteringRules();

        public FilteringRules FilterPartsRules { get; set; } = new FilteringRules();

        public FilteringRules FilterDetailsRules { get; set; } = new FilteringRules();

        /// <summary>The filters being edited, set from the rules above when the window opens.</summary>
        [XmlIgnore]
        public FilteringBy3ViewModel<Element, Parameter, object> FilteringVM { get; set; }

        [XmlIgnore]
        public FilteringBy3ViewModel<Element, Parameter, object> FilteringPartsVM { get; set; }

        [XmlIgnore]
        public FilteringBy3ViewModel<Element, Parameter, object> FilteringDetailsVM { get; set; }

        /// <summary>
        /// A file saved without a group of filter rules gets the empty rules of that group.
        /// </summary>
        public void AddMissingConfigItems()
        {
            if (FilterRules == null) FilterRules = new FilteringRules();
            if (FilterPartsRules == null) FilterPartsRules = new FilteringRules();
            if (FilterDetailsRules == null) FilterDetailsRules = new FilteringRules();
        }

        /// <summary>
        /// The folder the configurations are kept in (as the advanced CNC settings keep theirs), created if missing.
        /// </summary>
        public static string GetPath(string configurationsDirectory)
        {
            try
            {
                Directory.CreateDirectory(configurationsDirectory);
            }
            catch
            { }
            return configurationsDirectory;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
