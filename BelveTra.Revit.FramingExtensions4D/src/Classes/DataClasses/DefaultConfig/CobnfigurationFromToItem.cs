/*
 * Models one row of a range table, a From/To span with preassembly flags and a chosen
 * configuration, and raises PropertyChanged so bound views refresh. The chosen configuration is
 * checked against the template list on each read and replaced by a placeholder entry with GUID
 * "-1" when a non-empty list lacks it. The SetAllTemplates overloads swap that list and then
 * reassign the previous choice so the check runs against the new list. A static helper loads the
 * dimensioning configurations and seeds a default when the repository holds none.
 */
using Ac.Mui;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB.Structure;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    public class CobnfigurationFromToItem : INotifyPropertyChanged
    {

        #region NotifyChanges
        /// <summary>
        /// Backing field for IsSelectedCellEdited, whose setter raises no change notification,
        /// unlike most properties here.
        /// </summary>
        private bool _isSelectedEdited = false;

        [System.Xml.Serialization.XmlIgnore()]
        public bool IsSelected { get; set; }

        [System.Xml.Serialization.XmlIgnore()]
        public bool IsSelectedCellEdited
        {
            get { return _isSelectedEdited; }
            set
            {
                _isSelectedEdited = value;
            }
        }

        private double _from = 0;
        public double From
        {
            get { return _from; }
            set
            {
                _from = value;
                OnPropertyChanged("From");
            }
        }

        /// <summary>
        /// Default upper bound of a new row; From starts at 0.
        /// </summary>
        private double _to = 0.328083989501312;
        public double To
        {
            get { return _to; }
            set
            {
                _to = value;
                OnPropertyChanged("To");
            }
        }

        private bool _isPreassembled;
        public bool IsPreassembled
        {
            // The opening-element flag is only kept while the row itself is preassembled, so a
            // read can clear it and raise its PropertyChanged from inside this getter.
            get
            {
                if (!_isPreassembled && IsOpeningElementPreassembled)
                {
                    IsOpeningElementPreassembled = false;
                }
                return _isPreassembled;
            }
            set
            {
                _isPreassembled = value;
                OnPropertyChanged("IsPreassembled");
                // Same rule as the getter, so unticking IsPreassembled also unticks the dependent
                // flag at once.
                if (!_isPreassembled && IsOpeningElementPreassembled)
                {
                    IsOpeningElementPreassembled = false;
                }
            }
        }

        private bool _isOpeningElementPreassembled;
        public bool IsOpeningElementPreassembled
        {
            get
            {
                return _isOpeningElementPreassembled;
            }
            set
            {
                _isOpeningElementPreassembled = value;
                OnPropertyChanged("IsOpeningElementPreassembled");
            }
        }

        private ObservableCollectionWithItemChangeEvent<GuidAndName> _allTeplates;

        private bool _isLinkWithConfiguration;
        public bool IsLinkWithConfiguration
        {
            get { return _isLinkWithConfiguration; }
            set
            {
                _isLinkWithConfiguration = value;
                OnPropertyChanged("IsLinkWithConfiguration");
            }
        }

        /// <summary>
        /// Starts on the placeholder entry, so reads never return null before a real selection is
        /// made.
        /// </summary>
        private GuidAndName _ConfigurationGUID = GetNoneConfig();
        public GuidAndName ConfigurationGUID
        {
            get
            {
                // With a null or empty list the stored value is returned unchecked. With templates
                // "A" and "B" and a stored "C", the read returns the "-1" entry and overwrites the
                // field, so "C" is lost.
                if (AllTemplates != null && AllTemplates.Count > 0)
                {
                    if (!AllTemplates.Any((x) => x.GUID == _ConfigurationGUID.GUID))
                    {

                        _ConfigurationGUID = GetNoneConfig();
                    }
                }

                return _ConfigurationGUID;
            }
            set
            {
                // Null assignments are ignored and keep the previous selection.
                if (value != null)
                {
                    _ConfigurationGUID = value; OnPropertyChanged("ConfigurationGUID");
                }
            }
        }



        public static GuidAndName GetNoneConfig()
        {
            // Builds a new instance on each call with a localized caption.
            return new GuidAndName("-1", Localization.GetString("globalCaptionSelectConfiguration"));
        }

        #endregion

        #region Costructor

        public CobnfigurationFromToItem()
        {

        }
        /// <summary>
        /// Writes the fields directly, so no PropertyChanged is raised during construction.
        /// </summary>
        public CobnfigurationFromToItem(double from, double to)
        {
            _from = from;
            _to = to;
        }

        #endregion

        #region Methods

        [System.Xml.Serialization.XmlIgnore()]
        public ObservableCollectionWithItemChangeEvent<GuidAndName> AllTemplates
        {
            get { return _allTeplates; }
            set
            {
                _allTeplates = value;
                OnPropertyChanged("AllTemplates");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying the handler first means a subscriber leaving between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public void SetAllTemplates(List<GuidAndName> allTemplates)
        {
            // The selection is copied before the list changes. Reassigning it through the setter
            // raises ConfigurationGUID, so bindings re-read it and the getter falls back to the
            // placeholder if the new list lacks that GUID.
            GuidAndName selectedItem = new GuidAndName(_ConfigurationGUID.GUID, _ConfigurationGUID.Name);
            this.AllTemplates = new ObservableCollectionWithItemChangeEvent<GuidAndName>(allTemplates);
            this.ConfigurationGUID = selectedItem;
        }

        /// <summary>
        /// Unlike the List overload, this stores the caller's collection itself rather than
        /// wrapping it in a new one.
        /// </summary>
        public void SetAllTemplates(ObservableCollectionWithItemChangeEvent<GuidAndName> allTemplates)
        {
            GuidAndName selectedItem = new GuidAndName(_ConfigurationGUID.GUID, _ConfigurationGUID.Name);
            this.AllTemplates = allTemplates;
            this.ConfigurationGUID = selectedItem;
        }

        /// <summary>
        /// Returns the base info from the repository. When the repository has no configurations, it
        /// appends one default, taken from the example file when that loads or otherwise built
        /// empty.
        /// </summary>
        public static List<FrameInfoOpeningConfig> GetAllDimensioningConfigsFull(FrameConfigurationData confData, StructuralMaterialType mt, BeamTypesCahce beamCache, CustomConnectionBase studBlock)
        {
            FrameInfoOpeningConfigRepository<FrameInfoOpeningConfig> rep =
                new FrameInfoOpeningConfigRepository<FrameInfoOpeningConfig>(FrameInfoOpeningConfig.GetPath(confData, true), studBlock, mt, beamCache, WallOpeningType.Undefined, true);
            //Получаем сначала список для дефолтной конфигурации
            List<FrameInfoOpeningConfig> result = rep.GetConfigBaseInfo(false);
            //Если список пустой - то проверим имеется ли дефолтный шаблон

            if (!rep.Configurations.Any())
            {
                // The example file is looked for under the "Metric" folder of the component
                // library path.
                string defaultPath = System.IO.Path.Combine(System.IO.Path.Combine(ConfigAppDomain.GetComponentLibaryPath(), "Metric"), "Example ConfigurationD.xml"
);
                // The "as" cast yields null when the file does not produce a
                // FrameInfoOpeningConfig, which sends control to the empty-config branch.
                FrameInfoOpeningConfig defaultConfig = ApplicationData.DeserializeXml(typeof(FrameInfoOpeningConfig), defaultPath) as FrameInfoOpeningConfig;
                if (defaultConfig != null)
                {
                    defaultConfig.Persist(confData, "", false);
                }
                else
                {
                    defaultConfig = new FrameInfoOpeningConfig() { IsEmptyAndInitalizedFromDefaultConstructor = true };
                    // The placeholder is persisted under "SelectConfiguration", and its display
                    // name is set only after Persist returns.
                    defaultConfig.Persist(confData, "SelectConfiguration", false);
                    defaultConfig.ConfigurationName = "-- Select Configuration --";
                }
                // Only this branch adds to the repository's result list.
                result.Add(defaultConfig);
            }
            return result;
        }

        #endregion
    }
}
