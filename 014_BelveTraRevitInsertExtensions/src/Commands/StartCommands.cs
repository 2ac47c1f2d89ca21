using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Licencing;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM;
using BelveTra.Revit.InsertExtensions.Insertion;

namespace BelveTra.Revit.InsertExtensions.Commands
{
    /// <summary>
    /// The Smart Details commands (BelveTra.Revit.InsertExtensions.addin): each runs its tool only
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

    [Transaction(TransactionMode.Manual)]
    public class cSmartDetailsConfiguration : StartCommand
    {
        public cSmartDetailsConfiguration() : base(a => { TMainWindow2PartConfigurationShower.ShowForm(SmartDetailsInsertion.Title, null, a, "", false, new List<SmartDetailHost>()); }) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cInsertSmartDetails : StartCommand
    {
        public cInsertSmartDetails() : base(a => { SmartDetailsInsertion.ShowInsertDetails(a); }) { }
    }
}
