/*
 * Sets up a custom framing connection for a settings UI, links it to the Revit document, and keeps
 * it in step with configuration updates from the database. The constructor only stores its inputs,
 * and CreateCustomJoinRuleParameters must run before anything else. That method stamps one type
 * identity onto the connection's UI data and definition and fills a family-symbol combo. It then
 * reconciles each item's type against the combo, builds preview data, publishes the connection as
 * one rule parameter and subscribes to JoinDatabaseConfigurationChanged.
 * UpdateCustomJoinParameters later refreshes each item's type information from the document. Each
 * of the three methods catches and discards any exception.
 */
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.CommonControls.UI.ItemsSelection;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Controlers;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model.Database;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Prism.Events;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings
{
    /// <summary>
    /// Shared base for custom king and trimmer join view models. Derived classes set DisplayName
    /// and GroupName and may add their own rule parameters to _ruleParameters before the base
    /// creation step runs.
    /// </summary>
    public class CustomJoinVmBase : RuleParameterProviderBase
    {
        /// <summary>
        /// Derived classes add to this collection directly. The XmlIgnore on the property keeps it
        /// out of XML serialization.
        /// </summary>
        protected ObservableCollectionEx<RuleParameterExtended> _ruleParameters = new ObservableCollectionEx<RuleParameterExtended>();
        [XmlIgnore]
        public ObservableCollectionEx<RuleParameterExtended> RuleParameters { get { return _ruleParameters; } set { _ruleParameters = value; } }
        protected readonly Document _doc;
        /// <summary>
        /// The connection being edited. It is exposed as CustomConnection and is read and written
        /// by every method here and in derived classes.
        /// </summary>
        protected readonly CustomConnectionBase dpo;
        private readonly TypesFilter _typesFilter;
        private readonly CustomJoinDrawDirection _drawDirection;
        private readonly bool _extendEndsEnabled;
        private readonly FrameOpeningType _openingType;
        /// <summary>
        /// The initializer is always overwritten by the constructor's argument.
        /// </summary>
        private readonly bool _isInstanceConfiguration = true;
        private bool _isJoinedBottomTrimmerWindowWindow = false;
       
        public CustomConnectionBase CustomConnection => dpo;
        protected WallJoinType _connectionType = WallJoinType.F;
        protected IEventAggregator _eventAggregator;
        public CustomJoinVmBase(CustomConnectionBase customConnection,bool extendEndsEnabled, StudType studType, bool isInstanceConfiguration, TypesFilter typesFilter, Document doc,  bool isLeft,IEventAggregator eventAggregator, FrameOpeningType openingType = FrameOpeningType.StandardOpening, WallJoinType connectionType = WallJoinType.F, bool isJoinedBottomTrimmerWindowWindow = false )
        {
            _eventAggregator = eventAggregator;
            _isJoinedBottomTrimmerWindowWindow = isJoinedBottomTrimmerWindowWindow;
            _extendEndsEnabled = extendEndsEnabled;
            _doc = doc;
            _typesFilter = typesFilter;
            _isInstanceConfiguration = isInstanceConfiguration;
            dpo = customConnection;
            // The item loop in CreateCustomJoinRuleParameters compares TAG with "VerticalNogging",
            // so with this value the stored type UID is what gets passed to each item's combo.
            TAG = "CustomHeaderSill";
            StudsType = studType;
            // isLeft true gives Left, false gives Right. The direction goes into the type identity
            // built later.
            _drawDirection = isLeft ? CustomJoinDrawDirection.Left : CustomJoinDrawDirection.Right;
            _openingType = openingType;
            _connectionType = connectionType;
        }

        /// <summary>
        /// Must be called once after construction. Each call inserts another placeholder
        /// configuration, adds another "customJoinRuleParameter" and adds another event
        /// subscription.
        /// </summary>
        public virtual void CreateCustomJoinRuleParameters(BeamTypesCahce beamCache, ConfigurationType ct, StructuralMaterialType mt, bool isReadOnly = true)
        {
            try
            {
                var ruleParameter = new RuleParameterExtended();
                // A single identity instance is shared by the UI data, the definition and the
                // preview, so all three see the same connection type.
                CustomJoinTypeIdentity typeIdentity = new CustomJoinTypeIdentity(StudsType, _drawDirection, _extendEndsEnabled, _openingType, ct, _isJoinedBottomTrimmerWindowWindow);
                typeIdentity.ConnectionType = _connectionType;
                dpo.UiData.Identity = typeIdentity;
                dpo.Definition.Identity = typeIdentity;

                ruleParameter.ComboBoxRevitVMDataContext = new ComboBoxRevitVM();

                // Fills the new parameter's combo with beam family symbols, filtered by the
                // current structural material and by the family filter and strictness for ct.
                DefaultSettingsUtilities.FillBeamTypesWithFamilySymbols(_doc, _typesFilter, beamCache, GLOBAL_STATE.GetCurrentStructuralMaterialType(), ruleParameter, GLOBAL_STATE.GetFamilyFilter(_doc, ct, false), ct, GLOBAL_STATE.GetFamilyStrictByFiltervalue(ct), false);

                // The connection reuses this combo. Each item below builds its own ComboBoxRevitVM
                // over the same Items list.
                dpo.ComboBoxRevitVMDataContext = ruleParameter.ComboBoxRevitVMDataContext;

                // This condition reduces to: instance configurations always get the placeholder,
                // and type configurations get it only when the definition has at least one item.
                // For example, a type configuration with 0 items gets no "-- Select --" entry.
                if (_isInstanceConfiguration || (!_isInstanceConfiguration && dpo.Definition.Items.Count > 0))
                {
                    CustomConnectionBaseBase emptyConfig = CustomConnectionToConnectionWithTypesConverter.ConvertToWithTypes(dpo.Definition, dpo.Definition, dpo);
                    emptyConfig.ConfigurationName = Ac.Mui.Localization.GetString("listItemSelect", "-- Select --");
                    // GUID "-1" marks the placeholder. Inserting it at index 0 puts it at the top
                    // of the list.
                    emptyConfig.GUID = "-1";
                    emptyConfig.IsConfigurationTypesValid = true;
                    dpo.UiData.AllAvailableConfigurations.Insert(0, emptyConfig);
                }

                dpo.Definition.Items.ForEachExt(x =>
                {
                    // Looks up the combo entry with the same type name and family name as the
                    // stored type definition.
                    var v = dpo.ComboBoxRevitVMDataContext.Items.FirstOrDefault(y => y.Name == x.TypeDefinition.TypeName && y.FamilyName == x.TypeDefinition.TypeFamilyName);
                    // The combo's UID is taken only when TAG is "VerticalNogging" and a match was
                    // found. Otherwise the stored UID is what the combo is asked to select.
                    x.ComboBoxRevitVMDataContext = new ComboBoxRevitVM(dpo.ComboBoxRevitVMDataContext.Items, v != null && TAG == "VerticalNogging" ? v.TypeUID : x.TypeDefinition.TypeUID);

                    // If the combo selected a different type than the stored one, the stored UID,
                    // name and family name are rewritten together so they describe the same
                    // symbol.
                    if (x.TypeDefinition.TypeUID != x.ComboBoxRevitVMDataContext.SelectedItem.TypeUID)
                    {
                        x.TypeDefinition.TypeUID = x.ComboBoxRevitVMDataContext.SelectedItem.TypeUID;
                        x.TypeDefinition.TypeName = x.ComboBoxRevitVMDataContext.SelectedItem.Name;
                        x.TypeDefinition.TypeFamilyName = x.ComboBoxRevitVMDataContext.SelectedItem.FamilyName;
                    }
                });
                dpo.Definition.Items.ForEachExt(x => x.TypeDefinition._doc = _doc);
                // Nested type definitions get the document only where they exist, which avoids
                // dereferencing a missing JoinItemDefinition or TypeDefinition.
                dpo.Definition.Items.Where(x => x.JoinItemDefinition?.TypeDefinition != null).ForEachExt(x => x.JoinItemDefinition.TypeDefinition._doc = _doc);
                // The preview lists each item's JoinItemDefinition and carries the same identity
                // as the definition.
                dpo.UiData.PreviewData = new CustomJoinVm() { Items = new ObservableCollectionEx<ItemInJoinVm>(dpo.Definition.Items.Select(x => x.JoinItemDefinition)), Identity = typeIdentity };
                // Raising this action on the definition makes the UI data report that
                // AllAvailableConfigurations changed.
                dpo.Definition.RaiseConfigurationListChangedEvent = new WeakAction(() => dpo.UiData.OnPropertyChanged("AllAvailableConfigurations"));
                dpo.Definition._eventAggregator = _eventAggregator;




                // Publishes the connection itself as the parameter value, so edits made through it
                // act on dpo directly.
                var cjri = new RuleParameterExtended();
                cjri.Name = "customJoinRuleParameter";
                cjri.ValueObject = dpo;
                RuleParameters.Add(cjri);
                _eventAggregator.GetEvent<JoinDatabaseConfigurationChanged>().Subscribe(JoinConfigurationInDatabaseChanged);
            }
            catch { }
        }

        /// <summary>
        /// Applies a database change only when the definition is linked to its configuration, has
        /// the same configuration name, and its identity maps to the same folder name. A clone is
        /// assigned so dpo does not share the published object.
        /// </summary>
        private void JoinConfigurationInDatabaseChanged(CustomConnectionBaseBase joinInDatabase)
        {
            try
            {
                if (dpo.Definition.LinkWithConfiguration == true)
                {
                    if (joinInDatabase.ConfigurationName == dpo.Definition.ConfigurationName && CustomJoinVmRepository.GetConfigurationFolderName(joinInDatabase.Identity) == CustomJoinVmRepository.GetConfigurationFolderName(dpo.Definition.Identity))
                    {
                        dpo.AssignConfigurationFromDatabase(ObjectCopier.CloneXML<CustomConnectionBaseBase>(joinInDatabase),_eventAggregator);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// For each item, reloads type info from the document and copies DepthByLayer into
        /// IsDepthDefinedByExternalSources, on the item's own type definition and, when present, on
        /// the nested one.
        /// </summary>
        public virtual void UpdateCustomJoinParameters()
        {
            try
            {
                foreach (var item in dpo.Definition.Items)
                {
                    item.TypeDefinition.UpdateTypeInfo(_doc);
                    item.TypeDefinition.IsDepthDefinedByExternalSources = item.JoinItemDefinition.DepthByLayer;
                    if (item.JoinItemDefinition?.TypeDefinition != null)
                    {
                        item.JoinItemDefinition.TypeDefinition.UpdateTypeInfo(_doc);
                        item.JoinItemDefinition.TypeDefinition.IsDepthDefinedByExternalSources = item.JoinItemDefinition.DepthByLayer;
                    }
                }
            }
            catch { }
        }
    }
}
