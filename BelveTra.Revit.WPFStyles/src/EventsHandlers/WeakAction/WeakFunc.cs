using System;

namespace BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction
{
    /// <summary>
    /// A Func with two arguments that does not keep its target alive: once the target is
    /// collected, Execute returns the default of TResult.
    /// </summary>
    public class WeakFunc<T1, T2, TResult>
    {
        private readonly WeakDelegate _func;

        public WeakFunc(Func<T1, T2, TResult> func, bool keepTargetAlive = false)
        {
            _func = new WeakDelegate(func, keepTargetAlive);
        }

        public TResult Execute(T1 arg1, T2 arg2)
        {
            return _func.TryInvoke(new object[] { arg1, arg2 }, out var result) ? (TResult)result : default(TResult);
        }
    }
}
