using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.Interfaces;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;

namespace BelveTra.Revit.Extentions.InsertElements.ByCategory.Rules
{
    /// <summary>
    /// The rule UnderWindowsPower: the family type (a socket) is placed under each related window,
    /// turned to the room, at the rule's Elevation. The caller holds the transaction.
    /// </summary>
    public class UnderWindowsPower : IRule
    {
        private FamilySymbol _familySymbol;
        private RuleParameterSet _ruleParameters;
        private List<ElementInfoCS> _relatedElements;

        public UnderWindowsPower Init(ElementInfoCS elementInfo4Symbol, List<ElementInfoCS> relatedElements)
        {
            _familySymbol = elementInfo4Symbol.Element as FamilySymbol;
            var rule = elementInfo4Symbol.AdditionalProperties.GetValue(FamilySymbolController.SelectedConfigurationRule_ParameterName) as RulesConfigurationItem;
            _ruleParameters = rule.RuleParameters;
            _relatedElements = relatedElements;
            return this;
        }

        /// <summary>True when an instance was placed under at least one window.</summary>
        public bool Execute()
        {
            bool inserted = false;
            foreach (ElementInfoCS related in _relatedElements)
            {
                if (!(related.Element is FamilyInstance window)) continue;
                FamilyInstance familyInstance = null;
                RulesMain.InsetUnderWindow2SpatialElement(_familySymbol, window, _ruleParameters, ref familyInstance);
                inserted |= familyInstance != null;
            }
            return inserted;
        }
    }
}
