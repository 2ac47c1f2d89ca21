/*
 * Holds the settings for one generated assembly view, persisted through XmlSerializer and bound to
 * UI through change notification. Changing AssemblieViewType drives the rest: it can rebuild the
 * crop-template combo, reset the crop choice, rename the view and narrow or reload the view-type
 * list. SetViewByConfig later writes the stored settings onto a Revit view: name, crop flags,
 * detail level, the persisted view info, the view type, the view template and the 3D lock. The
 * document is not serialized, so SetDoc must run before type changes or view creation that need
 * project lookups.
 */
using Ac.Mui;
using BelveTra.CommonControls.UI.ItemsSelection;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.CustomViews;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.Rotate;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    /// <summary>
    /// Lets XmlSerializer read and write AssemblyViewSheetConfigItem instances wherever this type
    /// is declared.
    /// </summary>
    [XmlInclude(typeof(AssemblyViewSheetConfigItem))]
    public class SmartViewConfigItem : ViewConfigItem, INotifyPropertyChanged, IDataErrorInfo, IViewConfigItem
    {
        bool _isSelected = false;
        private FrameLayerType _layerType = FrameLayerType.INVALID;
        /// <summary>
        /// The setter compares against this default, so assigning ElevationTop to a fresh instance
        /// changes nothing and raises no events.
        /// </summary>
        private RevitAssemblyViewType _assemblieViewType = RevitAssemblyViewType.ElevationTop;
        bool _createFreeView = true;
        AssemblyViewViewNumberId _viewNumber = AssemblyViewViewNumberId.One;
        /// <summary>
        /// Left empty here; the ViewName getter substitutes the view type's description on first
        /// read.
        /// </summary>
        string _viewName = "";


        ViewTypeConfigItem _viewTypeTemplate;


        /// <summary>
        /// Null means no choice yet; the getter replaces it with the "-1" / None entry.
        /// </summary>
        private GuidAndName _cropSettings;
        
        /// <summary>
        /// Raises no change event itself; the AssemblieViewType setter raises "ViewTypeTemplate"
        /// after it edits this object.
        /// </summary>
        public ViewTypeConfigItem ViewTypeTemplate
        {
            get
            {
                return _viewTypeTemplate;
            }

            set
            {
                _viewTypeTemplate = value;
            }
        }
        

        /// <summary>
        /// Not persisted; it is rebuilt by SetAllCropSettingsTemplates or created empty by the
        /// CropSettings setter.
        /// </summary>
        [XmlIgnore]
        public ComboBoxRevitVM ComboBoxRevitVMDataContext { get; set; }
        /// <summary>
        /// A GUID of "-1" marks the None choice.
        /// </summary>
        public GuidAndName CropSettings
        {
            get
            {
                if (_cropSettings == null)
                {
                    _cropSettings = new GuidAndName("-1", Localization.GetString("cNone"));
                }

                return _cropSettings;
            }

            set
            {
                _cropSettings = value;
                // With no combo yet, an empty one is created, and a null value or null GUID is
                // replaced by the None entry.
                if (ComboBoxRevitVMDataContext == null)
                {
                    ComboBoxRevitVMDataContext = new ComboBoxRevitVM(Localization.GetString("globalCaptionCmbBoxMostRecentlyUsedViews"));
                    if (_cropSettings == null || _cropSettings.GUID == null )
                    {
                        _cropSettings = new GuidAndName("-1", Localization.GetString("cNone"));
                    }
                }
                // Reads through the getter, so a null stored value is turned into the None entry
                // before it is selected in the combo.
                ComboBoxRevitVMDataContext.SetSelectedItem(CropSettings.GUID);
                OnPropertyChanged("CropSettings");
            }
        }


        /// <summary>
        /// Keeps only templates that fit the current view type. For example, Item2 values "3D
        /// View", "Section" and "": TreeDOrtho keeps "3D View" and "", every other type keeps
        /// "Section" and "". The combo is replaced, so any earlier selection in it is dropped.
        /// </summary>
        public void SetAllCropSettingsTemplates(List<Tuple<string, string, string>> allTemplates)
        {
            if (AssemblieViewType == RevitAssemblyViewType.TreeDOrtho)
                allTemplates = allTemplates.Where(x => x.Item2.Contains("3D")|| string.IsNullOrEmpty(x.Item2)).ToList();

            else
                allTemplates = allTemplates.Where(x => !x.Item2.Contains("3D")).ToList();


            ComboBoxRevitVMDataContext = new ComboBoxRevitVM(Localization.GetString("globalCaptionCmbBoxMostRecentlyUsedViews"));
            ComboBoxRevitVMDataContext.SetItems(allTemplates);

        }

        /// <summary>
        /// Not persisted; after deserialization it stays null until SetDoc is called.
        /// </summary>
        [XmlIgnore]
        public Document _doc { get; set; }

        public void SetDoc(Document doc)
        {
            _doc = doc;
        }


        /// <summary>
        /// Raises no change event.
        /// </summary>
        [XmlIgnore]
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
            }
        }


        [DisplayName("Framing Member")]
        public FrameLayerType LayerType
        {
            get
            {
                return _layerType;
            }

            set
            {
                _layerType = value;
                OnPropertyChanged("LayerType");
            }
        }
        /// <summary>
        /// Not persisted, so after deserialization both crop flags return to true.
        /// </summary>
        [XmlIgnore]
        public bool CropViewEnabled { get; set; } = true;

        [XmlIgnore]
        public bool CropRegionVisible { get; set; } = true;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor.
        /// </summary>
        public SmartViewConfigItem()
        {

        }

        /// <summary>
        /// _doc is still null here and ViewTypeTemplate is unset when AssemblieViewType is
        /// assigned, so the crop and view-type branches of its setter are skipped. The name is
        /// assigned afterwards, so the given name replaces any description the setter put in.
        /// _createFreeView is set directly, bypassing the type check in CreateFreeView.
        /// </summary>
        public SmartViewConfigItem(RevitAssemblyViewType viewType, bool createView, string viewName)
        {
            AssemblieViewType = viewType;
            _viewName = viewName;
            _viewTemplate = new ViewTemplateConfigItem(viewType, null, false);
            _viewTypeTemplate = new ViewTypeConfigItem(ElementId.InvalidElementId);
            _createFreeView = createView;
        }

        [XmlIgnore]
        public bool IsViewTypeVisible
        {
            get
            {
                // Only the 3D type hides the view-type choice.
                return !(AssemblieViewType == RevitAssemblyViewType.TreeDOrtho);
            }
        }
        public RevitAssemblyViewType AssemblieViewType
        {
            get
            {
                return _assemblieViewType;
            }
            set
            {
                // Assigning the current value is a no-op and raises no events.
                if (_assemblieViewType != value)
                {
                    // Crop templates are rebuilt only with a document and only when the change
                    // crosses between 3D and non-3D. ElevationTop to PlanDetail skips this;
                    // ElevationTop to TreeDOrtho runs it.
                    if(_doc!=null)
                        if((_assemblieViewType!= RevitAssemblyViewType.TreeDOrtho && value== RevitAssemblyViewType.TreeDOrtho
                            ||
                            _assemblieViewType == RevitAssemblyViewType.TreeDOrtho && value != RevitAssemblyViewType.TreeDOrtho))
                        {
                            // Assigned first because SetAllCropSettingsTemplates reads
                            // AssemblieViewType to pick its filter.
                            _assemblieViewType = value;

                            List<Tuple<string, string, string>> tempViewSettings = SmartViewConfig.GetViewCropSettings(_doc);

                            SetAllCropSettingsTemplates(tempViewSettings);
                            OnPropertyChanged("ComboBoxRevitVMDataContext");
                            // The old choice may not be in the filtered list, so it is cleared and
                            // the getter falls back to None.
                            _cropSettings = null;



                            OnPropertyChanged("CropSettings");


                        }
                    _assemblieViewType = value;

                    // With the global flag off, the name is only filled when blank. With it on,
                    // every type except Sheet overwrites the name with its description.
                    if(!GLOBAL_SETTINGS.ASSEMBLY_VIEW_NAME_CHANGES_ON_VIEW_TYPE_CHANGED)
                    {
                        if (string.IsNullOrWhiteSpace(ViewName))
                        {
                            ViewName = _assemblieViewType.GetDescription();
                        }
                        
                    }
                    else
                    {
                        if (AssemblieViewType != RevitAssemblyViewType.Sheet)
                        {
                            string desc = _assemblieViewType.GetDescription();


                            ViewName = desc;
                        }
                    }


                    if (ViewTypeTemplate != null && ViewTypeTemplate.AllTemplates != null)
                    {
                        // Plan detail and elevation types only offer ViewFamilyType entries whose
                        // family is "Detail View". The first one becomes the selected id.
                        if(AssemblieViewType == RevitAssemblyViewType.PlanDetail 
                            || AssemblieViewType == RevitAssemblyViewType.PlanDetailUp
                            || AssemblieViewType == RevitAssemblyViewType.ElevationTop
                            || AssemblieViewType == RevitAssemblyViewType.ElevationBottom)
                        {
                            List<ElementAndIdAndName> detailViewTypes = ViewTypeTemplate.AllTemplates.Where(x =>
                            (x.Elem is ViewFamilyType) && (x.Elem as ViewFamilyType).FamilyName== "Detail View").ToList();
                            // With no Detail View types the existing list and selection are left
                            // as they are.
                            if(detailViewTypes!=null && detailViewTypes.Count>0)
                            {
                                ViewTypeTemplate.RevitElementId = detailViewTypes.FirstOrDefault().ElementID;
                                ViewTypeTemplate.AllTemplates = null;
                                ViewTypeTemplate.AllTemplates = detailViewTypes;
                                
                            }
                        }
                        else
                        {
                            // Any other type replaces a list of exactly one entry, such as one
                            // left by the filter above on an earlier change, with the full project
                            // list. Lists of other sizes are kept, and the selected id is not
                            // changed.
                            if(ViewTypeTemplate.AllTemplates.Count==1)
                            {
                                List<ElementAndIdAndName>  v = ViewTypeConfigItem.GetAllTemplatesInProject(_doc, false);
                                ViewTypeTemplate.AllTemplates = v;
                            }
                        }
                        
                    }

                    // Raised after all updates so listeners read the final state.
                    OnPropertyChanged("ViewName");
                    OnPropertyChanged("AssemblieViewType");
                    OnPropertyChanged("IsViewTypeVisible");
                    OnPropertyChanged("ViewTypeTemplate");
                }
            }
        }



        [DisplayName("Create Free View")]
        public bool CreateFreeView
        {
            get
            {
                return _createFreeView;
            }

            set
            {
                // Only section views and the 3D type keep the requested value; every other type
                // stores false. The check uses the type current at assignment, so
                // AssemblieViewType must be set first, and later type changes do not recheck this
                // flag.
                if (AssemblyViewTypeUtiltes.IsSectionView(AssemblieViewType) 
                    || AssemblieViewType == RevitAssemblyViewType.TreeDOrtho)
                {
                    _createFreeView = value;
                }
                else
                {
                    _createFreeView = false;
                }

                OnPropertyChanged("CreateFreeView");
            }
        }
        public AssemblyViewViewNumberId ViewNumber
        {
            get
            {
                return _viewNumber;
            }

            set
            {
                _viewNumber = value;
                OnPropertyChanged("ViewNumber");
            }
        }
        [DisplayName("View Name")]
        public string ViewName
        {
            get
            {
                // The getter writes the description into the field when blank, so reading it can
                // change stored state. The setter raises no event.
                if (string.IsNullOrWhiteSpace(_viewName))
                {
                    _viewName = _assemblieViewType.GetDescription();
                }
                return _viewName;
            }

            set
            {
                _viewName = value;
            }
        }

        ViewTemplateConfigItem _viewTemplate;

        [DisplayName("View Template")]
        public ViewTemplateConfigItem ViewTemplate
        {
            get
            {
                return _viewTemplate;
            }

            set
            {
                _viewTemplate = value;
                OnPropertyChanged("ViewTemplate");
            }
        }

        DimensioningConfigItem _dimensioningTemplate;


        public DimensioningConfigItem DimensioningTemplate
        {
            get
            {
                return _dimensioningTemplate;
            }

            set
            {
                _dimensioningTemplate = value;
                OnPropertyChanged("DimensioningTemplate");
            }
        }
        public bool TagOtherCategories
        {
            get
            {
                // Reads the field, not the property, so it does not create a default template. It
                // is true only for a chosen tagging GUID other than "-1".
                return  _taggingTemplate != null && _taggingTemplate.TaggingGUID != null &&  _taggingTemplate.TaggingGUID.GUID!="-1";
            }
        }

        TaggingConfigItem _taggingTemplate;

        public TaggingConfigItem TaggingTemplate
        {
            get
            {
                // Created on first read so callers such as SetAllTaggingTemplates never see null.
                if (_taggingTemplate == null)
                {
                    _taggingTemplate = new TaggingConfigItem();
                }
                return _taggingTemplate;
            }

            set
            {
                _taggingTemplate = value;
                OnPropertyChanged("TaggingTemplate");
            }
        }

        public void SetAllTaggingTemplates(List<GuidAndName> allTemplates)
        {
            TaggingTemplate.AllTemplates = allTemplates;
        }

        /// <summary>
        /// IDataErrorInfo is satisfied with no errors: the object-level error is always empty and
        /// the per-property indexer always returns null.
        /// </summary>
        public string Error
        {
            get { return string.Empty; }
        }

        public string this[string columnName]
        {
            get
            {
                return null;
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            // The handler is copied first so an unsubscribe between the null check and the call
            // cannot leave a null delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }


        public virtual bool IsCreateViewOrCreateFreeView()
        {

            return CreateFreeView;

        }

        /// <summary>
        /// Only FreeSectionView is controlled by CreateFreeView; every other workshop view type
        /// returns true.
        /// </summary>
        public virtual bool IsCreateViewOrCreateFreeView(WorkshopViewType workshopViewType)
        {
            if(workshopViewType== 
                WorkshopViewType.FreeSectionView)
            {
                return CreateFreeView;
            }
           return true;
         }
        /// <summary>
        /// Crop flags come from the viewConfigItem argument; all other settings come from this
        /// instance. Any exception ends the remaining steps without being reported.
        /// </summary>
        public void SetViewByConfig(Autodesk.Revit.DB.View view, SmartViewConfig config, AssemblyData assemblyData, SmartViewConfigItem viewConfigItem, bool isUpdate = false, bool allowRotateOfNotrevitViews = true, string viewNamePrefix = "", bool setViewName = true, bool isMakeshiftAssembly = true)
        {
            try
            {
                if (setViewName)
                {
                    SetViewName(view, ViewName, viewNamePrefix, false, true);
                }

                Parameter cropViewRegionVisible = view.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION_VISIBLE);
                // get_Parameter returns null when the view lacks this parameter. The exception
                // that follows skips the rest of this method.
                cropViewRegionVisible.SetParameterValue(viewConfigItem.CropRegionVisible);

                Parameter cropViewEnabled = view.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION);
                cropViewEnabled.SetParameterValue(viewConfigItem.CropViewEnabled);



                // Detail level is always set to Fine, whatever the view had.
                SetViewDetail(view,ViewDetailLevel.Fine);

                FillSmartViewTypeParameter(view, isMakeshiftAssembly);

                // Looked up in this item's _doc, not view.Document, so SetDoc must have been
                // called.
                List<ElementAndIdAndName> viewTemplates = SmartViewConfig.InitAllViewTemplatesInner(_doc);



                // The view type is applied before the view template; each is skipped when null.
                ViewTypeTemplate?.ApplyTo(view);

                ViewTemplate?.ApplyTo(view, viewTemplates);
                


                if (view is View3D)
                {
                    // Only 3D views are locked or unlocked, following the config's Lock3DViews
                    // flag.
                    new ViewManagement.Lock.ViewLocker().Set3DViewLock(view as View3D, config.Lock3DViews);
                }
            }

            catch
            {

            }
        }
        /// <summary>
        /// Writes the enum's integer value to the detail-level parameter. A null view is ignored
        /// and failures are discarded.
        /// </summary>
        public static void SetViewDetail(Autodesk.Revit.DB.View view, ViewDetailLevel detailLevels)
        {
            try
            {
                if (view != null)
                {
                    ParameterUtilsAc.SetParameterValue(view, BuiltInParameter.VIEW_DETAIL_LEVEL, (int)detailLevels);
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// The shared parameters are created in the view's document before AssemblyViewInfo is
        /// persisted on the view. The default here is false, but SetViewByConfig passes its own
        /// default of true.
        /// </summary>
        void FillSmartViewTypeParameter(Autodesk.Revit.DB.View view, bool isMakeshifAssembly = false)
        {
            try
            {
                if (view != null)
                {
                    SmartTagsSharedParameters.Create(view.Document);

                    AssemblyViewInfo config = new AssemblyViewInfo(this, isMakeshifAssembly);
                    config.PersistOn(view);
                }
            }
            catch
            {

            }
        }

        bool _isDuplicateConfigItem = false;
        [XmlIgnore]
        public bool IsDuplicateConfigItem
        {
            get
            {
                return _isDuplicateConfigItem;
            }
            set
            {
                // The event is raised only on an actual change.
                bool isChanged = _isDuplicateConfigItem != value;
                _isDuplicateConfigItem = value;
                if (isChanged)
                {
                    OnPropertyChanged("IsDuplicateConfigItem");
                }
            }
        }

        public bool IsViewDimensionable()
        {
            // Schedules, sheets, legends, the 3D view and Invalid are not dimensioned; every other
            // type is.
            if (AssemblieViewType != RevitAssemblyViewType.Invalid
                    && AssemblieViewType != RevitAssemblyViewType.ScheduleMaterialakeoff
                    && AssemblieViewType != RevitAssemblyViewType.SchedulePartList
                    && AssemblieViewType != RevitAssemblyViewType.SingleCategorySchedule
                    && AssemblieViewType != RevitAssemblyViewType.Sheet
                    && AssemblieViewType != RevitAssemblyViewType.TreeDOrtho
                    && AssemblieViewType != RevitAssemblyViewType.Legend)
                return true;
            else
                return false;
        }

        ViewSectionRotation _viewSectionRotationType;
        public ViewSectionRotation ViewSectionRotationType
        {
            get
            {
                return _viewSectionRotationType;
            }

            set
            {
                _viewSectionRotationType = value;
                // The assigned value is migrated before it is stored, so the stored value may
                // differ from what was assigned.
                _viewSectionRotationType = _viewSectionRotationType.MigrateMinusRotate180IfNeeded();
                OnPropertyChanged("ViewSectionRotationType");
            }
        }
    }
}
