/*
 * Creates many family instances in one batch and returns them as an ElementSet. The result is
 * null, not an empty set, when Revit creates nothing or the call throws.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils
{
    public class FamilyDocumentUtils
    {
        /// <summary>
        /// Создает вставки для семейств, редакторов семейств
        /// </summary>
        /// <param name="familyDocument"></param>
        /// <param name="familyInstanceCreationData"></param>
        /// <returns>возвращает новые вставки или null</returns>
        public static ElementSet NewInstances(Document familyDocument, List<Autodesk.Revit.Creation.FamilyInstanceCreationData> familyInstanceCreationData)
        {
            ElementSet newInstances = null;
            try
            {
                // NewFamilyInstances2 places every creation-data entry in one call and returns the
                // new ids, which are then resolved back to elements one by one.
                ICollection<ElementId> newFamInstancesIds =
                    familyDocument.FamilyCreate.NewFamilyInstances2(familyInstanceCreationData);
                if (newFamInstancesIds != null && newFamInstancesIds.Count > 0)
                {
                    foreach (ElementId id in newFamInstancesIds)
                    {
                        // Ids that do not resolve to an element are left out of the set.
                        Element foundInstance = CollectorUtils.GetElement(familyDocument, id);
                        if (foundInstance != null)
                        {
                            // The set is created only when the first element is found, which is
                            // why zero results give null.
                            if (newInstances == null)
                                newInstances = new ElementSet();
                            newInstances.Insert(foundInstance);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return newInstances;
        }
    }
}
