/*
 * Copies the given elements from one document to another by their ids through
 * DuplicateElementsAcrossDocuments; this is the transfer TransferWallFloorRoofTypes uses.
 */
using BelveTra.ElementUtils.CopyUtils;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.TemplateProject.Transfer
{
    public class WallFloorRoofTypesCopier<T> : IElementTransfer<T> where T : Element
    {
        public void Transfer(Document fromDocument, Document toDocument, IEnumerable<T> elements)
        {
            CopyElementUtils.DuplicateElementsAcrossDocuments(fromDocument, elements.Select(x => x.Id).ToList(), toDocument);
        }
    }
}
