/*
 * Describes an additional vertical element type for XML storage, building on CommonTypeInfoBase
 * and adding grouping, count and placement options. Both constructors fix the group name and stud
 * type. Settings are created on first read by migrating from this instance's own values. Several
 * placement properties are never written to XML, so after loading they keep their initializer
 * defaults.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical {
    /// <summary>
    /// These registrations let XmlSerializer write and read the two derived create-data types
    /// wherever this type is declared.
    /// </summary>
    [XmlInclude(typeof(AdditionalVerticalAdditionalStudCreateData))]
    [XmlInclude(typeof(AdditionalVerticalCreateData))]
    public class AdditionalVerticalInfo : CommonTypeInfoBase, IRuleParameterExtendedProvider, INotifyPropertyChanged {
        private AdditionalVerticalBlockSettings _settings;

        public AdditionalVerticalBlockSettings Settings {
            get {
                // When nothing was assigned or deserialized, settings are built from this object
                // and cached, so migration runs once per instance.
                if (_settings == null) {
                    _settings = AdditionalVerticalBlockSettingsUtils.Migrate (this);
                }
                return _settings;
            }
            // Assigning null is allowed and makes the next read migrate again.
            set { _settings = value; }
        }

        public string DisplayName { get; set; }
        public string GroupUid { get; set; }
        public int NumberInGroup { get; set; }
        public bool DeleteGroup { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        [XmlIgnore]
        public string TAG { get => "AdditionalVer"; set { } }

        /// <summary>
        /// Both constructors copy this value into GroupName.
        /// </summary>
        private string _groupName = "VerAdditionalElements";

        [XmlIgnore]
        public StudType StudsType { get; set; } = StudType.VerAdditionalElementStud;

        /// <summary>
        /// Задаем количество, экземпляров этого семейства при добавлении
        /// </summary>
        public int Number { get; set; } = 1;

        /// <summary>
        /// Растояние между собранными вместе семействами  по умолчанию 1 мм
        /// </summary>
        public double Spacing { get; set; } = 1;

        /// <summary>
        /// Not persisted, so a loaded instance starts with a fresh PreasembledInfo.
        /// </summary>
        [XmlIgnore]
        public PreasembledInfo Preassembled { get; set; } = new PreasembledInfo ();

        //От выделленного элемента
        public InsertDirection DirectionFromSelected { get; set; } = InsertDirection.Right;

        public double DistanceFromLock { get; set; } = 0;

        public MeasureDirection LockDirectionForm { get; set; } = MeasureDirection.FromSelected;

        public double Offset { get; set; } = 0;

        public bool BuildInPlace { get; set; } = false;
        public BridgingCutType CutType { get; set; } = BridgingCutType.OtherElementsCutsBridgingElement;
        public BraceAddPossiton AddToSide { get; set; } = BraceAddPossiton.ToCenter;

        public AdditionalVerticalInfo () {
            GroupName = _groupName;
            StudsType = StudType.VerAdditionalElementStud;
        }
        /// <summary>
        /// The base constructor runs first, so any group name it takes from the source type is then
        /// replaced by the fixed one.
        /// </summary>
        public AdditionalVerticalInfo (CommonTypeInfoBase type) : base (type) {
            GroupName = _groupName;
            StudsType = StudType.VerAdditionalElementStud;
        }

        /// <summary>
        /// XmlSerializer calls each ShouldSerializeX method, and returning false keeps that
        /// property out of the XML. On load it keeps its initializer value, for example Right here,
        /// 0 for Offset and 1 for Spacing.
        /// </summary>
        [EditorBrowsable (EditorBrowsableState.Never)]
        public bool ShouldSerializeDirectionFromSelected() { return false; }

        [EditorBrowsable (EditorBrowsableState.Never)]
        public bool ShouldSerializeDistanceFromLock() { return false; }

        [EditorBrowsable (EditorBrowsableState.Never)]
        public bool ShouldSerializeLockDirectionForm() { return false; }

        [EditorBrowsable (EditorBrowsableState.Never)]
        public bool ShouldSerializeOffset() { return false; }

        [EditorBrowsable (EditorBrowsableState.Never)]
        public bool ShouldSerializeBuildInPlace() { return false; }

        [EditorBrowsable (EditorBrowsableState.Never)]
        public bool ShouldSerializeAddToSide() { return false; }

        /// <summary>
        /// Spacing is excluded while Number is still serialized.
        /// </summary>
        [EditorBrowsable (EditorBrowsableState.Never)]
        public bool ShouldSerializeSpacing() { return false; }
    }
}
