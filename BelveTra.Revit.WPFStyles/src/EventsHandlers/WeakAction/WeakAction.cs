using System;

namespace BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction
{
    /// <summary>
    /// An Action that does not keep its target alive: once the target is collected, Execute does
    /// nothing.
    /// </summary>
    public class WeakAction
    {
        private readonly WeakDelegate _action;

        public WeakAction(Action action, bool keepTargetAlive = false)
        {
            _action = new WeakDelegate(action, keepTargetAlive);
        }

        public void Execute()
        {
            _action.TryInvoke(new object[0], out _);
        }
    }

    /// <summary>
    /// An Action with one argument that does not keep its target alive.
    /// </summary>
    public class WeakAction<T>
    {
        private readonly WeakDelegate _action;

        public WeakAction(Action<T> action, bool keepTargetAlive = false)
        {
            _action = new WeakDelegate(action, keepTargetAlive);
        }

        public void Execute(T parameter)
        {
            _action.TryInvoke(new object[] { parameter }, out _);
        }
    }
}
