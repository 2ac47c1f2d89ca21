/*
 * Brings a Revit assembly's views, schedules and sheets in line with its view configuration and
 * with a template sheet. The configuration-driven methods create missing assembly views, delete
 * views the configuration no longer wants, reapply settings, apply schedule templates and clear
 * dimensions and tags. The sheet methods then fix the title block, place each assembly view's
 * viewport where its matching view sits on the template sheet, and place schedule instances the
 * same way. After that they copy view parameters and detail numbers from the template views and
 * copy extra template views and annotations. Many methods catch and discard exceptions per item or
 * per call, so a failure skips that item or ends that step without any report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartAssemblies;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Forms.AssemblyErrorReport;
using BelveTra.Revit.FramingExtensions4D.Migrate2014;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.Resources.ML;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement._3DViewOrientationSync;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.VisibilityByLayer;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.CustomViews;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Views;
using BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Schedule;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.SheetAlignment;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate
{
    public static partial class UpdateAssembly
    {
        /// <summary>
        /// Read only in CreateUpdateViewSmartAssemblies, where it is OR-ed with the template flag;
        /// while it is false, only the call that positions a column's template view takes the
        /// direct-translation branch.
        /// </summary>
        private static readonly bool OLD_WAY = false;

        #region public methods

        /// <summary>
        /// Applies configured templates only to material takeoff schedules, while
        /// ApplyScheduleTemplate applies them to every schedule view type; both hand the filtered
        /// list to ApplyScheduleTemplates.
        /// </summary>
        public static void ApplyTakeOffTemplate(
            AssemblyInstance assembly,
            List<View> assViews,
            AssemblyViewConfig assemblyConfig)
        {
            try
            {
                // The progress text is set only while the bar is visible, so the method can also
                // run silently with no progress UI.
                if (Ac.ProgressBar.Progress.IsShown)
                {
                    Ac.ProgressBar.Progress.SetComment(Ac.Mui.Localization.GetString("messageApplyingScheduleTemplate"));
                }

                // Cast<ViewSchedule> runs eagerly inside ToList; if a view of this type is not a
                // ViewSchedule, the exception is caught below and no schedule gets a template.
                List<ViewSchedule> schedules = assViews.FindAll(x =>
                    AssemblyViewConfigItem.GetViewType(x) == RevitAssemblyViewType.ScheduleMaterialakeoff)
                    .Cast<ViewSchedule>()
                    .ToList();

                ApplyScheduleTemplates(schedules,
                    assemblyConfig,
                    assembly.Document);
            }
            catch { }
        }
        public static void ApplyScheduleTemplate(
            AssemblyInstance assembly, 
            List<View> assViews,
            AssemblyViewConfig assemblyConfig)
        {
            try
            {
                if (Ac.ProgressBar.Progress.IsShown)
                {
                    Ac.ProgressBar.Progress.SetComment(Ac.Mui.Localization.GetString("messageApplyingScheduleTemplate"));
                }

                // IsSchedule accepts every schedule-like assembly view type, so this list is wider
                // than the takeoff-only filter in ApplyTakeOffTemplate.
                List<ViewSchedule> schedules = assViews.FindAll(x =>
                    AssemblyViewTypeUtiltes.IsSchedule(AssemblyViewConfigItem.GetViewType(x))).Cast<ViewSchedule>().ToList();

                ApplyScheduleTemplates(schedules,
                    assemblyConfig,
                    assembly.Document);
            }
            catch { }
        }
        /// <summary>
        /// Each schedule is handled inside its own try, so a failure on one schedule does not stop
        /// the others. The schedule's configuration item supplies the template schedule and the
        /// count mode, and a setter from ScheduleTemplateSetterFactory applies them.
        /// </summary>
        public static void ApplyScheduleTemplates(
            List<ViewSchedule> schedules, 
            AssemblyViewConfig assemblyConfig,
            Document doc)
        {
            foreach (ViewSchedule schedule in schedules)
            {
                try
                {
                    if (schedule != null)
                    {
                        // These defaults hold when the schedule has no configuration item or no
                        // configured view template: the setter is still created and applied, but
                        // with a null template and no by-assembly-type counting.
                        bool checkByAssemblyType = false;
                        ViewSchedule template = null;
                        AssemblyViewConfigItem acvi = assemblyConfig.GetViewParameters(schedule);
                        if (acvi?.ViewTemplate != null)
                        {
                            // The template is resolved against the schedule's own document and
                            // cast to ViewSchedule; if the resolved view is not a schedule, the
                            // cast yields null and null is passed on.
                            template = acvi.ViewTemplate.GetViewTemplate(schedule.Document, schedule) as ViewSchedule;
                            checkByAssemblyType = acvi.ViewTemplate.CountType == ScheduleCountType.ByAssemblyType;
                        }

                        // The setter is picked from the document, the template and the count mode,
                        // and Apply receives the template again together with the target schedule.
                        ScheduleTemplateSetterFactory
                            .Create(doc, template, checkByAssemblyType)
                            .Apply(template, schedule);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Builds a layer-visibility rule set from the assembly and its frames and has
        /// ViewSectionHidingUtils apply it across all the given assembly views in a single call.
        /// </summary>
        public static void ApplyVisibilityForViews<T>(
            AssemblyAndFramesInAssembly assemblyAndFramesInAssembly, 
            AssemblyViewConfig assemblyConfig, 
            Document doc,
            List<T> assViews)
            where T : View
        {
            ViewSectionHidingUtils.HideViewsInAllAssemblyViews(assemblyConfig,
                doc,
                assViews,
                AssemblyViewLayerElementVisibilityFactory.Create(assemblyAndFramesInAssembly));
        }
        /// <summary>
        /// For each configuration item marked for creation as an assembly view, creates the view
        /// only if no matching view exists yet. With createViewsOnlyIfLayerFramesExists set,
        /// IsCreateView can also depend on the frames found per layer. Created views are not
        /// appended to assViews.
        /// </summary>
        public static void CreateMissingViews(
            AssemblyInstance assembly,
            List<Element> assemblyMembers,
            AssemblyViewConfig assemblyConfig, 
            Dictionary<FrameLayerType, List<TotalFrame>> fltFrames, 
            List<View> assViews, 
            Document doc,
            bool createViewsOnlyIfLayerFramesExists = true)
        {
            // A single AssemblyData is built once and shared by every view created in the loop.
            AssemblyData assData = new AssemblyData(assembly);

            foreach (AssemblyViewConfigItem item in assemblyConfig.AssemblyViewConfigItems)
            {
                try
                {
                    if (item != null && item.IsCreateViewOrCreateFreeView(WorkshopViewType.AssemblyView))
                    {
                        // The second gate also gets the frames grouped by layer type and the flag,
                        // so a layer without frames can block creation when the flag is true.
                        if (FrameAssemblyUtilities.IsCreateView(item,
                            fltFrames,
                            WorkshopViewType.AssemblyView,
                            createViewsOnlyIfLayerFramesExists))
                        {
                            // A view that already matches the configuration item is left alone;
                            // only a missing one is created.
                            View view = FramingAssemblyUtils.FindFramingViewEqualToConfig(assViews, item);
                            if (view == null)
                            {
                                // Front and back elevations of sheathing or paneling layers are
                                // created only when the assembly contains at least one member in
                                // the Walls or Parts category. Every other view type is created
                                // unconditionally.
                                if ((item.AssemblieViewType == RevitAssemblyViewType.ElevationBack || 
                                    item.AssemblieViewType == RevitAssemblyViewType.ElevationFront) &&
                                    FrameLayerTypeUtils.IsSheathingOrPaneling(item.LayerType))
                                {
                                    if (assemblyMembers.Any(x =>
                                        (x.Category != null && x.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Walls) ||
                                        x.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Parts))
                                    {
                                        AssemblyViewCreator.CreateAssemblyView(doc, assembly.Id, item, assemblyConfig, assData);
                                    }
                                }
                                else
                                {
                                    AssemblyViewCreator.CreateAssemblyView(doc, assembly.Id, item, assemblyConfig, assData);
                                }
                            }
                        }
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Works in two passes over the same list. The first pass deletes views that the
        /// configuration rejects for this workshop view type, or that carry persisted assembly-view
        /// info but have no usable configuration. The second pass reapplies the configuration to
        /// the views that remain. One try wraps both passes, so an exception stops all the views
        /// that follow.
        /// </summary>
        public static void DeleteNotNeededViewsUpdateExistingByConfig<T>(
            ref List<T> assViews, 
            AssemblyViewConfig assemblyConfig,
            Dictionary<FrameLayerType, List<TotalFrame>> fltFrames,
            Document doc,
            WorkshopViewType workshopViewType,
            AssemblyInstance assembly,
            string viewNamePrefix = "",
            Action<AssemblyViewConfigItem, View, AssemblyViewConfig, bool> setViewByConfigFunction = null) where T : View
        {
            try
            {
                AssemblyData assData = new AssemblyData(assembly);
                // The loop runs from the end so that RemoveAt(i) does not shift the indexes of
                // items still to be visited.
                for (int i = assViews.Count - 1; i >= 0; i--)
                {
                    View item = assViews[i];
                    if (item != null)
                    {
                        RevitAssemblyViewType revitAssemblyViewType = AssemblyViewConfigItem.GetViewType(item);
                        if (revitAssemblyViewType != RevitAssemblyViewType.Invalid)
                        {
                            AssemblyViewConfigItem acvi = assemblyConfig.GetViewParameters(item);
                            if (acvi != null)
                            {
                                // A configured view whose item no longer asks for creation as this
                                // workshop view type is deleted from the document and dropped from
                                // the list.
                                if (!acvi.IsCreateViewOrCreateFreeView(workshopViewType))
                                {
                                    DocumentUtils.DeleteElement(item);
                                    assViews.RemoveAt(i);
                                }
                            }
                            else
                            {
                                // Views without a configuration item are deleted only if they
                                // carry persisted AssemblyViewInfo. Views without that info, such
                                // as ones made by hand, stay in place.
                                if (AssemblyViewInfo.GetPersisted(item) != null)
                                {
                                    DocumentUtils.DeleteElement(item);
                                    assViews.RemoveAt(i);
                                }
                            }
                        }
                        else
                        {
                            // The same rule holds for views whose type cannot be resolved: only
                            // views with persisted AssemblyViewInfo are deleted.
                            if (AssemblyViewInfo.GetPersisted(item) != null)
                            {
                                DocumentUtils.DeleteElement(item);
                                assViews.RemoveAt(i);
                            }
                        }
                    }
                }
                // The second pass runs only after every deletion, so the configuration is applied
                // to the final set of views.
                for (int i = assViews.Count - 1; i >= 0; i--)
                {
                    View item = assViews[i];
                    if (item != null)
                    {
                        RevitAssemblyViewType revitAssemblyViewType = AssemblyViewConfigItem.GetViewType(item);
                        if (revitAssemblyViewType != RevitAssemblyViewType.Invalid)
                        {
                            AssemblyViewConfigItem acvi = assemblyConfig.GetViewParameters(item);
                            if (acvi != null)
                            {
                                if (acvi.IsCreateViewOrCreateFreeView(workshopViewType))
                                {
                                    // The document is handed to the configuration item before
                                    // applying, because applying may need to resolve elements in
                                    // that document.
                                    acvi.SetDoc(doc);
                                    if (setViewByConfigFunction != null)
                                    {
                                        setViewByConfigFunction.Invoke(acvi, item, assemblyConfig, true);
                                    }
                                    else
                                    {
                                        // Without a custom setter, the standard SetViewByConfig is
                                        // used, with the name prefix passed in; its free-section
                                        // argument is true only when the workshop view type is
                                        // FreeSectionView.
                                        acvi.SetViewByConfig(item,
                                            assemblyConfig,
                                            assData,
                                            true,
                                            true,
                                            viewNamePrefix,
                                            workshopViewType == WorkshopViewType.FreeSectionView,
                                            true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Deletes every schedule-type view and removes it from the list, walking backwards so that
        /// removals do not skip items. The method has no try, so a failed deletion propagates to
        /// the caller.
        /// </summary>
        public static void DeleteSchedules<T>(List<T> assViews) where T : View
        {
            for (int i = assViews.Count - 1; i >=0; i--)
            {
                if (AssemblyViewTypeUtiltes.IsSchedule(AssemblyViewConfigItem.GetViewType(assViews[i])))
                {
                    DocumentUtils.DeleteElement(assViews[i]);
                    assViews.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Clears dimensions, grid annotations, spot dimensions and the "AssemblyTags" tag group
        /// from each view. When a configuration is passed, views whose configuration item has
        /// UpdateView off are skipped, which keeps their annotations. When no configuration is
        /// passed, every view is cleared.
        /// </summary>
        public static void DeleteDimensionsAndTags<T>(
            List<T> assViews,
            Document doc,
            AssemblyViewConfig assemblyConfig = null) where T : View
        {
            if (assViews != null)
            {
                foreach (T view in assViews)
                {
                    View item = view;
                    if (item != null)
                    {
                        bool checkUpdate = false;
                        if (assemblyConfig != null)
                        {
                            AssemblyViewConfigItem acvi = assemblyConfig.GetViewParameters(item);
                            // checkUpdate is true only for a view that has a configuration item
                            // with UpdateView off; views without an item are still cleared.
                            checkUpdate = acvi != null && !acvi.UpdateView;
                        }

                        if (!checkUpdate)
                        {
                            ViewDimensions viewDimensions = ViewDimensions.GetViewDimensions(item);
                            if (viewDimensions != null)
                            {
                                viewDimensions.DeleteDimensions(doc);
                                viewDimensions.DeleteGridAnnotations(doc);
                                viewDimensions.DeleteSpotDimensions(doc);
                            }

                            // Only tags recorded under the "AssemblyTags" name are fetched and
                            // deleted; other tags in the view are not touched through this call.
                            ViewTags vt = ViewTags.GetViewTags(item, "AssemblyTags");
                            if (vt != null)
                            {
                                vt.DeleteTags(doc);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passing null for the dictionary starts a new one.
        /// </summary>
        /// <summary>
        /// The host's mark is written through FrameMarker as the assembly's framing mark and also
        /// to the built-in Mark parameter.
        /// </summary>
        public static void SetAssemblyMarkParameters(AssemblyInstance assembly, FramingHost frameHost)
        {
            try
            {
                // The mark is read from the host's direct frame host. If a later step throws, the
                // values already written stay in place; for example, the framing mark can be set
                // while the built-in Mark is not.
                string wallmark = ParameterUtilsAc.GetMark(frameHost.DirectFrameHost);

                FrameMarker frameMarker = new FrameMarker(Config.ConfigurationType.Wood, frameHost, wallmark);

                frameMarker.SetFramingMark(assembly, StudType.Assembly);


                ParameterUtilsAc.SetParameterValue(assembly, BuiltInParameter.ALL_MODEL_MARK, wallmark);
            }
            catch{ }
        }
        #endregion

        /// <summary>
        /// Entry point for applying sheet templates. It shows progress text and then runs the
        /// smart-assemblies path, passing the configuration's GetAllViewsToCopyToNewSheet as the
        /// delegate that picks which extra template views are copied onto each sheet.
        /// </summary>
        public static void ApplySheetTemplate(
            AssemblyInstance assembly,
            List<View> assViews,
            DefaultWorkShopmanager conf,
            bool update = false,
            bool updateByDc = false)
        {
            try
            {
                if (Ac.ProgressBar.Progress.IsShown)
                {
                    Ac.ProgressBar.Progress.SetComment(Ac.Mui.Localization.GetString("messageApplyingAssemblySheetTemplate"));
                }

                ApplySheetTemplateSmartAssemblies(assembly,
                    assViews,
                    conf, 
                    conf.AssemblyViewsConfig.GetAllViewsToCopyToNewSheet,
                    update, updateByDc);
            }
            catch { }
        }
        /// <summary>
        /// Validates first and then applies. The first loop resolves the template sheet for every
        /// assembly sheet, and CheckSheetTemplates vets the whole set; if the set is invalid, the
        /// progress bar is marked as cancelled and nothing is changed. The second loop resolves
        /// each template again and runs the per-sheet overload, with the assembly sheet as the
        /// target and the resolved template as the source.
        /// </summary>
        public static bool ApplySheetTemplateSmartAssemblies(
            AssemblyInstance assembly,
            List<View> assViews,
            DefaultWorkShopmanager conf,
            Func<ViewSheet, Document, List<View>> getViewsToCopyInSheet,
            bool update = false,
            bool updateByDc = false)
        {
            bool result = false;
            try
            {
                // Only views whose assembly view type is Sheet are treated as sheets; the Cast is
                // lazy and is enumerated again by each loop.
                var sheets = assViews.FindAll(x => AssemblyViewConfigItem.GetViewType(x) == RevitAssemblyViewType.Sheet).Cast<ViewSheet>();

                if (sheets.Any())
                {
                    List<ViewSheet> newSheets = new List<ViewSheet>();
                    foreach (var sheet in sheets)
                    {
                        try
                        {
                            AssemblyViewConfigItem item = conf.AssemblyViewsConfig.GetViewParameters(sheet);
                            var newSheet = SheetTemplateDecorator.GetSheetTemplate(item, assembly.Document, sheet);

                            if (newSheet != null)
                            {
                                newSheets.Add(newSheet);
                            }
                        }
                        catch { }
                    }

                    // A null template for a sheet is not added to newSheets, so only the templates
                    // that were resolved are checked.
                    bool invalidSheetTemplates = AssemblyViewConfig.CheckSheetTemplates(assembly.Document, newSheets);
                    if (invalidSheetTemplates)
                    {
                        if (Ac.ProgressBar.Progress.IsShown)
                        {
                            // Setting WasTerminatedByUser makes the failed validation look like a
                            // user cancel to code that watches the progress bar.
                            Ac.ProgressBar.Progress.WasTerminatedByUser = true;
                        }
                        return false;
                    }
                }

                if (DocumentUtils.GetDocumentDisplayUnits(assembly.Document) == DisplayUnit.IMPERIAL)
                {
                    // For imperial documents, every assembly view gets 100 written to its
                    // hide-at-scales-coarser-than parameter before any sheet is processed.
                    assViews.ForEach((v) => AssemblyViewConfigItem.SetHideAtScalesCoarserThatParameter(v, 100));
                }

                foreach (var sheet in sheets)
                {
                    try
                    {
                        AssemblyViewConfigItem item = conf.AssemblyViewsConfig.GetViewParameters(sheet);
                        var newSheet = SheetTemplateDecorator.GetSheetTemplate(item, assembly.Document, sheet);

                        ApplySheetTemplateSmartAssemblies(sheet, newSheet, assembly, assViews, conf, getViewsToCopyInSheet, update, updateByDc);
                    }
                    catch { }
                }
            }
            catch { }

            return result;
        }
        /// <summary>
        /// Updates one assembly sheet from its template sheet. The order is: title block (which may
        /// replace the sheet), optional 3D orientation sync, an optional wipe of existing
        /// viewports, viewport and schedule placement, parameter and detail-number copying, extra
        /// template views, and finally annotations. Steps after the title block that compare sheets
        /// run only when the template and the sheet are different elements.
        /// </summary>
        public static void ApplySheetTemplateSmartAssemblies(
            ViewSheet newSheet, 
            ViewSheet templateSheet,
            AssemblyInstance assembly, 
            List<View> assViews,
            DefaultWorkShopmanager conf, 
            Func<ViewSheet, Document, List<View>> getViewsToCopyInSheet,
            bool update = false,
            bool updateByDc = false)
        {
            try
            {
                List<View> hostViews = DetailViewMakeshiftAssemblyUtils.GetHostViews(assembly);
                // AddRange extends the caller's list in place, so the host views from the
                // makeshift-assembly utilities are matched and placed like assembly views, and
                // they stay in the list after return.
                assViews.AddRange(hostViews);
                

                if (newSheet != null)
                {
                    // newSheet is passed by ref because UpdateTitleBlock can delete the sheet and
                    // create a replacement; the variable then points at the new sheet, or at null
                    // if recreation did not happen.
                    var titleBlock = UpdateTitleBlock(ref newSheet,
                        conf,
                        assembly,
                        templateSheet);

                    if (newSheet == null)
                    {
                        return;
                    }
                }
                 
                
                
                // This offset starts at zero and is handed unchanged to every placement step
                // below, so positions are taken directly from template-sheet coordinates.
                UV deltaBetweenTopLefts = UV.Zero;

                if (newSheet != null && templateSheet != null)
                {
                    var sheetTemplateViews = SheetUtilities.GetViewsOnSheet(templateSheet);

                    if (sheetTemplateViews != null)
                    {
                        // The 3D orientation sync uses the full view list, including the host
                        // views added above.
                        if (conf.AssemblyViewsConfig.Sync3DViewsOrientationFromTemplate)
                        {
                            new AssembliesView3DApplyTemplate(assembly, 
                                assViews, 
                                templateSheet).
                                ApplyView3DTemplates();
                        }
                        // On update, with a separate template sheet, every existing viewport of
                        // the assembly views on this sheet is deleted first. Placement then
                        // creates all of them again at template positions instead of moving the
                        // old ones.
                        if (update)
                        {
                            if (templateSheet.UniqueId != newSheet.UniqueId)
                            {
                                try
                                {
                                    Autodesk.Revit.DB.SubTransaction t = new Autodesk.Revit.DB.SubTransaction(assembly.Document);
                                    t.Start();

                                    try
                                    {
                                        List<Viewport> viewports = new List<Viewport>();

                                        foreach (View vw in assViews)
                                        {
                                            Viewport viewPortOnNewSheet = SheetUtilities.GetViewport(vw, newSheet);

                                            if (viewPortOnNewSheet != null)
                                            {
                                                viewports.Add(viewPortOnNewSheet);
                                            }
                                        }

                                        // Viewports are collected first and deleted afterwards, so
                                        // the lookup loop does not observe a half-deleted sheet;
                                        // Regenerate lets the later sheet queries see the
                                        // deletions.
                                        viewports.ForEach(x => DocumentUtils.DeleteElement(x));
                                        assembly.Document.Regenerate();
                                    }
                                    finally
                                    {
                                        // The commit sits in finally, so the deletions made so far
                                        // are kept even if collecting or regenerating throws; the
                                        // exception is then swallowed by the surrounding catch.
                                        t.Commit();
                                    }
                                }
                                catch { }
                            }
                        }
                        // Views are placed before parameters and detail numbers are copied, so the
                        // copying steps can find both the template view and its assembly
                        // counterpart.
                        CreateUpdateViewsOnSheetSmartAssemblies(assembly, assViews, templateSheet, newSheet, sheetTemplateViews, deltaBetweenTopLefts);

                        if (templateSheet.UniqueId != newSheet.UniqueId)
                        {
                            // The returned list holds only the assembly views that matched a
                            // template-sheet view, and only those are renumbered.
                            var assViewsOnBothSheets = CopyParametersFromTemplateViewsToCurrentViews(
                                                                assViews,
                                                                sheetTemplateViews,
                                                                update,
                                                                updateByDc);
                            UpdateDetailNumbersSmartAssemblies(sheetTemplateViews, assViewsOnBothSheets);
                        }
                    }
                }
                if (getViewsToCopyInSheet != null)
                {
                    if (templateSheet != null)
                    {
                        if (newSheet != null)
                        {
                            if (templateSheet.UniqueId != newSheet.UniqueId)
                            {
                                // The delegate picks which template-sheet views are copied as-is,
                                // which is separate from the assembly views matched above. It is
                                // not called when the sheet is its own template.
                                CopyViewsFromTemplate(templateSheet,
                                    newSheet,
                                    getViewsToCopyInSheet.Invoke(templateSheet, assembly.Document),
                                    deltaBetweenTopLefts);
                            }
                        }
                    }
                }

                // Annotation transfer runs last and runs whether or not the earlier branches did;
                // the configuration flag decides what is transferred.
                new AnnotationCopyBetweenViews().Process(templateSheet,
                    newSheet,
                    conf.AssemblyViewsConfig.TransferAnnotationsFromTemplateSheet);
            }
            catch { }
        }

        /// <summary>
        /// Copies scale, detail level, far clip and hide-at-scales from the template views onto the
        /// assembly's views, sheet by sheet. The document is regenerated before the views are
        /// collected and again at the end, so the collection reflects pending changes and later
        /// readers see the new values.
        /// </summary>
        public static void CopyParametersFromTemplateViewsToCurrentViews(
            AssemblyInstance assembly, 
            DefaultWorkShopmanager conf,
            bool isUpdateOperation,
            bool isUpdateByDc)
        {
            try
            {
                DocumentRefreshUtils.RegenerateDocument(assembly.Document);
                var assViews = CollectorUtils.GetAllAssemblyViews(assembly);
                // Sheets are taken from the collected views before the host views are appended, so
                // host views are never treated as sheets.
                var sheets = assViews.FindAll(x => AssemblyViewConfigItem.GetViewType(x) == RevitAssemblyViewType.Sheet).Cast<ViewSheet>().ToList();
                if (DocumentUtils.GetDocumentDisplayUnits(assembly.Document) == DisplayUnit.IMPERIAL)
                {
                    assViews.ForEach((v) => AssemblyViewConfigItem.SetHideAtScalesCoarserThatParameter(v, 100));
                }

                List<View> hostViews = DetailViewMakeshiftAssemblyUtils.GetHostViews(assembly);
                assViews.AddRange(hostViews);

                foreach (var sheet in sheets)
                {
                    try
                    {
                        AssemblyViewConfigItem item = conf.AssemblyViewsConfig.GetViewParameters(sheet);
                        var newSheet = SheetTemplateDecorator.GetSheetTemplate(item, assembly.Document, sheet);

                        // Each assembly sheet is paired with its resolved template sheet; the
                        // private overload skips a sheet that is its own template.
                        CopyParametersFromTemplateViewsToCurrentViews(assembly, 
                            sheet, 
                            newSheet, 
                            isUpdateOperation, 
                            isUpdateByDc);
                    }
                    catch { }
                }

                DocumentRefreshUtils.RegenerateDocument(assembly.Document);
            }
            catch { }
        }
        /// <summary>
        /// Here newSheet is the assembly sheet and templateSheet its template. The views are
        /// recollected from the assembly, so the copy does not depend on any list the caller holds.
        /// </summary>
        private static void CopyParametersFromTemplateViewsToCurrentViews(
            AssemblyInstance assembly,
            ViewSheet newSheet,
            ViewSheet templateSheet,
            bool isUpdateOperation,
            bool isUpdateByDc)
        {
            try
            {
                // When both are null, or both are the same sheet, the ids are equal and nothing is
                // copied. A sheet is never used as the template for itself.
                if (templateSheet?.UniqueId != newSheet?.UniqueId)
                {
                    var assViews = CollectorUtils.GetAllAssemblyViews(assembly);
                    var sheetTemplateViews = SheetUtilities.GetViewsOnSheet(templateSheet);

                    CopyParametersFromTemplateViewsToCurrentViews(assViews,
                        sheetTemplateViews,
                        isUpdateOperation,
                        isUpdateByDc);
                }
            }
            catch { }
        }
        /// <summary>
        /// Pairs each typed template-sheet view with the equal assembly view and copies its view
        /// settings. It returns the assembly views that were paired, and the caller renumbers only
        /// those.
        /// </summary>
        private static List<View> CopyParametersFromTemplateViewsToCurrentViews(
            List<View> assViews, 
            List<View> templateSheetViews,
            bool isUpdateOperation,
            bool isUpdateByDc)
        {
            List<View> assViewsOnBothSheets = new List<View>();
            // The copy runs unless this is a smart-assemblies update that is not by Dc. For
            // example, with the tool flag true, update true and byDc false, the result is
            // !(true)|false = false, and an empty list is returned. With byDc true, the copy
            // always runs.
            if (!(GLOBAL_SETTINGS.IsSmartAssembliesTool & isUpdateOperation) | isUpdateByDc)
            {
                foreach (var teplateView in templateSheetViews)
                {
                    RevitAssemblyViewType revitAssemblyViewType = AssemblyViewConfigItem.GetViewType(teplateView);
                    if (revitAssemblyViewType != RevitAssemblyViewType.Invalid)
                    {
                        // Template views whose type cannot be resolved are skipped, and so are
                        // views with no equal assembly view.
                        View assView = UniqueComparer.GetEqualView(assViews, teplateView);

                        if (assView != null)
                        {
                            assViewsOnBothSheets.Add(assView);

                            // Each value is written only when the assembly view's own view
                            // template does not control that parameter, because
                            // template-controlled view parameters cannot be set on the view
                            // directly.
                            if (!ViewUtils.IsParameterControlledByViewsViewTemplate(assView, BuiltInParameter.VIEW_SCALE))
                            {
                                ViewUtils.SetViewScale(assView, teplateView.Scale);
                            }
                            if (!ViewUtils.IsParameterControlledByViewsViewTemplate(assView, BuiltInParameter.VIEW_DETAIL_LEVEL))
                            {
                                AssemblyViewConfigItem.CopyDetailLevel(assView, teplateView);
                            }
                            if (!ViewUtils.IsParameterControlledByViewsViewTemplate(assView, BuiltInParameter.VIEW_FAR_CLIP_OFFSET))
                            {
                                AssemblyViewConfigItem.CopyFarClipOffset(assView, teplateView);
                            }
                            // Hide-at-scales is copied only in imperial documents, matching the
                            // imperial-only preset of that parameter in the callers.
                            if (DocumentUtils.GetDocumentDisplayUnits(assView.Document) == DisplayUnit.IMPERIAL)
                            {
                                if (!ViewUtils.IsParameterControlledByViewsViewTemplate(assView, BuiltInParameter.VIEWER_HIDE_AT_SMALLER_SCALE))
                                {
                                    AssemblyViewConfigItem.CopyHideAtScalesCoarserThatParameter(assView, teplateView);
                                }
                            }



                        }
                    }
                }
            }

            return assViewsOnBothSheets;
        }

        /// <summary>
        /// Makes the sheet's title block match the configured title block type. An existing
        /// instance gets its type changed, or is deleted if the type cannot be found. A sheet with
        /// no title block is deleted and rebuilt with the configured title block when that type
        /// exists. Sheet number and the template's revision and issue fields are then applied.
        /// </summary>
        private static FamilyInstance UpdateTitleBlock(ref ViewSheet newSheet, 
            DefaultWorkShopmanager conf,
            AssemblyInstance ass,
            ViewSheet templateSheet)
        {
            try
            {
                var titleBlock = SheetUtilities.GetTitleBlockInstance(newSheet);
                if (titleBlock != null)
                {
                    FamilySymbol ss = null;
                    // The sheet's configuration item must be a sheet item; if it is not, the
                    // existing title block is left unchanged and only the template fields are
                    // copied below.
                    AssemblyViewSheetConfigItem aTemplateSheet = (conf.AssemblyViewsConfig.GetViewParameters(newSheet) as AssemblyViewSheetConfigItem);
                    if (aTemplateSheet != null)
                    {
                        // The sheet number is set before the type is checked, so it is renumbered
                        // even when the title block type does not change.
                        AssemblyViewSheetConfigItem.SetSheetNumberStatic(newSheet, ass, aTemplateSheet);
                        ss = aTemplateSheet.GetTitleBlockSymbol(newSheet.Document);
                        if (ss != null)
                        {
                            // The type is changed only when it differs, which avoids a needless
                            // change on an already correct title block.
                            if (ss.Id != titleBlock.Symbol.Id)
                            {
                                ElementInfoUtils.ChangeTypeId(ref titleBlock, ss.Id);
                            }
                        }
                        else
                        {
                            // A warning is logged only when a title block name was configured; an
                            // empty name means no title block was wanted. In both cases the
                            // existing instance is deleted.
                            if (!string.IsNullOrWhiteSpace(aTemplateSheet.TitleBlockName))
                            {
                                AssemblyErrorLoger.Log(ReportItemType.TitleBlockNotFoundInCurentProject,
                                    newSheet,
                                    string.Format(SmartAssembliesML.GetString(SmartAssemblies.warnTitleBlockNotFoundInCurentProject),
                                        aTemplateSheet.TitleBlockFullName));
                            }
                            DocumentUtils.DeleteElement(titleBlock);
                        }
                    }
                }
                else
                {
                    // A title block can only be added by creating a new assembly sheet with it, so
                    // this branch replaces the sheet instead of editing it.
                    AssemblyViewConfigItem sheetConfig = conf.AssemblyViewsConfig.GetViewParameters(newSheet);
                    AssemblyViewSheetConfigItem aTemplateSheet = (conf.AssemblyViewsConfig.GetViewParameters(newSheet) as AssemblyViewSheetConfigItem);
                    FamilySymbol ss = null;
                    if (aTemplateSheet != null)
                    {
                        ss = aTemplateSheet.GetTitleBlockSymbol(newSheet.Document);
                    }
                    if (!string.IsNullOrWhiteSpace(aTemplateSheet.TitleBlockName) &&
                        ss == null)
                    {
                        AssemblyErrorLoger.Log(ReportItemType.TitleBlockNotFoundInCurentProject,
                                        newSheet,
                                        string.Format(SmartAssembliesML.GetString(SmartAssemblies.warnTitleBlockNotFoundInCurentProject),
                                            aTemplateSheet.TitleBlockFullName));
                    }
                    // Replacement needs both a found title block type and a configuration item;
                    // otherwise the sheet stays as it is, without a title block.
                    if (ss != null &&
                        sheetConfig != null)
                    {
                        // The old sheet is deleted before the new one is made. If the
                        // configuration does not ask for creation, the caller's newSheet refers to
                        // a deleted element.
                        DocumentUtils.DeleteElement(newSheet);
                        if (sheetConfig != null && sheetConfig.IsCreateViewOrCreateFreeView(WorkshopViewType.AssemblyView))
                        {
                            ElementId titleBlockId = ElementId.InvalidElementId;
                            if (aTemplateSheet != null)
                            {
                                titleBlockId = aTemplateSheet.GetTitleBlockId(ass.Document);
                            }
                            newSheet = AssemblyViewUtils.CreateSheet(ass.Document,
                                ass.Id,
                                titleBlockId);

                            // The new sheet gets its configuration applied with no AssemblyData
                            // and an empty name prefix before its number is set.
                            sheetConfig.SetViewByConfig(newSheet,
                                conf.AssemblyViewsConfig,
                                null,
                                true, true, "", false, true);

                            AssemblyViewSheetConfigItem.SetSheetNumberStatic(newSheet, ass, aTemplateSheet);

                            titleBlock = SheetUtilities.GetTitleBlockInstance(newSheet);
                            if (aTemplateSheet != null)
                            {
                                if (!string.IsNullOrWhiteSpace(aTemplateSheet.TitleBlockName) &&
                                    titleBlockId == null)
                                {
                                    AssemblyErrorLoger.Log(ReportItemType.TitleBlockNotFoundInCurentProject,
                                        newSheet,
                                        string.Format(SmartAssembliesML.GetString(SmartAssemblies.warnTitleBlockNotFoundInCurentProject),
                                            aTemplateSheet.TitleBlockFullName));
                                }
                            }
                        }
                    }
                }

                // The template's revision and issue values are copied onto the resulting title
                // block, and the document is regenerated so that sheet reads reflect them.
                if (templateSheet != null && titleBlock != null)
                {
                    var templateTitleblock = SheetUtilities.GetTitleBlockInstance(templateSheet);

                    CopyTitleBlockParameters(templateTitleblock, titleBlock);

                    DocumentRefreshUtils.RegenerateDocument(newSheet.Document);
                }
            }
            catch { }

            return null;
        }
        /// <summary>
        /// Copies five sheet fields (current revision date, current revision, issue date, approved
        /// by, drawn by) from the template title block. All five share one try, so a failure on one
        /// skips those after it.
        /// </summary>
        private static void CopyTitleBlockParameters(FamilyInstance templateTitleblock, Element newSheetTitleBlock)
        {
            try
            {
                ParameterUtilsAc.CopyParameterValue(templateTitleblock, newSheetTitleBlock, BuiltInParameter.SHEET_CURRENT_REVISION_DATE);
                ParameterUtilsAc.CopyParameterValue(templateTitleblock, newSheetTitleBlock, BuiltInParameter.SHEET_CURRENT_REVISION);
                ParameterUtilsAc.CopyParameterValue(templateTitleblock, newSheetTitleBlock, BuiltInParameter.SHEET_ISSUE_DATE);
                ParameterUtilsAc.CopyParameterValue(templateTitleblock, newSheetTitleBlock, BuiltInParameter.SHEET_APPROVED_BY);
                ParameterUtilsAc.CopyParameterValue(templateTitleblock, newSheetTitleBlock, BuiltInParameter.SHEET_DRAWN_BY);
            }
            catch { }
        }

        /// <summary>
        /// Places the chosen template views on the new sheet at the template positions and records
        /// them in the sheet's extended data. A viewport missing on the new sheet is created at the
        /// template centre. Its type and parameters are then copied, and it is moved so that its
        /// label-free centre matches the template's.
        /// </summary>
        private static void CopyViewsFromTemplate(
            ViewSheet templateSheet,
            ViewSheet newSheet,
            List<View> viewsToCopyFromTemplate,
            UV deltaBetweenTopLefts)
        {
            try
            {
                // The sheet's persisted record is reused when one exists, so views recorded by
                // earlier runs stay known.
                SheetExtendedData smad = SheetExtendedData.GetPersisted(newSheet);
                if (smad == null)
                {
                    smad = new SheetExtendedData();
                }

                // The record is pruned against the passed views before any placement, so the
                // pruning does not see viewports added in this call.
                smad.DeleteViewPortsNotPresentInPassedViews(newSheet, viewsToCopyFromTemplate);                

				foreach (var view in viewsToCopyFromTemplate)
                {
                    try
                    {
                        Element viewPort = SheetUtilities.GetViewport(view, templateSheet);
                        if (viewPort != null)
                        {
                            Element viewPortOnNewSheet = SheetUtilities.GetViewport(view, newSheet);
                            // The target point is the centre of the template viewport's bounding
                            // box without its label, so label size does not shift the placement.
                            var viewPortLocation = SheetUtilities.GetCenterPoint(
                                    SheetUtilities.GetBoundingBoxWithoutLabel(viewPort, templateSheet));
                            if (viewPortOnNewSheet == null)
                            {
                                SheetViews.CreateViewInSheet(newSheet,
                                    view,
                                    viewPortLocation);

                                viewPortOnNewSheet = SheetUtilities.GetViewport(view, newSheet);
                            }

                            if (viewPortOnNewSheet != null)
                            {
                                // A view is recorded only once a viewport for it exists on the new
                                // sheet.
                                smad.Add(view);
                                ChangeViewPortTypeAndCopyViewPortParameters(viewPortOnNewSheet, viewPort, viewPortOnNewSheet);
                                // The centre is measured again after the type and parameter copy,
                                // because a new type or scale can change the viewport box.
                                UV newViewPortAllignPoint = SheetUtilities.GetCenterPoint(
                                    SheetUtilities.GetBoundingBoxWithoutLabel(viewPortOnNewSheet, newSheet));

                                // Example: template centre (1.20, 0.90) and new centre (1.18,
                                // 0.93), with a zero sheet offset, give a move of (0.02, -0.03).
                                var delt = viewPortLocation - newViewPortAllignPoint + deltaBetweenTopLefts;
                                TransformationUtils.MoveElement(viewPortOnNewSheet, new XYZ(delt.U, delt.V, 0));
                            }
                        }
                    }
                    catch { }
                } 
                // The record is persisted once, after the loop; if an exception escapes the loop
                // body's catch, nothing is persisted.
                smad.PersistOn(newSheet);
            }
            catch { }
        }

        /// <summary>
        /// Renumbers in two passes. First, each matched view gets a fresh GUID as its detail
        /// number; then each gets the template's number. Detail numbers must be unique on a sheet,
        /// so if A' holds 2 and B' holds 1 and the template wants A'=1, B'=2, copying directly
        /// would clash on the first write.
        /// </summary>
        private static void UpdateDetailNumbers(List<View> templateSheetViews, List<View> neededViews)
        {
            foreach (var teplateView in templateSheetViews)
            {
                RevitAssemblyViewType revitAssemblyViewType = AssemblyViewConfigItem.GetViewType(teplateView);
                if (revitAssemblyViewType != RevitAssemblyViewType.Invalid)
                {
                    View neededView = UniqueComparer.GetEqualView(neededViews, teplateView);
                    if (neededView != null)
                    {
                        // The refresh move after each write makes the sheet pick up the new number
                        // before the next view is changed.
                        ParameterUtilsAc.SetParameterValue(neededView, BuiltInParameter.VIEWER_DETAIL_NUMBER, Guid.NewGuid().ToString());
                        TransformationUtils.MoveElementToRefresh(neededView);
                    }
                }
            }
            // The second pass copies the template's numbers, which can no longer clash with
            // numbers left from before.
            foreach (var teplateView in templateSheetViews)
            {
                RevitAssemblyViewType revitAssemblyViewType = AssemblyViewConfigItem.GetViewType(teplateView);
                if (revitAssemblyViewType != RevitAssemblyViewType.Invalid)
                {
                    View neededView = UniqueComparer.GetEqualView(neededViews, teplateView);
                    if (neededView != null)
                    {
                        TransformationUtils.MoveElementToRefresh(neededView);
                        AssemblyViewConfigItem.CopyDetailNumber(neededView, teplateView);
                    }
                }
            }
        }

        /// <summary>
        /// The same two-pass GUID-then-template renumbering as UpdateDetailNumbers; this copy is
        /// the one called from the smart-assemblies sheet update.
        /// </summary>
        private static void UpdateDetailNumbersSmartAssemblies(List<View> templateSheetViews, List<View> neededViews)
        {
            foreach (var teplateView in templateSheetViews)
            {
                RevitAssemblyViewType revitAssemblyViewType = AssemblyViewConfigItem.GetViewType(teplateView);
                if (revitAssemblyViewType != RevitAssemblyViewType.Invalid)
                {
                    View neededView = UniqueComparer.GetEqualView(neededViews, teplateView);
                    if (neededView != null)
                    {
                        ParameterUtilsAc.SetParameterValue(neededView, BuiltInParameter.VIEWER_DETAIL_NUMBER, Guid.NewGuid().ToString());
                        TransformationUtils.MoveElementToRefresh(neededView);
                    }
                }
            }
            foreach (var teplateView in templateSheetViews)
            {
                RevitAssemblyViewType revitAssemblyViewType = AssemblyViewConfigItem.GetViewType(teplateView);
                if (revitAssemblyViewType != RevitAssemblyViewType.Invalid)
                {
                    View neededView = UniqueComparer.GetEqualView(neededViews, teplateView);
                    if (neededView != null)
                    {
                        TransformationUtils.MoveElementToRefresh(neededView);
                        AssemblyViewConfigItem.CopyDetailNumber(neededView, teplateView);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a crop box with the saved box's transform but a fixed square extent, with every
        /// min and max axis enabled. Views measured by GetStdMIN all get the same crop size around
        /// their own transform.
        /// </summary>
        public static BoundingBoxXYZ GetTMpCropBox(BoundingBoxXYZ savedBox)
        {
            BoundingBoxXYZ boundingBoxXYZ = new BoundingBoxXYZ();
            boundingBoxXYZ.Transform = savedBox.Transform;
            boundingBoxXYZ.set_MinEnabled(0, true);
            boundingBoxXYZ.set_MinEnabled(1, true);
            boundingBoxXYZ.set_MinEnabled(2, true);
            // With a = 2000, the box spans from (-2000, -2000, 0) to (2000, 2000, 0) in its own
            // coordinates, which is 4000 by 4000 internal length units, with both Z limits at 0.
            var a = 2000;
            boundingBoxXYZ.Min = new XYZ(-a, -a, 0);

            boundingBoxXYZ.set_MaxEnabled(0, true);
            boundingBoxXYZ.set_MaxEnabled(1, true);
            boundingBoxXYZ.set_MaxEnabled(2, true);
            boundingBoxXYZ.Max = new XYZ(a, a, 0);
            return boundingBoxXYZ;
        }

        /// <summary>
        /// Places the assembly views using the template sheet's layout and then places schedules.
        /// Because smartMode is false, the layout comes from SheetViewCreator.
        /// </summary>
        private static void CreateUpdateViewsOnSheetSmartAssemblies(AssemblyInstance assembly,
            List<View> assViews,
            ViewSheet templateSheet,
            ViewSheet newSheet,
            List<View> templateSheetViews,
            UV deltaBetweenTopLefts)
        {
            // SheetTemplateData is built from the template sheet and its views, and holds the
            // column and row grouping that the placement uses.
            SheetTemplateData data = new SheetTemplateData(templateSheet, templateSheetViews);
            bool smartMode = false;

            if (!smartMode)
            {
                new SheetViewCreator(templateSheet, newSheet, data).CreateUpdateSmartAssemblies(assViews);
            }
            else
            {
                CreateUpdateSmartAssemblies(assViews,
                    templateSheet,
                    newSheet,
                    data,
                    deltaBetweenTopLefts);
            }

            // Schedule instances are placed after the views, with the same sheet offset.
            CreateUpdateSchedules(assembly, assViews, templateSheet, newSheet, deltaBetweenTopLefts);
        }
        /// <summary>
        /// For each schedule instance on the template sheet, finds the assembly schedule with equal
        /// extended data. The schedule is placed at the template point if it is not on the new
        /// sheet yet; otherwise its existing instance is moved to that point. Template schedules
        /// with no assembly counterpart are skipped.
        /// </summary>
        private static void CreateUpdateSchedules(AssemblyInstance assembly,
            List<View> assViews,
            ViewSheet templateSheet,
            ViewSheet newSheet,
            UV deltaBetweenTopLefts)
        {
            List<ScheduleSheetInstance> ssiTemplates = SheetUtilities.GetScheduleViewsOnSheet(templateSheet);
            if (ssiTemplates != null)
            {
                foreach (var templateSci in ssiTemplates)
                {
                    if (templateSci != null)
                    {
                        ViewSchedule templateSchedule = CollectorUtils.GetElement(templateSheet.Document, templateSci.ScheduleId) as ViewSchedule;
                        // Schedules are matched by their extended data and not by element, because
                        // the template schedule is a different element from the assembly's.
                        View assSchedule = assViews.Find(x => UniqueComparer.IsEqualExtendedData(x, templateSchedule));

                        if (assSchedule != null)
                        {
                            ScheduleSheetInstance newSci = null;
                            try
                            {
                                List<ScheduleSheetInstance> sciCollection = SheetUtilities.GetScheduleViewsOnSheet(newSheet);
                                // A lookup failure leaves newSci null, which causes a new instance
                                // to be created instead of an existing one being moved.
                                newSci = sciCollection.Find(x => UniqueComparer.IsEqualExtendedData(CollectorUtils.GetElement(assembly.Document, x.ScheduleId) as View, templateSchedule));
                            }
                            catch { }
                            if (newSci == null)
                            {
                                // A new instance is created directly at the template point plus
                                // the sheet offset, so no later move is needed.
                                UV scheduleLocation = GetTopLeftOfScheduleOnSheet(templateSci);
                                UV delt = scheduleLocation + deltaBetweenTopLefts;

                                ScheduleSheetInstance.Create(assembly.Document, newSheet.Id, assSchedule.Id, new XYZ(delt.U, delt.V, 0));
                            }
                            else
                            {
                                UV scheduleLocation = GetTopLeftOfScheduleOnSheet(templateSci);
                                UV scheduleLocationNewSci = GetTopLeftOfScheduleOnSheet(newSci);

                                // An existing instance is moved by the GetDelta of the template
                                // point and its current point, plus the sheet offset; MoveElement
                                // takes a relative translation.
                                UV newSciAllignPoint = SheetViewAlignmentUtils.GetDelta(scheduleLocation, scheduleLocationNewSci)
                                        + deltaBetweenTopLefts;

                                ElementTransformUtils.MoveElement(newSheet.Document, newSci.Id, new XYZ(newSciAllignPoint.U, newSciAllignPoint.V, 0));
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The sheet point of the schedule instance without its Z value.
        /// </summary>
        private static UV GetTopLeftOfScheduleOnSheet(ScheduleSheetInstance ssi)
        {
            return new UV(ssi.Point.X, ssi.Point.Y);
        }
        /// <summary>
        /// Places views column by column and then row by row. In each group, the group's template
        /// view is placed first; this gives the U shift and final location the members reuse, and a
        /// GetStdMIN reference taken after that view is on the sheet. The members follow, aligned
        /// to that reference: horizontally in columns and vertically in rows.
        /// </summary>
        private static void CreateUpdateSmartAssemblies(List<View> assViews,
            ViewSheet templateSheet,
            ViewSheet newSheet,
            SheetTemplateData data,
            UV deltaBetweenTopLefts)
        {
            List<View> viewsOnNewSheet = SheetUtilities.GetViewsOnSheet(newSheet);

            foreach (ViewColumn column in data.ColumnsOfViews)
            {
                if (column?.ViewsToApplyTo != null && column.ViewsToApplyTo.Count > 0)
                {
                    double templateU = 0;
                    UV templateRez = null;
                    XYZ minStdTemplate = null;
                    if (column.TemplateView != null)
                    {
                        View equalView = UniqueComparer.GetEqualView(assViews, column.TemplateView);
                        if (equalView != null)
                        {
                            // The template call uses template=true and no reference point, so it
                            // fills templateU and templateRez for the members of this column.
                            CreateUpdateViewSmartAssemblies(out templateU,
                                out templateRez,
                                templateSheet,
                                newSheet,
                                viewsOnNewSheet,
                                deltaBetweenTopLefts,
                                column.TemplateView,
                                equalView,
                                0,
                                true,
                                true,
                                null,
                                null,
                                false);

                            // This measure needs the template view's viewport to be on the new
                            // sheet already, which is why it runs after the placement call.
                            minStdTemplate = GetStdMIN(newSheet, equalView, equalView.Scale);
                        }
                    }

                    double u = 0;
                    UV x = null;

                    // -1 stands for no template view; the value is passed on to GetStdMIN through
                    // the member calls.
                    int templateScale = -1;

                    if (column.TemplateView != null)
                    {
                        templateScale = column.TemplateView.Scale;
                    }
                    
                    foreach (View neededViewOnSheet in column.ViewsToApplyTo)
                    {
                        // The views on the sheet are reread for each member, because the previous
                        // iteration may have created a viewport.
                        viewsOnNewSheet = SheetUtilities.GetViewsOnSheet(newSheet);
                        View equalView = UniqueComparer.GetEqualView(assViews, neededViewOnSheet);
                        if (equalView != null)
                        {
                            CreateUpdateViewSmartAssemblies(out u,
                                out x,
                                templateSheet,
                                newSheet,
                                viewsOnNewSheet,
                                deltaBetweenTopLefts,
                                neededViewOnSheet,
                                equalView,
                                templateU,
                                false,
                                column.TemplateView != null,
                                templateRez,
                                minStdTemplate,
                                false,
                                templateScale);
                        }
                    }
                }
            }
            // Rows go through the same steps as columns; rowMode limits the members' alignment to
            // the vertical axis.
            bool rowMode = true;

            foreach (ViewColumn column in data.RowsOfViews)
            {
                if (column != null && column.ViewsToApplyTo != null && column.ViewsToApplyTo.Count > 0)
                {
                    double templateU = 0;
                    UV templateRez = null;
                    XYZ minStdTemplate = null;
                    if (column.TemplateView != null)
                    {
                        View equalView = UniqueComparer.GetEqualView(assViews, column.TemplateView);
                        if (equalView != null)
                        {
                            CreateUpdateViewSmartAssemblies(out templateU,
                                out templateRez,
                                templateSheet,
                                newSheet,
                                viewsOnNewSheet,
                                deltaBetweenTopLefts, 
                                column.TemplateView, 
                                equalView,
                                0,
                                true,
                                true,
                                null,
                                null,
                                rowMode);

                            minStdTemplate = GetStdMIN(newSheet, equalView, equalView.Scale);
                        }
                    }

                    double u = 0;
                    UV x = null;

                    int templateScale = -1;

                    if (column.TemplateView != null)
                    {
                        templateScale = column.TemplateView.Scale;
                    }

                    foreach (View neededViewOnSheet in column.ViewsToApplyTo)
                    {
                        viewsOnNewSheet = SheetUtilities.GetViewsOnSheet(newSheet);
                        View equalView = UniqueComparer.GetEqualView(assViews, neededViewOnSheet);
                        if (equalView != null)
                        {
                            CreateUpdateViewSmartAssemblies(out u,
                                out x,
                                templateSheet,
                                newSheet,
                                viewsOnNewSheet,
                                deltaBetweenTopLefts,
                                neededViewOnSheet,
                                equalView,
                                templateU,
                                false,
                                column.TemplateView != null,
                                templateRez,
                                minStdTemplate,
                                rowMode, templateScale);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds a view's reference point on the sheet inside a sub-transaction that is always
        /// rolled back. It temporarily gives the view the fixed square crop from GetTMpCropBox,
        /// activates cropping, regenerates, and reads the viewport box outline. It returns the
        /// midpoint of that outline, not its minimum corner, or null if any step throws.
        /// </summary>
        internal static XYZ GetStdMIN(ViewSheet newSheet, View neededViewOnSheet, int templateScale)
        {
            XYZ min = null;

            SubTransaction t = new SubTransaction(newSheet.Document);
            t.Start();

            try
            {
                try
                {
                    BoundingBoxXYZ origCropbox = null;

                    bool originalCropIsActive = neededViewOnSheet.CropBoxActive;
                    bool originalCropIsVisible = neededViewOnSheet.CropBoxVisible;

                    var far = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(neededViewOnSheet, BuiltInParameter.VIEW_FAR_CLIP_OFFSET);
                    origCropbox = neededViewOnSheet.CropBox;

                    // Every measured view gets a crop of the same size around its own transform,
                    // so the outline midpoints of two views can be compared regardless of their
                    // real crops.
                    neededViewOnSheet.CropBox = GetTMpCropBox(origCropbox);

                    DocumentRefreshUtils.RegenerateDocument(neededViewOnSheet.Document);

                    // Cropping must be active for the new crop box to define the viewport outline,
                    // and regeneration after each change lets the outline reflect it.
                    neededViewOnSheet.CropBoxActive = true;
                    DocumentRefreshUtils.RegenerateDocument(neededViewOnSheet.Document);

                    var viewPort = SheetUtilities.GetViewport(neededViewOnSheet, newSheet);

                    var outln = viewPort.GetBoxOutline();
                    min = outln.MinimumPoint;
                    // The minimum point read on the line above is replaced at once by the outline
                    // midpoint; the midpoint is the value returned.
                    min = PointUtils.GetMiddlePoint(outln.MinimumPoint, outln.MaximumPoint);
                }

                catch { }
            }
            finally
            {
                // The rollback in finally undoes the crop changes in every case, so the view
                // leaves this method as it came in.
                t.RollBack();
            }

            return min;
        }
        /// <summary>
        /// Returns the offset from the view's outline maximum to a point 0.01 inside the maximum of
        /// the viewport's model bounding box. Example: box maximum (2.50, 1.80) and outline maximum
        /// (2.00, 1.20) give (0.49, 0.59).
        /// </summary>
        public static UV GetDeltaGod(Viewport allignTo, View allignView)
        {
            BoundingBoxXYZ templateSheetZoneM = allignTo.get_BoundingBox(null);

            double b = 0.01;
            XYZ vton = new XYZ(allignView.Outline.Max.U, allignView.Outline.Max.V, 0);

            UV g = new UV(templateSheetZoneM.Max.X - b - vton.X, templateSheetZoneM.Max.Y - b - vton.Y);

            return g;
        }
        /// <summary>
        /// Copies the viewport type first and then the scale, detail level and rotation, then
        /// nudges the given element so the sheet refreshes with both changes.
        /// </summary>
        internal static void ChangeViewPortTypeAndCopyViewPortParameters(
            Element newViewPort, 
            Element viewPort,
            Element viewPortView)
        {
            try
            {
                CopyViewPortType(newViewPort, viewPort);

                CopyViewScaleAndOtherParameters(newViewPort, viewPort);

                TransformationUtils.MoveElementToRefresh(viewPortView);
            }
            catch { }
        }
        /// <summary>
        /// Within one document, the template viewport's type id is used directly. Across documents,
        /// a type with the same name is looked up in the target document; if none exists, the type
        /// is left unchanged.
        /// </summary>
        private static void CopyViewPortType(Element viewPort, Element viewPortFromTemplate)
        {
            try
            {
                if (viewPort != null && viewPortFromTemplate != null)
                {
                    if (DocumentUtils.IsDocumentsEqual(viewPort.Document, viewPortFromTemplate.Document))
                    {
                        ElementInfoUtils.ChangeTypeId(ref viewPort, viewPortFromTemplate.GetTypeId());
                    }
                    else
                    {
                        Element templateViewPortType = CollectorUtils.GetElement(
                            viewPortFromTemplate.Document,
                            viewPortFromTemplate.GetTypeId());
                        if (templateViewPortType != null)
                        {
                            // Name matching takes the first viewport type whose name equals the
                            // template type's name.
                            Element viewPortTyps = ViewUtils.GetViewPortTypes(viewPort.Document).Find(x => x.Name == templateViewPortType.Name);
                            if (viewPortTyps != null)
                            {
                                ElementInfoUtils.ChangeTypeId(ref viewPort, viewPortTyps.Id);
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Places or realigns one assembly view on the new sheet against its template-sheet
        /// viewport and returns the viewport element, or null on failure. The first branch creates
        /// a missing viewport at the origin, and the second moves an existing one. When template is
        /// true, the U shift and final location are returned for the members of the column or row.
        /// Members either follow that U shift and, with a GetStdMIN reference, shift by the
        /// difference of measured points, or are moved straight to the template-derived location.
        /// </summary>
        private static Element CreateUpdateViewSmartAssemblies(out double templateU,
            out UV templateXRez,
            ViewSheet templateSheet,
            ViewSheet newSheet, 
            List<View> sheetViews,
            UV deltaBetweenTopLefts,
            View viewOnTemplateSheet,
            View neededViewOnSheet, 
            double templateAllignU = 0,
            bool template = false, 
            bool applyTemplate = true,
            UV templateX = null,
            XYZ minStdTemplate = null,
            bool rowMode = false,
            int teplateScale = -1)
        {
            templateU = 0;
            templateXRez = null;

            try
            {
                // The lookup checks the sheet's views against the template view; null means the
                // assembly view is not on the new sheet yet.
                var needed = UniqueComparer.GetEqualView(sheetViews, viewOnTemplateSheet);
                if (needed == null)
                {
                    var viewPort = SheetUtilities.GetViewport(viewOnTemplateSheet, templateSheet);

                    // The new viewport starts at the sheet origin, and every later move in this
                    // branch is relative to wherever it lands.
                    Element viewPortOnNewSheet = SheetViews.CreateViewInSheet(newSheet,
                        neededViewOnSheet,
                        new UV());

                    TransformationUtils.MoveElementToRefresh(neededViewOnSheet);
                    ChangeViewPortTypeAndCopyViewPortParameters(viewPortOnNewSheet, viewPort, neededViewOnSheet);

                    // The template centre and the new viewport's top-left and centre are measured
                    // after the type copy, because a type change can resize the viewport box.
                    var viewBoundingBoxTemplate = SheetUtilities.GetBoundingBoxWithoutLabel(viewPort, templateSheet);
                    UV templateViewPortAllignPoint = SheetViewAlignmentUtils.GetBoundingBoxCenter(viewBoundingBoxTemplate);

                    var viewPortBoundingBoxOnNewSheet = SheetUtilities.GetBoundingBoxWithoutLabel(viewPortOnNewSheet, newSheet);
                    UV newViewPortAllignPoint = SheetUtilities.GetCenterPoint(viewPortBoundingBoxOnNewSheet);

                    UV topLeftBoundingBox = SheetViewAlignmentUtils.GetBoundingBoxTopLeft(viewPortBoundingBoxOnNewSheet);
                    UV topLeftTemplate = SheetViewAlignmentUtils.GetDelta(newViewPortAllignPoint, topLeftBoundingBox);

                    UV topLefts = SheetViewAlignmentUtils.GetDelta(
                        SheetViewAlignmentUtils.GetBoundingBoxTopLeft(viewBoundingBoxTemplate),
                        topLeftBoundingBox);
                    // finalLocNew builds on the new top-left: the GetDelta of the template and new
                    // top-lefts is added, then the centre-to-top-left GetDelta and the sheet
                    // offset.
                    UV movedNewViewPortTopLeft = topLeftBoundingBox + topLefts;

                    UV finalLocNew = movedNewViewPortTopLeft + topLeftTemplate + deltaBetweenTopLefts;

                    // Only the group's template call publishes these values; the U component is
                    // the horizontal move this viewport needs from its centre.
                    if (template)
                    {
                        templateAllignU = (finalLocNew - newViewPortAllignPoint).U;
                        templateU = templateAllignU;
                        templateXRez = finalLocNew;
                    }

                    if (applyTemplate)
                    {
                        // This branch checks no row mode, so a newly created template view takes
                        // the direct translation in rows as well as in columns.
                        if (OLD_WAY | template)
                        {
                            XYZ translation = XYZ.Zero;

                            if (templateX != null)
                            {
                                // Given a reference point, U comes from the reference minus the
                                // centre; otherwise the passed U shift is used and V comes from
                                // the template centre.
                                double offsetU = (templateX - newViewPortAllignPoint).U;
                                translation = new XYZ(offsetU, (finalLocNew - newViewPortAllignPoint).V, 0);
                            }
                            else
                            {
                                translation = new XYZ(templateAllignU, (templateViewPortAllignPoint - newViewPortAllignPoint).V, 0);
                            }

                            ElementTransformUtils.MoveElement(newSheet.Document,
                                viewPortOnNewSheet.Id,
                                translation);
                        }
                        else
                        {
                            // Newly created members move only when a measured reference exists;
                            // without one they stay where they were created.
                            if (minStdTemplate != null)
                            {
                                var min = GetStdMIN(newSheet, neededViewOnSheet, teplateScale); 
                                var final = minStdTemplate - min;

                                // Example: reference (3.0, 2.0) and measured (2.4, 1.7) give (0.6,
                                // 0.3). In a column, X stays 0.6 and Y becomes the V difference
                                // between the template and new centres; in a row, the move is (0,
                                // 0.3).
                                if (!rowMode)
                                {
                                    final = new XYZ(
                                    final.X,
                                    (templateViewPortAllignPoint - newViewPortAllignPoint).V, 
                                    0);
                                }
                                else
                                {
                                    final = new XYZ(
                                    0,
                                    final.Y,
                                    0);
                                }

                                ElementTransformUtils.MoveElement(newSheet.Document,
                                    viewPortOnNewSheet.Id,
                                    final);
                            }
                        }
                    }
                    else
                    {
                        // Without template alignment, the viewport's centre is moved straight onto
                        // the template viewport's centre.
                        ElementTransformUtils.MoveElement(newSheet.Document,
                            viewPortOnNewSheet.Id, 
                            new XYZ(
                                (templateViewPortAllignPoint - newViewPortAllignPoint).U, 
                                (templateViewPortAllignPoint - newViewPortAllignPoint).V, 
                                0));
                    }

                    return viewPortOnNewSheet;
                }

                // From here on the viewport already exists on the new sheet and is realigned
                // instead of created.
                var viewToAllignTo = SheetUtilities.GetViewport(viewOnTemplateSheet, templateSheet);

                var boundingBoxTemplate = SheetUtilities.GetBoundingBoxWithoutLabel(viewToAllignTo, templateSheet);

                Element newViewPort = SheetUtilities.GetViewport(needed, newSheet);

                // Type and parameters are copied again, so an existing viewport picks up template
                // changes before it is measured.
                ChangeViewPortTypeAndCopyViewPortParameters(newViewPort, viewToAllignTo, neededViewOnSheet);

                var boundingBox = SheetUtilities.GetBoundingBoxWithoutLabel(newViewPort, newSheet);
                var newViewPortAllignPointA = SheetUtilities.GetCenterPoint(boundingBox);

                // Centre and top-left are shifted by the same vector, which puts the centre at (0,
                // 0). Example: centre (1.5, 1.0) and top-left (1.2, 1.3) become (0, 0) and (-0.3,
                // 0.3).
                UV shiftToOrigin = new UV(0 - newViewPortAllignPointA.U, 0 - newViewPortAllignPointA.V);

                var newViewPortAllignPointB = SheetUtilities.GetCenterPoint(boundingBox);
                newViewPortAllignPointB += shiftToOrigin;

                var topLeftBB = SheetViewAlignmentUtils.GetBoundingBoxTopLeft(boundingBox);
                topLeftBB += shiftToOrigin;
                UV delt = SheetViewAlignmentUtils.GetDelta(newViewPortAllignPointB, topLeftBB);

                UV topLeftBt = SheetViewAlignmentUtils.GetBoundingBoxTopLeft(boundingBoxTemplate);
                UV poroSaUne = SheetViewAlignmentUtils.GetDelta(topLeftBt, topLeftBB);

                // ctrlZ adds the GetDelta of the template and new top-lefts to the shifted
                // top-left; finalLoc then adds the centre offset and the sheet offset, and moves
                // are measured from the unshifted centre.
                UV ctrlZ = topLeftBB + poroSaUne;

                UV finalLoc = ctrlZ + delt + deltaBetweenTopLefts;

                if (template)
                {
                    templateAllignU = (finalLoc - newViewPortAllignPointA).U;
                    templateU = templateAllignU;
                    templateXRez = finalLoc;
                }
                if (applyTemplate)
                {
                    // The non-short-circuit | binds tighter than &&, so this reads (OLD_WAY |
                    // template) && !rowMode; the template view in a row falls to the branch below.
                    if (OLD_WAY | template && !rowMode)
                    {
                        XYZ translation = XYZ.Zero;

                        if (templateX != null)
                        {
                            double offsetU = (templateX - newViewPortAllignPointA).U;
                            translation = new XYZ(offsetU, (finalLoc - newViewPortAllignPointA).V, 0);
                        }
                        else
                        {
                            translation = new XYZ(templateAllignU, (finalLoc - newViewPortAllignPointA).V, 0);
                        }

                        ElementTransformUtils.MoveElement(newSheet.Document,
                                needed.Id,
                                translation);
                    }
                    else
                    {
                        // In column mode the member first takes the template's U shift and its own
                        // V to finalLoc, so members share the template's horizontal move.
                        if (!rowMode)
                        {
                            XYZ translation = new XYZ(templateAllignU, (finalLoc - newViewPortAllignPointA).V, 0);

                            ElementTransformUtils.MoveElement(newSheet.Document,
                                needed.Id,
                                translation);
                        }

                        // The measured-point correction is added on top of that move, limited to X
                        // in a column and Y in a row.
                        if (minStdTemplate != null)
                        {
                            var min = GetStdMIN(newSheet, neededViewOnSheet, teplateScale);
                            var final = minStdTemplate - min;

                            if (!rowMode)
                            {
                                final = new XYZ(
                                    final.X,
                                    0,
                                    0);
                            }
                            else
                            {
                                final = new XYZ(
                                    0,
                                    final.Y,
                                    0);
                            }

                            ElementTransformUtils.MoveElement(newSheet.Document,
                                    needed.Id,
                                    final);
                        }
                    }
                }
                else
                {
                    // Without template alignment, a row member is left in place, and a column
                    // member is moved fully to finalLoc.
                    if (!rowMode)
                    {
                        XYZ translation = new XYZ((finalLoc - newViewPortAllignPointA).U, (finalLoc - newViewPortAllignPointA).V, 0);

                        ElementTransformUtils.MoveElement(newSheet.Document,
                                needed.Id,
                                translation);
                    }
                }

                return needed;
            }
            catch { }

            return null;
        }
        /// <summary>
        /// Returns the GetDelta between the top-left corners of the two sheets' title blocks, or a
        /// zero UV when either sheet or title block is missing or a lookup throws.
        /// </summary>
        private static UV GetDeltaBetweenTopLefts(ViewSheet newSheet, ViewSheet templateSheet)
        {
            try
            {
                if (newSheet != null && templateSheet != null)
                {
                    FamilyInstance ftNewSheet = SheetUtilities.GetTitleBlockInstance(newSheet);
                    FamilyInstance ftTemplateSheet = SheetUtilities.GetTitleBlockInstance(templateSheet);

                    if (ftNewSheet != null && ftTemplateSheet != null)
                    {
                        UV topLeftNewSheet = GetSheetTopLeft(newSheet, ftNewSheet);
                        UV topLeftTemplateSheet = GetSheetTopLeft(templateSheet, ftTemplateSheet);

                        UV delta = SheetViewAlignmentUtils.GetDelta(topLeftNewSheet, topLeftTemplateSheet);

                        return delta;
                    }
                }
            }
            catch { }

            return new UV();
        }
        /// <summary>
        /// The top-left is taken from the title block's bounding box as seen in that sheet view; a
        /// zero UV is returned on failure.
        /// </summary>
        private static UV GetSheetTopLeft(ViewSheet sheet, FamilyInstance titleBlock)
        {
            try
            {
                var tbBB = titleBlock.get_BoundingBox(sheet);
                UV topLeft = SheetViewAlignmentUtils.GetBoundingBoxTopLeft(tbBB);

                return topLeft;
            }
            catch { }

            return new UV();
        }
        /// <summary>
        /// Copies scale and detail level with one try each, so a failure on one still lets the
        /// other and the rotation be copied. Rotation is copied only when both elements are
        /// Viewport instances.
        /// </summary>
        private static void CopyViewScaleAndOtherParameters(Element newViewPort, Element viewPort)
        {
            #region Scale
            try
            {
                // An integer fallback is passed to the getter with each parameter read.
                ParameterUtilsAc.SetParameterValue(newViewPort, BuiltInParameter.VIEW_SCALE, ParameterUtilsAc.GetParameterValueAsInteger(viewPort, BuiltInParameter.VIEW_SCALE, 20));
            }
            catch { }

            try
            {
                ParameterUtilsAc.SetParameterValue(newViewPort, BuiltInParameter.VIEW_DETAIL_LEVEL, ParameterUtilsAc.GetParameterValueAsInteger(viewPort, BuiltInParameter.VIEW_DETAIL_LEVEL, 3));
            }
            catch { }
            #endregion

            #region Rotation

            try
            {
                Viewport oldViewport = viewPort as Viewport;
                Viewport newViewport = newViewPort as Viewport;

                if (oldViewport != null)
                {
                    if (newViewport != null)
                    {
                        newViewport.Rotation = oldViewport.Rotation;
                    }
                }
            }
            catch { }

            #endregion
        }
        /// <summary>
        /// Sheet V grows upwards, so the top-left corner pairs Min.U with Max.V; example: Min (1,
        /// 2) and Max (5, 7) give (1, 7).
        /// </summary>
        private static UV GetBoundingBoxTopLeft(BoundingBoxUV templateViewLocation)
        {
            UV retIt = new UV(templateViewLocation.Min.U, templateViewLocation.Max.V);

            return retIt;
        }

        /// <summary>
        /// Walks the views backwards. A view whose configuration item asks for creation is
        /// reconfigured when UpdateView is on, and left as is otherwise. A view whose item does not
        /// ask for creation is deleted and removed. Views without a configuration item are left
        /// untouched.
        /// </summary>
        public static void ApplyViewSettingsAndDeleteNotNeeded(
            AssemblyInstance assembly,
            ref List<View> assViews,
            AssemblyViewConfig assemblyConfig, 
            Action<AssemblyViewConfigItem, View, AssemblyViewConfig, AssemblyData, bool> setViewByConfigFunction = null)
        {
            try
            {
                if (assViews != null && assemblyConfig != null)
                {
                    AssemblyData assData = new AssemblyData(assembly);
                    for (int i = assViews.Count - 1; i >= 0; i--)
                    {
                        View item = assViews[i];
                        if (item != null)
                        {
                            AssemblyViewConfigItem viewParameters = assemblyConfig.GetViewParameters(item);
                            if (viewParameters != null)
                            {
                                // This overload calls IsCreateViewOrCreateFreeView without a
                                // workshop view type, unlike
                                // DeleteNotNeededViewsUpdateExistingByConfig.
                                if (viewParameters.IsCreateViewOrCreateFreeView())
                                {
                                    if (viewParameters.UpdateView)
                                    {
                                        if (setViewByConfigFunction != null)
                                        {
                                            setViewByConfigFunction.Invoke(viewParameters,
                                                item,
                                                assemblyConfig,
                                                assData,
                                                true);
                                        }
                                        else
                                        {
                                            viewParameters.SetViewByConfig(item,
                                                assemblyConfig,
                                                assData,
                                                true,
                                                true,
                                                "",
                                                false,
                                                true);
                                        }
                                    }
                                }
                                else
                                {
                                    // Deleting and removing at the same index is what keeps the
                                    // backward walk aligned with the list.
                                    DocumentUtils.DeleteElement(item);
                                    assViews.RemoveAt(i);
                                }
                            }
                        }
                    }
                }
            }
            catch {}
        }
        /// <summary>
        /// Creates each assembly-view configuration item that has no equal view in assViews, and
        /// appends each created view to the list. A configuration item that fails, or yields no
        /// view, is skipped.
        /// </summary>
        public static void CreateMissingViews(
            AssemblyInstance assembly,
            ref List<View> assViews,
            AssemblyViewConfig assemblyConfig)
        {
            try
            {
                if (assemblyConfig != null)
                {
                    AssemblyData assData = new AssemblyData(assembly);

                    foreach (AssemblyViewConfigItem item in assemblyConfig.AssemblyViewConfigItems)
                    {
                        try
                        {
                            if (item != null && item.IsCreateViewOrCreateFreeView(WorkshopViewType.AssemblyView))
                            {
                                // Matching here uses UniqueComparer against the configuration
                                // item, while the other overload uses
                                // FindFramingViewEqualToConfig.
                                View view = UniqueComparer.GetEqualView(assViews, item);
                                if (view == null)
                                {
                                    View v = AssemblyViewCreator.CreateAssemblyView(assembly.Document, assembly.Id, item, assemblyConfig, assData);
                                    if (v != null)
                                    {
                                        // Appending right away means a later configuration item
                                        // equal to this view finds it and does not create a
                                        // duplicate.
                                        assViews.Add(v);
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }
    }
}
