using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Ac.Mui;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.SortAndCope.Forms;
using BelveTra.Revit.SortAndCope.Utilities;
using BelveTra.Revit.UnitUtilities;

namespace BelveTra.Revit.SortAndCope.ExternalCommands
{
    /// <summary>
    /// Copes the selected beams with each other: each selected beam that ends on another selected
    /// beam is extended to it and coped, with the distance asked for.
    /// </summary>
    public class ExternalCommandCopingSelected
    {
        /// <summary>
        /// Needs at least two selected beams. All edits share one transaction, which any exception
        /// rolls back.
        /// </summary>
        public static Result CopingSelected(UIApplication uiApp, bool UseCut = false)
        {
            Result result = Result.Succeeded;
            if (uiApp == null) return result;

            Document doc = uiApp.ActiveUIDocument.Document;
            List<FamilyInstance> selectedBeams = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument).OfType<FamilyInstance>().Where(Core.Core.isBeam).ToList();
            if (selectedBeams.Count < 2)
            {
                UtilitiesSortCope.ShowMessage("message012", Core.Core.FormProgressTitle);
                return result;
            }

            Dictionary<string, Object> oParams = new Dictionary<string, Object>();
            oParams["CopingDistanceTo"] = UnitsFromApiConversionExtensionMethods.Document_Length_DUT_FromApi(Convert.ToDouble(RegistryConfig.LoadLastValue(Properties.Resources.SoftwareName, "SetDefaultCopingDistanceTo", "0")), doc);

            GetCopingDistanceForm form = new GetCopingDistanceForm(doc, ref oParams);
            form.ShowDialog();
            oParams = form.m_params;
            if (form.DialogResult != DialogResult.OK) return result;

            oParams["CopingDistanceTo"] = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(Convert.ToDouble(oParams["CopingDistanceTo"]), doc);
            RegistryConfig.SaveLastValue(Properties.Resources.SoftwareName, "SetDefaultCopingDistanceTo", Convert.ToString(oParams["CopingDistanceTo"]));

            Transaction transaction = new Transaction(doc, Localization.GetString("commandCopeSelected"));
            try
            {
                transaction.Start();
                foreach (FamilyInstance beam in selectedBeams)
                {
                    List<FamilyInstance> others = selectedBeams.Where(b => b.Id != beam.Id).ToList();
                    NewCopingUtilities.MakeCoping4SelectedAutomatic(doc, beam, false, (double)oParams["CopingDistanceTo"], ref others, UseCut, false, true);
                }
                transaction.Commit();
            }
            catch
            {
                if (transaction.GetStatus() == TransactionStatus.Started) transaction.RollBack();
            }

            return result;
        }
    }
}
