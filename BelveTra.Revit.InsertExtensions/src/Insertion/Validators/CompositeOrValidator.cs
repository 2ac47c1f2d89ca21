using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.InsertExtensions.Model.DTOs;

namespace BelveTra.Revit.InsertExtensions.Insertion.Validators
{
    public partial class CompositeOrValidator
    {
        /// <summary>
        /// An insertion is valid when any validator keeps it; each is returned once, in input
        /// order.
        /// </summary>
        public IEnumerable<InsertInfo> GetValidInsertions(ElementHostBase host, SDRule rule, XYZ faceSearchingDirection, IEnumerable<InsertInfo> insertInfos)
        {
            var inputs = insertInfos.ToList();
            var valid = new HashSet<InsertInfo>(_validators.SelectMany(v => v.GetValidInsertions(host, rule, faceSearchingDirection, inputs)));
            return inputs.Where(valid.Contains);
        }
    }
}
