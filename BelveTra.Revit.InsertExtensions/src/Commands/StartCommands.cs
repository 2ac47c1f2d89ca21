/*
 * Defines the Smart Details commands. An abstract base passes a start routine, either a function
 * returning a Revit Result or an action, on to the shared StartCommand. Each concrete command
 * supplies its own routine, which opens either the configuration window or the detail insertion.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM;
using BelveTra.Revit.InsertExtensions.Insertion;

namespace BelveTra.Revit.InsertExtensions.Commands
{
    /// <summary>
    /// The Smart Details commands (BelveTra.Revit.InsertExtensions.addin): each runs its tool through the element tools' licence gate (010's StartCommand).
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

    /// <summary>
    /// With TransactionMode.Manual Revit opens no transaction for the command, so any model change
    /// inside it must start its own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class cSmartDetailsConfiguration : StartCommand
    {
        /// <summary>
        /// Opens the configuration window with an empty host list.
        /// </summary>
        public cSmartDetailsConfiguration() : base(a => { TMainWindow2PartConfigurationShower.ShowForm(SmartDetailsInsertion.Title, null, a, "", false, new List<SmartDetailHost>()); }) { }
    }

    [Transaction(TransactionMode.Manual)]
    public class cInsertSmartDetails : StartCommand
    {
        public cInsertSmartDetails() : base(a => { SmartDetailsInsertion.ShowInsertDetails(a); }) { }
    }
}
