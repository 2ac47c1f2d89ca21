/*
 * Specialises the element browser without adding behaviour; the constructor only calls the base
 * constructor.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementExtentions.StorageClasses;


namespace BelveTra.Revit.Extentions.Common.Controls
{
    public class ElementBrowserGroupingByParameters : ElementBrowser
    {
        public ElementBrowserGroupingByParameters() : base()
        {
        }
    }
}
