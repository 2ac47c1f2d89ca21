using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Licencing;

namespace BelveTra.Revit.FramingExtensions4D.Commands
{
    /// <summary>
    /// The framing add-in's commands (BelveTra.Revit.FramingExtensions4D.addin): each runs its tool only
    /// through the licence gate of the product's protected tools; refused, the tool does not run and the
    /// command fails.
    /// </summary>
    public abstract class StartCommand : IExternalCommand
    {
        private readonly Func<UIApplication, Result> _start;

        protected StartCommand(Func<UIApplication, Result> start)
        {
            _start = start;
        }

        protected StartCommand(Action<UIApplication> start) : this(a => { start(a); return Result.Succeeded; })
        {
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Result result = Result.Failed;
            LicencingManager.LaunchProtectedTool(() => result = _start(commandData.Application));
            return result;
        }
    }
}
