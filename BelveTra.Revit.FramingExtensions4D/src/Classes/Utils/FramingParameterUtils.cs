/*
 * Reads and writes Revit element parameters through a swappable cache provider, so repeated reads
 * skip the element and writes that would not change a value are skipped. Each setter first asks
 * IsParameterValueNew, which fills the cache from the element on a miss and compares with numeric
 * tolerance. Only a changed value is written, first to the cache and then to Revit. Getters pass a
 * factory that reads the element; on a miss its result is stored and converted to the requested
 * type. Other helpers list Construction-group parameters, memoised in a global cache, and read
 * flange sizes with a fallback.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    using BelveTra.ElementUtils;
    using BelveTra.Utilities;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class FramingParameterUtils
    {
        /// <summary>
        /// Backing store for the provider. It is null until first read, or after being set to null,
        /// in which case the getter creates the default provider again.
        /// </summary>
        private static IElementCachedParameters _elementParametersCacheImpl;
        
        /// <summary>
        /// Every cached read and write in this class goes through this property, so replacing the
        /// provider changes caching for all callers at once.
        /// </summary>
        public static IElementCachedParameters ElementParametersCacheImpl
        {
            get
            {
                if (_elementParametersCacheImpl == null)
                {
                    _elementParametersCacheImpl = new FramingParameterUtilsParameterCacheProvider();
                }
                return _elementParametersCacheImpl;
            }
            set
            {
                _elementParametersCacheImpl = value;
            }
        }

        /// <summary>
        /// Same as assigning ElementParametersCacheImpl, so passing null restores the default
        /// provider on next access.
        /// </summary>
        public static void SetCachedParametersProvider(IElementCachedParameters provider)
        {
            ElementParametersCacheImpl = provider;
        }

        /// <summary>
        /// Returns true when the value was written and false when the parameter is missing or the
        /// write failed. When the value equals the cached one, the write is skipped and the result
        /// is whether the parameter exists. Overload resolution picks the string, double or int
        /// overloads for those static types, so this one handles boxed values, Elements, ElementIds
        /// and bools.
        /// </summary>
        public static bool SetParameterValue(Element element,string parameterName,object value)
        {
            bool parameterExists = true;
            //if the new value differs from the one saved in cache update it and set the value of the parameter
            if (IsParameterValueNew(element, parameterName, value, out parameterExists))
            {
                // The cache is updated before the Revit write, so it holds the requested value
                // even if the Set call below returns false.
                SetCachedParameterValue(element, parameterName, value, parameterExists);
                Parameter p = ParameterUtilsAc.GetParameter(element, parameterName);
                if (p != null)
                {
                    return SetParameterValue(p, value);
                }
                else
                {
                    return false;
                }
            }
            //else return the value existance of the parameter on element
            return parameterExists;

        }
        /// <summary>
        /// Same flow, but keyed by the enum member's name; passing the enum lets a cache miss read
        /// the value through the built-in parameter rather than by name.
        /// </summary>
        public static bool SetParameterValue(Element element, BuiltInParameter builtInParameter, object value)
        {
            bool parameterExists = true;
            //if the new value differs from the one saved in cache update it and set the value of the parameter
            if (IsParameterValueNew(element, builtInParameter.ToString(), value,out parameterExists, builtInParameter))
            {
                SetCachedParameterValue(element, builtInParameter.ToString(), value, parameterExists);
                Parameter p = element.get_Parameter(builtInParameter);
                if (p != null)
                {
                    return SetParameterValue(p, value);
                }
                else
                {
                    return false;
                }
            }
            //else return the value existance of the parameter on element
            return parameterExists;
        }

        /// <summary>
        /// The typed overloads share the skip-if-unchanged check but hand the actual write to
        /// ParameterUtilsAc and return its result.
        /// </summary>
        public static bool SetParameterValue(Element element, string parameterName, string value)
        {
            bool parameterExists = true;

            if (IsParameterValueNew(element, parameterName, value, out parameterExists))
            {
                SetCachedParameterValue(element, parameterName, value, parameterExists);
                return ParameterUtilsAc.SetParameterValue(element, parameterName, value);
            }
            return parameterExists;
        }

        public static bool SetParameterValue(Element element, string parameterName, double value)
        {
            bool parameterExists = true;

            if (IsParameterValueNew(element, parameterName, value, out parameterExists))
            {
                SetCachedParameterValue(element, parameterName, value, parameterExists);
                return ParameterUtilsAc.SetParameterValue(element,parameterName, value);
            }else
            {
                return parameterExists;
            }
        }

        public static bool SetParameterValue(Element element, string parameterName, int value)
        {
            bool parameterExists = true;

            if (IsParameterValueNew(element, parameterName, value, out parameterExists))
            {
                SetCachedParameterValue(element, parameterName, value, parameterExists);
                return ParameterUtilsAc.SetParameterValue(element,parameterName, value);
            }
            return parameterExists;
        }

        /// <summary>
        /// Dispatches on the runtime type of value: string, double, decimal (converted to double),
        /// Element (its Id), ElementId, int, and bool written as 1 or 0. Any other non-null type,
        /// or a non-null value for a read-only parameter, falls through and returns false.
        /// </summary>
        private static bool SetParameterValue(Parameter p,object value)
        {
            try
            {
                if (value != null && !(value is System.DBNull) && !p.IsReadOnly)
                {
                    if (value is string)
                    {
                        string stringValue = value.ToString();
                        return
                            p.Set(stringValue);
                    }
                    else if (value is double)
                    {
                        var doubleValue = (double)value;
                        return
                            p.Set(doubleValue);
                    }
                    else if (value is decimal)
                    {
                        var doubleValue = Convert.ToDouble(value);
                        return
                            p.Set(doubleValue);
                    }
                    else if (value is Element)
                    {
                        var elementId = (value as Element).Id;
                        return p.Set(elementId);
                    }
                    else if (value is ElementId)
                    {
                        var elementId = (value as ElementId);
                        return p.Set(elementId);
                    }
                    else if (value is int)
                    {
                        int intValue = (int) value;
                        return
                            p.Set(intValue);
                    }
                    else if (value is bool)
                    {
                        bool boolValue = (bool)value;
                        int intValue = 0;
                        if (boolValue)
                        {
                            intValue = 1;
                        }
                        return
                            p.Set(intValue);
                    }
                }
                // Null or DBNull resets the parameter to its storage type's empty value: 0.0,
                // InvalidElementId, an empty string or 0. Any other storage type returns false.
                if(value is System.DBNull || value == null)
                {
                    switch(p.StorageType)
                    {
                        case StorageType.Double:
                            return p.Set(0.0);

                        case StorageType.ElementId:
                            return p.Set(ElementId.InvalidElementId);

                        case StorageType.String:
                            return p.Set(string.Empty);

                        case StorageType.Integer:
                            return p.Set(0);

                        default:
                            return false;
                    }
                }
            }
            catch
            {
            }
            // Reached for unhandled types and when Set throws, since the exception is swallowed
            // above.
            return false;
        }

        /// <summary>
        /// These getters read through GetCachedParameterValue&lt;T&gt;. The lambda runs only on a
        /// cache miss, and its result is stored under the element and parameter name.
        /// </summary>
        public static bool GetParameterValueAsBooleanNotNullable(Element element,string parameterName)
        {
            return FramingParameterUtils.GetCachedParameterValue<bool>(element, parameterName, () => ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(element,parameterName));
        }

        internal static bool GetParameterValueInstaceOrTypeBooleanNotNulable(Element element, string parameterName)
        {
            return FramingParameterUtils.GetCachedParameterValue<bool>(element, parameterName, () => ParameterUtilsAc.GetParameterValueInstaceOrTypeBooleanNotNulable(element, parameterName));
        }

        public static double GetParameterValueAsDoubleNotNullable(Element element, string parameterName)
        {
            return FramingParameterUtils.GetCachedParameterValue<double>(element, parameterName, () => ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(element, parameterName));
        }

        internal static string GetParameterValueAsString(Element element, string parameterName)
        {
            return FramingParameterUtils.GetCachedParameterValue<string>(element, parameterName, () => ParameterUtilsAc.GetParameterValueString(element, parameterName));
        }

        /// <summary>
        /// Keyed by the enum member's name, the same key the BuiltInParameter setter writes, so a
        /// value set through that overload is read back here from the cache.
        /// </summary>
        internal static string GetParameterValueAsString(this Element element, BuiltInParameter bic)
        {
            return FramingParameterUtils.GetCachedParameterValue<string>(element, bic.ToString(), () => ParameterUtilsAc.GetParameterValueString(element, bic));
        }

        /// <summary>
        /// Caches under the parameter name alone, so this read and
        /// GetParameterValueAsDoubleNotNullable for the same name share one cache entry.
        /// </summary>
        internal static double GetParameterValueInstaceOrTypeDoubleNotNulable(Element element, string parameterName)
        {
            return FramingParameterUtils.GetCachedParameterValue<double>(element, parameterName, () => ParameterUtilsAc.GetParameterValueInstaceOrTypeDoubleNotNulable(element, parameterName));
        }

        internal static int GetParameterValueInstaceOrTypeIntNotNulable(Element element, string parameterName)
        {
            return FramingParameterUtils.GetCachedParameterValue<int>(element, parameterName, ()=> ParameterUtilsAc.GetParameterValueInstaceOrTypeIntegerNotNulable(element, parameterName));
        }

        /// <summary>
        /// Uses BOTTOM_FLANGE unless it is zero within DoubleUtilities tolerance, then falls back
        /// to START_FLANGE; for example, BOTTOM_FLANGE 0 with START_FLANGE 0.125 returns 0.125.
        /// </summary>
        public static double GetStartFlange(Element element)
        {
            double retVal = GetParameterValueInstaceOrTypeDoubleNotNulable(element, GLOBAL_PARAMETERS.BOTTOM_FLANGE);
            if(DoubleUtilities.IsDoublesEqual(retVal,0.0))
            {
                retVal = GetParameterValueInstaceOrTypeDoubleNotNulable(element, GLOBAL_PARAMETERS.START_FLANGE);
            }
            return retVal;
        }

        /// <summary>
        /// Mirror of GetStartFlange, using TOP_FLANGE with END_FLANGE as the fallback.
        /// </summary>
        public static double GetEndFlange(Element element)
        {
            double retVal = GetParameterValueInstaceOrTypeDoubleNotNulable(element, GLOBAL_PARAMETERS.TOP_FLANGE);
            if (DoubleUtilities.IsDoublesEqual(retVal, 0.0))
            {
                retVal = GetParameterValueInstaceOrTypeDoubleNotNulable(element, GLOBAL_PARAMETERS.END_FLANGE);
            }
            return retVal;
        }

        /// <summary>
        /// Convenience form that discards the existence flag.
        /// </summary>
        private static bool IsParameterValueNew(Element element, string parameterName, object value,BuiltInParameter bic = BuiltInParameter.INVALID)
        {
            bool parameterExists = true;
            return IsParameterValueNew(element, parameterName, value, out parameterExists, bic);
        }

        /// <summary>
        /// Returns true when value differs from the cached value, filling the cache from the
        /// element on a miss. parameterExists reports what the cache holds for the element
        /// afterwards.
        /// </summary>
        private static bool IsParameterValueNew(Element element, string parameterName, object value,out bool parameterExists, BuiltInParameter bic = BuiltInParameter.INVALID)
        {
            //cached parameter value
            var parameterCachedValue = GetCachedParameterValue(element, parameterName, null, out parameterExists);

            //if the value has not been cached cache the actual value 
            if (parameterCachedValue == null)
            {
                // A null cached value means either no entry or a cached null. Both trigger a fresh
                // read from the element, by enum when bic is given and by name otherwise.
                object paramerValue = null;
                if (bic == BuiltInParameter.INVALID)
                {
                    paramerValue = ParameterUtilsAc.GetParameterValue(element, parameterName, out parameterExists);
                }
                else
                {
                    paramerValue = ParameterUtilsAc.GetParameterValue(element, bic, out parameterExists);

                }
                // When the parameter is missing, the requested value is cached instead. The
                // comparison below then finds them equal, so the caller skips the write and
                // returns the stored existence flag.
                if (!parameterExists)
                {
                    FramingParameterUtils.SetCachedParameterValue(element, parameterName, value, parameterExists);
                }
                else
                {
                    FramingParameterUtils.SetCachedParameterValue(element, parameterName, paramerValue, parameterExists);
                }

                //get the cached value
                parameterCachedValue = GetCachedParameterValue(element, parameterName, null, out parameterExists);
            }
            //compare with the value we are trying to set - if are the same
            var equals = IsEqual(value, parameterCachedValue);
            // Example: a cached 3.0 and an int value 3 compare equal through IsEqual, so this
            // returns false and no write happens.
            return !equals;
        }

        /// <summary>
        /// Two nulls are equal and a single null is not. Otherwise Equals is tried first, then int
        /// and double are compared across types with DoubleUtilities tolerance, since boxed 3 and
        /// boxed 3.0 are not Equal. Other type pairs rely on Equals alone, so a string never
        /// matches a double.
        /// </summary>
        private static bool IsEqual(object value, object cachedValue)
        {
            if(cachedValue == null && value == null)
            {
                return true;
            }
            else
            {
                if (cachedValue != null && value != null)
                {
                    bool equals = cachedValue.Equals(value);
                    if (!equals)
                    {
                        if (value is double)
                        {
                            if (cachedValue is double)
                            {
                                return DoubleUtilities.IsDoublesEqual((double)value, (double)cachedValue);
                            }
                            else if (cachedValue is int)
                            {
                                return DoubleUtilities.IsDoublesEqual((double)value, (int)cachedValue);
                            }
                        }
                        else if (value is int)
                        {
                            if (cachedValue is double)
                            {
                                return DoubleUtilities.IsDoublesEqual((int)value, (double)cachedValue);
                            }
                            else if (cachedValue is int)
                            {
                                return DoubleUtilities.IsDoublesEqual((int)value, (int)cachedValue);
                            }
                        }
                    }

                    return equals;
                }else
                {
                    return false;
                }
                                 
            }
        }

        /// <summary>
        /// Discards the existence flag; see the overload below.
        /// </summary>
        public static T GetCachedParameterValue<T>(Element element, string parameterName, Func<object> factory)
        {
            bool parameterExists = true;
            return GetCachedParameterValue<T>(element, parameterName, factory, out parameterExists);
        }

        /// <summary>
        /// Passes factory to the provider and, if that still yields null, calls it here, caches the
        /// result and then converts it to T.
        /// </summary>
        public static T GetCachedParameterValue<T>(Element element, string parameterName, Func<object> factory, out bool parameterExists)
        {
            //cached value - parameter value
            var value = GetCachedParameterValue(element, parameterName, factory, out parameterExists);

            //if not initialized
            //create the value and save it in cache
            if (value == null)
            {
                value = factory();
                // A value produced by the factory is recorded as existing whether or not the
                // element has the parameter.
                parameterExists = true;
                FramingParameterUtils.SetCachedParameterValue(element, parameterName, value, parameterExists);
            }
            T retVal = default(T);
            //modify the type to T (int --> double)
            try
            {
                retVal = (T)value;
            }
            catch
            {
                try
                {
                    if (typeof(T) == typeof(double))
                    {
                        int val;
                        if (Int32.TryParse(value.ToString(), out val))
                        {
                            value = Convert.ToDouble(val);
                            retVal = (T)(value);
                        }
                    }
                }
                catch
                {
                }
            }
            return retVal;
        }
        
        /// <summary>
        /// Name and raw value pair returned by GetParameterNamesAndValuesInGroup.
        /// </summary>
        public class ParameterNameAndvalue
        {
            public string Name { get; set; }
            public object Value { get; set; }
        }

        /// <summary>
        /// Returns an empty list for null. Otherwise the result is stored in the global cache under
        /// the element's UniqueId plus a fixed suffix, with the uncached scan as the factory.
        /// </summary>
        public static List<Tuple<string,string>> GetParametersToCopy(Element beam)
        {
            List<Tuple<string, string>> retVal = new List<Tuple<string, string>>();
            if (beam != null)
            {
                retVal = Cache.GlobalCache.CacheManager.Get(beam.UniqueId + "ParametersToCopy_PG_CONSTRUCTION_#", () => GetParametersToCopyUncached(beam));
            }
            return retVal;
        }

        private static List<Tuple<string, string>> GetParametersToCopyUncached(Element beam)
        {
            List<Tuple<string, string>> parametersToCopyFromTrimmerOrKingType = new List<Tuple<string, string>>();

            try
            {
                // Only Construction-group parameters whose names start with "##" are kept. Each
                // maps its full name to the name with every '#' removed, so "##Plate" pairs with
                // "Plate" and "##No #2" with "No 2".
                var parameterNames = GetParameterNamesInGroup(beam, GroupTypeId.Construction).FindAll(x => x.StartsWith("##"));
                if (parameterNames.Count > 0)
                {
                    parametersToCopyFromTrimmerOrKingType = new List<Tuple<string, string>>();
                    parameterNames.ForEach(x => parametersToCopyFromTrimmerOrKingType.Add(new Tuple<string, string>(x, x.Replace("#", ""))));
                }

            }
            catch
            {
            }

            return parametersToCopyFromTrimmerOrKingType;
        }

        /// <summary>
        /// Compares each parameter definition's group ForgeTypeId and adds one name per matching
        /// parameter, so duplicate names are kept. A null element gives an empty list, and an
        /// exception returns the names collected before it.
        /// </summary>
        public static List<string> GetParameterNamesInGroup(Element element, ForgeTypeId parameterGroup)
        {
            List<string> retVal = new List<string>();
            try
            {

                if (element != null)
                {
                    var parameters = element.Parameters;
                    foreach (Parameter param in parameters)
                    {
                        if (ParameterUtilsAc.GetParameterGroupForgeId(param.Definition) == parameterGroup)
                        {
                            retVal.Add(param.Definition.Name);
                        }
                    }
                    
                }
            }
            catch
            {
            }
            return retVal;
        }

        /// <summary>
        /// Memoised per element and group. element must not be null, since its UniqueId is read to
        /// build the key before the inner null check runs.
        /// </summary>
        public static List<ParameterNameAndvalue> GetParameterNamesAndValuesInGroup(Element element, ForgeTypeId parameterGroup)
        {
            return Cache.GlobalCache.CacheManager.Get(element.UniqueId + parameterGroup.TypeId + "ParametersGroup", () => GetParameterNamesAndValuesInGroupInner(element, parameterGroup));
        }

        /// <summary>
        /// Values are read once per cache entry, so the list reflects the element as it was when
        /// that entry was built.
        /// </summary>
        private static List<ParameterNameAndvalue> GetParameterNamesAndValuesInGroupInner(Element element, ForgeTypeId parameterGroup)
        {
            
            List<ParameterNameAndvalue> retVal = new List<ParameterNameAndvalue>();
            try
            {

                if (element != null)
                {
                    var parameters = element.Parameters;
                    foreach (Parameter param in parameters)
                    {
                        if (ParameterUtilsAc.GetParameterGroupForgeId(param.Definition) == parameterGroup)
                        {
                            retVal.Add(new ParameterNameAndvalue
                            {
                                Name = param.Definition.Name,
                                Value = ParameterUtilsAc.GetParameterValue(param)
                            }) ;
                        }
                    }

                }
            }
            catch
            {
            }
            return retVal;
        }

        /// <summary>
        /// Writes straight to the provider without touching the element. An entry written here is
        /// what later setters compare against and what getters return.
        /// </summary>
        public static void SetCachedParameterValue(Element element, string parameterName, object value, bool parameterExistsOnElement)
        {
            ElementParametersCacheImpl?.SetCachedParameterValue(element, parameterName, value, parameterExistsOnElement);
        }

        /// <summary>
        /// The setters call this with a null factory and treat a null result as a miss.
        /// </summary>
        private static object GetCachedParameterValue(Element element, string parameterName, Func<object> factory, out bool parameterExists)
        {
            return ElementParametersCacheImpl.GetCachedParameterValue(element, parameterName, factory, out parameterExists);
        }
    }
}
