/*
 * Adapts a delegate to IFactory: Create passes the helper straight to the function given at
 * construction.
 */
using System;

namespace BelveTra.Revit.FramingDimensioning.Common.Factories
{
    public class QuickFactory<T, THelper> : IFactory<T, THelper>
    {
        private Func<THelper, T> _factoryFunc;

        public QuickFactory(Func<THelper, T> factoryFunc)
        {
            this._factoryFunc = factoryFunc;
        }

        public T Create(THelper helper)
        {
            return _factoryFunc(helper);
        }
    }
}
