/*
 * Copies schedule views from a component library into the open project. The library folder is
 * searched for .rvt files whose path contains "Schedules.rvt"; each is opened, its schedules whose
 * names are not yet in the project are duplicated across documents, and it is closed without
 * saving. Afterwards the project is regenerated in its own transaction and the previously active
 * view is restored. When the last library file duplicated something, the first plan view is made
 * active. Failures are swallowed, so a missing folder or an unreadable file only means fewer
 * schedules.
 */
namespace BelveTra.Revit.Extentions.Migrate2014
{
    using BelveTra.ElementUtils;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using BelveTra.Utilities;


    using BelveTra.Utilities.AppDomainUtils;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using BelveTra.ElementUtils.CopyUtils;

    public static class DuplicateViewUtils
    { 
        /// <summary>
        /// Copy all schedules from temporary library into current document
        /// </summary>
        public static void DuplicateSchedulesFromLibrary(UIDocument projectDoc)
        {
            try
            {
                // Only the top level of the folder returned here is searched.
                string libraryPath = ConfigAppDomain.GetComponentLibaryPathToMetricOrImperial();

                DuplicateSchedulesFromLibrary(projectDoc, libraryPath, SearchOption.TopDirectoryOnly);
            }
            catch {  }            
        }

        public static void DuplicateSchedulesFromLibrary(UIDocument projectDoc, string fullLibraryPath, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            try
            { 
                bool isDuplicated = false;

                View activeView = projectDoc.ActiveView;
                if (Directory.Exists(fullLibraryPath))
                {
                    foreach (string filePath in Directory.GetFiles(fullLibraryPath, "*.rvt", searchOption))
                    {
                        // This is a substring test, so any file whose path contains this text,
                        // such as one named "PipeSchedules.rvt", qualifies.
                        if (filePath.Contains("Schedules.rvt"))
                        {
                            try
                            {                                
                                Document schedulesDocument = projectDoc.Document.Application.OpenDocumentFile(filePath);
                                // Each matching file overwrites isDuplicated, so only the last
                                // file's result decides whether a plan view is activated below.
                                isDuplicated = DuplicateAllSchedules(schedulesDocument, projectDoc.Document);
                                schedulesDocument.Close(false);
                            }
                            catch { }
                        }
                    }
                }

                using (Transaction tran = new Transaction(projectDoc.Document, "Duplicate elements"))
                {
                    tran.Start();
                    DocumentRefreshUtils.RegenerateWithRefreshActiveView(projectDoc);
                    tran.Commit();
                }

                try
                {
                    // The view active before the library files were opened is restored when it
                    // differs.
                    if (projectDoc.ActiveView.Id != activeView.Id)
                    {
                        projectDoc.ActiveView = activeView;
                    }
                }
                catch { }

                // set active view to be plan - to make possible to see new schedules
                if (isDuplicated)
                {
                    // First throws when the project has no plan views; that is swallowed and the
                    // active view stays as it is.
                    List<ViewPlan> plans = CollectorUtils.GetElementsOfClass<ViewPlan>(projectDoc.Document);
                    try
                    {
                        projectDoc.ActiveView = plans.First();
                    }
                    catch { }
                }
            }
            catch { }
        }
        
        /// <summary>
        /// copy all schedules
        /// </summary>
        public static bool DuplicateAllSchedules(Document fromDocument, Document toDocument)
        {            
            try
            {
                IEnumerable<ViewSchedule> schedulesSource = GetSchedules(fromDocument);
                IEnumerable<ViewSchedule> schedulesDestination = GetSchedules(toDocument);
                
                // Schedules whose name already exists in the project are removed, so running again
                // copies only schedules with new names.
                schedulesSource = FilterOutExistingSchedules(schedulesSource, schedulesDestination);
                if (schedulesSource != null && schedulesSource.Count() > 0)
                {
                    DuplicateSchedules(fromDocument, schedulesSource, toDocument);

                    return schedulesSource.Count() > 0;
                }
            }
            catch { }
            
            return false;
        }

        private static IEnumerable<ViewSchedule> FilterOutExistingSchedules(IEnumerable<ViewSchedule> schedulesSource, IEnumerable<ViewSchedule> schedulesDestination)
        {
            try
            {
                // Names are compared exactly; a source schedule is kept only when no destination
                // schedule has the same name.
                if (schedulesDestination != null)
                {
                    List<ViewSchedule> overrided = new List<ViewSchedule>();
                    foreach (ViewSchedule source in schedulesSource)
                    {                        
                        if (!schedulesDestination.Any(x => x.Name == source.Name))
                        {
                            overrided.Add(source);
                        }                        
                    }
                    
                    return overrided;
                }
            }
            catch { }

            // With no destination list, or on any exception, the source is returned unfiltered.
            return schedulesSource; 
        }
            
        public static IEnumerable<ViewSchedule> GetSchedules(Document fromDocument)
        {
            FilteredElementCollector fromCollector = new FilteredElementCollector(fromDocument);
            List<Type> targetTypes = new List<Type>();
            targetTypes.Add(typeof(ViewSchedule));
            targetTypes.Add(typeof(ViewDrafting));

            // The multiclass filter admits schedules and drafting views, but OfType keeps only
            // ViewSchedule, and WhereElementIsViewIndependent leaves out elements owned by a view.
            ElementMulticlassFilter filter = new ElementMulticlassFilter(targetTypes);
            fromCollector.WherePasses(filter);
            fromCollector.WhereElementIsViewIndependent();
            return fromCollector.OfType<ViewSchedule>();
        }

        public static void DuplicateSchedules(Document fromDocument, IEnumerable<ViewSchedule> views, Document toDocument)
        { 
            // The ids of all given schedules are copied in a single cross-document call with
            // copyParameters set to false.
            List<ElementId> ids = views.AsEnumerable<View>().ToList().ConvertAll<ElementId>(ViewConvertToElementId);

            CopyElementUtils.DuplicateElementsAcrossDocuments(fromDocument, ids, toDocument, copyParameters: false);
        }

        private static ElementId ViewConvertToElementId(View view)
        {
            return view.Id;
        }
    }
}
