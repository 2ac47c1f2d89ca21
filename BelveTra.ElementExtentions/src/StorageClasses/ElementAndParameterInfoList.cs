/*
 * Pairs a Revit element with a list of ParameterInfo entries and offers queries over lists of such
 * pairs. The queries find a parameter by name and test its storage type or parameter type. Most of
 * them catch any exception and fall back to false or null, so a null list or a broken entry reads
 * as not found.
 */
using BelveTra.Revit.UnitUtilities;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.ElementExtentions.StorageClasses
{
    public class ElementAndParameterInfoList
    {
        public Element Element;
        /// <summary>
        /// Starts as an empty list, but the two-argument constructor replaces it with the caller's
        /// list, which may be null.
        /// </summary>
        public List<ParameterInfo> ParameterInfoList = new List<ParameterInfo>();


        public ElementAndParameterInfoList() { }
        public ElementAndParameterInfoList(Element e, List<ParameterInfo> parameterInfoList)
        {
            this.Element = e;
            this.ParameterInfoList = parameterInfoList;
        }



        /// <summary>
        /// Only the first ParameterInfo with the given name in each element is tested. The method
        /// returns true as soon as one element's first match has ElementId storage. Entries with no
        /// element or no parameters are skipped, and a null input list ends in the caught exception
        /// and false.
        /// </summary>
        public static bool CheckIfListContainsElementIdParameterStorageType(List<ElementAndParameterInfoList> selectedElements, string parameterName)
        {
            bool result = false;
            try
            {
                foreach (ElementAndParameterInfoList selectedElement in selectedElements)
                {
                    if (selectedElement.Element != null &&
                        selectedElement.ParameterInfoList != null &&
                        selectedElement.ParameterInfoList.Count > 0 &&
                        selectedElement.ParameterInfoList.Any(x => x.Name == parameterName))
                    {
                        ParameterInfo parameterInformation = selectedElement.ParameterInfoList
                            .Where(pIQ => pIQ.Name == parameterName)
                            .FirstOrDefault();
                        if (parameterInformation != null &&
                        parameterInformation.StorageType == StorageType.ElementId)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Walks the elements in order and returns the first match any of them gives, or null for a
        /// null or empty list.
        /// </summary>
        public static ParameterInfo GetParameterFromList
            (List<ElementAndParameterInfoList> elements, string parameterName, StorageType storageType = StorageType.None)
        {
            if (elements != null && elements.Count > 0)
            {
                foreach (ElementAndParameterInfoList elementAndParameter in elements)
                {
                    ParameterInfo result = elementAndParameter.GetParameterFromList(parameterName, storageType);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// StorageType.None acts as a wildcard, so only the name must match. Otherwise both name
        /// and storage type must match, so an entry with the right name but another storage type is
        /// passed over for a later one that matches both. A null ParameterInfoList throws inside
        /// and yields null.
        /// </summary>
        public ParameterInfo GetParameterFromList(string parameterName, StorageType storageType = StorageType.None)
        {
            ParameterInfo result = null;
            try
            {
                if (storageType == StorageType.None)
                {
                    result = ParameterInfoList
                        .Where(pIQ => pIQ.Name == parameterName)
                        .FirstOrDefault();
                }
                else
                {
                    result = ParameterInfoList
                        .Where(pIQ => pIQ.Name == parameterName && pIQ.StorageType == storageType)
                        .FirstOrDefault();
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Works like the ElementId check, but the first named entry must also have a parameter
        /// type equal to SpecTypeId.Reference.Material. It returns on the first element that
        /// qualifies.
        /// </summary>
        public static bool CheckIfListContainsMaterialTypeParameter(List<ElementAndParameterInfoList> elementsAndParameters, string parameterName)
        {
            try
            {
                foreach (ElementAndParameterInfoList elementAndParameterInfoList in elementsAndParameters)
                {
                    if (elementAndParameterInfoList.Element != null &&
                        elementAndParameterInfoList.ParameterInfoList != null &&
                        elementAndParameterInfoList.ParameterInfoList.Count > 0 &&
                        elementAndParameterInfoList.ParameterInfoList.Any(x => x.Name == parameterName))
                    {
                        ParameterInfo parameterInformation = elementAndParameterInfoList.ParameterInfoList
                            .Where(pIQ => pIQ.Name == parameterName)
                            .FirstOrDefault();
                        if (parameterInformation != null &&
                        parameterInformation.StorageType == StorageType.ElementId &&
                        parameterInformation.ParameterType == SpecTypeId.Reference.Material)
                        {
                            return true;
                        }
                    }
                }
            }
            catch{ }
            return false;
        }

        public static bool CheckIfListContainsFamilyTypeParameterType(List<ElementAndParameterInfoList> elementsAndParameters, string parameterName)
        {
            try
            {
                // A null list or a blank name returns false without iterating. Whether the first
                // named entry counts as a family type is left to MyUnit.IsFamilyTypeForgeId.
                if(elementsAndParameters!=null &&
                    !string.IsNullOrWhiteSpace(parameterName))
                {
                    foreach (ElementAndParameterInfoList elementAndParameterInfoList in elementsAndParameters)
                    {
                        if (elementAndParameterInfoList.Element != null &&
                            elementAndParameterInfoList.ParameterInfoList != null &&
                            elementAndParameterInfoList.ParameterInfoList.Count > 0 &&
                            elementAndParameterInfoList.ParameterInfoList
                            .Any(x => x.Name == parameterName))
                        {
                            ParameterInfo parameterInformation = elementAndParameterInfoList.ParameterInfoList
                                .Where(pIQ => pIQ.Name == parameterName)
                                .FirstOrDefault();
                            if (parameterInformation != null &&
                                MyUnit.IsFamilyTypeForgeId(parameterInformation.ParameterType))
                            {
                                return true;
                            }
                        }
                    }
                }
            }catch { }
            return false;
        }

    }
}
