/*
 * Parameter value providers backed by GLOBAL_STATE.PARAMETER_PERSISTOR. ElementPersistedParameters
 * copies an element's persisted instance parameters into its own SerializableDictionary.
 * FramingParameterUtilsParameterCacheProvider reads and writes the persistor directly.
 * ElementPersistedParameterPlusMemoryCacheProvider chains three sources: the persistor, then the
 * factory when the element really has the parameter, then the stud-info persisted parameters.
 * StudInfoVirtualParametersProvider serves that last source; it reads lazily and ignores writes.
 */
using BelveTra.Utilities.SerializationUtils;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.Parameters;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    /// <summary>
    /// in-memory persisted parameters for element using SerializableDictionary class
    /// </summary>
    public class ElementPersistedParameters
    {
        /// <summary>
        /// Initialized here so GetParameter works after the parameterless constructor and when Init
        /// finds no map.
        /// </summary>
        public SerializableDictionary<string, object> InstanceParameters { get; set; } = new SerializableDictionary<string, object>();

        public ElementPersistedParameters()
        {
        }

        public ElementPersistedParameters(Element element)
        {
            Init(element);
        }

        private void Init(Element element)
        {
            try
            {
                var x = GLOBAL_STATE.PARAMETER_PERSISTOR.GetParametersMap(element);
                if (x?.InstanceParameters != null)
                {
                    // A new dictionary is filled entry by entry, so later additions or removals in
                    // the persistor's map do not show up here.
                    InstanceParameters = new SerializableDictionary<string, object>();
                    foreach (KeyValuePair<string, object> kv in x.InstanceParameters)
                    {
                        InstanceParameters.Add(kv.Key, kv.Value);
                    }
                }
            }
            catch { }
        }

        public object GetParameter(string name)
        {
            if(InstanceParameters != null && InstanceParameters.ContainsKey(name))
            {
                return InstanceParameters[name];
            }
            return null;
        }
    }

    public class FramingParameterUtilsParameterCacheProvider : IElementCachedParameters
    {
        public virtual object GetCachedParameterValue(Element element, string parameterName,
            Func<object> factory, out bool parameterExists)
        {
            ElementsParametersMap x = GLOBAL_STATE.PARAMETER_PERSISTOR.GetParametersMap(element);
            if(x != null)
            {
                // Whether the parameter exists comes from the persistor's "non-existing" marker,
                // separately from whether the stored value is null.
                parameterExists = !x.IsParameterNonExistingOnElement(parameterName);
                return x.GetParameter(parameterName);
            }
            parameterExists = false;
            return null;
        }

        public virtual void SetCachedParameterValue(Element element, string parameterName,
            object value, bool parameterExistsOnElement)
        {
           GLOBAL_STATE.PARAMETER_PERSISTOR.SetParameterValue(element, parameterName, value, parameterExistsOnElement);
        }
    }

    public class ElementPersistedParameterPlusMemoryCacheProvider : FramingParameterUtilsParameterCacheProvider
    {
        private readonly IElementCachedParameters _elementPersistedVirtualParametersProvider;
        private readonly IElementCachedParameters _defaultProvider = new FramingParameterUtilsParameterCacheProvider();

        public ElementPersistedParameterPlusMemoryCacheProvider(Element element)
        {
            _elementPersistedVirtualParametersProvider = new StudInfoVirtualParametersProvider(element);
        }

        public override object GetCachedParameterValue(Element element, string parameterName,
            Func<object> factory, out bool parameterExists)
        {
            // The persisted value wins; the factory and the stud-info source are consulted only
            // when it is null.
            var parameterValue = _defaultProvider.GetCachedParameterValue(element, parameterName, factory,
                 out parameterExists);
            if(parameterValue == null)
            {
                // With a null factory the method returns null at once, skips the stud-info source,
                // and keeps the default provider's parameterExists.
                if (factory != null)
                {
                    // The factory runs only when the element has the parameter as an instance or
                    // type parameter; its result is not written back to the persistor here.
                    if (BelveTra.ElementUtils.ParameterUtilsAc.HasParameterInstanceOrType(element, parameterName))
                    {
                        parameterValue = factory();
                        parameterExists = parameterValue != null;
                    }
                }
                else
                {
                    return null;
                }
                // Reached when the factory was skipped or returned null; parameterExists is then
                // overwritten by the stud-info provider.
                if (parameterValue == null)
                {
                    parameterValue = _elementPersistedVirtualParametersProvider.GetCachedParameterValue(element, parameterName,
                            factory, out parameterExists);
                }
            }
            return parameterValue;
        }
    }

    public class StudInfoVirtualParametersProvider : IElementCachedParameters
    {
        private readonly Lazy<ElementPersistedParameters> _persistedVirtualParameters;
        public StudInfoVirtualParametersProvider(Element element)
        {
            // Stud info is read on first use only. If the element has no stud info, Value is null
            // and every parameter is reported as missing.
            _persistedVirtualParameters = new Lazy<ElementPersistedParameters>(() => StudInfo.GetStudInfoFromElement(element)?.PersistedParameters);
        }

        public object GetCachedParameterValue(Element element, string parameterName, Func<object> factory,
            out bool parameterExists)
        {
            // The first call reads the stud info; if there is no stud info or no such parameter,
            // the result is null and the parameter is reported as missing.
            var x = _persistedVirtualParameters?.Value?.GetParameter(parameterName);
            if(x != null)
            {
                parameterExists = true;
                return x;
            }
            parameterExists = false;
            return null;
        }

        /// <summary>
        /// Writes are ignored, so values from this source can only be read.
        /// </summary>
        public void SetCachedParameterValue(Element element, string parameterName, object value,
            bool parameterExistsOnElement)
        {
        }
    }
}
