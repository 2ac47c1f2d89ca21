/*
 * Collects Revit element faces in a growable list, each tagged with a material name and an
 * optional point on the face. Callers can also reach the list directly through the public field.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses
{
    public class ElementFaceList
    {
        public List<ElementFace> ElementFaces;

        public ElementFaceList()
        {
            ElementFaces = new List<ElementFace>();
        }

        /// <summary>
        /// Nothing is checked for null or duplicates, so the same entry can be added twice.
        /// </summary>
        public void Add(ElementFace ef)
        {
            ElementFaces.Add(ef);
        }

        /// <summary>
        /// Builds the entry itself, which leaves pointOnFace null.
        /// </summary>
        public void Add(Element element, Face face, string materialName)
        {
            ElementFaces.Add(new ElementFace(element, face, materialName));
        }
    }
    public class ElementFace
    {
        public Face face;
        public Element element;
        public string materialName;
        public XYZ pointOnFace;

        /// <summary>
        /// pointOnFace is optional and defaults to null when only three arguments are passed.
        /// </summary>
        public ElementFace(Element element, Face face, string materialName, XYZ pointOnFace = null)
        {
            this.element = element;
            this.face = face;
            this.materialName = materialName;
            this.pointOnFace = pointOnFace;
        }
    }
}
