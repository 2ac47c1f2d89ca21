/*
 * Holds how an element is resolved when a nogging intersects its bounding box, with Delete as
 * default.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    public class DeleteOtherElementsOptions
    {
        public ElementIntersectsBoundingBoxResolveType DeleteOtherElementsThenNoggingIntersectsThemResolveType = ElementIntersectsBoundingBoxResolveType.Delete;
    }
}
