using System.Drawing;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Forms
{
    /// <summary>
    /// What a node of the category, family and type browsers stands for: its category, the family
    /// or type it shows (null for a category node) and the type's preview image. NoImage marks a
    /// type whose preview was looked for and is blank.
    /// </summary>
    public class TreeNodeTagInfo
    {
        public ElementId CategoryId { get; set; }
        public ElementId TypeId { get; set; }
        public Bitmap PreviewImage { get; set; }
        public bool NoImage { get; set; }

        public TreeNodeTagInfo(ElementId categoryId, ElementId typeId = null, Bitmap previewImage = null)
        {
            CategoryId = categoryId;
            TypeId = typeId;
            PreviewImage = previewImage;
        }
    }
}
