using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction
{
    /// <summary>
    /// A delegate's method and a weak reference to its target: calling it does not keep the target
    /// alive. Static methods, and targets asked to be kept alive, are held strongly.
    /// </summary>
    internal sealed class WeakDelegate
    {
        private readonly MethodInfo _method;
        private readonly WeakReference _target;
        private readonly object _liveTarget;
        private readonly bool _isStatic;

        public WeakDelegate(Delegate action, bool keepTargetAlive)
        {
            _method = action.Method;
            _isStatic = action.Target == null;
            _target = new WeakReference(action.Target);
            _liveTarget = keepTargetAlive ? action.Target : null;
        }

        /// <summary>
        /// Calls the method when its target still lives; returns false, without calling, when the
        /// target has been collected.
        /// </summary>
        public bool TryInvoke(object[] arguments, out object result)
        {
            result = null;
            var target = _isStatic ? null : _target.Target;
            if (!_isStatic && target == null)
            {
                return false;
            }

            try
            {
                result = _method.Invoke(target, arguments);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }

            return true;
        }
    }
}
