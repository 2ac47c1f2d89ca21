using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.NewFolder
{
    /// <summary>
    /// Keeps what identifies an element (name, unique id, id) so it can be found again.
    /// </summary>
    public class PersistableElement
    {
        public string Name { get; set; } = "";

        public string Uid { get; set; } = "";

        public int Id { get; set; } = -1;

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public PersistableElement() { }

        public PersistableElement(Element element)
        {
            if (element == null) return;
            Name = element.Name;
            Uid = element.UniqueId;
            Id = element.Id.IntegerValue;
        }
    }
}
