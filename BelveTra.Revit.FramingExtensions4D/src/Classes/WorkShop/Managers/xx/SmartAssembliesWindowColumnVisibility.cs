/*
 * Computes which columns and options the smart assemblies window shows, returning them as WPF
 * Visibility values plus the rotate caption for binding. GetColumnVisibility starts from the
 * property initializers, applies one of two branches chosen by GLOBAL_SETTINGS.IsSmartAssemblies,
 * and then applies truss overrides last, so for trusses those settings win over either branch.
 * Properties that neither branch nor the truss block assigns, such as
 * GravityPointisVisibleVisibility and InsertGravityPointVisibility, always keep their initial
 * Visible. Each call builds a new object from the current global state.
 */
using System.Windows;
using BelveTra.CommonControls.UI.GetValueViews;
using BelveTra.Repository.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.CommonControls.UI.MessageBoxEx;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;
using BelveTra.Revit.FramingExtensions4D.Forms;
using Ac.Mui;
using Localization = Ac.Mui.Localization;
using BelveTra.Repository;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx
{
    public class SmartAssembliesWindowColumnVisibility
    {
        public static SmartAssembliesWindowColumnVisibility GetColumnVisibility()
        {
            var r = new SmartAssembliesWindowColumnVisibility();

            // Branch for when smart assemblies are off: framing layer, layer number, rotate-90
            // column and smart tags are shown, while view type, element tags, update views and
            // leader tags are hidden.
            if (!GLOBAL_SETTINGS.IsSmartAssemblies)
            {
                r.RotateViews90ColumnVisibility = Visibility.Visible;
                r.FramingLayerVisibility = Visibility.Visible;

                r.TagFirstVisibility = Visibility.Collapsed;
                r.TagSecondVisibility = Visibility.Collapsed;
                r.SmartTagsVisibility = Visibility.Visible;

                if (TreeNodesInfoVM.IsConcreteVisible() == false)
                {
                    r.TagSecondVisibility = Visibility.Collapsed;
                }

                r.TagThirdVisibility = Visibility.Collapsed;
                r.ViewTypeVisibility = Visibility.Collapsed;

                r.TagElementsVisibility = Visibility.Collapsed;
                r.TagOtherCategoriesVisibility = Visibility.Collapsed;
                r.LayerNumberVisibility = Visibility.Visible;
                r.UpdateViewsVisibility = Visibility.Collapsed;
                r.TagWithLeadersVisibility = Visibility.Collapsed;
                r.LengthenSectionViewVisibility = Visibility.Collapsed;
                r.AllignAssemblyFrontViewVisibility = Visibility.Collapsed;

                // Floor or roof work only swaps the rotate caption to the roof text; other work
                // shows reverse front/back wall views and grid insertion instead.
                if (GLOBAL_STATE.IsFloorRoof())
                {
                    r.Rotate90Caption = Localization.GetString("globalCaptionRotateViewsRoof");
                }
                else
                {
                
                    r.ReverseFrontBackWallViewsVisibility = Visibility.Visible;
                    r.InsertGridsVisibility = Visibility.Visible;
                }
                    // These two assignments run for both floor/roof and other work: detail view
                    // later is hidden and the visible views count is shown.
                    r.CreateDetailViewLaterVisibility = Visibility.Collapsed;
                    r.NumberOfVisibleViewsVisibility = Visibility.Visible;
            }
            else
            {
                // Branch for when smart assemblies are on: rotate, reverse front/back, grids,
                // leader tags and element tags are shown; properties not set here keep their
                // initializer values.
                r.RotateViews90Visibility = Visibility.Visible;
                r.RotateViews90ColumnVisibility = Visibility.Visible;
                r.ReverseFrontBackWallViewsVisibility = Visibility.Visible;
                r.InsertGridsVisibility = Visibility.Visible;
                r.TagWithLeadersVisibility = Visibility.Visible;

                r.TagOtherCategoriesVisibility = Visibility.Collapsed;
                r.TagFirstVisibility = Visibility.Collapsed;
                r.TagThirdVisibility = Visibility.Collapsed;
                r.TagElementsVisibility = Visibility.Visible;
                r.SmartTagsVisibility = Visibility.Visible;
            }

            // Runs after both branches, so for trusses element tags, leader tags, reverse
            // front/back, detail view creation and views visibility are hidden even when the
            // branch showed them, while smart tags are always shown.
            if (GLOBAL_PARAMETERS.IsTruss == true)
            {
                r.TagElementsVisibility = Visibility.Collapsed;
                r.ViewsAreVisibleVisibility = Visibility.Collapsed;
                r.LengthenSectionViewVisibility = Visibility.Collapsed;

                r.ReverseFrontBackWallViewsVisibility = Visibility.Collapsed;
                r.CreateDetailViewVisibility = Visibility.Collapsed;
                r.TagFirstVisibility = Visibility.Collapsed;
                r.TagSecondVisibility = Visibility.Collapsed;
                r.SmartTagsVisibility = Visibility.Visible;

                r.TagWithLeadersVisibility = Visibility.Collapsed;
                r.TagThirdVisibility = Visibility.Collapsed;
            }
            return r;
        }

        public Visibility FramingLayerVisibility { get; set; } = Visibility.Collapsed;
        public Visibility TagFirstVisibility { get; set; } = Visibility.Collapsed;
        public Visibility SmartTagsVisibility { get; set; } = Visibility.Collapsed;
        public Visibility TagSecondVisibility { get; set; } = Visibility.Collapsed;
        public Visibility ViewTypeVisibility { get; set; } = Visibility.Visible;
        public Visibility TagElementsVisibility { get; set; } = Visibility.Visible;
        public Visibility TagOtherCategoriesVisibility { get; set; } = Visibility.Collapsed;
        public Visibility LayerNumberVisibility { get; set; } = Visibility.Collapsed;
        public Visibility GravityPointisVisibleVisibility { get; set; } = Visibility.Visible;
        public Visibility UpdateViewsVisibility { get; set; } = Visibility.Visible;
        public Visibility ViewsAreVisibleVisibility { get; set; } = Visibility.Visible;
        public Visibility InsertGravityPointVisibility { get; set; } = Visibility.Visible;
        public Visibility LengthenSectionViewVisibility { get; set; } = Visibility.Visible;
        public Visibility AllignAssemblyFrontViewVisibility { get; set; } = Visibility.Visible;
        public Visibility TagWithLeadersVisibility { get; set; } = Visibility.Collapsed;
        public Visibility TagThirdVisibility { get; set; } = Visibility.Collapsed;
        public Visibility RotateViews90Visibility { get; set; } = Visibility.Visible;
        public Visibility CreateDetailViewVisibility { get; set; } = Visibility.Visible;
        public Visibility CreateDetailViewLaterVisibility { get; set; } = Visibility.Visible;
        public Visibility ReverseFrontBackWallViewsVisibility { get; set; } =
            Visibility.Collapsed;
        public Visibility RotateViews90ColumnVisibility { get; set; } = Visibility.Collapsed;
        /// <summary>
        /// Localized when the object is created; GetColumnVisibility replaces it only for floor or
        /// roof work.
        /// </summary>
        public string Rotate90Caption { get; set; } = Localization.GetString("globalCaptionRotateViews");
        public Visibility NumberOfVisibleViewsVisibility { get; set; } = Visibility.Collapsed;
        public Visibility InsertGridsVisibility { get; set; } = Visibility.Collapsed;
    }
}
