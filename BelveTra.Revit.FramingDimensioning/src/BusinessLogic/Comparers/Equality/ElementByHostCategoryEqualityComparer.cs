/*
 * Groups elements by the category of their host: a family instance gives its host's category id,
 * and any other element or an unhosted instance gives -1.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using FamilyInstance = Autodesk.Revit.DB.FamilyInstance;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality
{
    public class ElementByHostCategoryEqualityComparer : IEqualityComparer<Element>
    {
        public bool Equals(Element x, Element y)
        {
            return GetCategory(x) == GetCategory(y);
        }

        public int GetHashCode(Element obj)
        {
            return GetCategory(obj);
        }

        private int GetCategory(Element element)
        {
            var host = GetHost(element);
            // Every element without a host gets -1, so all such elements compare equal to each
            // other.
            return host != null ? host.Category.Id.IntegerValue : -1;
        }

        private Element GetHost(Element element)
        {
            if (element is FamilyInstance inst)
            {
                return inst.Host;
            }

            return null;
        }
    }
}
