using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly
{
    /// <summary>
    /// Tags the views made for assemblies by the tagging configuration that each view's item names
    /// (Smart Tags, part 018, implements it).
    /// </summary>
    public interface ISmartTags
    {
        void AddSmartTagsFromViewConfig(List<View> allViewsOfHost, IViewConfig viewConfig, Transaction tr, Document doc,
            UIApplication uiApp = null, List<Element> elsToTag = null, List<Element> elsForParts = null);
    }
}
