using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    /// <summary>
    /// The record of the tags a tool placed in a view, kept as XML in a text parameter of the view
    /// ("SmartViewTags" for smart tags, "AssemblyTags" for assembly views).
    /// </summary>
    public class ViewTags
    {
        public List<ViewTagInstance> TagInstances { get; set; } = new List<ViewTagInstance>();

        /// <summary>The record stored in the view's parameter; an empty one when nothing is stored.</summary>
        public static ViewTags GetViewTags(View view, string parameterName)
        {
            string xml = view.LookupParameter(parameterName)?.AsString();
            if (string.IsNullOrEmpty(xml))
                return new ViewTags();
            using (var reader = new StringReader(xml))
                return (ViewTags)new XmlSerializer(typeof(ViewTags)).Deserialize(reader);
        }

        /// <summary>Writes the record into the view's parameter; false when the view has no such parameter.</summary>
        public bool Persist(View view, string parameterName)
        {
            Parameter parameter = view.LookupParameter(parameterName);
            if (parameter == null || parameter.IsReadOnly)
                return false;
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(ViewTags)).Serialize(writer, this);
                return parameter.Set(writer.ToString());
            }
        }

        /// <summary>Drops the records of tags that are no longer in the document.</summary>
        public void DeleteMissingTags(Document doc)
        {
            TagInstances.RemoveAll(t => doc.GetElement(new ElementId(t.TagId)) == null);
        }

        /// <summary>Deletes the recorded tags from the document and empties the record.</summary>
        public void DeleteTags(Document doc)
        {
            var ids = GetTagElements(doc).Select(e => e.Id).ToList();
            if (ids.Count > 0)
                doc.Delete(ids);
            TagInstances.Clear();
        }

        /// <summary>The recorded tags that are in the document.</summary>
        public List<Element> GetTagElements(Document doc)
        {
            return TagInstances.Select(t => doc.GetElement(new ElementId(t.TagId))).Where(e => e != null).ToList();
        }
    }

    /// <summary>One placed tag of a view's record, by its element id.</summary>
    public class ViewTagInstance
    {
        public int TagId { get; set; }

        public ViewTagInstance()
        {
        }

        public ViewTagInstance(Element tag)
        {
            TagId = tag.Id.IntegerValue;
        }
    }
}
