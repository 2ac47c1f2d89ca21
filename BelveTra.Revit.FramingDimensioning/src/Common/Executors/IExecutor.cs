/*
 * Contract that runs an action against the UIApplication, with an overload that reports a boolean
 * result through a callback.
 */
using System;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingDimensioning.Common.Executors
{
    public interface IExecutor
    {
        void Execute(Action<UIApplication> action);
        void Execute(Action<UIApplication> action, Action<bool> callback);
    }
}
