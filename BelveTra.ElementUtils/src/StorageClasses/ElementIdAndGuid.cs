namespace BelveTra.ElementUtils.StorageClasses
{
    using BelveTra.Utilities;
    using Autodesk.Revit.DB;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Keeps both the integer id and the unique id string, so an element can be found again after
    /// serialization.
    /// </summary>
    public class ElementIdAndGuid
    {
        #region Fields

        /// <summary>
        /// -1 marks an unset id.
        /// </summary>
        private int _id = -1;

        #endregion Fields


        #region Auto properties

        [XmlAttribute]
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        [XmlAttribute]
        public string GUID { get; set; }

        #endregion Auto properties

        #region ctors

        public ElementIdAndGuid()
        {
        }

        #endregion ctors

        #region Static methods

        /// <summary>
        /// Create an instance of ElementIdAndGuid class if the supplied Element is not null and the ElementId included in the element is not InvalidElementId.
        /// </summary>
        /// <param name="e">Element.</param>
        /// <returns>Instance of ElementIdAndGuid class or null.</returns>
        public static ElementIdAndGuid Create(Element e)
        {
            try
            {
                // Null elements and the invalid id produce null.
                if ((e != null) && (e.Id != ElementId.InvalidElementId))
                {
                    ElementIdAndGuid instance = new ElementIdAndGuid();
                    instance.ID = e.Id.IntegerValue;
                    instance.GUID = e.UniqueId;

                    // The result is kept if either identifier is usable.
                    if (instance.ID != ElementId.InvalidElementId.IntegerValue ||
                        !string.IsNullOrWhiteSpace(instance.GUID))
                        return instance;
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Converts the supplied list of elements into list of ElementIdAndGuid class.
        /// </summary>
        /// <param name="elements">List of elements.</param>
        /// <returns>List of ElementIdAndGuid class.</returns>
        public static List<ElementIdAndGuid> ConvertList(List<Element> elements)
        {
            List<ElementIdAndGuid> instances = new List<ElementIdAndGuid>();

            // A null or empty input returns an empty list, never null; elements that cannot be
            // converted are skipped.
            if (!CollectionUtils.IsNullOrEmptyIList(elements))
            {
                foreach (Element e in elements)
                {
                    ElementIdAndGuid instance = Create(e);
                    if (instance != null)
                        instances.Add(instance);
                }
            }

            return instances;
        }

        /// <summary>
        /// Deletes the supplied elements from the specified view.
        /// </summary>
        /// <param name="document">Document to delete elements from.</param>
        /// <param name="viewId">View to delete elements from.</param>
        /// <param name="elementsIds">Elements to delete.</param>
        /// <returns>True if at least one element has been deleted, false otherwise.</returns>
        public static bool DeleteElementsByOwnerView(Document document,
                                                     ElementId viewId,
                                                     List<ElementIdAndGuid> elementsIds)
        {
            // Every failure is swallowed, and the method then returns false.
            try
            {
                if ((document != null) && !CollectionUtils.IsNullOrEmptyIList(elementsIds))
                {
                    List<ElementId> elementsForDelete = new List<ElementId>();
                    foreach (ElementIdAndGuid idAndGuid in elementsIds)
                    {
                        try
                        {
                            Element e = null;

                            // The unique id is tried first; the integer id is used only when that
                            // lookup finds nothing.
                            if (!string.IsNullOrWhiteSpace(idAndGuid.GUID))
                                e = CollectorUtils.GetElement(document, idAndGuid.GUID);

                            if(e == null && idAndGuid.ID != ElementId.InvalidElementId.IntegerValue)
                                e = CollectorUtils.GetElement(document, idAndGuid.ID);

                            // Only elements owned by the given view are deleted, so model elements
                            // and elements of other views stay.
                            if ((e != null) && (e.OwnerViewId == viewId))
                                elementsForDelete.Add(e.Id);
                        }
                        catch { }
                    }

                    // Everything goes to one delete call; that call can also remove dependent
                    // elements.
                    if (!CollectionUtils.IsNullOrEmptyIList(elementsForDelete))
                    {
                        var deleted = DocumentUtils.DeleteElement(document, elementsForDelete);

                        if (!CollectionUtils.IsNullOrEmpty(deleted))
                            return true;
                    }
                }
            }
            catch { }

            return false;
        }

        #endregion Static methods
    }
}
