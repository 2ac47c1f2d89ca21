/*
 * Holds bottom, top, left and right lines plus a string-keyed dictionary; all start null.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs.MeasurementsBoundigs;

public class MeasurementBoundingLines
{
    public Line Bottom { get; set; }
    public Line Top { get; set; }
    public Line Left { get; set; }
    public Line Right { get; set; }
    public Dictionary<string, object> AdditionalInfo { get; set; }
}
