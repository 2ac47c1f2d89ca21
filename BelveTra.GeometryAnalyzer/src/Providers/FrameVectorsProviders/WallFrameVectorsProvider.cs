/*
 * Gives any host element a FrameVectorBase built by its host-object constructor, the same result
 * the floor, roof and general providers give; elements that are not host objects give null.
 */
namespace BelveTra.GeometryAnalyzer.Providers.FrameVectorsProviders
{
    using Autodesk.Revit.DB;
    using BelveTra.Geometry;
    using BelveTra.Common.ValueProviders.Interfaces;
    using BelveTra.GeometryAnalyzer.Models;
    using BelveTra.GeometryAnalyzer.ValueObjects;

    public class WallFrameVectorsProvider : IValueProvider<Element, FrameVectorBase>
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
