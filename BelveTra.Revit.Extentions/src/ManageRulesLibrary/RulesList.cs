using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.ManageRulesLibrary
{
    /// <summary>
    /// The rules library's list of rule files (RulesList.xml in the library folder).
    /// </summary>
    public class RulesList
    {
        public List<string> Items = new List<string>();
    }

    /// <summary>
    /// The rules library's list of categories (CategoryList.xml in the library folder).
    /// </summary>
    public class CategoryList
    {
        public List<string> Items = new List<string>();
    }
}
