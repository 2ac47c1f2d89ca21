/*
 * Holds the user's choices for how a generated view is shown: its discipline, its display style
 * and whether frame and sheeting get dimensions. GetConfig loads these choices from an XML file in
 * application data, or falls back to defaults, and records the file name so that a later Persist
 * writes back to the same file. SetView applies the discipline and display style choices to a
 * Revit view. Only DimensionFrameAndSheeting raises PropertyChanged, so bound UI is refreshed only
 * when that flag changes.
 */
using Autodesk.Revit.DB;
using BelveTra.Utilities;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.WPFStyles;
using BelveTra.Revit.Extentions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    public class GraphicsConfig : INotifyPropertyChanged
    {
        /// <summary>
        /// GetConfig always overwrites this file name. It stays at this default only when the
        /// object is built with the plain constructor.
        /// </summary>
        private string _configFileName = "GraphicsConfig.xml";
        bool _structuralDiscipline = true;
        bool _shadedDisplayStyle = true;
        bool _dimensionFrameAndSheeting = true;

        /// <summary>
        /// Starts hidden. Its setter raises no change notification, so bound UI does not refresh
        /// when it changes.
        /// </summary>
        private bool __dimensionFrameAndSheetingVisible = false;

        public bool StructuralDiscipline
        {
            get { return _structuralDiscipline; }
            set { _structuralDiscipline = value; }
        }

        public bool ShadedDisplayStyle
        {
            get { return _shadedDisplayStyle; }
            set { _shadedDisplayStyle = value; }
        }

        public bool DimensionFrameAndSheeting
        {
            get { return _dimensionFrameAndSheeting; }
            set
            {
                _dimensionFrameAndSheeting = value;
                // This is the only setter that notifies listeners.
                OnPropertyChanged("DimensionFrameAndSheeting");
            }
        }

        public bool DimensionFrameAndSheetingVisible
        {
            get { return __dimensionFrameAndSheetingVisible; }
            set { __dimensionFrameAndSheetingVisible = value; }
        }

        public GraphicsConfig()
        {

        }

        /// <summary>
        /// Any serialization failure is swallowed, so the caller cannot tell whether the file was
        /// written.
        /// </summary>
        public void Persist()
        {
            try
            {
                AppDomainUtils.ApplicationData.SerializeXml(this, this._configFileName);
            }
            catch
            {
            }
        }

        public static GraphicsConfig GetConfig(string xmlName)
        {
            try
            {
                // The `as` cast turns a result of the wrong type into null, which falls through to
                // the defaults below.
                var config = AppDomainUtils.ApplicationData.DeserializeXml(typeof(GraphicsConfig), xmlName) as GraphicsConfig;

                if (config != null)
                {
                    config._configFileName = xmlName;
                    return config;
                }
            }
            catch
            {
            }

            // Reached when the file is missing, fails to load or holds the wrong type. The result
            // is a default object (all three flags true) bound to the requested file name.
            var c = new GraphicsConfig();
            c._configFileName = xmlName;

            return c;
        }

        /// <summary>
        /// Each setting has its own try, so a failure to set the discipline does not stop the
        /// display style from being applied.
        /// </summary>
        public void SetView(Autodesk.Revit.DB.View v)
        {
            try
            {
                if (v != null)
                {
                    try
                    {
                        // The view is asked first whether it allows the change. Views that refuse
                        // it are left untouched instead of being forced.
                        if (v.CanModifyViewDiscipline())
                        {
                            if (StructuralDiscipline)
                            {
                                v.Discipline = ViewDiscipline.Structural;
                            }
                            else
                            {
                                v.Discipline = ViewDiscipline.Architectural;
                            }
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        if (v.CanModifyDisplayStyle())
                        {
                            if (ShadedDisplayStyle)
                            {
                                // True selects shading with edges; false selects hidden-line
                                // display.
                                v.DisplayStyle = DisplayStyle.ShadingWithEdges;
                            }
                            else
                            {
                                v.DisplayStyle = DisplayStyle.HLR;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Occurs when a property value has been changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies that the property with the specified name has been changed.
        /// </summary>
        /// <param name="name"> Name of the property that has been changed. </param>
        public void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion


    }
}
