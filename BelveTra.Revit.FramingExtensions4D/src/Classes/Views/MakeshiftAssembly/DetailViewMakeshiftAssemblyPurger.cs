using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly
{
    /// <summary>
    /// Deletes free detail views: those of an assembly and of its members, and those whose host
    /// element (the element they were made for) is no longer in the document.
    /// </summary>
    public class DetailViewMakeshiftAssemblyPurger
    {
        private readonly Document _doc;

        public DetailViewMakeshiftAssemblyPurger(Document doc)
        {
            _doc = doc;
        }

        public void PurgeFreeViewsOfHostAndOtherViewsWithoutHost(AssemblyInstance assembly)
        {
            var groupedViews = DetailViewMakeshiftAssemblyUtils.GroupMakeshiftViewsByHost(_doc);
            var hosts = new List<Element> { assembly };
            hosts.AddRange(assembly.GetMemberIds().Select(id => _doc.GetElement(id)).Where(x => x != null));

            foreach (var host in hosts)
            {
                DeleteViews(DetailViewMakeshiftAssemblyUtils.GetHostViews(groupedViews, host));
                groupedViews.Remove(host.UniqueId);
            }

            PurgeViewsWithNoHost(groupedViews, true, true);
        }

        /// <summary>
        /// The views whose host is gone are deleted from the document when deleteViews is set, and
        /// taken out of the grouping when removeFromGroups is set.
        /// </summary>
        public void PurgeViewsWithNoHost(Dictionary<string, List<ViewSection>> groupedViews, bool deleteViews, bool removeFromGroups)
        {
            if (groupedViews == null)
                return;

            foreach (var hostUid in groupedViews.Keys.ToList())
            {
                if (_doc.GetElement(hostUid) != null)
                    continue;

                if (deleteViews)
                    DeleteViews(groupedViews[hostUid].Cast<View>().ToList());
                if (removeFromGroups)
                    groupedViews.Remove(hostUid);
            }
        }

        private void DeleteViews(List<View> views)
        {
            var ids = views.Where(x => x != null && x.IsValidObject).Select(x => x.Id).ToList();
            if (ids.Any())
                _doc.Delete(ids);
        }
    }
}
