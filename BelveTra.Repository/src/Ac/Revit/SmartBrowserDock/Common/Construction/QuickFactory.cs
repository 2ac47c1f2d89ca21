/*
 * Adapts a delegate to the IFactory interface: the constructor rejects a null delegate, and
 * Construct hands its helper argument to that delegate and returns whatever it produces.
 */
using System;

namespace Ac.Revit.SmartBrowserDock.Common.Construction
{
    public class QuickFactory<T, THeper> : BelveTra.Repository.Data.Factory.Interfaces.IFactory<T, THeper>
    {
        private Func<THeper, T> _factoryMethod;

        public QuickFactory(Func<THeper, T> factoryMethod)
        {
            if (factoryMethod == null)
            {
                throw new ArgumentNullException(nameof(factoryMethod));
            }

            _factoryMethod = factoryMethod;
        }

        public T Construct(THeper helper)
        {
            return _factoryMethod.Invoke(helper);
        }
    }
}
