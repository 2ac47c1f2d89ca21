using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Commands
{
    /// <summary>
    /// The framing add-in's commands (BelveTra.Revit.FramingExtensions4D.addin): each runs its tool through the element tools' licence gate (010's StartCommand).
    /// </summary>
    public abstract class StartCommand : BelveTra.Revit.Extentions.Commands.StartCommand
    {
        protected StartCommand(Func<UIApplication, Result> start) : base(start)
        {
        }

        protected StartCommand(Action<UIApplication> start) : base(start)
        {
        }
    }
}
