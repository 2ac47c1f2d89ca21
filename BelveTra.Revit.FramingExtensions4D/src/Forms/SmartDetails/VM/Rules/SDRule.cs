/*
 * A Revit smart-details rule view model that holds detail, X axis, Y axis and connection settings
 * and keeps them consistent as the user edits them. When settings objects are assigned, their
 * family symbols are checked against the document through SmartDetailsCacheController, and the
 * outcome sets the tab and group box header colors and the detail header text. Change events from
 * DetailSettings, from XAxis and from the rule's own OnPropertyChanged all go to
 * DetailSettingsPropertyChanged, which resets dependent options. Connection settings events go to
 * ConnTypeSettings_PropertyChanged instead. The Is...Rule predicates classify a rule by its
 * runtime subclass.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;

using Autodesk.Revit.DB;

using Ac.Mui;
using Localization = Ac.Mui.Localization;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules {
    /// <summary>
    /// Members marked XmlIgnore are not written by XmlSerializer; the other public settings
    /// properties are serialized, and deserializing them runs the setter checks below.
    /// </summary>
    public class SDRule : ICloneable, INotifyPropertyChanged {
        private DetailSettings _detailSettings;
        private XAxisSettings _xAxis;
        private ConnTypeSettings _connTypeSettings;
        private YAxisSettings _yAxis;
        private bool _isSplitRule;
        private string _description;
        /// <summary>
        /// Both header colors start as NotSelected and are only changed by the DetailSettings
        /// setter and the change handlers.
        /// </summary>
        private CustomTabControlHeaderColor _customTabHeaderColor = CustomTabControlHeaderColor.NotSelected;
        private CustomTabControlHeaderColor _customGroupBoxHeaderColor = CustomTabControlHeaderColor.NotSelected;
        [XmlIgnore]
        public string RuleName = "";
        [XmlIgnore]
        public string BaseImage = "";
        [XmlIgnore]
        public int SelectedTreeNodeIndex = 1;
        /// <summary>
        /// MissingEUid and missingNameOfEl record the detail symbol that was last reported missing.
        /// The handler compares against them later to decide whether the orange warning still
        /// applies.
        /// </summary>
        [XmlIgnore]
        public string MissingEUid = "";
        [XmlIgnore]
        public string missingNameOfEl = "";

        /// <summary>
        /// XAxis is assigned before ConnTypeSettings because the ConnTypeSettings setter copies
        /// XAxis.Location into LocationName. DetailSettings comes last, so its color logic runs
        /// once the other objects exist.
        /// </summary>
        public SDRule() {
            XAxis = new XAxisSettings { DisplayName = "X" };
            YAxis = new YAxisSettings { DisplayName = "Y" };
            ConnTypeSettings = new ConnTypeSettings() { DisplayName = "C" };
            DetailSettings = new DetailSettings();
        }


        public string Description {
            get => _description;
            set {
                _description = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// DetailSettings for each Rule
        /// </summary>
        public DetailSettings DetailSettings {
            get { return _detailSettings; }
            // Every assignment recomputes the header colors and DisplayHeaderName from
            // InsertDetails and FamilySymbolID. It then subscribes DetailSettingsPropertyChanged,
            // so later edits keep them current.
            set {
                _detailSettings = value;
                if (_detailSettings != null) {
                    if (DetailSettings.InsertDetails == true) {
                        if (DetailSettings.FamilySymbolID != -1) {
                            // When the symbol is found, both the unique id and the integer id are
                            // refreshed from the document. This keeps the stored values matched to
                            // the symbol as it exists there.
                            var element = SmartDetailsCacheController.CheckElementInDocument(DetailSettings);
                            if (element != null) {
                                DetailSettings.FamilySymboUID = element.UniqueId;
                                DetailSettings.FamilySymbolID = element.Id.IntegerValue;
                                CustomGroupBoxHeaderColor = CustomTabControlHeaderColor.NotSelected;
                                CustomTabHeaderColor = CustomTabControlHeaderColor.Green;
                                DetailSettings.DisplayHeaderName = Localization.GetString("labelDetail");
                            }
                            else {
                                // A second lookup is made before the symbol is treated as missing.
                                // Only when it also returns null does the rule show the not-found
                                // warning.
                                element = SmartDetailsCacheController.CheckElementInDocument(DetailSettings);
                                if (element != null) {
                                    DetailSettings.FamilySymboUID = element.UniqueId;
                                    DetailSettings.FamilySymbolID = element.Id.IntegerValue;
                                    CustomGroupBoxHeaderColor = CustomTabControlHeaderColor.NotSelected;
                                    CustomTabHeaderColor = CustomTabControlHeaderColor.Green;
                                    DetailSettings.DisplayHeaderName = Localization.GetString("labelDetail");
                                }
                                else {
                                    missingNameOfEl = PutIntoQuotes(DetailSettings.FamilyName, DetailSettings.FamilyTypeName);
                                    // PutIntoQuotes yields exactly this value when family and type
                                    // names are both empty. In that case there is no name to
                                    // report, so the header stays plain and uncolored.
                                    if (missingNameOfEl == "\" : \"") {
                                        MissingEUid = DetailSettings.FamilySymboUID;
                                        DetailSettings.DisplayHeaderName = Localization.GetString("labelDetail");
                                        CustomGroupBoxHeaderColor = CustomTabControlHeaderColor.NotSelected;
                                        CustomTabHeaderColor = CustomTabControlHeaderColor.NotSelected;
                                    }
                                    else {
                                        MissingEUid = DetailSettings.FamilySymboUID;
                                        // With family "Joist" and type "A_1", the header reads the
                                        // detail label, two spaces, "Joist : A__1" in quotes, then
                                        // the not-found label and a period. Both headers turn
                                        // orange.
                                        DetailSettings.DisplayHeaderName = Localization.GetString("labelDetail") + "  " + missingNameOfEl + " " + Localization.GetString("labelNotFound") + ".";
                                        CustomGroupBoxHeaderColor = CustomTabControlHeaderColor.GroupBoxOrange;
                                        CustomTabHeaderColor = CustomTabControlHeaderColor.GroupBoxOrange;
                                    }
                                }
                            }
                        }
                        else if (DetailSettings.FamilySymbolID == -1) {
                            // Details are requested but no symbol has been chosen, so only the tab
                            // is flagged orange.
                            CustomTabHeaderColor = CustomTabControlHeaderColor.GroupBoxOrange;
                            CustomGroupBoxHeaderColor = CustomTabControlHeaderColor.NotSelected;
                        }
                    }
                    else {
                        // When InsertDetails is off, a symbol that still resolves shows FullGreen.
                        // An unresolved or unset symbol shows no color.
                        if (DetailSettings.FamilySymbolID != -1) {
                            var element = SmartDetailsCacheController.CheckElementInDocument(DetailSettings);
                            if (element != null) {
                                CustomTabHeaderColor = CustomTabControlHeaderColor.FullGreen;
                                CustomGroupBoxHeaderColor = CustomTabControlHeaderColor.NotSelected;
                            }
                            else {
                                CustomTabHeaderColor = CustomTabControlHeaderColor.NotSelected;
                                CustomGroupBoxHeaderColor = CustomTabControlHeaderColor.NotSelected;
                            }
                        }
                        else {
                            CustomTabHeaderColor = CustomTabControlHeaderColor.NotSelected;
                            CustomGroupBoxHeaderColor = CustomTabControlHeaderColor.NotSelected;
                        }
                    }
                    _detailSettings.PropertyChanged += DetailSettingsPropertyChanged;
                }
            }
        }
        /// <summary>
        /// ConnTypeSettings
        /// </summary>
        public ConnTypeSettings ConnTypeSettings {
            get { return _connTypeSettings; }
            // The symbol is validated against the document. When the lookup fails, the id is reset
            // to -1 and the unique id is cleared, so a stale reference is dropped rather than
            // flagged. The connection handler is subscribed on every non-null assignment.
            set {
                _connTypeSettings = value;
                if (_connTypeSettings != null) {
                    if (XAxis != null) {
                        ConnTypeSettings.LocationName = XAxis.Location.ToString();
                    }
                    if (ConnTypeSettings.FamilySymbolID != -1) {
                        var element = SmartDetailsCacheController.CheckElementInDocument(ConnTypeSettings);
                        if (element != null) {
                            ConnTypeSettings.FamilySymboUID = element.UniqueId;
                            ConnTypeSettings.FamilySymbolID = element.Id.IntegerValue;
                        }
                        else {
                            ConnTypeSettings.FamilySymboUID = "";
                            ConnTypeSettings.FamilySymbolID = -1;
                        }
                    }
                    _connTypeSettings.PropertyChanged += ConnTypeSettings_PropertyChanged;
                }
            }
        }

        [XmlIgnore]
        public Visibility XAxisVisibility {
            // These two properties return fixed values. The connection handler still raises change
            // notifications for them, so bindings re-read them.
            get { return Visibility.Visible; }
        }
        [XmlIgnore]
        public Visibility RotateInMainSetingsVisibility {
            get { return Visibility.Collapsed; }
        }
        /// <summary>
        /// XAxisSettings
        /// </summary>
        public XAxisSettings XAxis {
            get { return _xAxis; }
            set {
                _xAxis = value;
                // The X axis handler is attached whenever an X axis object is assigned, including
                // the one created by the constructor.
                if (_xAxis != null) {
                    _xAxis.PropertyChanged += DetailSettingsPropertyChanged;
                }
            }
        }
        /// <summary>
        /// YAxisSettings
        /// </summary>
        public YAxisSettings YAxis {
            get { return _yAxis; }
            set {
                // Unlike X, no handler is attached here. Changes made inside the Y axis object do
                // not reach DetailSettingsPropertyChanged.
                _yAxis = value;
            }
        }

        /// <summary>
        /// Is Rule selected tab from smartDetails window
        /// </summary>
        public int SelectedTabIndex { get; set; }
        /// <summary>
        /// Custom Tab Header Color
        /// </summary>
        [XmlIgnore]
        public CustomTabControlHeaderColor CustomTabHeaderColor {
            get { return _customTabHeaderColor; }
            set {
                // The setter raises OnPropertyChanged, which also calls
                // DetailSettingsPropertyChanged with this property's name. That name matches none
                // of the handler's branches, so no recursion follows.
                _customTabHeaderColor = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Custom Group Box Header Color
        /// </summary>
        [XmlIgnore]
        public CustomTabControlHeaderColor CustomGroupBoxHeaderColor {
            get { return _customGroupBoxHeaderColor; }
            set {
                _customGroupBoxHeaderColor = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// If the rule is Split
        /// </summary>
        public bool IsSplitRule {
            get { return _isSplitRule; }
            set {
                _isSplitRule = value;
                // Setting true moves the tree selection to node 7. Setting false leaves
                // SelectedTreeNodeIndex as it was, with a default of 1.
                if (value) {
                    SelectedTreeNodeIndex = 7;
                }
            }
        }


        /// <summary>
        /// Each predicate below tests the runtime type with "is", so it is also true for any class
        /// that derives from the named one.
        /// </summary>
        public bool IsPointBased() {
            return IsEndPointRule() || IsSidePointRule() || IsHeightPointRule();
        }
        public bool IsEndPointRule() {
            return this is PointEndFaces;
        }
        public bool IsSidePointRule() {
            return this is PointSideFaces;
        }
        public bool IsHeightPointRule() {
            return this is PointBased;
        }
        public bool IsEndLineRule() {
            return
                this is LineEndFaces;
        }
        public bool IsSideLineRule() {
            return
                IsHorizontalSideLineRule()
                || IsVerticalSideLineRule();
        }
        public bool IsHorizontalSideLineRule() {
            return
                this is LineSideFaces;
        }
        public bool IsVerticalSideLineRule() {
            return
                this is LineVerticalSideFaces;
        }
        public bool IsHeightLineRule() {
            return this is LineTopBottomBased;
        }
        /// <summary>
        /// Any of the four Copy variants counts as a height line rule through IsHeightRule.
        /// </summary>
        public bool IsHeightLineRuleCopy() {
            return
                this is LineTopBottomBasedCopy ||
                this is LineTopBottomBasedCopy2 ||
                this is LineTopBottomBasedCopy3 ||
                this is LineTopBottomBasedCopy4;
        }
        /// <summary>
        /// Returns a copy with its own DetailSettings. The axis and connection objects are shared
        /// with this rule.
        /// </summary>
        public object Clone() {
            // The original's DetailSettings is cloned first, so the copy does not share it. A null
            // DetailSettings would throw here.
            DetailSettings cloneDetail = (DetailSettings)DetailSettings.Clone();
            var clone = (SDRule)MemberwiseClone();
            // MemberwiseClone copies the event's delegate list. Clearing it before assigning
            // DetailSettings stops the setter's header color changes from notifying the original's
            // listeners. The setter then recomputes colors and subscribes the clone's handler to
            // the cloned settings.
            clone.PropertyChanged = null;
            clone.DetailSettings = cloneDetail;
            return clone;
        }
        public void SetFamilySymbolIdByUID(Autodesk.Revit.DB.Document document) {
            // Any exception from the lookup is swallowed. If the element is not a FamilySymbol,
            // FamilySymbolID keeps its previous value.
            try {
                var element = CollectorUtils.GetElement(document, DetailSettings.FamilySymboUID);
                if (element is FamilySymbol) {
                    var symbol = element as FamilySymbol;
                    DetailSettings.FamilySymbolID = symbol.Id.IntegerValue;
                }
            }
            catch {
            }
        }
        private string PutIntoQuotes(string familyName, string typeName) {
            // Null names concatenate as empty strings. Underscores are doubled because WPF reads a
            // single underscore in header content as an access key marker and would hide it.
            string quotedValue = "\"" + familyName + " : " + typeName + "\"";
            quotedValue = quotedValue.Replace("_", "__");
            return quotedValue;
        }
        /// <summary>
        /// On Property changed
        /// </summary>
        /// <param name="name"></param>
        protected void OnPropertyChanged([CallerMemberName] string name = null) {
            // Listeners are notified first. The same change then goes through this rule's own
            // handler, so raising names such as ConnectToCategory or ConnectionDirection also
            // triggers their cascades.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            DetailSettingsPropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// DetailSettings Property Changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void DetailSettingsPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only InsertDetails and FamilySymbolID changes recompute the header state, using the
            // same four cases as the DetailSettings setter.
            if (e.PropertyName == "InsertDetails" || e.PropertyName == "FamilySymbolID") {
                if (DetailSettings.InsertDetails == true && DetailSettings.FamilySymbolID != -1) {
                    CustomTabHeaderColor = CustomTabControlHeaderColor.Green;
                    CustomGroupBoxHeaderColor = CustomTabControlHeaderColor.NotSelected;
                    DetailSettings.DisplayHeaderName = Localization.GetString("labelDetail");
                }
                else if (DetailSettings.InsertDetails == true && DetailSettings.FamilySymbolID == -1) {
                    // With an empty unique id there is nothing to look up, and only the orange tab
                    // set after this block applies.
                    if (DetailSettings.FamilySymboUID != "") {
                        var element = SmartDetailsCacheController.CheckElementInDocument(DetailSettings);
                        if (element != null) {
                            // A found element that matches the recorded missing id shows the plain
                            // label. Any other match keeps the warning if a missing name was
                            // recorded.
                            if (MissingEUid == element.UniqueId) {
                                CustomGroupBoxHeaderColor = CustomTabControlHeaderColor.NotSelected;
                                CustomTabHeaderColor = CustomTabControlHeaderColor.Green;
                                DetailSettings.DisplayHeaderName = Localization.GetString("labelDetail");
                            }
                            else {
                                if (missingNameOfEl != "") {
                                    DetailSettings.DisplayHeaderName = Localization.GetString("labelDetail") + "  " + missingNameOfEl + " " + Localization.GetString("labelNotFound") + ".";
                                    CustomGroupBoxHeaderColor = CustomTabControlHeaderColor.GroupBoxOrange;
                                }
                                else {
                                    CustomGroupBoxHeaderColor = CustomTabControlHeaderColor.NotSelected;
                                    DetailSettings.DisplayHeaderName = Localization.GetString("labelDetail");
                                }
                            }
                        }
                        else {
                            missingNameOfEl = PutIntoQuotes(DetailSettings.FamilyName, DetailSettings.FamilyTypeName);
                            if (missingNameOfEl == "\" : \"") {
                                MissingEUid = DetailSettings.FamilySymboUID;
                                DetailSettings.DisplayHeaderName = Localization.GetString("labelDetail");
                                CustomGroupBoxHeaderColor = CustomTabControlHeaderColor.NotSelected;
                            }
                            else {
                                MissingEUid = DetailSettings.FamilySymboUID;
                                DetailSettings.DisplayHeaderName = Localization.GetString("labelDetail") + "  " + missingNameOfEl + " " + Localization.GetString("labelNotFound") + ".";
                                CustomGroupBoxHeaderColor = CustomTabControlHeaderColor.GroupBoxOrange;
                            }
                        }
                    }
                    // This assignment runs after the unique id block, so on every path of this
                    // branch the tab ends orange. Only the group box color and header text differ.
                    CustomTabHeaderColor = CustomTabControlHeaderColor.GroupBoxOrange;
                }
                else if (DetailSettings.InsertDetails == false && DetailSettings.FamilySymbolID != -1) {
                    // InsertDetails is off but a symbol is set: the tab shows FullGreen when the
                    // symbol resolves and no color otherwise. The header is reset to the plain
                    // label in both cases.
                    var element = SmartDetailsCacheController.CheckElementInDocument(DetailSettings);
                    if (element != null) {
                        CustomTabHeaderColor = CustomTabControlHeaderColor.FullGreen;
                        CustomGroupBoxHeaderColor = CustomTabControlHeaderColor.NotSelected;
                    }
                    else {
                        CustomTabHeaderColor = CustomTabControlHeaderColor.NotSelected;
                        CustomGroupBoxHeaderColor = CustomTabControlHeaderColor.NotSelected;
                    }
                    DetailSettings.DisplayHeaderName = Localization.GetString("labelDetail");
                }
                else {
                    CustomTabHeaderColor = CustomTabControlHeaderColor.NotSelected;
                    CustomGroupBoxHeaderColor = CustomTabControlHeaderColor.NotSelected;
                    DetailSettings.DisplayHeaderName = Localization.GetString("labelDetail");
                }
            }
            else if (e.PropertyName == "Location") {
                ConnTypeSettings.LocationName = XAxis.Location.ToString();
                OnPropertyChanged("ConnectToCategory");
            }
            if (e.PropertyName == "ConnectToCategory") {
                OnPropertyChanged("LabelMaximalSearchingDistance");
                OnPropertyChanged("ConnectionDirection");
            }
            if (e.PropertyName == "ConnectionDirection") {
                // TopAndBottomFaces connections use the maximal gap, disable the intersection
                // family and type, and force the direction to TopAndBottom. The inequality check
                // avoids reassigning a direction that is already correct.
                if (ConnTypeSettings.ConnectionType == ConnectionType.TopAndBottomFaces) {
                    ConnTypeSettings.IsEnabledMaximalGap = true;
                    ConnTypeSettings.EnabledIntersectionFamilyAndType = false;

                    if (ConnTypeSettings.ConnectionDirection != ConnectionDirection.TopAndBottom) {
                        ConnTypeSettings.ConnectionDirection = ConnectionDirection.TopAndBottom;
                    }
                }
                else {
                    ConnTypeSettings.IsEnabledMaximalGap = false;
                    // For other types, the intersection family and type are enabled only for
                    // connection types that IsValidConnection accepts. Directions that
                    // IsFacesStrict matches fall back to Top.
                    if (ConnectionTypeExtensions.IsValidConnection(ConnTypeSettings.ConnectionType)) {
                        ConnTypeSettings.EnabledIntersectionFamilyAndType = true;
                    }
                    else {
                        ConnTypeSettings.EnabledIntersectionFamilyAndType = false;
                    }

                    if (ConnectionDirectionExtensions.IsFacesStrict(ConnTypeSettings.ConnectionDirection)) {
                        ConnTypeSettings.ConnectionDirection = ConnectionDirection.Top;
                    }
                }
            }
            if (e.PropertyName == "LayoutDirection") {
                // A ByGravityPoint X layout forces the same Y layout and disables Y offsets. Any
                // other X layout re-enables the Y layout choice and offsets but leaves the current
                // Y layout value unchanged.
                if (XAxis.LayoutDirection == LayoutDirection.ByGravityPoint) {
                    YAxis.YLayoutDirection = LayoutDirection.ByGravityPoint;
                    YAxis.EnableYOffsets = false;
                }
                else {
                    YAxis.IsEnabledYLayoutDirection = true;
                    YAxis.EnableYOffsets = true;
                }
            }
        }
        protected void ConnTypeSettings_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Start rotation is enabled when the direction is a connection. Nothing here disables
            // it again when the direction changes back.
            if (e.PropertyName == "ConnectionDirection") {
                /* When somebody choose connection direction where start section is used I have to somehow allow start rotation option in XAxis */
                if (ConnTypeSettings.ConnectionDirection.IsConnection()) {
                    XAxis.IsEnabledStartRotation = true;
                }

                OnPropertyChanged("XAxisVisibility");
                OnPropertyChanged("RotateInMainSetingsVisibility");
            }
            else if (e.PropertyName == "ConnectionType") {
                // Layouts tied to the connection end or center are reset to Center whenever the
                // connection type changes.
                if (XAxis.LayoutDirection == LayoutDirection.ConnectedEnd || XAxis.LayoutDirection == LayoutDirection.ConnectionCenter) {
                    XAxis.LayoutDirection = LayoutDirection.Center;
                }

                // This runs after the X reset, so any state the helper reads from this rule
                // already has the new X layout. A Y RealIntersection layout that the helper
                // rejects falls back to Center.
                if (YAxis.YLayoutDirection == LayoutDirection.RealIntersection && LayoutDirectionEnumUtils.AllowRealIntersectionAsYLayout(this) == false) {
                    YAxis.YLayoutDirection = LayoutDirection.Center;
                }

                // The direction default is applied after both layout resets. Given the full set of
                // ConnectionDirection values, it works on a consistent rule.
                SmartDetailsConfiguration.SetDefaultConnectionDirectionValue(this, Enum.GetValues(typeof(ConnectionDirection)));

                // L and T joins turn ReverseBeam off whenever the connection type changes to one
                // of them.
                if (ConnTypeSettings.ConnectionType.IsLtJoins() && DetailSettings.ReverseBeam) { // auto reverse beam.L or .T shape !
                    DetailSettings.ReverseBeam = false;
                }
            }
        }

        /// <summary>
        /// An L or T join rule that places its details on the top: they take no cladding width or
        /// height from the host.
        /// </summary>
        public bool IsLKwithoutWidthOnTopRule() {
            // Both conditions must hold. An L or T join located anywhere other than Top returns
            // false.
            return ConnTypeSettings.ConnectionType.IsLtJoins() && XAxis.Location == WorkShop.Location.Top;
        }

        public bool IsEndRule() {
            return IsEndPointRule() || IsEndLineRule();
        }
        public bool IsSideRule() {
            return IsSidePointRule() || IsSideLineRule();
        }
        public bool IsHeightRule() {
            return IsHeightPointRule() || IsHeightLineRule() || IsHeightLineRuleCopy();
        }

        /// <summary>
        /// True when either the Y layout or the connection type selects a real intersection.
        /// </summary>
        public bool IsRealIntersection() {
            return YAxis.YLayoutDirection == LayoutDirection.RealIntersection ||
                   ConnTypeSettings.ConnectionType == ConnectionType.HorizontalRealIntersection;
        }

        /// <summary>
        /// True when either axis lays out by gravity point. Through the LayoutDirection handler, an
        /// X gravity layout also sets Y to gravity.
        /// </summary>
        public bool IsAnyByGravityPoint() {
            return XAxis.LayoutDirection == LayoutDirection.ByGravityPoint ||
                   YAxis.YLayoutDirection == LayoutDirection.ByGravityPoint;
        }
    }
}
