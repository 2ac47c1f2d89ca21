/*
 * Collects the detail elements inserted on host elements. For one element it reads the persisted
 * SmartDetailHost and, for each inserted configuration of its HostInfo, adds that configuration's
 * details from the element's document. The list overload flattens these results across many hosts.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Converters
{
    public static class InsertedDetailsUtils
    {
        public static List<Element> GetInsertedElements(Element element)
        {
            Maybe < SmartDetailHost > host = Maybe<SmartDetailHost>.Some(IHInfo.GetPersisteDetailHost(element));
            List<Element> insertedElements = new List<Element>();
            host.Do(info =>
            {
                // A null HostInfo skips the whole lookup and leaves the result empty.
                info.HostInfo?.GetAllInsertedConfigurations().ForEach(insertedConfig =>
                insertedConfig.InsertedElementsToHost.ForEach(rule =>
                {
                    // The details come from the configuration and the host's document, not from
                    // the entry being iterated.
                    insertedElements.AddRange(insertedConfig.GetInsertedDetails(element.Document));
                }));
            });
            return insertedElements;
        }
        
        public static List<Element> GetInsertedElements(List<Element> elements)
        {
            List<Element> inserteds = new List<Element>();
            if(elements != null)
            {
                // A null input list gives an empty list rather than null.
                inserteds = elements.SelectMany(GetInsertedElements).ToList();
            }
            return inserteds;
        }
    }
}
