using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.Rotate;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    /// <summary>
    /// A Smart Views configuration: the views to make for selected elements, with the settings
    /// that hold for all of them.
    /// </summary>
    public class SmartViewConfig : IViewConfig
    {
        public List<SmartViewConfigItem> AssemblyViewConfigItems { get; set; } = new List<SmartViewConfigItem>();

        public bool Lock3DViews { get; set; }

        public bool CropRegionVisible { get; set; } = true;

        public bool IsolateSelected { get; set; }

        public bool IsolateSelectedCategories { get; set; }

        public bool IncludeHostedElements { get; set; }

        public bool ReverseFrontBackViews { get; set; }

        public ViewSectionRotation ViewSectionRotationType { get; set; } = ViewSectionRotation.None;

        public DetailViewNameModel DetailViewNameSettings { get; set; }

        public bool GetReverseFrontBackViews(FramingHost frameHost)
        {
            return ReverseFrontBackViews;
        }

        public bool GetReverseFrontBackViews(Element mainElement)
        {
            return ReverseFrontBackViews;
        }

        /// <summary>
        /// The item that made the view, found by the view data stored on it (view type, layer and
        /// view number); null when the view has none or no item fits.
        /// </summary>
        public SmartViewConfigItem GetViewParameters(View view)
        {
            return FindItemOfView(AssemblyViewConfigItems, view);
        }

        internal static T FindItemOfView<T>(IEnumerable<T> items, View view) where T : SmartViewConfigItem
        {
            var info = view == null ? null : AssemblyViewInfo.GetPersisted(view);
            if (info == null)
                return null;
            var number = info.AssemblyViewConfigItem?.ViewNumber ?? AssemblyViewViewNumberId.One;
            return items.FirstOrDefault(x => x != null && x.AssemblieViewType == info.AssemblieViewType
                && x.LayerType == info.LayerType && x.ViewNumber == number);
        }

        public IViewConfigItem GetIViewParameters(View view)
        {
            return GetViewParameters(view);
        }

        /// <summary>
        /// Views whose crop regions can be copied, as (unique id, title, "") with the None entry
        /// ("-1") first.
        /// </summary>
        public static List<Tuple<string, string, string>> GetViewCropSettings(Document doc)
        {
            var res = new List<Tuple<string, string, string>> { Tuple.Create("-1", "", Ac.Mui.Localization.GetString("cNone")) };
            res.AddRange(ViewUtils.GetViewsForSmartViewsCropSettings(doc).Select(v => Tuple.Create(v.UniqueId, v.Title, "")));
            return res;
        }

        /// <summary>
        /// View templates, sheets and schedules of the document: what a view item may take as its
        /// template.
        /// </summary>
        public static List<ElementAndIdAndName> InitAllViewTemplatesInner(Document doc)
        {
            if (doc == null)
                return new List<ElementAndIdAndName>();
            return new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>()
                .Where(v => v.IsTemplate || v is ViewSheet || v is ViewSchedule)
                .Select(v => new ElementAndIdAndName(v)).ToList();
        }
    }
}
