/*
 * Builds ElementFilterBy descriptors for Revit parameters, either from a live Parameter or from a
 * BuiltInParameter with a given StorageType and spec. Each descriptor bundles a criteria comparer
 * list, a value provider that reads the parameter from an element, a value checker and two value
 * converters. All of these are chosen from the storage type and, in some cases, the parameter's
 * data type. Each value provider wraps a parameter provider that finds the parameter by
 * BuiltInParameter or by definition name, at element or type level. The helpers share no state, so
 * they can be called alone and in any order.
 */
namespace BelveTra.CommonControls.Filtering.Implementations.FiltersBy
{
    #region ICriteriaComparer
        using Common.Filtering.Implementations.CriteriaComparers;
        using Common.Filtering.Interfaces;
    #endregion
    using System;
    using System.Collections.Generic;

    #region Revit
        using Autodesk.Revit.DB;
    #endregion
    using Common.Filtering.Implementations.FiltersBy;
    using Common.ValueProviders.Interfaces;
    using Common.ValueChecking.Interfaces;
    using Common.ValueConverter.Interfaces;
    using BelveTra.Revit.UnitUtilities;

    public static class ElementFilterByFactory
    {
        #region GetElementFilterBy

        /// <summary>
        /// isTypeParameter only chooses between the ...ByType... and plain parameter providers
        /// built in GetParameterProvider.
        /// </summary>
        public static ElementFilterBy<Element, Parameter> GetParameterFilter(Parameter parameter, Document doc, bool isTypeParameter = false)
        {
            return GetElementFilterByParameter(doc, parameter, isTypeParameter);
        }

        /// <summary>
        /// pt is used only to pick criteria, and it matters only for Integer storage, where
        /// SpecTypeId.Boolean.YesNo selects yes/no comparers instead of numeric ones.
        /// </summary>
        public static ElementFilterBy<Element, Parameter> GetBuiltinParameterFilter(BuiltInParameter bip, Document doc, StorageType storageType, ForgeTypeId pt = null, bool isTypeParameter = false)
        {
            // A null pt is replaced with a default ForgeTypeId, so GetCriterias always receives an
            // instance.
            if (pt == null)
            {
                pt = new ForgeTypeId();
            }
            return GetElementFilterByBuiltinParameter(doc, bip, storageType, pt, isTypeParameter);
        }

        #region
        private static ElementFilterBy<Element, Parameter> GetElementFilterByParameter(Document doc, Parameter par, bool isTypeParameter = false)
        {
            // Name and Guid are both the definition name, so two parameters that share a name give
            // filters with the same Guid. The criteria, checker and converters also read the
            // definition's data type, which gives unit-bearing doubles their own checker and
            // converters.
            return new ElementFilterBy<Element, Parameter>()
            {
                Name = par.Definition.Name,
                Guid = par.Definition.Name,
                Criterias = GetCriterias(par.StorageType, par.Definition.GetDataType()),
                ValueProvider = GetValueProvider(par, isTypeParameter),
                CriteriaValueChecker = GetValueChecker(doc, par),
                CriteriaValueConverterToApi = GetValueConverterToApi(doc, par),
                CriteriaValueConverterFromApi = GetValueConverterFromApi(doc, par),
            };

        }

        private static ElementFilterBy<Element, Parameter> GetElementFilterByBuiltinParameter(Document doc, BuiltInParameter bip, StorageType storageType, ForgeTypeId pt, bool isTypeParameter = false)
        {
            // Guid is the enum's integer value as text, so a member whose value is -5 gives "-5".
            // Name is the label Revit reports for the member. Unlike the Parameter overload, there
            // is no unit handling here, and both converters are always empty ones.
            return new ElementFilterBy<Element, Parameter>()
            {
                Name = LabelUtils.GetLabelFor(bip),
                Guid = ((int)bip).ToString(),
                Criterias = GetCriterias(storageType, pt),
                ValueProvider = GetValueProvider(bip, storageType, isTypeParameter),
                CriteriaValueChecker = GetValueChecker(doc, bip, storageType),
                CriteriaValueConverterToApi = GetValueConverterToApi(doc, bip, storageType),
                CriteriaValueConverterFromApi = GetValueConverterFromApi(doc, bip, storageType),
            };
        }

