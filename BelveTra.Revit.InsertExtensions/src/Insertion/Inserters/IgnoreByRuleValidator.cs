/*
 * Wraps another insertion validator and bypasses it for rules the given predicate selects: those
 * rules get their insertions back unfiltered, and all others go to the wrapped validator.
 */
using System;
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.InsertExtensions.Insertion.Validators;
using BelveTra.Revit.InsertExtensions.Model;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.DTOs;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Insertion.Inserters
{
    public class IgnoreByRuleValidator : IInsertionValidator
    {
        private IInsertionValidator _validator;
        private Func<SDRule, bool> _ignoreRule;

        /// <summary>
        /// Both arguments are required; either being null throws.
        /// </summary>
        public IgnoreByRuleValidator(IInsertionValidator validator, Func<SDRule, bool> ignoreRule)
        {
            if (validator is null)
            {
                throw new ArgumentNullException(nameof(validator));
            }
            if (ignoreRule is null)
            {
                throw new ArgumentNullException(nameof(ignoreRule));
            }

            _ignoreRule = ignoreRule;
            _validator = validator;
        }

        public IEnumerable<InsertInfo> GetValidInsertions(ElementHostBase host,
            SDRule rule, XYZ faceSearchingDirection, IEnumerable<InsertInfo> insertInfos)
        {
            // The predicate is evaluated on each call, so the same instance can bypass some rules
            // and filter others.
            if (_ignoreRule.Invoke(rule))
            {
                return insertInfos;
            }

            return _validator.GetValidInsertions(host, rule, faceSearchingDirection, insertInfos);
        }
    }
}
