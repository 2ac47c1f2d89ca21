using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.TemplateProject.Transfer
{
    /// <summary>
    /// Brings elements of one document (a template project) into another.
    /// </summary>
    public interface IElementTransfer<T> where T : Element
    {
        void Transfer(Document fromDocument, Document toDocument, IEnumerable<T> elements);
    }
}
