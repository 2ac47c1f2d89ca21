using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Geometry
{
    /// <summary>
    /// Reads the geometry of elements: the geometry element under given options, and the
    /// geometry of the instances inside it.
    /// </summary>
    public static class GeometryObjectUtils
    {
        public static GeometryElement GetGeometryElement(this Element element, Autodesk.Revit.Creation.Application appCreate, bool computeReferences = false,
            bool includeNotVisible = false, ViewDetailLevel detailLevel = ViewDetailLevel.Fine, View view = null)
        {
            if (element == null) return null;
            var options = appCreate?.NewGeometryOptions() ?? new Options();
            options.ComputeReferences = computeReferences;
            options.IncludeNonVisibleObjects = includeNotVisible;
            // Revit refuses a detail level together with a view: the view brings its own.
            if (view != null) options.View = view;
            else options.DetailLevel = detailLevel;
            return element.get_Geometry(options);
        }

        /// <summary>The geometry under the given options; null options read it as the overload above does.</summary>
        public static GeometryElement GetGeometryElement(this Element element, Options options) =>
            options == null ? GetGeometryElement(element, (Autodesk.Revit.Creation.Application)null) : element?.get_Geometry(options);

        /// <summary>Solid when the element's geometry holds a solid, Instance when it holds an instance, else Undefined.</summary>
        public static ElementGeometryType GetElementGeometryType(Element element)
        {
            var geometry = GetGeometryElement(element, null)?.ToList();
            if (geometry == null) return ElementGeometryType.Undefined;
            if (geometry.Any(g => g is Solid s && s.Faces.Size > 0)) return ElementGeometryType.Solid;
            return geometry.Any(g => g is GeometryInstance) ? ElementGeometryType.Instance : ElementGeometryType.Undefined;
        }

        public static GeometryElement GetInstanceGeometryElementFromGeometryInstance(this GeometryObject geometryObject) =>
            (geometryObject as GeometryInstance)?.GetInstanceGeometry();

        /// <summary>The symbol geometry of the instance; the transform to the model is handed back.</summary>
        public static GeometryElement GetSymbolGeometryElementFromGeometryInstance(GeometryObject geometryObject, ref Transform transform)
        {
            if (!(geometryObject is GeometryInstance instance)) return null;
            transform = instance.Transform;
            return instance.GetSymbolGeometry();
        }

        /// <summary>The first line of the geometry that carries a reference.</summary>
        public static Line GetFirstLineWithreference(GeometryElement geometryElement) =>
            geometryElement?.OfType<Line>().FirstOrDefault(l => l.Reference != null);
    }
}