        #endregion

        #region Criterias


        /// <summary>
        /// Picks the comparer list by storage type. Double uses the double comparers, and Integer
        /// uses the yes/no comparers when pt is the yes/no spec and the double comparers otherwise.
        /// ElementId and String use the string comparers. None and any other value return a list
        /// holding only the empty comparer.
        /// </summary>
        public static List<ICriteriaComparer<Element, Parameter, object>> GetCriterias(StorageType storageType, ForgeTypeId pt)
        {
            // This list is returned only for StorageType.None and unknown storage types.
            List<ICriteriaComparer<Element, Parameter, object>> criterias = new List<ICriteriaComparer<Element, Parameter, object>>()
                { new EmptyCriteriaComparer<Element, Parameter>() };



            var sCriterias = CriteriaProvider<Element, Parameter>.GetAllStringCriteriaComparers();
            var dCriterias = CriteriaProvider<Element, Parameter>.GetAllDoubleCriteriaComparers();
            var binaryCriterias = CriteriaProvider<Element, Parameter>.GetAllYesNoCriterias();

            switch (storageType)
            {
                case StorageType.Double:
                    return dCriterias;
                case StorageType.Integer:
                    if (pt == SpecTypeId.Boolean.YesNo)
                    {
                        return binaryCriterias; 
                    }
                    return dCriterias;
                case StorageType.ElementId:
                    return sCriterias;
                case StorageType.String:
                    return sCriterias;
                case StorageType.None:
                default:
                    return criterias;
            }
        }

        #endregion
        #region ValueProvider
        #region Parameter
        /// <summary>
        /// Maps storage to a provider: Double, Integer and String each get their typed provider,
        /// and every other storage type, ElementId included, gets an empty provider. The wrapped
        /// parameter provider uses the BuiltInParameter when one was found and the definition name
        /// otherwise.
        /// </summary>
        public static IValueGeterAndSetter<Element, Parameter, object> GetValueProvider(Parameter par, bool isTypeParameter = false)
        {
            BuiltInParameter bip = BuiltInParameter.INVALID;
            // bip is set only when the id's ToString text exactly matches a defined
            // BuiltInParameter member name, since IsDefined is case-sensitive even though Parse
            // ignores case. Otherwise bip stays INVALID and lookup falls back to the name.
            if (Enum.IsDefined(typeof(BuiltInParameter), par.Id.ToString()))
            {
                bip = (BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), par.Id.ToString(), true);
            }



            if (par.StorageType == StorageType.Double)
                return new BelveTra.Common.ValueProviders.Implementations.ParameterValues.Double.DoubleByParamValueProvider(GetParameterProvider(par.Definition.Name, bip, isTypeParameter));
            else if (par.StorageType == StorageType.Integer)
                return new BelveTra.Common.ValueProviders.Implementations.ParameterValues.Integer.IntegerByParamValueProvider(GetParameterProvider(par.Definition.Name, bip, isTypeParameter));
            else if (par.StorageType == StorageType.String)
                return new BelveTra.Common.ValueProviders.Implementations.ParameterValues.String.StringByParamValueProvider(GetParameterProvider(par.Definition.Name, bip, isTypeParameter));
            else
                return new BelveTra.Common.ValueProviders.Implementations.ParameterValues.EmptyValueProvider<Element, Parameter, object>();

        }
        #endregion
        #region Builtin Parameter

