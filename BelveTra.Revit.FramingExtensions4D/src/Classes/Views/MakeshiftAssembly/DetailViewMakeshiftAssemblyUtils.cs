/*
 * Helpers for section views that stand in for assemblies around a framed host: they find hosts,
 * group existing views by host, pick a section view type and build view names.
 * GroupMakeshiftViewsByHost reads each view's persisted identity and keys the views by that
 * identity's Uid, which is matched against an element's UniqueId. The single-element GetHostViews
 * rebuilds that grouping on every call, so code handling many hosts can build it once and pass it
 * to the other overload. Exceptions in these lookups are swallowed and lead to empty or partial
 * results.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly.Model;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly
{
    public static class DetailViewMakeshiftAssemblyUtils
    {
        public static List<WallAndFrames> GetFrameHosts(UIDocument uiDoc) 
        {
            // The stud list from the out parameter is discarded; only the host-and-frames list is
            // returned.
            return FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(uiDoc.Document, uiDoc, out List<StudInfo> studs, "", true, true, false, false, false);
        }

        public static Dictionary<string, List<ViewSection>> GroupMakeshiftViewsByHost(Document doc) 
        {
            var result = new Dictionary<string, List<ViewSection>>();
            try
            {
                // Only section views that carry the makeshift-assembly schema are gathered; views
                // whose persisted identity comes back null are skipped below.
                var allViews = CollectorUtils.GetElementsWithSchema<ViewSection>(doc, MakeshiftAssemblyIdentityPersistance.SchemaGuid);
                foreach (var view in allViews)
                {
                    var identity = MakeshiftAssemblyIdentity.GetPersisted(view);
                    if (identity != null) 
                    {
                        // The first view for a Uid starts a new list and later ones are appended,
                        // so a host with several views keeps all of them.
                        if (!result.ContainsKey(identity.Uid))
                        {
                            result.Add(identity.Uid, new List<ViewSection>() { view });
                        }
                        else 
                        {
                            result[identity.Uid].Add(view);
                        }
                    }
                }
            }
            catch { }
            // If enumeration throws partway, the groups built so far are still returned.
            return result;
        }

        public static List<View> GetHostViews(Dictionary<string, List<ViewSection>> groupedMakeshiftViews, Element mainElement) 
        {
            try 
            {
                // A missing key leaves result null, which becomes an empty list, so callers get an
                // empty list rather than null.
                groupedMakeshiftViews.TryGetValue(mainElement.UniqueId, out var result);
                if (result == null) 
                {
                    result = new List<ViewSection>();
                }
                return result.Cast<View>().ToList();
            }
            catch { }
            return new List<View>();
        }

        public static List<View> GetHostViews(Element mainElement)
        {
            List<View> result = new List<View>();
            try
            {
                if (mainElement != null)
                {
                    // The whole document is collected and grouped on every call.
                    var all = GroupMakeshiftViewsByHost(mainElement.Document);
                    result = GetHostViews(all, mainElement);
                }
            }
            catch { }
            return result;
        }

        public static ElementId GetDetailViewTypeId (Document doc) 
        {
            // Stays at -1 when the document has no section view family type, so callers must check
            // for it.
            ElementId detailViewTypeId = new ElementId(-1);
            var viewFamilies = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).ToElements();
            foreach (var v in viewFamilies) 
            {
                if (v is ViewFamilyType vft) 
                {
                    // Takes the first section-family type in collector order, whatever its name.
                    if (vft.ViewFamily == ViewFamily.Section) 
                    {
                        detailViewTypeId = v.Id;
                        break;
                    }
                }
            }
            return detailViewTypeId;
        }

        /// <summary>
        /// Concatenates prefix, value and suffix for each selected item in order, e.g. items ("W-",
        /// HostMark, "") and ("_", ViewName, "") with mark A1 and view name Front give
        /// "W-A1_Front".
        /// </summary>
        public static string GetDetailViewName(DetailViewNameModel detailViewNameSettings, Element mainElement, Element assembly, string viewName, string customElementViewName = null) 
        {
            string result = "";
            try
            {
                if (detailViewNameSettings != null && detailViewNameSettings.SelectedItems != null)
                {
                    foreach (var item in detailViewNameSettings.SelectedItems)
                    {
                        result += item.Prefix;
                        switch (item.Parameter)
                        {
                            case DetailViewNameParameterItemType.HostMark:
                                // A non-empty customElementViewName replaces the host mark.
                                if (string.IsNullOrEmpty(customElementViewName))
                                {
                                    result += ParameterUtilsAc.GetMark(mainElement);
                                }
                                else 
                                {
                                    result += customElementViewName;
                                }   break;
                            case DetailViewNameParameterItemType.AssemblyName:
                                if (assembly != null) 
                                {
                                    result += assembly.Name;
                                }       break;
                            case DetailViewNameParameterItemType.AssemblyMark:
                                result += ParameterUtilsAc.GetMark(assembly);
                                break;
                            case DetailViewNameParameterItemType.ViewName:
                                result += viewName;          break;
                        }
                        result += item.Suffix;
                    }
                }
            }
            catch { }

            // An empty or whitespace name falls back to the host mark plus an underscore, e.g.
            // "A1_".
            if (string.IsNullOrWhiteSpace(result))
            {
                result = ParameterUtilsAc.GetMark(mainElement) + "_";
            }
            return result;
        }
    }
}
