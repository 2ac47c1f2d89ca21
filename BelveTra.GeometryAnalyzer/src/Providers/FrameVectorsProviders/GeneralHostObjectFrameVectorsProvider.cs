/*
 * Serves as the last link of the chained factory: any host element gets a FrameVectorBase built
 * from the host object itself, and every other element gets null.
 */
namespace BelveTra.GeometryAnalyzer.Providers.FrameVectorsProviders
{
    using Autodesk.Revit.DB;
    using BelveTra.Geometry;
    using BelveTra.Common.ValueProviders.Interfaces;
    using BelveTra.GeometryAnalyzer.Models;
    using BelveTra.GeometryAnalyzer.ValueObjects;

    public class GeneralHostObjectFrameVectorsProvider : IValueProvider<Element, FrameVectorBase>
    {
        public FrameVectorBase Provide(Element item)
        {
            if (item is HostObject)
            {
                return new FrameVectorBase(item as HostObject);
            }

            return null;
        }
    }
}
