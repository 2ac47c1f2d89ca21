using System;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Dimensions.Tags
{
    /// <summary>
    /// Marks the elements that assembly view tagging leaves untagged: those whose integer
    /// "Visibility" parameter is 0, the same rule the Smart Tags tagging applies.
    /// </summary>
    public static class DoNotTagElementsWitSpecialParameters
    {
        public static Predicate<Element> GetSkipElementTaggingPredicate()
        {
            return e =>
            {
                var visibility = e.GetParameter("Visibility");
                return visibility != null && visibility.HasValue && visibility.AsInteger() == 0;
            };
        }
    }
}
