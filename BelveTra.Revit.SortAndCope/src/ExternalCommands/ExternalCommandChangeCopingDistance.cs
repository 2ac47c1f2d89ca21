/*
 * Changes the structural coping distance parameter of framing in the active Revit document. The
 * current selection must contain structural framing instances or trusses, and the kinds found
 * there decide which kinds are collected later when project scope is chosen. Last-used values are
 * loaded from the registry and shown in ChangeCopingDistanceForm. The answers are converted back
 * to API units and saved. The target set is then gathered from the whole project or from the
 * selection, and ChangeDistance sets each element's parameter inside one transaction, with truss
 * members reached through their truss.
 */
namespace BelveTra.Revit.SortAndCope.ExternalCommands
{
    using System;
    using System.Collections.Generic;

    using BelveTra.ElementUtils;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;

    using BelveTra.Revit.Extentions.Common;
    using BelveTra.Revit.Extentions.Common.Controls;
    using BelveTra.Revit.Extentions.Utilities;
    using BelveTra.Revit.SortAndCope.Utilities;
    using BelveTra.Revit.SortAndCope.Properties;
    using BelveTra.Utilities;
    using System.Linq;
    using System.Windows.Forms;
    using Ac.Mui;
    using BelveTra.Revit.UnitUtilities;

    /// <summary>
    /// The _copingDistanceTypes field holds "Beam" and/or "Truss" for the kinds found in the
    /// selection. It is read only to pick the collectors for project scope.
    /// </summary>
    public class ExternalCommandChangeCopingDistance
    {
        /// <summary>
        /// Контейнер для списка типов изменения отступа от конца балки.
        /// </summary>
        HashSet<string> _copingDistanceTypes = new HashSet<string>();

        /// <summary>
        /// Основной метод для "Изменение отступа от конца до".
        /// </summary>
        /// <param name="config">Контейнер параметров.</param>
        /// <param name="uiApp">Предоставляет общий доступ к объектам и элементам управления пользовательского интерфейса Revit.</param>
        public Result ChangeCopingDistance(Dictionary<string, object> config, UIApplication uiApp)
        {
            // Возвращаемый результат.
            var rResult = Result.Succeeded;

            // Контейнер для параметров.
            var paramsDictionary = new System.Collections.Generic.Dictionary<string, object>();

            // This is the fallback "from" value when the registry has none: 20.0 passed through
            // DefaultLengthToApiByDocumentUnits, so it is already in API units like the saved
            // values.
            var defaultValue = MyUnit.DefaultLengthToApiByDocumentUnits(uiApp.ActiveUIDocument.Document, 20.0, 1.0);

            // Список выбранных элементов.
            var refList = new List<Element>();

            // Only framing FamilyInstances (category OST_StructuralFraming) and Truss elements
            // count, and anything else in the selection is ignored here. If nothing qualifies, the
            // command shows message007 and still returns Succeeded.
            var elements = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);
            foreach (var elt in elements)
            {
                var item = elt as FamilyInstance;
                if (item != null)
                {
                    if (item.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming)
                    {
                        refList.Add(item);
                    }
                }
                else
                {
                    var truss = elt as Truss;
                    if (truss != null)
                    {
                        refList.Add(truss);
                    }
                }
                    
            }
            if (refList.Count == 0)
            {
                UtilitiesSortCope.ShowMessage("message007", Core.Core.FormProgressTitle);
                return rResult;
            }

            // A selection of only beams makes project scope collect framing only, and a selection
            // of only trusses makes it collect trusses only.
            foreach (var elt in refList)
            {
                if (elt is FamilyInstance)
                    _copingDistanceTypes.Add("Beam");
                else if (elt is Truss)
                    _copingDistanceTypes.Add("Truss");
            }

