using System.Collections.Generic;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.CustomViews;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    /// <summary>
    /// One view of a Smart Assemblies workshop configuration: a Smart Views item that also says
    /// whether the assembly view is made, and which layers it shows.
    /// </summary>
    public class AssemblyViewConfigItem : SmartViewConfigItem
    {
        bool _createView = true;
        int _layerNumber = -1;
        int _numberOfVisibleLayers = 1;
        bool _viewsAreVisible = true;
        bool _gravityPointIsVisible = true;

        public AssemblyViewConfigItem()
        {
        }

        public AssemblyViewConfigItem(RevitAssemblyViewType viewType, bool createView, string viewName, bool createFreeView = false)
            : base(viewType, createFreeView, viewName)
        {
            _createView = createView;
            // CreateFreeView keeps false for view types that cannot have a free view.
            CreateFreeView = createFreeView;
        }

        public bool CreateView
        {
            get { return _createView; }
            set
            {
                _createView = value;
                OnPropertyChanged("CreateView");
            }
        }

        /// <summary>
        /// Index of the compound structure layer the view is about (-1: none chosen).
        /// </summary>
        public int LayerNumber
        {
            get { return _layerNumber; }
            set
            {
                _layerNumber = value;
                OnPropertyChanged("LayerNumber");
            }
        }

        /// <summary>
        /// How many layers the view shows from its own layer on; a negative count shows fewer
        /// layers than the host has.
        /// </summary>
        public int NumberOfVisibleLayers
        {
            get { return _numberOfVisibleLayers; }
            set
            {
                _numberOfVisibleLayers = value;
                OnPropertyChanged("NumberOfVisibleLayers");
            }
        }

        public bool ViewsAreVisible
        {
            get { return _viewsAreVisible; }
            set
            {
                _viewsAreVisible = value;
                OnPropertyChanged("ViewsAreVisible");
            }
        }

        /// <summary>
        /// When false, an existing view of the item is kept as it is by an update (only missing
        /// views are made).
        /// </summary>
        public bool UpdateView { get; set; } = true;

        TagTemplateConfigItem _tagTemplate;
        TagTemplateConfigItem _tagTemplateSecond;
        TagTemplateConfigItem _tagTemplateThird;

        /// <summary>
        /// The tag types of the view: structural framing, structural column and wall tags (an
        /// empty choice until one is set).
        /// </summary>
        public TagTemplateConfigItem TagTemplate
        {
            get { return _tagTemplate ?? (_tagTemplate = new TagTemplateConfigItem()); }
            set { _tagTemplate = value; }
        }

        public TagTemplateConfigItem TagTemplateSecond
        {
            get { return _tagTemplateSecond ?? (_tagTemplateSecond = new TagTemplateConfigItem()); }
            set { _tagTemplateSecond = value; }
        }

        public TagTemplateConfigItem TagTemplateThird
        {
            get { return _tagTemplateThird ?? (_tagTemplateThird = new TagTemplateConfigItem()); }
            set { _tagTemplateThird = value; }
        }

        public bool GravityPointIsVisible
        {
            get { return _gravityPointIsVisible; }
            set
            {
                _gravityPointIsVisible = value;
                OnPropertyChanged("GravityPointIsVisible");
            }
        }

        /// <summary>
        /// The assembly view is made when CreateView is set, the free section view when
        /// CreateFreeView is.
        /// </summary>
        public override bool IsCreateViewOrCreateFreeView()
        {
            return CreateView || CreateFreeView;
        }

        public override bool IsCreateViewOrCreateFreeView(WorkshopViewType workshopViewType)
        {
            return workshopViewType == WorkshopViewType.FreeSectionView ? CreateFreeView : CreateView;
        }

        /// <summary>
        /// Called by the tagging choice (GuidAndName.MyHost) when its GUID changes.
        /// </summary>
        public void NotifyTaggingPropertyChanged()
        {
            OnPropertyChanged("TaggingTemplate");
            OnPropertyChanged("TagOtherCategories");
        }

        /// <summary>
        /// Applies the item to a view made for an assembly (name, crop, detail level, view type and
        /// template) and stores the item on the view.
        /// </summary>
        public void SetViewByConfig(View view, AssemblyViewConfig config, AssemblyData assemblyData = null, bool isUpdate = false,
            bool allowRotateOfNotrevitViews = true, string viewNamePrefix = "", bool isMakeshiftAssembly = false, bool setViewName = true)
        {
            var settings = new SmartViewConfig { Lock3DViews = config?.Lock3DViews ?? false };
            SetViewByConfig(view, settings, assemblyData, this, isUpdate, allowRotateOfNotrevitViews, viewNamePrefix, setViewName, isMakeshiftAssembly);
        }

        /// <summary>Grids are marked in the drawn views (not in 3D views, schedules or sheets).</summary>
        public bool IsGridsInsertable()
        {
            return !AssemblyViewTypeUtiltes.IsSchedule(AssemblieViewType) && AssemblieViewType != RevitAssemblyViewType.TreeDOrtho
                && AssemblieViewType != RevitAssemblyViewType.Sheet && AssemblieViewType != RevitAssemblyViewType.Invalid;
        }

        /// <summary>
        /// Hides the given elements (those that can be hidden) in the view.
        /// </summary>
        public void HideViewsInView(List<Element> elements, View view)
        {
            ViewUtils.HideElements(view, elements);
        }

        /// <summary>The kind of workshop view stored on the view; Invalid for other views.</summary>
        public static RevitAssemblyViewType GetViewType(View view)
        {
            return GetViewType(AssemblyViewInfo.GetPersisted(view));
        }

        public static RevitAssemblyViewType GetViewType(AssemblyViewInfo info)
        {
            return info?.AssemblieViewType ?? RevitAssemblyViewType.Invalid;
        }

        /// <summary>
        /// Sets the view's "hide at scales coarser than" to 1:scale.
        /// </summary>
        public static void SetHideAtScalesCoarserThatParameter(View view, int scale)
        {
            view.get_Parameter(BuiltInParameter.VIEWER_HIDE_AT_SMALLER_SCALE)?.Set(scale);
        }

        // The settings of a view on the template sheet, taken over by the view made for an assembly.
        public static void CopyDetailLevel(View view, View templateView)
        {
            view.DetailLevel = templateView.DetailLevel;
        }

        public static void CopyFarClipOffset(View view, View templateView)
        {
            ParameterUtilsAc.CopyParameterValue(templateView, view, BuiltInParameter.VIEW_FAR_CLIP_OFFSET);
        }

        public static void CopyHideAtScalesCoarserThatParameter(View view, View templateView)
        {
            ParameterUtilsAc.CopyParameterValue(templateView, view, BuiltInParameter.VIEWER_HIDE_AT_SMALLER_SCALE);
        }

        public static void CopyDetailNumber(View view, View templateView)
        {
            ParameterUtilsAc.CopyParameterValue(templateView, view, BuiltInParameter.VIEWER_DETAIL_NUMBER);
        }

        /// <summary>The frame layer the view was made for; INVALID for other views.</summary>
        public static FrameLayerType GetLayerType(View view)
        {
            return AssemblyViewInfo.GetPersisted(view)?.LayerType ?? FrameLayerType.INVALID;
        }
    }
}
