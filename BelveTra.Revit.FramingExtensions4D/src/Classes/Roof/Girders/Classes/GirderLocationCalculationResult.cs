/*
 * Pairs a Revit Curve, LC, with an error message string as one result.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Classes
{
    public class GirderLocationCalculationResult
    {
        public Curve LC { get; set; }
        public string ErrorMessage { get; set; }
    }
}
