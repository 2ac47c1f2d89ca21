/*
 * Sorts a list of Revit views into per-kind lists of section views, choosing each view's list by
 * the assembly view type that AssemblyViewConfigItem.GetViewType reports for it. The constructor
 * stores the list and runs Init at once, so the lists are filled as soon as the object exists. The
 * A, B and plan lists test the type with AssemblyViewTypeUtiltes predicates, while each elevation
 * list matches one RevitAssemblyViewType value exactly. A view whose type matches none of these
 * stays only in AllViews.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly
{
    public class AssemblyInstanceViews
    {
        public AssemblyInstanceViews(List<View> allViews)
        {
            this.AllViews = allViews;
            // Init must run after AllViews is assigned, because every filter reads that list.
            this.Init();
        }
        #region Public
        public void Init()
        {
            // Any exception is swallowed, for example the InvalidCastException that
            // Cast<ViewSection> raises when a matched view is not a ViewSection; lists assigned
            // before the failure hold new contents, and the rest keep their earlier values (empty
            // on first run).
            try
            {
                ViewSectionA = AllViews.FindAll(x => AssemblyViewTypeUtiltes.IsDetailSectionA(AssemblyViewConfigItem.GetViewType(x))).Cast<ViewSection>().ToList();
                ViewSectionB = AllViews.FindAll(x => AssemblyViewTypeUtiltes.IsDetailSectionB(AssemblyViewConfigItem.GetViewType(x))).Cast<ViewSection>().ToList();
                ViewSectionLeft = AllViews.FindAll(x => AssemblyViewConfigItem.GetViewType(x) == RevitAssemblyViewType.ElevationLeft).Cast<ViewSection>().ToList();
                ViewSectionRight = AllViews.FindAll(x => AssemblyViewConfigItem.GetViewType(x) == RevitAssemblyViewType.ElevationRight).Cast<ViewSection>().ToList();
                ElevationFront = AllViews.FindAll(x => AssemblyViewConfigItem.GetViewType(x) == RevitAssemblyViewType.ElevationFront).Cast<ViewSection>().ToList();
                ElevationBack = AllViews.FindAll(x => AssemblyViewConfigItem.GetViewType(x) == RevitAssemblyViewType.ElevationBack).Cast<ViewSection>().ToList();
                ElevationTop = AllViews.FindAll(x => AssemblyViewConfigItem.GetViewType(x) == RevitAssemblyViewType.ElevationTop).Cast<ViewSection>().ToList();
                ElevationBottom = AllViews.FindAll(x => AssemblyViewConfigItem.GetViewType(x) == RevitAssemblyViewType.ElevationBottom).Cast<ViewSection>().ToList();
                ElevationPlan = AllViews.FindAll(x => AssemblyViewTypeUtiltes.IsPlanDetail(AssemblyViewConfigItem.GetViewType(x))).Cast<ViewSection>().ToList();
            }
            catch
            {
            }
        }
        #endregion

        #region Container
        /// <summary>
        /// AllViews is replaced by the caller's own list object, not a copy; later changes to it do
        /// not reach the per-kind lists until Init is called again.
        /// </summary>
        public List<View> AllViews = new List<View>();
        public List<ViewSection> ViewSectionA = new List<ViewSection>();
        public List<ViewSection> ViewSectionB = new List<ViewSection>();
        public List<ViewSection> ViewSectionLeft = new List<ViewSection>();
        public List<ViewSection> ViewSectionRight = new List<ViewSection>();
        public List<ViewSection> ElevationFront = new List<ViewSection>();
        public List<ViewSection> ElevationBack = new List<ViewSection>();
        public List<ViewSection> ElevationTop = new List<ViewSection>();
        public List<ViewSection> ElevationBottom = new List<ViewSection>();
        public List<ViewSection> ElevationPlan = new List<ViewSection>();
        #endregion
    }
}
