/*
 * Adds tags and then dimensions to the section views of an assembly. It can first filter out
 * zero-volume elements, then picks the section views by their stored view type. In smart-assembly
 * mode without truss, the views are tagged directly through TagOnlyCurrentLayerElements. Otherwise
 * they are tagged through the supplied ISmartTags manager, with elements narrowed to each view's
 * layer. FramingAssemblyDimensionManager then creates dimensions over all views passed in, not
 * only the sections.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Views.Tag;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Utilities.AppDomainUtils;
using Ac.Mui;
using System;
using System.Collections.Generic;
using System.Linq;
using Ac.ProgressBar;
using BelveTra.Revit.FramingExtensions4D.Classes.Dimensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Views.Dimensions
{
    public static class ViewDimensionsUpdater
    {
        /// <summary>
        /// Any exception ends the whole call silently, so a failure during tagging also skips
        /// dimensioning.
        /// </summary>
        public static void CreateViewDimensionsAndTagging<T,Y>(List<Y> allBeams, List<Element> assemblyMembers,
            DefaultWorkShopmanager conf, ISmartDimensionsAvailableParameterFilters documentParameterProvider,
            List<T> allViews, Document doc, List<WallAndFrames> hostWithFrames, UIApplication uiApp = null, ISmartTags taggingManager = null,
            Transaction tr = null, bool calledFromUpdateCommand = false) where T : View where Y : Element
        {
            try
            {

                // The app-domain setting must equal the exact string "true". Any other value,
                // including the "false" default, keeps zero-volume elements.
                if (ConfigAppDomain.GetValue("IsTrussTool", "false") == "true")
                {
                    allBeams = allBeams.Where(VolumeUtils.IsNonZeroVolume).ToList();
                    assemblyMembers = assemblyMembers.Where(VolumeUtils.IsNonZeroVolume).ToList();
                }

                AssemblyViewConfig conAssemblyViewConfig = conf.AssemblyViewsConfig;
                List<T> allExistingSectionViews = allViews.FindAll(x =>
                    AssemblyViewTypeUtiltes.IsSectionView(
                        AssemblyViewConfigItem.GetViewType(x)));
                if (GLOBAL_SETTINGS.IsSmartAssemblies && !GLOBAL_PARAMETERS.IsTruss)
                {

                    // A 1-based counter shown in the progress comment as the current index out of
                    // the section count. It advances only while the progress window is shown.
                    int index = 1;
                    foreach (T v in allExistingSectionViews)
                    {
                        if (Progress.IsShown)
                            Progress.SetComment(string.Format(Localization.GetString("globalMessageCreatingOneOfManyTags"), index++,
                                allExistingSectionViews.Count));
                        new TagOnlyCurrentLayerElements(hostWithFrames, conAssemblyViewConfig, v)
                            .CreateTagsByViewConfig(v, allBeams, assemblyMembers);
                    }
                }
                else
                {
                    // With no tagging manager, nothing is tagged in this mode, but dimensions are
                    // still created.
                    if (taggingManager != null)
                    {

                        // On update, the existing tags stored under "SmartViewTags" are deleted
                        // from every section view before any new tags are added. uiApp must be
                        // supplied here and in the loop below, since its active document is used.
                        if (calledFromUpdateCommand)
                        {
                            foreach (var currView in allExistingSectionViews)
                            {
                                View v = (View)(Element)currView;
                                ViewTags.GetViewTags(v, "SmartViewTags").DeleteTags(uiApp.ActiveUIDocument.Document);
                            }
                        }

                        foreach (T currView in allExistingSectionViews)
                        {
                            View v = (View)(Element)currView;
                            if (v != null)
                            {
                                List< Element> elementsBasedOnLayer = new TagOnlyCurrentLayerElements(hostWithFrames, conAssemblyViewConfig, v).GetFilteredElements(assemblyMembers);
                                // Frames are taken by the category with this numeric id from all
                                // assembly members, not from the layer-filtered list.
                                List<Element> assemblyFramesLocal = assemblyMembers
                                    .FindAll(x => CategoryUtils.IsElementOfCategory(x, (BuiltInCategory)(-2000269)));

                                if (GLOBAL_PARAMETERS.IsTruss)
                                {
                                    elementsBasedOnLayer = TagOnlyCurrentLayerElements.FilterOutInvisibleAndZeroVolumeElementsInView(v, elementsBasedOnLayer);
                                }

                                // Called once per view with a single-item list, so each view is
                                // tagged with its own layer-filtered element set.
                                taggingManager.AddSmartTagsFromViewConfig(new List<View>() { v }, conAssemblyViewConfig, tr,
                                    uiApp.ActiveUIDocument.Document, uiApp, elementsBasedOnLayer, assemblyFramesLocal);
                            }
                        }
                    }
                }

                FramingAssemblyDimensionManager<T>
                    dimensionManager = new FramingAssemblyDimensionManager<T>(new UIDocument(doc), allViews, assemblyMembers, conAssemblyViewConfig,
                        documentParameterProvider);
                dimensionManager.CreateDimensions(null);
            }
            catch
            {
            }
        }
    }
}
