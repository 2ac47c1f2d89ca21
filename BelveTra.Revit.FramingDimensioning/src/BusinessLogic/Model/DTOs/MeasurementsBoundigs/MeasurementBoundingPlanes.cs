/*
 * Holds a view plane and four side planes with a string-keyed dictionary for extra data; every
 * property stays null until set.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs.MeasurementsBoundigs;

public class MeasurementBoundingPlanes
{
    public Plane ViewPlane { get; set; }
    public Plane Bottom { get; set; }
    public Plane Top { get; set; }
    public Plane Left { get; set; }
    public Plane Right { get; set; }
    
    public Dictionary<string, object> AdditionalInfo { get; set; }
}
