using System;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Utilities.SerializationUtils;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.ElementData
{
    /// <summary>
    /// The sort-mark data an element keeps, by name, in its text parameter named
    /// <see cref="SMConfig.ElementDataParameterName"/>.
    /// </summary>
    [Serializable]
    public class SMElementData : SerializableDictionary<string, string>
    {
        /// <returns>The element's data, or null when it has no data parameter or its text is not data.</returns>
        public static SMElementData Load(Element element)
        {
            var p = element.LookupParameter(SMConfig.ElementDataParameterName);
            if (p == null)
                return null;
            if (string.IsNullOrEmpty(p.AsString()))
                return new SMElementData();
            return BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(p.AsString(), typeof(SMElementData)) as SMElementData;
        }

        public void Save(Element element)
        {
            element.LookupParameter(SMConfig.ElementDataParameterName)?.Set(BelveTra.Utilities.SerializationUtils.Serializer.SerializeXml(this));
        }
    }
}
