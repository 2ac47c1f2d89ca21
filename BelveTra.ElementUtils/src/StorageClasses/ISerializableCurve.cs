/*
 * Implementers supply their shape as a Revit Curve through GetCurve.
 */
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils.StorageClasses
{
    public interface ISerializableCurve
    { 
        Curve GetCurve();
    }
}
