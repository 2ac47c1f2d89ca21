/*
 * Starts an interference check for sprinkler systems. RunInterferenceCheck1 sets up three category
 * lists: sprinklers with pipe curves, accessories and fittings; the pipe categories alone as
 * connected ones; and sprinklers alone for selection. RunInterferenceCheck passes these to a
 * selection filter, a fill manager and an InterferenceCheckUtilities object, then runs selection.
 * Unless selection stops the run, it computes intersections using the controller's rules, removes
 * redundant results and shows them. Every path returns Result.Succeeded.
 */
using ElementCategoryFilter = BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Utilities.InterferenceCheck
{
    public class MEPSystemElementsInterferenceCheck
    {
        /// <summary>
        /// Must be set before the run; it is passed to InvokeInterferenceCheck1, where the rules
        /// are read.
        /// </summary>
        public Controllers.InterferenceCheckController InterferenceController;

        private UIApplication _uiApp;
        private List<int> _categoryIdSprinkler;
        private List<int> _categoryId;
        private List<int> _categoryIdConnected;
        private BuiltInCategory[] _filter;
        /// <summary>
        /// Copied to the utilities object just before the intersection step. The controller does
        /// not set it, so it stays ElementSolid unless the caller changes it.
        /// </summary>
        public Enums.SolidProfileShape Shape = Enums.SolidProfileShape.ElementSolid;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="uiApp"></param>
        public MEPSystemElementsInterferenceCheck(UIApplication uiApp)
        {
            _uiApp = uiApp;
        }

        /// <summary>
        /// Prikaz za provera interferencija na MEP sistemot
        /// </summary>
        /// <returns></returns>
        public Result RunInterferenceCheck1()
        {
            // Predefinirani category za sprinklerite
            BuiltInCategory bicSprinkler = BuiltInCategory.OST_Sprinklers; // -2008099,
            // Lista od vidovite sistemi
            _categoryId = new List<int>() { 
                (int)BuiltInCategory.OST_Sprinklers,            // -2008099,
                (int)BuiltInCategory.OST_PipeCurves,            // -2008044,
                (int)BuiltInCategory.OST_PipeAccessory,         // -2008055,
                (int)BuiltInCategory.OST_PipeFitting            // -2008049,
            };
            _categoryIdConnected = new List<int>() {
                (int)BuiltInCategory.OST_PipeCurves,            // -2008044,
                (int)BuiltInCategory.OST_PipeAccessory,         // -2008055,
                (int)BuiltInCategory.OST_PipeFitting            // -2008049,
            };
            // Filter za selekcija na MEP sistemi
            _filter = new BuiltInCategory[] { bicSprinkler };
            // The same sprinkler category as the selection filter, as an int id list. It is given
            // both to the fill manager and to the utilities object.
            _categoryIdSprinkler = new List<int>() { (int)bicSprinkler };

            return RunInterferenceCheck();
        }

        /// <summary>
        /// Izvrshuva proveka na intererencija na sistemi
        /// </summary>
        /// <returns></returns>
        private Result RunInterferenceCheck()
        {
            try
            {
                // If a form named "InterferenceCheckForm" is already open, the method returns
                // without starting a second run. Errors during this check are ignored and the run
                // continues.
                foreach (System.Windows.Forms.Form openForm in System.Windows.Forms.Application.OpenForms)
                    if (openForm.Name.Equals("InterferenceCheckForm")) return Result.Succeeded;
            }
            catch { }

            // Inicijalizacija na filterot za selekcija na elementite
            ElementCategoryFilter elementSelectionFilter = new ElementCategoryFilter(_filter);

            // Inicijalizacija na klasata za izvrshuvanje na InterferenceRun20Solidi za sprinkleri-kanali i sprinkleri-cevki
            InterferenceCheckInterferenceRun.SprinklerSystemInterferenceRun InterferenceRun20Solidi
                = new InterferenceCheckInterferenceRun.SprinklerSystemInterferenceRun();

            // Inicijalizacija na klasata za dopolnuvanje na poleto InterferanceElement
            InterferenceCheckUtilitiesSelectionMethods.SystemInterferenceElementFillManager systemInterferenceElementFillManager
                = new InterferenceCheckUtilitiesSelectionMethods.SystemInterferenceElementFillManager();
            systemInterferenceElementFillManager.categoryIdSprinkler = _categoryIdSprinkler;
            systemInterferenceElementFillManager.categoryId = _categoryId;
            systemInterferenceElementFillManager.categoryIdConnected = _categoryIdConnected;

            // Inicijalizacija na klasata za proverka na interferencii
            InterferenceCheckUtilities interferenceCheckUtilities = new InterferenceCheckUtilities(_uiApp);
            interferenceCheckUtilities.categoryIds = _categoryIdSprinkler;

            // Passed by reference; if InitializeInterferenceCheck sets it to true, no intersection
            // is computed and nothing is shown.
            bool stopInterferenceRun = false;

            interferenceCheckUtilities.statusPrompt = Ac.Mui.Localization.GetString("globalCaptionSelectElement");
            interferenceCheckUtilities.InitializeInterferenceCheck(ref stopInterferenceRun,
                elementSelectionFilter, true, systemInterferenceElementFillManager, InterferenceRun20Solidi);

            if (!stopInterferenceRun)
            {
                interferenceCheckUtilities.Shape = Shape;
                interferenceCheckUtilities.InvokeInterferenceCheck1(InterferenceController); // pravi intersekcija megju prostor
                //                                                                             // i elementot dobien so selekcija
                interferenceCheckUtilities.EliminateRedundantInterferenceElements(true); // Generiranje na zapisite za interferenciite
                interferenceCheckUtilities.ShowInterferenceCheckData(false);        // Dijalog za prikaz na interferencitie
            }
            return Result.Succeeded;
        }
    }
}
