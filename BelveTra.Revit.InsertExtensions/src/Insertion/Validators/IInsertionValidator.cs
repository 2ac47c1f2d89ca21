using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.InsertExtensions.Model.DTOs;

namespace BelveTra.Revit.InsertExtensions.Insertion.Validators
{
    /// <summary>
    /// Filters the insert positions found on one face side of a host before details are placed.
    /// </summary>
    public interface IInsertionValidator
    {
        IEnumerable<InsertInfo> GetValidInsertions(ElementHostBase host, SDRule rule, XYZ faceSearchingDirection, IEnumerable<InsertInfo> insertInfos);
    }
}
