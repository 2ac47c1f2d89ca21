/*
 * Describes one Revit parameter, including where it comes from, its built-in id, its type ids and
 * its GUID. It routes value access for an element through a pluggable provider, with optional
 * converters between API values and converted values. Identity rests on Guid alone, so descriptors
 * sharing a Guid act as the same key in sets and dictionaries. Display text comes from NameSource.
 * Group and shared state are read from the wrapped Parameter and fall back to defaults when it is
 * absent or throws.
 */
using Autodesk.Revit.DB;
using BelveTra.BimCore.Enums;
using BelveTra.BimCore.Enumerations;
using System;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Common.ValueConverter.Implementations;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers;

using BelveTra.Revit.UnitUtilities;

using Element = Autodesk.Revit.DB.Element;
using BelveTra.Common.ValueConverter.Interfaces;
using BelveTra.Common.ValueChecking.Implementations;
using BelveTra.BimCore.Comparers;
using BelveTra.Common.ValueChecking.Interfaces;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Implementations;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using Parameter = Autodesk.Revit.DB.Parameter;

namespace BelveTra.BimCore.Models.Parameters
{
    public class ParamInfo : IEquatable<ParamInfo>
    {
        public Parameter P { get; set; }
        public StorageType ParamStorageType { get; set; } = StorageType.String;
        public ParameterSource Source { get; set; } = ParameterSource.NotDefined;

        /// <summary>Parameter's name.</summary>
        public string Name { get; set; }
        /// <summary>
        /// Examples: NotDefined with Name "Length" gives "Length" (a null Name gives ""),
        /// Calculated gives "Length*", and Type gives "Length : Type".
        /// </summary>
        public string NameSource
        {
            get
            {
                if (Source == ParameterSource.NotDefined)
                    return Name ?? "";
                else if (Source == ParameterSource.Calculated)
                    return Name + "*";
                else return Name + " : " + SourceName;
            }
        }
        public string SourceName
        {
            get
            {
                // Any source not listed, NotDefined included, yields "Unknown"; NameSource never
                // reaches that case for NotDefined because it returns earlier.
                switch (Source)
                {
                    case ParameterSource.Instance: return "Instance";
                    case ParameterSource.InstanceShared: return "Instance Shared";
                    case ParameterSource.Type: return "Type";
                    case ParameterSource.TypeShared: return "Type Shared";
                    case ParameterSource.Family: return "Family";
                    case ParameterSource.FamilyShared: return "Family Shared";
                    case ParameterSource.HostInstance: return "Host Instance";
                    case ParameterSource.HostInstanceShared: return "Host Instance Shared";
                    case ParameterSource.HostType: return "Host Type";
                    case ParameterSource.HostTypeShared: return "Host Type Shared";
                    case ParameterSource.HostFamily: return "Host Family";
                    case ParameterSource.HostFamilyShared: return "Host Family Shared";
                    case ParameterSource.Calculated: return "Calculated";
                    default: return "Unknown";
                }
            }
        }
        public BuiltInParameter BiP { get; set; } = BuiltInParameter.INVALID;

        public ForgeTypeId Type { get; set; } = new ForgeTypeId();
        public ForgeTypeId UT { get; set; } = new ForgeTypeId();
        public ForgeTypeId DUT { get; set; } = new ForgeTypeId();

        /// <summary>Parameter's GUID.</summary>
        public string Guid { get; set; }

        /// <summary>Provides parameter's value.</summary>
        public IValueGeterAndSetter<Element, Parameter, object> ParameterProvider { get; set; }

        /// <summary>Set and get parameters' values</summary>
        /// <param name="e">Element.</param>
        /// <returns>Parameter's value as used in the API, or converted when apiValue is false.</returns>
        public object this[Element e, bool apiValue = true, bool appendUnitSymbol = true]
        {
            get
            {
                // With no provider, r is null, and that null is still passed to the converter when
                // conversion is requested.
                var r = ParameterProvider?.Provide(e);
                // Conversion happens only when the caller asks for a non-API value and a converter
                // is set; appendUnitSymbol is passed through to it.
                if (!apiValue && ValueConverterFromApi != null)
                    return ValueConverterFromApi.Convert(r, appendUnitSymbol);
                else return r;
            }
            set
            {
                // The ToApi converter is always called with true as its second argument. With no
                // provider, the write is dropped without error.
                if (!apiValue && ValueConverterToApi != null)
                    ParameterProvider?.SetValue(e, ValueConverterToApi.Convert(value, true));
                else ParameterProvider?.SetValue(e, value);
            }
        }

        /// <summary>
        /// Both converters start non-null, so the conversion branches in the indexer run unless a
        /// caller sets them to null.
        /// </summary>
        public IValueConverter<object, object> ValueConverterToApi { get; set; } = new EmptyValueConverter();
        public IValueConverter<object, object> ValueConverterFromApi { get; set; } = new EmptyValueConverter();

        public DisplayGroupType DisplayGroup { get; set; } = DisplayGroupType.Column;

        public IValueCheckForObject ValueChecker { get; set; } = new EmptyValueChecker();

        /// <summary>Parameter's group name as string.</summary>
        public string Group
        {
            get
            {
                // Turns the definition's group id into a display label; a null P or any exception
                // on the way gives "Other".
                try
                {
                    if (P != null)
                        return LabelUtils.GetLabelForGroup(ParameterUtilsAc.GetParameterGroupForgeId(P.Definition));
                }
                catch
                {
                    // ignored
                }

                return "Other";
            }
        }

        public ICriteriaComparer<Element, Parameter, object> CriteriaComparer { get; set; } = new EmptyCriteriaComparer<Element, Parameter>();
        public bool IsShared
        {
            get
            {
                // Returns false when P is null or reading IsShared throws.
                try
                {
                    if (P != null)
                        return P.IsShared;
                }
                catch { }
                return false;
            }
        }
        public bool IsReadOnly { get; set; }
        public override string ToString()
        {
            return NameSource;
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as ParamInfo);
        }

        public bool Equals(ParamInfo other)
        {
            // Only Guid is compared, so descriptors with different names or sources but the same
            // Guid, including two null Guids, count as equal.
            return Guid == other?.Guid;
        }

        public override int GetHashCode()
        {
            // A null Guid hashes to 0, which stays consistent with Equals because all null-Guid
            // descriptors are equal.
            return Guid?.GetHashCode() ?? 0;
        }
    }
}
