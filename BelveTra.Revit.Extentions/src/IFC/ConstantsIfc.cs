namespace BelveTra.Revit.Extentions.IFC
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;

    /// <summary>
    /// The rule parameters of the exchange-object conversion, kept for the session once the user
    /// has confirmed them (IfcInsertElements.Configure).
    /// </summary>
    public static class ConstantsIfc
    {
        public static RuleParameterSet ParameterSet;

        public static RuleParameterSet InitDefault(Document document)
        {
            RuleParameterSet set = new RuleParameterSet();
            set.RuleParameters = new List<RuleParameter>();
            return set;
        }
    }
}
