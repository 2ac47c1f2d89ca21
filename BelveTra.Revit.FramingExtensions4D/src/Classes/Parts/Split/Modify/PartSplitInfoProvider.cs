/*
 * Reads and writes PartSplitInfo as extended data on Revit elements, using the schema from
 * PartSplitInfoSchemaProvider. Reading comes from the base class, which ModifyPartSplit calls
 * through Provide. SetValue stores the info and ClearPersistedData removes all stored data from
 * the element.
 */
using Autodesk.Revit.DB;
using BelveTra.Common.Persistance.ExtendedData;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils.PersistanceUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Modify
{
    public class PartSplitInfoProvider : 
        InfoFromExtendedDataSchemaProvider<PartSplitInfo>,
        IValueSetter<Element, PartSplitInfo>
    {
        public PartSplitInfoProvider() :
            base(new PartSplitInfoSchemaProvider())
        { }
        /// <summary>
        /// Returns true even when there is no schema provider and nothing is saved.
        /// </summary>
        public bool SetValue(Element element, PartSplitInfo info)
        {
            PersistanceSchemaProvider?.Provide().SaveInfo(element, info);
            return true;
        }
        public bool ClearPersistedData(Element element)
        {
            PersistanceSchemaProvider?.Provide().DeleteAllFrom(element);
            return true;
        }
    }
}
