/*
 * Wraps a persisted filter rule with the live parts needed to test Revit elements: a value
 * provider, a criteria comparer and two criteria converters, which the caller sets after
 * construction. AllowElement passes the element, the provider and the stored criterion to the
 * comparer.
 */
namespace BelveTra.CommonControls.Filtering.Implementations.Persistance
{
    using BelveTra.Common.Filtering.Interfaces;
    using BelveTra.Common.Filtering.Model;
    using BelveTra.Common.ValueConverter.Interfaces;
    using BelveTra.Common.ValueProviders.Interfaces;
    using BelveTra.ElementUtils.ReflectionUtils;
    using Autodesk.Revit.DB;
    using System;

    public class FilterInstance : PersistedFilterWithBooleanOperation
    {
        /// <summary>
        /// Provider parameter default
        /// </summary>
        public IValueGeterAndSetter<Element, Parameter, object> ValueProvider { get; set; }
        /// <summary>
        /// Checker - check meets criteria of filter
        /// </summary>
        public ICriteriaComparer<Element, Parameter, object> CriteriaComparer { get; set; }

        #region Convert objects of data from user interface to API native
        /// <summary>
        /// Convert criteria to native type Revit API
        /// </summary>
        public IValueConverter<object, object> CriteriaValueConverterToApi { get; set; }
        /// <summary>
        /// Convert criteria from native type Revit API
        /// </summary>
        public IValueConverter<object, object> CriteriaValueConverterFromApi { get; set; }
        #endregion

        /// <summary>
        /// Fills this instance from filter through ReflectionUtils, first typed as PersistedFilter
        /// and then as PersistedFilterWithBooleanOperation. The four properties declared above are
        /// not set here.
        /// </summary>
        public FilterInstance(PersistedFilterWithBooleanOperation filter)
        {
            ReflectionUtils.CopyBaseClassValuesToDerivedClass<PersistedFilter, FilterInstance>(filter, this);
            ReflectionUtils.CopyBaseClassValuesToDerivedClass<PersistedFilterWithBooleanOperation, FilterInstance>(filter, this);
        }

        /// <summary>
        /// Check meets criteria
        /// </summary>
        public bool AllowElement(Element element)
        {
            // A non-null CriteriaApi goes to the comparer unchanged; otherwise Criteria is first
            // run through CriteriaValueConverterToApi. With no comparer the element is allowed,
            // and because ?. skips the arguments, the converter is not called in that case.
            if(CriteriaApi != null)
            {
                return CriteriaComparer?.MeetsCriteria(element, ValueProvider, CriteriaApi) ?? true;
            }
            else
            {
                return CriteriaComparer?.MeetsCriteria(element, ValueProvider, CriteriaValueConverterToApi.Convert(Criteria, true)) ?? true;
            }
        }
    }
}
