using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.SortAndCope.Commands
{
    /// <summary>
    /// Starts the "CopingTruss" action of Core, behind its licence check.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    [RegenerationAttribute(RegenerationOption.Manual)]
    public class cCopingTruss : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var selectedCommand = new Core.Core();
            selectedCommand.uiApp = commandData.Application;
            selectedCommand.elements = elements;
            selectedCommand.action = "CopingTruss";
            selectedCommand.Start();
            message = selectedCommand.message;
            return selectedCommand.Result;
        }
    }
}
