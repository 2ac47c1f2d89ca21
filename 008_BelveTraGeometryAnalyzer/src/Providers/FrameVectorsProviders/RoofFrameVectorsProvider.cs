namespace BelveTra.GeometryAnalyzer.Providers.FrameVectorsProviders
{
    using Autodesk.Revit.DB;
    using BelveTra.Geometry;
    using BelveTra.Common.ValueProviders.Interfaces;
    using BelveTra.GeometryAnalyzer.Models;
    using BelveTra.GeometryAnalyzer.ValueObjects;

    public partial class RoofFrameVectorsProvider : IValueProvider<Element, FrameVectorBase>
    {
    }
}
