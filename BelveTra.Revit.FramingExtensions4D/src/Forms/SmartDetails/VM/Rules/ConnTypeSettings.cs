/*
 * Holds one rule's connection settings for the Smart Details UI and is saved with XmlSerializer,
 * which skips the members marked XmlIgnore because they are UI state or computed. Setters raise
 * change notifications. PropertyChangedMY reacts to the names ConnectionType, CategoryId,
 * ConnectToCategory and FamilySymbolID by recomputing the enable flags, forcing or resetting the
 * direction, dropping the chosen type or rebuilding its preview. Category names, type info and
 * previews are looked up in the static DetailSettings.doc. The chosen type is kept as an integer
 * id plus its UniqueId and names, and GetCategories narrows element filters to the chosen
 * category.
 */
using Ac.Mui;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml.Serialization;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules
{

    public class ConnTypeSettings : TypeElementData
    {
        private ConnectionType _connectionType;
        private ConnectionDirection _connectionDirection;
        private bool _useOnlyIntersectionFamilyNotType;
        /// <summary>
        /// These two auto-properties raise no change notification, so bound controls are not
        /// refreshed when code sets them.
        /// </summary>
        public bool PlaceDetailsByConnectedElementDirection { get; set; } = false;
        public bool PlaceDetailOnOppositeSideWhenLButt { get; set; } = false;
        
        private LTJoinsConnectionSubtype _ltJoinsConnectionSubtypeFilter = LTJoinsConnectionSubtype.All;
        private ConnectToCategory _connectToCategory = ConnectToCategory.StructuralFraming;
        private double _minimalSearchingDistance = 0;
        /// <summary>
        /// The searching range starts at 0 to 1. How the two values are read depends on
        /// ConnectionType, as the two label properties below show.
        /// </summary>
        private double _maximalSearchingDistance = 1;
        private string displayName = "Layout Correction";
        private bool isEnabledMaximalGap = true;
        private bool _enabledGroupBox = false;
        private bool _isEnabled = false;
        private bool _isEnabledIntersectionFamily = true;
        private bool _enabledIntersectionFamilyAndType = false;
        private string _familyTypeName = "";
        private string _familyName = "";
        private string _familySymboUID = "";
        private int _familySymbolID = -1;
        /// <summary>
        /// A value of -1 cast to BuiltInCategory means no category. GetCategories, CategoryId and
        /// Category all test for it, and its ElementId has the same integer value as
        /// ElementId.InvalidElementId.
        /// </summary>
        private BuiltInCategory _category = (BuiltInCategory)(-1);
        /// <summary>
        /// Holds the category's display name from the document's category table, or empty when
        /// there is no category.
        /// </summary>
        private string _name = "";

        public ConnectionFamilyTypeFilter Filter { get; set; } = new ConnectionFamilyTypeFilter();
       
        /// <summary>
        /// Frees the GDI handle that Bitmap.GetHbitmap allocates for the type preview. Disposing
        /// the managed Bitmap does not release that handle.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        public ConnTypeSettings()
        {

        }

        private bool _doNotCheckIntersectionToConnectionElementFromFoundPointInSearchDirection;

        public bool DoNotCheckIntersectionToConnectionElementFromFoundPointInSearchDirection
        {
            get
            {
                return _doNotCheckIntersectionToConnectionElementFromFoundPointInSearchDirection;
            }

            set
            {
                _doNotCheckIntersectionToConnectionElementFromFoundPointInSearchDirection = value;
                OnPropertyChanged("CheckIntersectionToConnectionElementFromFoundPointInSearchDirection");
            }
        }

        public ConnectionType ConnectionType
        {
            get { return _connectionType; }
            set
            {
                _connectionType = value;
                OnPropertyChanged("ConnectionType");
            }
        }

        public ConnectionDirection ConnectionDirection
        {
            get
            {
                // Reading turns a start- or end-specific direction into its simple form and writes
                // it back to the field, so the stored value is normalized on the first read and no
                // notification is raised. The setter stores any value as given.
                if (ConnectionDirectionExtensions.IsStartOrEndConnectionVariation(_connectionDirection))
                {
                    _connectionDirection = ConnectionDirectionExtensions.ConvertToSimpleConnectionFromStartOrEndConnection(
                        _connectionDirection);
                }
                return _connectionDirection;

            }
            set
            {
                _connectionDirection = value;
                OnPropertyChanged("ConnectionDirection");
                // Also notifies the computed flags that bound controls read, so the controls
                // re-read them.
                OnPropertyChanged("EnabledConnectionFamilyBrowser");
                OnPropertyChanged("EnabledWallJoinsSubType");
                OnPropertyChanged("EnabledAdditionalChecks");
                OnPropertyChanged("EnabledPlaceDetailOnOppositeSideWhenLButt");


            }
        }

        public ConnectToCategory ConnectToCategory
        {
            get { return _connectToCategory; }
            set
            {
                _connectToCategory = value;
                OnPropertyChanged("ConnectToCategory");
                // The maximal-distance label depends on ConnectionType. It is notified here and
                // again in the ConnectionType branch of PropertyChangedMY.
                OnPropertyChanged("LabelMaximalSearchingDistance");

            }
        }

        public double MinimalSearchingDistance
        {
            get { return _minimalSearchingDistance; }
            set
            {
                _minimalSearchingDistance = value;
                OnPropertyChanged("MinimalSearchingDistance");
            }
        }

        public double MaximalSearchingDistance
        {
            get { return _maximalSearchingDistance; }
            set
            {
                _maximalSearchingDistance = value;
                OnPropertyChanged("MaximalSearchingDistance");
            }
        }

        /// <summary>
        /// Not serialized, so after loading it keeps the default "Layout Correction" unless code
        /// sets it.
        /// </summary>
        [XmlIgnore]
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }


        [XmlIgnore]
        public string LabelMinimalSearchingDistance
        {
            get
            {
                return GetLabelMinimalSearchingDistance();
            }
        }

        /// <summary>
        /// Faces connections use gap wording and all others use distance wording. The text is
        /// fetched through Localization on every read.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetLabelMinimalSearchingDistance()
        {
            if (ConnectionType.IsFacesConnection())
            {
                return Localization.GetString("globalCaptionMinMaxGap");
            }
            else
                return Localization.GetString("globalCaptionMinMaxDistance");            
        }

        [XmlIgnore]
        public string LabelMaximalSearchingDistance
        {
            get
            {
                // For faces connections the maximal value is shown as a minimal solid depth,
                // otherwise as a maximal distance. These strings are returned as written.
                if (ConnectionType.IsFacesConnection())
                {
                    return "Min Solid Depth";
                }
                else
                    return "Max Distance";
            }
        }

        public bool IsEnabledMaximalGap
        {
            get
            {
                return isEnabledMaximalGap;
            }
            set
            {
                isEnabledMaximalGap = value;
                OnPropertyChanged("IsEnabledMaximalGap");
            }
        }

        [XmlIgnore]
        public bool EnabledGroupBox
        {
            get
            {
                return _enabledGroupBox;
            }

            set
            {
                _enabledGroupBox = value;
                OnPropertyChanged("EnabledGroupBox");
            }
        }

        /// <summary>
        /// Not serialized. PropertyChangedMY recomputes it from ConnectionType whenever the
        /// connection type changes.
        /// </summary>
        [XmlIgnore]
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }

            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
                // EnabledConnectionDirection reads IsEnabled, so it is notified together with it.
                OnPropertyChanged("EnabledConnectionDirection");
            }
        }

        /// <summary>
        /// True only when the rule is enabled and the connection is not a faces connection. Writing
        /// it sets the same field as IsEnabled.
        /// </summary>
        [XmlIgnore]
        public bool EnabledConnectionDirection
        {
            get
            {
                return IsEnabled && !ConnectionType.IsFacesConnection();
            }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");

            }
        }


        [XmlIgnore]
        public bool EnabledWallJoinsSubType
        {
            get
            {
                // Only the WallJoins connection type exposes the wall-join subtype, and only while
                // the rule is enabled.
                return IsEnabled && ConnectionType == ConnectionType.WallJoins;
            }
        }

        [XmlIgnore]
        public bool IsEnabledIntersectionFamily
        {

            get
            {
                return _isEnabledIntersectionFamily;
            }

            set
            {
                _isEnabledIntersectionFamily = value;
                OnPropertyChanged("IsEnabledIntersectionFamily");
            }
        }

        /// <summary>
        /// Serialized, and read by five computed flags, which is why each of them is notified when
        /// it changes.
        /// </summary>
        public bool EnabledIntersectionFamilyAndType
        {

            get
            {
                return _enabledIntersectionFamilyAndType;
            }

            set
            {
                _enabledIntersectionFamilyAndType = value;
                OnPropertyChanged("EnabledIntersectionFamilyAndType");
                OnPropertyChanged("EnabledIntersectionCategory");
                OnPropertyChanged("VisibleConnectionDirection");
                OnPropertyChanged("EnabledPlaceDetailOnOppositeSideWhenLButt");
                OnPropertyChanged("EnabledSearchInProject");
                OnPropertyChanged("EnabledConnectionFamilyBrowser");
            }
        }

        [XmlIgnore]
        public bool EnabledSearchInProject
        {
            get
            {
                return EnabledIntersectionFamilyAndType;
            }
        }

        [XmlIgnore]
        public bool VisibleConnectionDirection
        {
            get
            {
                // The direction stays visible for faces connections even though PropertyChangedMY
                // turns family-and-type off for TopAndBottomFaces.
                return EnabledIntersectionFamilyAndType|| ConnectionType.IsFacesConnection();
            }

        }

        [XmlIgnore]
        public bool EnabledIntersectionCategory
        {
            get
            {
                return EnabledIntersectionFamilyAndType && !ConnectionType.IsLtJoins();
            }

        }

        [XmlIgnore]
        public bool EnabledConnectionFamilyBrowser
        {
            get
            {
                // Depends only on the selected category: true when SmartDetailsGlobalSettings
                // treats it as a family-instance category.
                return SmartDetailsGlobalSettings.IsFamilyInstanceCategorie(this.CategoryId);
            }

        }

        [XmlIgnore]
        public bool EnabledAdditionalChecks
        {
            get
            {
                return EnabledIntersectionFamilyAndType
                    && !ConnectionType.IsLtJoins();
            }

        }

        [XmlIgnore]
        public bool EnabledPlaceDetailOnOppositeSideWhenLButt
        {
            get
            {
                // All three must hold: family-and-type enabled, an LT-join connection and an
                // L-butt direction.
                return EnabledIntersectionFamilyAndType
                    && ConnectionType.IsLtJoins() && ConnectionDirection.IsLButtConnection();
            }
        }

        /// <summary>
        /// The name setters below raise no notification. UpdateTypeInfo fills them from the
        /// selected type.
        /// </summary>
        public string FamilyTypeName
        {
            get
            {
                return _familyTypeName;
            }

            set
            {
                _familyTypeName = value;
            }
        }

        public string FamilyName
        {
            get
            {
                return _familyName;
            }

            set
            {
                _familyName = value;
            }
        }

        public string FamilySymboUID
        {
            get { return _familySymboUID; }
            set {
                _familySymboUID = value;
                OnPropertyChanged("FamilySymboUID");
            }
        }


        /// <summary>
        /// Serialized type id, where -1 means none. Setting it raises FamilySymbolID, which
        /// rebuilds the preview, but it does not reload the names the way the FamilySymbolId setter
        /// does.
        /// </summary>
        public int FamilySymbolID
        {
            get { return _familySymbolID; }
            set
            {
                _familySymbolID = value;
                OnPropertyChanged("FamilySymbolID");
            }
        }

        public bool RefreshSource { get; set; }


        /// <summary>
        /// An ElementId view of FamilySymbolID. A null value stores -1, and every assignment
        /// reloads UniqueId and names from DetailSettings.doc through UpdateTypeInfo.
        /// </summary>
        [XmlIgnore]
        public ElementId FamilySymbolId
        {
            get { return new ElementId(_familySymbolID); }
            set
            {
                _familySymbolID = value != null ? value.IntegerValue : -1;
                UpdateTypeInfo(DetailSettings.doc);
            }
        }

        /// <summary>
        /// Looks the id up in the document or its linked documents and copies its UniqueId, family
        /// name and type name. In the Revit API a FamilySymbol is also an ElementType, so it passes
        /// both checks and the second block sets FamilyName again from ElementType.FamilyName. Any
        /// exception is swallowed, which skips the notification and keeps the previous values.
        /// </summary>
        public void UpdateTypeInfo(Document doc)
        {
            try
            {
                Element e = doc.GetElementFromDocumentOrLinkedDocuments(FamilySymbolId);

                if (e is FamilySymbol)
                {
                    var element = e as FamilySymbol;
                    if (element != null)
                    {
                        FamilySymboUID = element.UniqueId;
                        FamilyName = element.Family.Name;
                        FamilyTypeName = element.Name;


                    }

                }

                if (e is ElementType)
                {
                    var element = e as ElementType;
                    if (element != null)
                    {
                        FamilySymboUID = element.UniqueId;
                        FamilyName = element.FamilyName;

                        FamilyTypeName = element.Name;


                    }

                }





                // Raised even when no element was found, so the FamilySymbolID branch in
                // PropertyChangedMY clears or rebuilds the preview.
                OnPropertyChanged("FamilySymbolID");
            }
            catch
            {

            }
        }

        /// <summary>
        /// Integer copy of the category, refreshed on every CategoryId read. As a public field it
        /// is serialized, and it starts at -1.
        /// </summary>
        public int CategoryID = -1;
        [XmlIgnore]
        public ElementId CategoryId
        {
            get
            {

                ElementId categId = new ElementId(_category);
                CategoryID = categId.IntegerValue;
                return categId;
            }
            set
            {

                // Acts only on a non-null value that differs from the current category. Assigning
                // the same category again therefore raises no CategoryId change and keeps the
                // selected type.
                if (value != null && ((int)_category != value.IntegerValue))
                {

                    _category = (BuiltInCategory)value.IntegerValue;
                    try
                    {
                        // Name lookup failures, including a null document, are swallowed and leave
                        // the previous name in place.
                        if (_category != (BuiltInCategory)(-1))
                        {
                            _name = DetailSettings.doc.Settings.Categories[_category].Name;
                        }
                        else
                        {
                            _name = "";
                        }
                    }
                    catch
                    {

                    }

                    OnPropertyChanged("CategoryId");
                }
            }
        }

        /// <summary>
        /// Serialized form of the category. Unlike CategoryId, it raises no notification, so the
        /// CategoryId branch of PropertyChangedMY does not run. It also skips the name lookup while
        /// no document is set.
        /// </summary>
        public BuiltInCategory Category
        {
            get { return _category; }

            set
            {

                _category = value;
                try
                {
                    if (DetailSettings.doc != null)
                    {
                        if (_category != (BuiltInCategory)(-1))
                        {
                            _name = DetailSettings.doc.Settings.Categories[_category].Name;
                        }
                        else
                        {
                            _name = "";
                        }
                    }
                }
                catch
                {

                }
            }
        }

        private DocumentsType _searchConnectedElementInDocument;

        public bool UseOnlyIntersectionFamilyNotType
        {
            get { return _useOnlyIntersectionFamilyNotType; }

            set
            {

                _useOnlyIntersectionFamilyNotType = value;
                OnPropertyChanged("UseOnlyIntersectionFamilyNotType");


            }
        }

        public bool DoNotPlaceDetailInPointIfAnotherDetailExists { get; set; }

        private CutConnectedElementWithDetailType _cutConnectedElementWithDetailType = CutConnectedElementWithDetailType.None;

        public CutConnectedElementWithDetailType CutConnectedElementWithDetailType
        {
            get { return _cutConnectedElementWithDetailType; }

            set
            {

                _cutConnectedElementWithDetailType = value;
                OnPropertyChanged("CutConnectedElementWithDetailType");


            }
        }

        /// <summary>
        /// For LT joins the getter always returns the current document, whatever was stored.
        /// XmlSerializer reads through the getter, so that is also what gets saved.
        /// </summary>
        public DocumentsType SearchConnectedElementInDocument
        {
            get
            {
                if (ConnectionType.IsLtJoins())
                {
                    return DocumentsType.CurrentDocument;
                }
                else
                    return _searchConnectedElementInDocument;
            }

            set
            {
                _searchConnectedElementInDocument = value;
                OnPropertyChanged("SearchConnectedElementInDocument");

            }
        }

        /// <summary>
        /// Runs the base handling first, then adjusts dependent state according to the property
        /// name. Many of the assignments raise further notifications; setting ConnectionDirection,
        /// for example, raises a name whose branch is empty. Every exception is swallowed, so a
        /// failure partway through keeps the changes already made.
        /// </summary>
        public override void PropertyChangedMY(object sender, PropertyChangedEventArgs e)
        {
            base.PropertyChangedMY(sender, e);
            // Get the Prop Name.
            string propName = e.PropertyName;

            try
            {
                if (propName == "ConnectionType")
                {
                    // An invalid connection disables the rule's controls and resets the direction
                    // to Top. CategoryID is set to the invalid id's integer, but the stored
                    // category is not changed.
                    if (!ConnectionType.IsValidConnection())
                    {

                        IsEnabled = false;
                        IsEnabledMaximalGap = false;
                        EnabledIntersectionFamilyAndType = false;
                        IsEnabledIntersectionFamily = false;
                        EnabledIntersectionFamilyAndType = false;
                        CategoryID = ElementId.InvalidElementId.IntegerValue;
                        ConnectionDirection = ConnectionDirection.Top;
                    }
                    else
                    {
                        IsEnabled = true;
                        // Picking an intersection family is possible only once a category is set.
                        if (CategoryId != ElementId.InvalidElementId)
                        {
                            IsEnabledIntersectionFamily = true;
                        }
                        else
                        {
                            IsEnabledIntersectionFamily = false;
                        }

                        // TopAndBottomFaces uses the maximal gap instead of family-and-type
                        // filtering, and every other valid type does the reverse.
                        if (ConnectionType == ConnectionType.TopAndBottomFaces)
                        {
                            EnabledIntersectionFamilyAndType = false;
                            IsEnabledMaximalGap = true;

                        }
                        else
                        {
                            EnabledIntersectionFamilyAndType = true;
                            IsEnabledMaximalGap = false;
                        }


                    }

                    // The validator runs after the flags are set and before the direction is
                    // forced.
                    ConnTypeSettingsValidator tabValidator = new ConnTypeSettingsValidator();
                    tabValidator.Validate(this);

                    OnPropertyChanged("ConnectionDirection");
                    OnPropertyChanged("LabelMaximalSearchingDistance");
                    OnPropertyChanged("LabelMinimalSearchingDistance");
                    // Forcing TopAndBottom comes after the label notifications and raises its own
                    // ConnectionDirection notification.
                    if (ConnectionType == ConnectionType.TopAndBottomFaces && !(ConnectionDirection == ConnectionDirection.TopAndBottom))
                    {
                        ConnectionDirection = ConnectionDirection.TopAndBottom;
                    }
                }
                if (propName == "CategoryId")
                {
                    // A new category drops the chosen type. Assigning the invalid id reloads the
                    // type info and raises FamilySymbolID, and the branch below clears the preview
                    // for that id.
                    FamilySymbolId = ElementId.InvalidElementId;
                    IsEnabledIntersectionFamily = ConnectionType.IsValidConnection() && CategoryId != ElementId.InvalidElementId;
                    // Family-and-type is enabled first, then turned off again for
                    // TopAndBottomFaces, the same outcome as in the ConnectionType branch.
                    EnabledIntersectionFamilyAndType = true;
                    if(ConnectionType == ConnectionType.TopAndBottomFaces)
                    {
                        EnabledIntersectionFamilyAndType = false;
                        IsEnabledMaximalGap = true;
                    }

                }
                if (propName == "ConnectionDirection")
                {
                }

                if (e.PropertyName == "ConnectToCategory")
                {


                    if (ConnectionType == ConnectionType.TopAndBottomFaces)
                    {
                        // Also notifies Location, a name this class does not declare.
                        OnPropertyChanged("Location");
                        IsEnabledMaximalGap = true;
                        EnabledIntersectionFamilyAndType = false;
                        if (ConnectionType == ConnectionType.TopAndBottomFaces && !(ConnectionDirection == ConnectionDirection.TopAndBottom))
                        {
                            ConnectionDirection = ConnectionDirection.TopAndBottom;
                        }
                    }
                    else
                    {
                        IsEnabledMaximalGap = false;
                        if (ConnectionType.IsValidConnection())
                        {
                            EnabledIntersectionFamilyAndType = true;
                        }
                        else
                        {
                            EnabledIntersectionFamilyAndType = false;
                        }
                        // For any connection type other than TopAndBottomFaces, a face-only
                        // direction falls back to Top.
                        if (ConnectionDirection.IsFacesStrict() || ConnectionDirection == ConnectionDirection.TopAndBottomOwnFaces)
                        {
                            ConnectionDirection = ConnectionDirection.Top;
                        }
                    }

                    OnPropertyChanged("ConnectionDirection");

                }


                if (e.PropertyName == "FamilySymbolID")
                {

                    // An id of -1 means no type, so the preview is cleared.
                    if (FamilySymbolId != ElementId.InvalidElementId)
                    {
                        if (DetailSettings.doc != null)
                        {
                            Element el = CollectorUtils.GetElement(DetailSettings.doc, FamilySymbolId);

                            FamilySymbol fSymbol = el as FamilySymbol;

                            if (fSymbol != null)
                            {
                                // The preview is requested at 96x96 pixels and converted at the
                                // same size, and a null bitmap clears it. Only a FamilySymbol gets
                                // a preview; any other element kind leaves the current preview as
                                // it is.
                                using (var bitmap = fSymbol.GetPreviewImage(new Size(96, 96)))
                                {
                                    if (bitmap != null)
                                    {
                                        // The handle from GetHbitmap is freed in the finally block
                                        // even if the conversion throws, and the using statement
                                        // disposes the managed Bitmap.
                                        IntPtr ptr = bitmap.GetHbitmap(); //obtain the Hbitmap

                                        try
                                        {
                                            TypePreviewImage = Imaging.CreateBitmapSourceFromHBitmap(ptr,
                                                IntPtr.Zero, System.Windows.Int32Rect.Empty,
                                                BitmapSizeOptions.FromWidthAndHeight(96, 96));
                                        }
                                        finally
                                        {
                                            try
                                            {
                                                DeleteObject(ptr);
                                            }
                                            catch { }
                                        }


                                    }
                                    else
                                    {
                                        TypePreviewImage = null;
                                    }

                                }
                            }
                        }
                        else
                        {
                            TypePreviewImage = null;
                        }
                    }
                    else
                    {
                        TypePreviewImage = null;
                    }

                }



            }
            catch
            {

            }
        }


        /// <summary>
        /// Not serialized. The preview is rebuilt from FamilySymbolID through PropertyChangedMY.
        /// </summary>
        private ImageSource _typePreviewImage;
        [XmlIgnore]
        public ImageSource TypePreviewImage
        {
            get
            {
                return _typePreviewImage;
            }

            set
            {
                _typePreviewImage = value;
                OnPropertyChanged("TypePreviewImage");

            }
        }

        public LTJoinsConnectionSubtype LtJoinsConnectionSubtypeFilter
        {
            get
            {
                return _ltJoinsConnectionSubtypeFilter;
            }



            set
            {
                _ltJoinsConnectionSubtypeFilter = value;
                OnPropertyChanged("LtJoinsConnectionSubtypeFilter");

            }
        }

        public List<Common.Filtering.Interfaces.IFilterBy<Element, Parameter, Object>> CollectFrameElementAvailableFilters(UIApplication UiApplication)
        {
            // Wraps the UI application's documents in a container and passes in this rule's
            // categories from GetCategories.
            return CollectFrameElementAvailableFilters(new ElementExtentions.DocumentContainer(UiApplication), this.GetCategories().ToList());
        }

        public static List<Common.Filtering.Interfaces.IFilterBy<Element, Parameter, Object>> CollectFrameElementAvailableFilters(ElementExtentions.DocumentContainer docH, List<BuiltInCategory> parametersOfElementCategories)
        {
            // Combines the document container, a category-not-type element filter provider and an
            // empty element filter. The result is whatever filters the provider yields for the
            // given categories.
            var connectorRecipeFilterProvider = new BimCore.Filtering.AvailableFiltersByParamInfoFromCategoriesProvider(docH,

                    new BimCore.Services.ElementFilterProviders.CategoryNotTypeElementsFilterProvider(false, null),
                    new Common.Filtering.Implementations.Filters.EmptyFilter<Element>());

            return connectorRecipeFilterProvider.Provide(parametersOfElementCategories);
        }

        public HashSet<BuiltInCategory> GetCategories()
        {

            // With Category set to OST_StructuralFraming the set holds only that category. With -1
            // it holds all global Smart Details connection categories.
            var categories = new HashSet<BuiltInCategory>(SmartDetailsGlobalSettings.GetSmartDetailsConnectionCategories());
            if (Category != (BuiltInCategory)(-1))
            {
                categories = new HashSet<BuiltInCategory>() { Category };
            }
            return categories;
        }
    }
}
