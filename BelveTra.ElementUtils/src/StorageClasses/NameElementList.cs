namespace BelveTra.ElementUtils.StorageClasses
{
    using Autodesk.Revit.DB;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides storage for name/element list pairs.
    /// </summary>
    public class NameElementList
    {
        #region Auto properties

        public string Name { get; set; }

        public List<Element> Elements { get; set; }

        #endregion Auto properties

        #region ctors

        public NameElementList()
        { }

        /// <summary>
        /// Create an instance of NameElementList class for the supplied name and list of elements.
        /// </summary>
        /// <param name="name">Name to store.</param>
        /// <param name="elements">List of elements to store.</param>
        public NameElementList(string name, List<Element> elements)
        {
            this.Name = name;
            this.Elements = elements;
        }

        #endregion ctors

        #region Static methods

        /// <summary>
        /// Returns only unique names from the supplied list of NameElementList class.
        /// </summary>
        /// <param name="forAssembly">List of NameElementList class.</param>
        /// <returns>List of only unique name - each name appears only once.</returns>
        public static List<NameElementList> GetUniqueNames(List<NameElementList> forAssembly)
        {
            // Keeps the first entry for each name in input order; null entries are skipped and a
            // null input list gives an empty result.
            List<NameElementList> unique = new List<NameElementList>();

            try
            {
                foreach (NameElementList name in forAssembly)
                {
                    // Names compare by exact ordinal match, so differences in case or spaces give
                    // separate entries.
                    if (name != null && !unique.Any(x => x.Name == name.Name))
                        unique.Add(name);
                }
            }
            catch { }

            return unique;
        }

        #endregion Static methods
    }
}
