/*
 * Creates one assembly view of the kind a view config item asks for and applies that config to it.
 * The three detail-section kinds are tested first through AssemblyViewTypeUtiltes. Every other
 * kind goes through a switch that calls the matching AssemblyViewUtils or FrameAssemblyUtilities
 * factory. Each branch that creates a view passes it straight to SetViewByConfig, together with
 * the assembly-wide config and the assembly data. The sheet branch also numbers the sheet and logs
 * a missing title block through AssemblyErrorLoger.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.CustomViews;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.AssemblyErrorReport;
using BelveTra.Revit.FramingExtensions4D.Resources.ML;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Views
{
    public static class AssemblyViewCreator
    {

        /// <summary>
        /// Returns null for a view type with no branch, for a sheet whose config does not ask for
        /// the view, and when creation throws before assigning. An exception thrown after creation
        /// returns the view, possibly before it has been configured.
        /// </summary>
        public static View CreateAssemblyView(Document doc, ElementId assId, AssemblyViewConfigItem config,
            AssemblyViewConfig assemblyConfig, AssemblyData assemblyData)
        {
            View detailSectionView = null;

            try
            {
                // Marks that a detail-section branch handled the type, so the switch below runs
                // only for the remaining kinds.
                bool isDetail = false;
                // Detail Section A, Detail Section B and Plan Detail all go through
                // CreateDetailSection and differ only in the orientation passed.
                if (AssemblyViewTypeUtiltes.IsDetailSectionA(config.AssemblieViewType))
                {
                    isDetail = true;
                    detailSectionView = AssemblyViewUtils.CreateDetailSection(doc, assId, AssemblyDetailViewOrientation.DetailSectionA);
                    config.SetViewByConfig(detailSectionView, assemblyConfig, assemblyData);
                }
                else if (AssemblyViewTypeUtiltes.IsDetailSectionB(config.AssemblieViewType))
                {
                    isDetail = true;
                    detailSectionView = AssemblyViewUtils.CreateDetailSection(doc, assId, AssemblyDetailViewOrientation.DetailSectionB);
                    config.SetViewByConfig(detailSectionView, assemblyConfig, assemblyData);
                }
                else if (AssemblyViewTypeUtiltes.IsPlanDetail(config.AssemblieViewType))
                {
                    isDetail = true;
                    detailSectionView = AssemblyViewUtils.CreateDetailSection(doc, assId, AssemblyDetailViewOrientation.HorizontalDetail);
                    config.SetViewByConfig(detailSectionView, assemblyConfig, assemblyData);
                }

                if (!isDetail)
                {

                    switch (config.AssemblieViewType)
                    {
                        case RevitAssemblyViewType.ScheduleMaterialakeoff:
                            detailSectionView = AssemblyViewUtils.CreateMaterialTakeoff(doc, assId);
                            config.SetViewByConfig(detailSectionView, assemblyConfig, assemblyData);
                            break;
                        case RevitAssemblyViewType.SchedulePartList:
                            detailSectionView = AssemblyViewUtils.CreatePartList(doc, assId);
                            config.SetViewByConfig(detailSectionView, assemblyConfig, assemblyData);
                            break;
                        // The config may or may not be an AssemblyViewSheetConfigItem. Without one
                        // there is no title block id, so CreateSheet receives null and
                        // SetSheetNumberStatic receives a null config item.
                        case RevitAssemblyViewType.Sheet:

                            AssemblyViewSheetConfigItem configSheetItem = config as AssemblyViewSheetConfigItem;
                            ElementId eleIdSheetBorder = null;

                            // Unlike the other kinds, a sheet is created only when the config
                            // requests an assembly view or a free view. Otherwise this case leaves
                            // the result null.
                            if (config.IsCreateViewOrCreateFreeView(WorkshopViewType.AssemblyView))
                            {

                                if (configSheetItem != null)
                                {
                                    eleIdSheetBorder = configSheetItem.GetTitleBlockId(doc);
                                }

                                // The sheet is configured before it is numbered, and the number is
                                // set from the assembly instance looked up by assId.
                                ViewSheet vs = AssemblyViewUtils.CreateSheet(doc, assId, eleIdSheetBorder);
                                config.SetViewByConfig(vs, assemblyConfig, assemblyData);
                                AssemblyViewSheetConfigItem.SetSheetNumberStatic(vs, CollectorUtils.GetElement(doc, assId) as AssemblyInstance, configSheetItem);
                                detailSectionView = vs;

                                if (configSheetItem != null)
                                {
                                    // A title block name that is set while its id came back null
                                    // means the named title block was not found in the project. A
                                    // report entry with the full name is then logged against the
                                    // new sheet, and the sheet is still returned.
                                    if (!string.IsNullOrWhiteSpace(configSheetItem.TitleBlockName) && eleIdSheetBorder == null)
                                    {
                                        AssemblyErrorLoger.Log(ReportItemType.TitleBlockNotFoundInCurentProject, detailSectionView, string.Format(SmartAssembliesML.GetString(SmartAssemblies.warnTitleBlockNotFoundInCurentProject),
                                            configSheetItem.TitleBlockFullName));
                                    }

                                }

                            }



                            break;
                        case RevitAssemblyViewType.TreeDOrtho:
                            detailSectionView = AssemblyViewUtils.Create3DOrthographic(doc, assId);
                            config.SetViewByConfig(detailSectionView, assemblyConfig, assemblyData);
                            break;

                        // The six elevation kinds reuse CreateDetailSection with the matching
                        // orientation, just like the detail sections above.
                        case RevitAssemblyViewType.ElevationBack:
                            detailSectionView = AssemblyViewUtils.CreateDetailSection(doc, assId, AssemblyDetailViewOrientation.ElevationBack);
                            config.SetViewByConfig(detailSectionView, assemblyConfig, assemblyData);
                            break;
                        case RevitAssemblyViewType.ElevationBottom:
                            detailSectionView = AssemblyViewUtils.CreateDetailSection(doc, assId, AssemblyDetailViewOrientation.ElevationBottom);
                            config.SetViewByConfig(detailSectionView, assemblyConfig, assemblyData);
                            break;
                        case RevitAssemblyViewType.ElevationFront:
                            detailSectionView = AssemblyViewUtils.CreateDetailSection(doc, assId, AssemblyDetailViewOrientation.ElevationFront);
                            config.SetViewByConfig(detailSectionView, assemblyConfig, assemblyData);
                            break;
                        case RevitAssemblyViewType.ElevationLeft:
                            detailSectionView = AssemblyViewUtils.CreateDetailSection(doc, assId, AssemblyDetailViewOrientation.ElevationLeft);
                            config.SetViewByConfig(detailSectionView, assemblyConfig, assemblyData);
                            break;
                        case RevitAssemblyViewType.ElevationRight:
                            detailSectionView = AssemblyViewUtils.CreateDetailSection(doc, assId, AssemblyDetailViewOrientation.ElevationRight);
                            config.SetViewByConfig(detailSectionView, assemblyConfig, assemblyData);
                            break;
                        case RevitAssemblyViewType.ElevationTop:
                            detailSectionView = AssemblyViewUtils.CreateDetailSection(doc, assId, AssemblyDetailViewOrientation.ElevationTop);
                            config.SetViewByConfig(detailSectionView, assemblyConfig, assemblyData);
                            break;

                        // The single-category schedule is built by FrameAssemblyUtilities and,
                        // unlike the other factories, receives the config item itself.
                        case RevitAssemblyViewType.SingleCategorySchedule:
                            detailSectionView = FrameAssemblyUtilities.CreateSingleSchedule(doc, assId, config);
                            config.SetViewByConfig(detailSectionView, assemblyConfig, assemblyData);
                            break;
                    }
                }

            }
            catch
            {
            }

            return detailSectionView;
        }
    }
}
