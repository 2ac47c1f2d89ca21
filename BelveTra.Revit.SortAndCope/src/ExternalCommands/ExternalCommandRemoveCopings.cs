using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Ac.Mui;
using BelveTra.ElementUtils;
using BelveTra.Revit.SortAndCope.Utilities;

namespace BelveTra.Revit.SortAndCope.ExternalCommands
{
    /// <summary>
    /// Removes every cope from the selected framing members and from the members of the selected
    /// trusses. Extensions and coping distances are left as they are.
    /// </summary>
    public class ExternalCommandRemoveCopings
    {
        public static Result RemoveCopings(UIApplication uiApp)
        {
            Document doc = uiApp.ActiveUIDocument.Document;

            List<FamilyInstance> beams = new List<FamilyInstance>();
            foreach (Element element in SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument))
            {
                if (element is FamilyInstance && element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming)
                    beams.Add(element as FamilyInstance);
                else if (element is Truss)
                    foreach (ElementId idMember in (element as Truss).Members)
                        if (CollectorUtils.GetElement(doc, idMember) is FamilyInstance member) beams.Add(member);
            }

            if (beams.Count == 0)
            {
                UtilitiesSortCope.ShowMessage("message007", Core.Core.FormProgressTitle);
                return Result.Succeeded;
            }

            Transaction transaction = new Transaction(doc, Localization.GetString("commandRemoveCopings"));
            try
            {
                transaction.Start();
                foreach (FamilyInstance beam in beams)
                {
                    ElementSet copings = ElementInfoUtils.GetCopings(beam);
                    if (copings == null) continue;
                    foreach (FamilyInstance cope in copings) beam.RemoveCoping(cope);
                }
                transaction.Commit();
            }
            catch
            {
                if (transaction.GetStatus() == TransactionStatus.Started) transaction.RollBack();
            }

            return Result.Succeeded;
        }
    }
}
