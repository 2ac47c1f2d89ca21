namespace BelveTra.GeometryAnalyzer.Providers.FrameVectorsProviders
{
    using Autodesk.Revit.DB;
    using BelveTra.Geometry;
    using BelveTra.Common.ValueProviders.Interfaces;
    using BelveTra.GeometryAnalyzer.Models;
    using BelveTra.GeometryAnalyzer.ValueObjects;

    public partial class RoofFrameVectorsProvider : IValueProvider<Element, FrameVectorBase>
    {
        /// <summary>
        /// The roof's frame as for any host object; non-host elements give null.
        /// </summary>
        public FrameVectorBase Provide(Element item) => item is HostObject host ? new FrameVectorBase(host) : null;
    }
}
