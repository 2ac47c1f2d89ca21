/*
 * Formats a numeric Revit parameter as its display string, using unit settings built once in the
 * constructor. A parameter provider picks the parameter from each element. The parameter's raw
 * double then goes through MyUnit.ConvertFromApiToVisibleStringValue with the cached Units and
 * FormatOptions, and an optional callback can rewrite the resulting text. Writing is not
 * supported: SetValue always returns false.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities.Extensions;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Common.ValueProviders.Implementations.ElementProperties
{
    public class DoubleValueAsVisibleString : IValueGeterAndSetter<Element, Parameter, object>
    {
        Document _doc;
        ForgeTypeId _unitType;
        UnitSystem _unitSystem;
        ForgeTypeId _dut;
        Units _units;
        /// <summary>
        /// Built from dut with the chosen rounding method, then reused for every Provide call
        /// rather than rebuilt per element.
        /// </summary>
        FormatOptions _fo;
        public IValueProvider<Element, Parameter> ParameterProvider { get; set; }
        Func<string, string> _valueProcessor;

        public DoubleValueAsVisibleString(
            IValueProvider<Element, Parameter> parameterProvider, 
            Document doc,
            ForgeTypeId unitType, 
            UnitSystem unitSystem,
            ForgeTypeId dut,
            RoundingMethod roundingMethod = RoundingMethod.Nearest,
            double accuracy = -1,
            Func<string, string> valueProcessor = null)
        {
            ParameterProvider = parameterProvider;

            _doc = doc;
            _unitType = unitType;
            _unitSystem = unitSystem;
            _dut = dut;
            _units = new Units(_unitSystem);
            _fo = new FormatOptions(_dut);
            _fo.RoundingMethod = roundingMethod;
            // -1 is a sentinel that keeps the default accuracy of FormatOptions; any other value,
            // such as 0.01, replaces it.
            if (!accuracy.IsDoubleEqual(-1))
            {
                _fo.Accuracy = accuracy;
            }
            _valueProcessor = valueProcessor;
        }

        public object Provide(Element item)
        {
            try
            {
                Parameter p = ParameterProvider.Provide(item);
                if(p != null)
                {
                    string res = MyUnit.ConvertFromApiToVisibleStringValue(p.AsDouble(), _doc, _unitType, _units, true, _fo);
                    if (_valueProcessor != null)
                    {
                        res = _valueProcessor(res);
                    }
                    return res;
                }
            }
            catch
            { }
            // A missing parameter, or any exception during lookup, conversion or the processor,
            // gives an empty string.
            return "";
        }

        public bool SetValue(Element item, object value)
        {
            return false;
        }
    }
}
