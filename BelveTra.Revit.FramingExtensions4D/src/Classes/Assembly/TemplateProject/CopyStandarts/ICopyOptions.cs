using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.TemplateProject.CopyStandarts
{
    /// <summary>
    /// Settles name clashes between template and project elements and returns the template
    /// elements to copy.
    /// </summary>
    public interface ICopyOptions
    {
        List<Element> ApplyCopyOptions<T>(List<T> templateElements, List<T> projectElements) where T : Element;
    }
}
