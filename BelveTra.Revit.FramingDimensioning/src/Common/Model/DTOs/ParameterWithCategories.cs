/*
 * A parameter, whether it is a type parameter, and the category ids it applies to. Setters are
 * private, but the set itself stays mutable and is filled after construction.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.Common.Model.DTOs
{
    public class ParameterWithCategories
    {
        public ParameterWithCategories(HashSet<int> categories, Parameter parameter, bool isTypeParameter)
        {
            Categories = categories;
            Parameter = parameter;
            IsTypeParameter = isTypeParameter;
        }

        public HashSet<int> Categories { get; private set; }
        public Parameter Parameter { get; private set; }
        public bool IsTypeParameter { get; private set; }
    }
}
