/*
 * Plain holder pairing one curve with the list of TwoBoundingPlanes it intersects; both are public
 * fields filled by the constructor.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split;

public class IntersectedBoundsWithCurve
{
    public Curve OriginalCurve;
    public List<WorkshopDrawings.Model.TwoBoundingPlanes> IntersectedBounds;

    public IntersectedBoundsWithCurve(Curve originalCurve, List<WorkshopDrawings.Model.TwoBoundingPlanes> intersectedBounds)
    {
        OriginalCurve = originalCurve;
        IntersectedBounds = intersectedBounds;
    }
}
