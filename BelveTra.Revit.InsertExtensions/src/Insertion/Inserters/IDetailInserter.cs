using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;

namespace BelveTra.Revit.InsertExtensions.Insertion.Inserters
{
    /// <summary>
    /// Places the details of one rule on one host.
    /// </summary>
    public interface IDetailInserter
    {
        IEnumerable<DetailInsertion> InsertDetails(SDRule rule);
    }
}