        /// <summary>
        /// Double, Integer and String are mapped as in the Parameter overload, but ElementId
        /// storage also gets a provider. The category parameter gets a category-id provider, the id
        /// parameter gets an element-id provider, and any other built-in parameter gets
        /// ElementIdAsElementByParamValueProvider. Other storage types get an empty provider.
        /// </summary>
        public static IValueGeterAndSetter<Element, Parameter, object> GetValueProvider(BuiltInParameter bip, StorageType storageType, bool isTypeParameter = false)
        {
            

            if (storageType == StorageType.Double)
                return new BelveTra.Common.ValueProviders.Implementations.ParameterValues.Double.DoubleByParamValueProvider(GetParameterProvider(bip, isTypeParameter));
            else if (storageType == StorageType.Integer)
                return new BelveTra.Common.ValueProviders.Implementations.ParameterValues.Integer.IntegerByParamValueProvider(GetParameterProvider(bip, isTypeParameter));
            else if (storageType == StorageType.String)
                return new BelveTra.Common.ValueProviders.Implementations.ParameterValues.String.StringByParamValueProvider(GetParameterProvider(bip, isTypeParameter));
            else if (storageType == StorageType.ElementId)
            {
                if (bip == BuiltInParameter.ELEM_CATEGORY_PARAM)
                {
                    return new BelveTra.Common.ValueProviders.Implementations.ParameterValues.Integer.CategoryIdByParamValueProvider(GetParameterProvider(bip, isTypeParameter));
                }
                else if (bip == BuiltInParameter.ID_PARAM)
                {
                    return new BelveTra.Common.ValueProviders.Implementations.ParameterValues.Integer.ElementIdByParamValueProvider(GetParameterProvider(bip, isTypeParameter));
                }

                return new BelveTra.Common.ValueProviders.Implementations.ParameterValues.Integer.ElementIdAsElementByParamValueProvider(GetParameterProvider(bip, isTypeParameter));
            }
            else
                return new BelveTra.Common.ValueProviders.Implementations.ParameterValues.EmptyValueProvider<Element, Parameter, object>();

        }
        #endregion
        #endregion

        #region CriteriaChecker


        /// <summary>
        /// A double whose data type MyUnit.IsValidUnitType accepts gets an ApiValueChecker bound to
        /// the document and that type, and any other double gets DoubleValueChecker. Integers get
        /// IntegerValueChecker, while String, ElementId and None get an empty checker.
        /// </summary>
        public static IValueCheckForObject GetValueChecker(Document doc, Parameter par)
        {
            if (par.StorageType == StorageType.Double)
            {
                if(MyUnit.IsValidUnitType(par.Definition.GetDataType()))
                    return new BelveTra.Common.ValueChecking.Implementations.ApiValueChecker(doc, par.Definition.GetDataType());
                else
                    return new BelveTra.Common.ValueChecking.Implementations.DoubleValueChecker();
            }
            else if (par.StorageType == StorageType.Integer)
                return new BelveTra.Common.ValueChecking.Implementations.IntegerValueChecker();
            else
                return new BelveTra.Common.ValueChecking.Implementations.EmptyValueChecker();

        }

        /// <summary>
        /// Built-in parameters get no unit-aware checking, and only Integer storage gets a real
        /// checker.
        /// </summary>
        private static IValueCheckForObject GetValueChecker(Document doc, BuiltInParameter bip, StorageType storageType)
        {
            if (storageType == StorageType.Integer)
                return new BelveTra.Common.ValueChecking.Implementations.IntegerValueChecker();
            else
                return new BelveTra.Common.ValueChecking.Implementations.EmptyValueChecker();

        }
        #endregion

        #region ValueConverter

        /// <summary>
        /// Only a double whose data type MyUnit.IsValidUnitType accepts gets a ToApiValueConverter,
        /// built from the document and that type. Everything else gets an empty converter.
        /// </summary>
        public static IValueConverter<object, object> GetValueConverterToApi(Document doc, Parameter par)
        {
            if (par.StorageType == StorageType.Double && MyUnit.IsValidUnitType(par.Definition.GetDataType()))
                return new BelveTra.Common.ValueConverter.Implementations.ToApiValueConverter(doc, par.Definition.GetDataType());
            else
                return new BelveTra.Common.ValueConverter.Implementations.EmptyValueConverter();
        }

        /// <summary>
        /// Built-in parameter filters always get an empty converter, whatever the storage type.
        /// </summary>
        public static IValueConverter<object, object> GetValueConverterToApi(Document doc, BuiltInParameter bip, StorageType storageType)
        {
                return new BelveTra.Common.ValueConverter.Implementations.EmptyValueConverter();
       }

