using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly
{
    /// <summary>
    /// The free detail views of the document grouped by the element they were made for, and the
    /// link between a view and that element: the host's assembly when it is in one, else the host.
    /// </summary>
    public class DetailViewMakeshiftAssemblyControllerBase
    {
        protected DetailViewMakeshiftAssemblyControllerBase(UIDocument uiDoc)
        {
            UiDoc = uiDoc;
            GroupedMakeshiftViews = DetailViewMakeshiftAssemblyUtils.GroupMakeshiftViewsByHost(uiDoc.Document);
        }

        public UIDocument UiDoc { get; }

        public Dictionary<string, List<ViewSection>> GroupedMakeshiftViews { get; }

        /// <summary>The element the views of the last host asked for are kept on (its assembly or itself).</summary>
        public Element ElementForPersistance { get; private set; }

        /// <summary>
        /// The views kept on the host's element for persistance; when isElementForPersistance is
        /// set, the given element is that element itself (the current one is left as it is).
        /// </summary>
        public List<View> GetAllViewsOfHost(Element host, bool isElementForPersistance)
        {
            var element = isElementForPersistance ? host : GetElementForPersistance(host);
            if (!isElementForPersistance)
                ElementForPersistance = element;
            return DetailViewMakeshiftAssemblyUtils.GetHostViews(GroupedMakeshiftViews, element);
        }

        public void PersistLinkBetweenViewAndElement(Element host, ViewSection view)
        {
            var element = GetElementForPersistance(host);
            new MakeshiftAssemblyIdentity(element.UniqueId).PersistOn(view);
            if (!GroupedMakeshiftViews.TryGetValue(element.UniqueId, out var views))
                GroupedMakeshiftViews[element.UniqueId] = views = new List<ViewSection>();
            views.Add(view);
        }

        private static Element GetElementForPersistance(Element host)
        {
            return host.Document.GetElement(host.AssemblyInstanceId) ?? host;
        }
    }
}
