/*
 * Pairs a Revit element with a document instance so the pair acts as one BIM element. The pair is
 * identified by the UniqueIds of both parts, and its parameter values are read and written through
 * ParamInfo descriptors.
 */
using Autodesk.Revit.DB;
using BelveTra.BimCore.Models.Parameters;
using BelveTra.Common.ValueConverter.Interfaces;
using BelveTra.Common.ValueChecking.Interfaces;
using System;
using System.Collections.Generic;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.BimCore.Comparers;

namespace BelveTra.BimCore.Models.BimElement
{
    public class ElementAndDocInstance : IBimElement, IEquatable<IBimElement>
    {
        public Instance DocInst { get; set; }
        public Element E { get; set; }
        /// <summary>
        /// Derived from the element, so it is null whenever E is null.
        /// </summary>
        public Document Doc => E?.Document;
        /// <summary>
        /// The family of a family instance; null for other elements.
        /// </summary>
        public Family F => (E as FamilyInstance)?.Symbol?.Family;
        private string _uGUID = "";
        /// <summary>
        /// Built on first read as instance id, dash, element id, e.g. "A-B"; a missing part leaves
        /// its side empty, e.g. "-B". The dash keeps the result non-blank, so it is cached for good
        /// and later changes to DocInst or E do not update it.
        /// </summary>
        public string UGUID
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_uGUID))
                {
                    _uGUID = DocInst?.UniqueId + "-" + E?.UniqueId;
                }
                return _uGUID;
            }
        }
        /// <summary>
        /// Delegates to ParamInfo's indexer with its defaults (apiValue true), so values pass raw
        /// to and from the parameter provider for E without conversion.
        /// </summary>
        public object this[ParamInfo p]
        {
            get
            {
                return p[E];
            }
            set
            {
                p[E] = value;
            }
        }
        Dictionary<ParamInfo, object> _cachedValues = new Dictionary<ParamInfo, object>(new ParamInfoComaparer());

        public override bool Equals(object obj)
        {
            return Equals(obj as IBimElement);
        }

        /// <summary>
        /// Only another ElementAndDocInstance can match; ordinal string.Equals treats two null ids
        /// as equal.
        /// </summary>
        public bool Equals(IBimElement other)
        {
            // Two objects are equal when their element and instance ids match.
            return other is ElementAndDocInstance o
                && string.Equals(E?.UniqueId, o.E?.UniqueId, StringComparison.Ordinal)
                && string.Equals(DocInst?.UniqueId, o.DocInst?.UniqueId, StringComparison.Ordinal);
        }

        /// <summary>
        /// Hashes the same two ids that Equals compares, so equal pairs hash alike; the element id
        /// comes first here, so this string differs from UGUID.
        /// </summary>
        public override int GetHashCode()
        {
            return (E?.UniqueId + "-" + DocInst?.UniqueId).GetHashCode();
        }
    }
}
