using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// Base of the settings view models that build one group of rule rows (a tab of the
    /// configuration dialog) for a framing component with a beam type: T connections, opening
    /// trimmers, layered types. Holds the document, the beam type cache, the configuration type
    /// and the types filter the rows are filled from, and the rule rows themselves; every change
    /// of a row reaches <see cref="PropertyChangedMy"/>.
    /// </summary>
    public class ComponentWithTypeVM : IRuleParameterExtendedProvider, INotifyPropertyChanged
    {
        /// <summary>Prefix of the row captions inside a group (indentation in the dialog).</summary>
        public static string GroupIdent = "    ";

        /// <summary>Length format of the length rows; empty = the document's units.</summary>
        public static string LengthFormat = "";

        protected TypesFilter _typesFilter;

        protected ObservableCollectionEx<RuleParameterExtended> _ruleParameters = new ObservableCollectionEx<RuleParameterExtended>();

        /// <summary>Document the rows are created for.</summary>
        protected Document dma;

        /// <summary>Configuration type given to <see cref="Init"/>.</summary>
        protected ConfigurationType ct;

        public ComponentWithTypeVM(TypesFilter typesFilter)
        {
            _typesFilter = typesFilter;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Beam types (per material) offered in the type rows.</summary>
        [XmlIgnore]
        public BeamTypesCahce GlobalBeams { get; set; }

        public string GroupName { get; set; } = "";

        public string DisplayName { get; set; }

        [XmlIgnore]
        public string TAG { get; set; }

        [XmlIgnore]
        public StudType StudsType { get; set; }

        public ObservableCollectionEx<RuleParameterExtended> RuleParameters
        {
            get { return _ruleParameters; }
            set
            {
                _ruleParameters = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts a new set of rows for the document, beam cache and configuration type; row
        /// changes are routed to <see cref="PropertyChangedMy"/>.
        /// </summary>
        public void Init(Document doc, BeamTypesCahce beamCache, ConfigurationType ct)
        {
            dma = doc;
            GlobalBeams = beamCache;
            this.ct = ct;
            _ruleParameters = new ObservableCollectionEx<RuleParameterExtended>();
            _ruleParameters.SetPropertyChangedEventHandler(PropertyChangedMy);
            OnPropertyChanged(nameof(RuleParameters));
        }

        /// <summary>A row of <see cref="RuleParameters"/> changed; the derived groups react here.</summary>
        public virtual void PropertyChangedMy(object sender, PropertyChangedEventArgs e)
        {
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
