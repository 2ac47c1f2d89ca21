/*
 * Bundles the curves to split, the SpacingType that selects the split mode and an optional
 * ElementInfo (null when omitted) into one mutable argument object; the constructor only copies
 * references.
 */
using BelveTra.SplitExtentions.Enums;
using BelveTra.SplitExtentions.Models;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.SplitExtentions.SplitBusinessLogic
{
    public class InsertsFitInFullSegmentProviderArgs
    {
        public SpacingType SplitType { get; set; }

        public List<Curve> Curves { get; set; }

        public ElementInfo ElementInfo { get; set; }

        public InsertsFitInFullSegmentProviderArgs(List<Curve> curves, SpacingType spacingType, ElementInfo elementInfo = null)
        {
            Curves = curves;
            SplitType = spacingType;
            ElementInfo = elementInfo;
        }
    }
}
