/*
 * Two helpers: one reads a Revit parameter through a ParamInfo's nested provider, the other
 * unwraps a display model's value.
 */
using BelveTra.BimCore.Models.BimElement;
using BelveTra.BimCore.Models.Parameters;
using BelveTra.Common.Model;
using Autodesk.Revit.DB;

namespace BelveTra.BimCore.ExtensionMethods
{
    public static class ElementAndDocInstanceExtensions
    {
        public static Parameter GetParameter(this ElementAndDocInstance e, ParamInfo pi)
        {
            Parameter p = null;
            try
            {
                // A null pi or provider in the chain leaves p null, a null e passes null to
                // Provide, and any exception from Provide also yields null.
                p = pi?.ParameterProvider?.ParameterProvider?.Provide(e?.E);
            }
            catch
            {
			}
			return p;
        }

		public static ElementAndDocInstance AsElementAndDocInstance(this DisplayModel<IBimElement> item)
        {
			ElementAndDocInstance e = null;
			try
            {
				// A Value that is not an ElementAndDocInstance gives null; a null item throws
				// here, is caught, and also gives null.
				e = item.Value as ElementAndDocInstance;
            }
            catch
            {
            }
			return e;
        }
    }
}