            /// <summary>
            /// Branch order matters here. A unit-bearing double is tested first, then ElementId
            /// storage gets ElementAsNameValueConverter, and only after that does the yes/no data
            /// type get IntAsBoolValueConverter. Any other parameter gets an empty converter.
            /// </summary>
            public static IValueConverter<object, object> GetValueConverterFromApi(Document doc, Parameter par)
        {
            if (par.StorageType == StorageType.Double && MyUnit.IsValidUnitType(par.Definition.GetDataType()))
                return new BelveTra.Common.ValueConverter.Implementations.FromApiValueConverter(doc, par.Definition.GetDataType());
            else if (par.StorageType == StorageType.ElementId)
               return new BelveTra.Common.ValueConverter.Implementations.ElementAsNameValueConverter();
            else if (par.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                return new BelveTra.Common.ValueConverter.Implementations.IntAsBoolValueConverter();
            else
                return new BelveTra.Common.ValueConverter.Implementations.EmptyValueConverter();
        }

        /// <summary>
        /// Built-in parameter filters always get an empty converter in this direction as well.
        /// </summary>
        public static IValueConverter<object, object> GetValueConverterFromApi(Document doc, BuiltInParameter bip, StorageType storageType)
        {
            return new BelveTra.Common.ValueConverter.Implementations.EmptyValueConverter();
        }
        #endregion

        #region Preparing for filter
        /// <summary>
        /// Accepts only Double, String and Integer storage and rejects ElementId and None. These
        /// are the same storage types for which GetValueProvider(Parameter) builds a non-empty
        /// provider.
        /// </summary>
        public static bool IsValidParameterForFiltering(Parameter par)
        {
            if (par.StorageType == StorageType.Double
                       || par.StorageType == StorageType.String
                       || par.StorageType == StorageType.Integer
                       )
            {
                return true;
            }
            else
                return false;
        }
        #endregion
        #endregion
        #region Parameter Provider Factory

        
        /// <summary>
        /// Lookup by BuiltInParameter wins whenever bip is not INVALID, and the name is used only
        /// otherwise. isTypeParameter then picks the type-level or element-level provider. Both
        /// branches assign, so the initial EmptyParameterProvider is never returned.
        /// </summary>
        private static IValueProvider<Element, Parameter> GetParameterProvider(string parameterName, BuiltInParameter bip, bool isTypeParameter = false)
        {
            IValueProvider<Element, Parameter> parameterProvider = new BelveTra.Common.ValueProviders.Implementations.Parameters.EmptyParameterProvider();
            if (bip != BuiltInParameter.INVALID)
            {
                if(isTypeParameter)
                {
                    parameterProvider = new BelveTra.Common.ValueProviders.Implementations.Parameters.ParameterByTypeBuiltInProvider(bip);
                }
                else
                {
                    parameterProvider = new BelveTra.Common.ValueProviders.Implementations.Parameters.ParameterByBuiltInProvider(bip);
                }
                
            }
            else
            {
                if (isTypeParameter)
                {
                    parameterProvider = new BelveTra.Common.ValueProviders.Implementations.Parameters.ParameterByTypeParameterNameProvider(parameterName);
                }
                else
                {
                    parameterProvider = new BelveTra.Common.ValueProviders.Implementations.Parameters.ParameterByParameterNameProvider(parameterName);
                }

            }

            return parameterProvider;
        }

        /// <summary>
        /// Always looks the parameter up by bip, using the type-level provider when isTypeParameter
        /// is true.
        /// </summary>
        private static IValueProvider<Element, Parameter> GetParameterProvider(BuiltInParameter bip, bool isTypeParameter = false)
        {
            if (isTypeParameter)
            {
                return new BelveTra.Common.ValueProviders.Implementations.Parameters.ParameterByTypeBuiltInProvider(bip);
            }
            else
            {
                return new BelveTra.Common.ValueProviders.Implementations.Parameters.ParameterByBuiltInProvider(bip);
            }

        }

        #endregion
    }
}