            // Stored lengths are in API units, because they are saved below after
            // Document_Length_DUT_ToApi. Converting them FromApi here puts them in document units
            // for the form. The "to" fallback is 0.
            paramsDictionary["CopingDistanceFrom"] = UnitsFromApiConversionExtensionMethods.Document_Length_DUT_FromApi(Convert.ToDouble(BelveTra.Revit.Extentions.Utilities.RegistryConfig.LoadLastValue(Resources.SoftwareName, "SetDefaultCopingDistanceFrom", defaultValue.ToString())), uiApp.ActiveUIDocument.Document, -1);
            paramsDictionary["CopingDistanceTo"] = UnitsFromApiConversionExtensionMethods.Document_Length_DUT_FromApi(Convert.ToDouble(BelveTra.Revit.Extentions.Utilities.RegistryConfig.LoadLastValue(Resources.SoftwareName, "SetDefaultCopingDistanceTo", "0")), uiApp.ActiveUIDocument.Document, -1);
            // Flags are stored as the strings produced by bool.ToString and are parsed back with
            // Convert.ToBoolean after the dialog.
            paramsDictionary["CopingDistanceAll"] = BelveTra.Revit.Extentions.Utilities.RegistryConfig.LoadLastValue(Resources.SoftwareName, "SetDefaultCopingDistanceAll", false.ToString());
            paramsDictionary["CopingInAllProject"] = BelveTra.Revit.Extentions.Utilities.RegistryConfig.LoadLastValue(Resources.SoftwareName, "SetDefaultCopingInAllProject", true.ToString());
            paramsDictionary["CopingInSelectedElements"] = BelveTra.Revit.Extentions.Utilities.RegistryConfig.LoadLastValue(Resources.SoftwareName, "SetDefaultCopingInSelectedElements", false.ToString());

            // Запуск формы для ввода новых параметров.
            var copingDistanceForm = new ChangeCopingDistanceForm(uiApp.ActiveUIDocument.Document, paramsDictionary, config);
            copingDistanceForm.ShowDialog();
            // The form's parameters are taken before its result is checked. On Cancel nothing is
            // saved and the command returns Succeeded.
            paramsDictionary = copingDistanceForm.m_params;

            // Если форма не заполнена коректно (Cancel), то выходим.
            if (copingDistanceForm.DialogResult != System.Windows.Forms.DialogResult.OK)
                return rResult;

            copingDistanceForm = null;

            var from = Convert.ToDouble(paramsDictionary["CopingDistanceFrom"]);
            // The form returns lengths in document units. Both are turned into API units here,
            // since ChangeDistance compares and sets the raw parameter values.
            paramsDictionary["CopingDistanceFrom"] = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(from, uiApp.ActiveUIDocument.Document);

            var to = Convert.ToDouble(paramsDictionary["CopingDistanceTo"]);
            paramsDictionary["CopingDistanceTo"] = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(to, uiApp.ActiveUIDocument.Document);

            // Saving after the conversion keeps the registry in API units, which the FromApi calls
            // above expect on the next run.
            BelveTra.Revit.Extentions.Utilities.RegistryConfig.SaveLastValue(Resources.SoftwareName, "SetDefaultCopingDistanceFrom", Convert.ToString(paramsDictionary["CopingDistanceFrom"]));
            BelveTra.Revit.Extentions.Utilities.RegistryConfig.SaveLastValue(Resources.SoftwareName, "SetDefaultCopingDistanceTo", Convert.ToString(paramsDictionary["CopingDistanceTo"]));

            var bAll = Convert.ToBoolean(paramsDictionary["CopingDistanceAll"]);

            var bInAllProject = Convert.ToBoolean(paramsDictionary["CopingInAllProject"]);
            var bInSelectedElements = Convert.ToBoolean(paramsDictionary["CopingInSelectedElements"]);

            BelveTra.Revit.Extentions.Utilities.RegistryConfig.SaveLastValue(Resources.SoftwareName, "SetDefaultCopingDistanceAll", bAll.ToString());
            BelveTra.Revit.Extentions.Utilities.RegistryConfig.SaveLastValue(Resources.SoftwareName, "SetDefaultCopingInAllProject", bInAllProject.ToString());
            BelveTra.Revit.Extentions.Utilities.RegistryConfig.SaveLastValue(Resources.SoftwareName, "SetDefaultCopingInSelectedElements", bInSelectedElements.ToString());

