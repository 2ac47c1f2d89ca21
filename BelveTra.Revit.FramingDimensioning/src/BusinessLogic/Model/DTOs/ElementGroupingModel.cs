using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs
{
    /// <summary>
    /// Simple DTO class for class grouping.
    /// We should be able to group same elements which are encapsulated in ElementOrLinkedElement
    /// </summary>
    public class ElementGroupingModel
    {
        /// <summary>
        /// Pairs an element with a group number so that equal elements, including linked ones, can
        /// be grouped under one id.
        /// </summary>
        public ElementGroupingModel(ElementOrLinkedElement element, int groupId)
        {
            Element = element;
            GroupId = groupId;
        }

        public ElementOrLinkedElement Element { get; set; }
        public int GroupId { get; set; }
    }
}