            List<Element> allElements = new List<Element>();
            // Project scope takes precedence over selection scope. If neither flag is set,
            // allElements stays empty and the command returns before any transaction is opened.
            if (bInAllProject)
            {
                if (_copingDistanceTypes.Contains("Beam"))
                {
                    FilteredElementCollector oFEC1 = new FilteredElementCollector(uiApp.ActiveUIDocument.Document);
                    oFEC1 = oFEC1.OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_StructuralFraming);
                    System.Collections.Generic.IList<Element> framingElements = oFEC1.ToElements();
                    foreach (var item in framingElements)
                    {
                        var familyInstance = item as FamilyInstance;
                        if (familyInstance != null)
                        {
                            // When trusses are also being collected, framing whose Host is a Truss
                            // is left out here, because trusses are processed through their
                            // Members in the transaction loop.
                            if (familyInstance.Host != null && _copingDistanceTypes.Contains("Truss"))
                            {
                                if (familyInstance.Host is Truss)
                                    continue;
                            }
                        }
                        allElements.Add(item);
                    }
                }
                if (_copingDistanceTypes.Contains("Truss"))
                {
                    FilteredElementCollector oFEC2 = new FilteredElementCollector(uiApp.ActiveUIDocument.Document);
                    oFEC2 = oFEC2.OfClass(typeof(Truss)).WhereElementIsNotElementType();
                    System.Collections.Generic.IList<Element> trussElements = oFEC2.ToElements();
                    foreach (var item in trussElements)
                    {
                        allElements.Add(item);
                    }
                }
            }
            else if (bInSelectedElements)
            {
                // Selection scope reads the selection again without the framing/truss filter.
                // Elements that are neither a FamilyInstance nor a Truss are passed over in the
                // transaction loop, and instances without the coping distance parameter stay
                // unchanged.
                var elems = BelveTra.ElementUtils.SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);
                if (elems.Count > 0)
                {
                    allElements = new List<Element>();
                }
                foreach (var oElem in elems)
                    allElements.Add(oElem);
            }

            if (CollectionUtils.IsNullOrEmptyIList(allElements))
                return rResult;

            Transaction trans = new Transaction(uiApp.ActiveUIDocument.Document, Localization.GetString("commandChangeCopingDistance"));
            try
            {
                trans.Start();
                // Truss members are reached through Members; any exception rolls back the whole
                // change, is shown to the user and makes the command return Failed.
                foreach (var element in allElements)
                {
                    // A FamilyInstance of any category goes to ChangeDistance directly, while a
                    // Truss is expanded into its member elements.
                    var item = element as FamilyInstance;
                    if (item != null)
                    {
                        ChangeDistance(element, bAll, paramsDictionary);
                    }
                    else
                    {
                        var truss = element as Truss;
                        if (truss != null)
                        {
                            foreach (var idMember in truss.Members)
                            {
                                var beam = CollectorUtils.GetElement(uiApp.ActiveUIDocument.Document, idMember);
                                ChangeDistance(beam, bAll, paramsDictionary);
                            }
                        }
                    }
                }
                trans.Commit();
            }
            catch (Exception ex)
            {
                // The status check limits RollBack to a transaction still in the Started state.
                if (trans != null)
                {
                    if (trans.GetStatus() == TransactionStatus.Started)
                    {
                        trans.RollBack();
                    }
                }
                Autodesk.Revit.UI.TaskDialog.Show(Localization.GetString("commandChangeCopingDistance"), ex.Message);
                rResult = Result.Failed;
            }

            return rResult;
        }

        /// <summary>
        /// Метод, изменяющий отступы.
        /// </summary>
        /// <param name="element">Элемент.</param>
        /// <param name="bAll">Изменять все отступы.</param>
        /// <param name="paramsDictionary">Контейнер параметров.</param>
        static void ChangeDistance(Element element, bool bAll, Dictionary<string, object> paramsDictionary)
        {
            // Elements without STRUCTURAL_BEAM_COPING_DISTANCE are left untouched. With bAll set,
            // every such element gets the "to" value. Otherwise only elements whose current value
            // equals "from" within 0.0001 API units are changed: for example, a "from" of 0.5
            // matches 0.50004 but not 0.5002.
            var copingDistanceParameter = ParameterUtilsAc.GetParameter(element, BuiltInParameter.STRUCTURAL_BEAM_COPING_DISTANCE);
            if (copingDistanceParameter != null)
            {
                if (bAll || Math.Abs(copingDistanceParameter.AsDouble() - Convert.ToDouble(paramsDictionary["CopingDistanceFrom"])) < 0.0001)
                {
                    copingDistanceParameter.Set(Convert.ToDouble(paramsDictionary["CopingDistanceTo"]));
                }
            }
        }
    }
}
