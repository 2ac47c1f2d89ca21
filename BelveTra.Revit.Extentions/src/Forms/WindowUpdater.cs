/*
 * Keeps the assembly type that a Revit window or door points to in step with the element's width
 * and height, working as a dynamic model updater. RegisterUpdater installs one instance with
 * geometry triggers on the window and door categories. Revit then calls Execute, which passes
 * modified ids to elementsModifiedEvent and regenerates the document. For each changed instance or
 * type, the assembly type id is read and the sizes are compared. On a mismatch, a family type of
 * matching size is found or duplicated, then assigned through the window or door assembly
 * parameter. The naming helpers cut the dimension text at its decimal separator and join it with
 * unit pieces parsed from an existing type name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Utilities;

namespace BelveTra.Revit.Extentions.Forms
{
    /// <summary>
    /// Class for updating window assembly instances with changing windows.
    /// </summary>
    public class WindowUpdater : IUpdater
    {
        public static bool m_updateActive;
        private UIDocument _uidoc;
        private AddInId addinID = null;
        private UpdaterId updaterID = null;
        /// <summary>
        /// Конструктор класса.
        /// </summary>
        /// <param name="id"></param>
        public WindowUpdater(AddInId id)
        {
            // The GUID is fixed, so every instance built for the same add-in yields an equal
            // UpdaterId. RegisterUpdater and UnregisterUpdater rely on this when they build a
            // fresh instance only to look the id up.
            addinID = id;
            updaterID = new UpdaterId(addinID, new Guid("BE342840-5C98-46E6-AB21-03A1F40E340E"));
        }

        /// <summary>
        /// Checks for prefix in string input.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        public bool isPrefixInStartOfFamilyName(string name, string prefix)
        {
            // A name shorter than the prefix can't start with it, and this check also keeps
            // Substring from throwing ArgumentOutOfRangeException. The comparison is ordinal and
            // case-sensitive: "ABC-12" with prefix "ABC" gives true, and with "abc" gives false.
            if (name.Length >= prefix.Length)
            {
                string prefix2 = name.Substring(0, prefix.Length);
                if (name.Substring(0, prefix.Length) == prefix)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Revit calls this inside the transaction that made the triggering change. The ids it
        /// reports are those that match the geometry triggers added in RegisterUpdater.
        /// </summary>
        public void Execute(UpdaterData data)
        {
            DateTime startTimeM = DateTime.Now;
            string dateMessage = "";
            ICollection<ElementId> aeltIds = data.GetAddedElementIds();
            ICollection<ElementId> meltIds = data.GetModifiedElementIds();
            if (aeltIds.Count > 0)
            {
            }
            // Only modified elements are processed here; each is checked against its assembly type
            // in elementsModifiedEvent.
            if (meltIds.Count > 0)
            {
                dateMessage = elementsModifiedEvent(data);
            }
            DateTime endTimeM = DateTime.Now;
            TimeSpan dif = endTimeM - startTimeM;
            dateMessage += "Total in modifiedevent: " + dif.Seconds + "s. " + dif.Milliseconds + "ms.\n";

            startTimeM = DateTime.Now;
            // Regenerate brings the model up to date after the parameter and type changes made
            // above, so the new sizes are resolved within the same transaction.
            Document doc = data.GetDocument();
            doc.Regenerate();
            endTimeM = DateTime.Now;
            dif = endTimeM - startTimeM;
            dateMessage += "Regenerate: " + dif.Seconds + "s. " + dif.Milliseconds + "ms.\n";
        }

        /// <summary>
        /// Walks the modified ids and handles each family instance or family type that points to an
        /// assembly type. It brings that assembly in line with the element's width and height using
        /// the static helpers of CategoryBrowserController, and returns the timing text it builds.
        /// </summary>
        private string elementsModifiedEvent(UpdaterData data)
        {
            string dateMessage = "";
            // Any exception for one element ends the loop for all remaining ids. The empty catch
            // swallows it, and the text collected so far is returned.
            try
            {
                CategoryBrowserController categoryBrowserController = new CategoryBrowserController();
                Document doc = data.GetDocument();
                ICollection<ElementId> meltIds = data.GetModifiedElementIds();
                foreach (ElementId id in meltIds)
                {
                    bool isGeometryChanged = data.IsChangeTriggered(id, Element.GetChangeTypeGeometry());
                    bool isAdd = data.IsChangeTriggered(id, Element.GetChangeTypeElementAddition());
                    bool isAny = data.IsChangeTriggered(id, Element.GetChangeTypeAny());

                    // Only FamilyInstance and FamilySymbol results are handled; any other element
                    // kind falls through both branches and is skipped.
                    Element el = ElementUtils.CollectorUtils.GetElement(doc, id);
                    if (el is FamilyInstance)
                    {
                        FamilyInstance window = (FamilyInstance)el;
                        FamilySymbol windowFs = window.Symbol;

                        ElementId assemblyId = null;

                        // For an instance, the assembly id comes from
                        // CategoryBrowserController.GetAssemblyId. A null result means the element
                        // has no assembly, and it is left untouched.
                        assemblyId = CategoryBrowserController.GetAssemblyId(el);

                        if (assemblyId == null)
                            continue;

                        string hostType = "";

                        Element assemblyEl = ElementUtils.CollectorUtils.GetElement(doc, assemblyId);
                        // The assembly element is taken as a family type, and its Family is where
                        // same-size types are searched below. If the cast fails, the exception
                        // reaches the catch at the end and stops the loop.
                        FamilySymbol assemblyFs = (FamilySymbol)assemblyEl;

                        DateTime startTime = DateTime.Now;
                        DateTime endTime = DateTime.Now;
                        TimeSpan dif = endTime - startTime;
                        dateMessage += "IsWindowEqualTwoTimes: " + dif.Seconds + "s. " + dif.Milliseconds + "ms.\n";

                        // Nothing is done when the window and its assembly already agree in size.
                        if (!CategoryBrowserController.IsWindowAndAssemblyEqual(id, assemblyId, doc))
                        {
                            // When the assembly's width and height can't be edited, the window is
                            // sized from the assembly instead of the assembly being sized from the
                            // window.
                            if (CategoryBrowserController.IsWidthAndHeightReadOnlyNoMessageBox(assemblyId, doc))
                            {
                                CategoryBrowserController.replaceWindowByAssemblyDimensionOneNoTransaction(assemblyId, id.IntegerValue, doc);
                            }
                            else
                            {
                                double newLen = 0;
                                double newHeigth = 0;

                                startTime = DateTime.Now;
                                // GetDimensions fills newLen and newHeigth with the window's size
                                // through its ref arguments.
                                CategoryBrowserController.GetDimensions(el, ref newLen, ref newHeigth, doc);

                                #region Ищем типоразмер с нужными габаритами
                                // Looks in the assembly's own family for a type whose size
                                // matches; a null result means no such type exists yet.
                                FamilySymbol finalType = CategoryBrowserController.FindFamilySymbolInFamily(assemblyFs.Family, newLen, newHeigth, doc);
                                endTime = DateTime.Now;
                                dif = endTime - startTime;
                                dateMessage += "GetDimensionsAndFindInFamily: " + dif.Seconds + "s. " + dif.Milliseconds + "ms.\n";
                                // With no matching type, a new assembly type is created for this
                                // window; otherwise the found type is assigned to the window.
                                if (finalType == null)
                                {
                                    startTime = DateTime.Now;
                                    CategoryBrowserController.CreateNewAssembly(el, assemblyEl, doc);
                                    endTime = DateTime.Now;
                                    dif = endTime - startTime;
                                    dateMessage += "CreateNewAssembly: " + dif.Seconds + "s. " + dif.Milliseconds + "ms.\n";
                                }
                                else
                                {
                                    CategoryBrowserController.CreateFromExistingAssembly(window, finalType, doc);
                                }
                                #endregion
                            }
                        }
                    }
                    else if (el is FamilySymbol)
                    {
                        // A changed window or door type is handled like an instance, except that
                        // the assembly id can come from the type's own assembly parameter.
                        FamilySymbol windowFs = (FamilySymbol)el;

                        ElementId assemblyId = null;

                        assemblyId = CategoryBrowserController.GetAssemblyId(el);
                        // For the window and door categories, the parameter value replaces the
                        // GetAssemblyId result; for any other category that result is kept. A null
                        // parameter value cast to ElementId gives a null id, so the type is
                        // skipped below.
                        if (windowFs.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                        {
                            assemblyId = (ElementId)ElementUtils.ParameterUtilsAc.GetParameterValue(windowFs, WindowsAssemblyName.AssemblyParameterName);
                        }
                        else if (windowFs.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
                        {
                            assemblyId = (ElementId)ElementUtils.ParameterUtilsAc.GetParameterValue(windowFs, DoorAssemblyName.AssemblyParameterName);
                        }

                        if (assemblyId == null)
                            continue;

                        Element assemblyEl = ElementUtils.CollectorUtils.GetElement(doc, assemblyId);
                        FamilySymbol assemblyFs = (FamilySymbol)assemblyEl;

                            // Here the comparison is between the changed type, passed by its id,
                            // and the assembly.
                            if (!CategoryBrowserController.IsWindowAndAssemblyEqual(id, assemblyId, doc))
                            {
                                if (CategoryBrowserController.IsWidthAndHeightReadOnlyNoMessageBox(assemblyId, doc))
                                {
                                    CategoryBrowserController.replaceWindowByAssemblyDimensionOneNoTransaction(assemblyId, id.IntegerValue, doc);
                                }
                                else
                                {
                                    double newLen = 0;
                                    double newHeigth = 0;

                                    CategoryBrowserController.GetDimensions(el, ref newLen, ref newHeigth, doc);

                                    string lenString = "";
                                    string heigthString = "";

                                    ElementNamingUtils.GetNameDimensions(el, ref lenString, ref heigthString);

                                    #region Ищем типоразмер с нужными габаритами

                                    // Same search as in the instance branch: an existing same-size
                                    // type in the assembly family is preferred over creating a new
                                    // one.
                                    FamilySymbol finalType = CategoryBrowserController.FindFamilySymbolInFamily(assemblyFs.Family, newLen, newHeigth, doc);

                                    if (finalType == null)
                                    {
                                        CategoryBrowserController.CreateNewAssembly(el, assemblyEl, doc);
                                    }
                                    else
                                    {
                                        CategoryBrowserController.CreateFromExistingAssembly(el as FamilyInstance, finalType, doc);
                                    }
                                    #endregion
                                }
                            }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Returns whatever timing text was built, including when the loop stopped on an
            // exception.
            return dateMessage;
        }
        /// <summary>
        /// Assigns the given assembly type to the window type.
        /// </summary>
        /// <param name="windowElement"></param>
        /// <param name="newAssemblyType"></param>
        /// <param name="doc"></param>
        private void CreateFromExistingAssembly(FamilySymbol windowElement, FamilySymbol newAssemblyType, Document doc)
        {
            // Writes the assembly type id into the window or door assembly parameter of the given
            // type. A SubTransaction needs an enclosing transaction already open on doc, such as
            // the one Revit holds while an updater runs. For any other category, nothing is
            // written, but the subtransaction is still started and committed.
            SubTransaction subtr = new SubTransaction(doc);
            
            subtr.Start();

            if (windowElement.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
            {
                ElementUtils.ParameterUtilsAc.SetParameterValue(windowElement, WindowsAssemblyName.AssemblyParameterName, newAssemblyType.Id);
            }
            else if (windowElement.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
            {
                ElementUtils.ParameterUtilsAc.SetParameterValue(windowElement, DoorAssemblyName.AssemblyParameterName, newAssemblyType.Id);
            }

            subtr.Commit();
        }

        /// <summary>
        /// Обработка события добавления элементов.
        /// </summary>
        /// <param name="data"></param>
        public void elementsAddedEvent(UpdaterData data)
        {
            // Handles newly added instances. The assembly id is read from the instance type's
            // parameter. If sizes differ, a same-size type is found or duplicated in the assembly
            // family and assigned to the window type; if they agree, the current assembly id is
            // written back. Exceptions are swallowed, ending the pass over the remaining ids.
            try
            {
                Document doc = data.GetDocument();
                ICollection<ElementId> aeltIds = data.GetAddedElementIds();
                // Each added id is handled on its own; ids that resolve to types reach the empty
                // FamilySymbol branch and are skipped.
                foreach (ElementId id in aeltIds)
                {
                    Element el = ElementUtils.CollectorUtils.GetElement(doc, id);
                    if (el is FamilyInstance)
                    {
                        FamilyInstance window = (FamilyInstance)el;

                        FamilySymbol windowFs = window.Symbol;

                        ElementId assemblyId = null;
                        // Only window and door types are read for an assembly parameter here. For
                        // other categories assemblyId stays null, and the element is skipped.
                        if (windowFs.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                        {
                            assemblyId = (ElementId)ElementUtils.ParameterUtilsAc.GetParameterValue(windowFs, WindowsAssemblyName.AssemblyParameterName);
                        }
                        else if (windowFs.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
                        {
                            assemblyId = (ElementId)ElementUtils.ParameterUtilsAc.GetParameterValue(windowFs, DoorAssemblyName.AssemblyParameterName);
                        }

                        if (assemblyId == null)
                            continue;

                        Element assemblyEl = ElementUtils.CollectorUtils.GetElement(doc, assemblyId);
                        FamilySymbol assemblyFs = (FamilySymbol)assemblyEl;

                        // This calls the class's own id-based overload, which treats an assembly
                        // with a width or height of at most 0.1 as matching.
                        if (!IsWindowAndAssemblyEqual(id, assemblyId, doc))
                        {
                            double windLen = (double)ElementUtils.ParameterUtilsAc.GetParameterValue(el, BuiltInParameter.FAMILY_WIDTH_PARAM);
                            double windHeigth = (double)ElementUtils.ParameterUtilsAc.GetParameterValue(el, BuiltInParameter.FAMILY_HEIGHT_PARAM);

                            // assemblyLen and assemblyHeigth are read from windowFs, the added
                            // instance's own type, and serve as the fallback size.
                            double assemblyLen = (double)ElementUtils.ParameterUtilsAc.GetParameterValue(windowFs, BuiltInParameter.FAMILY_WIDTH_PARAM);
                            double assemblyHeigth = (double)ElementUtils.ParameterUtilsAc.GetParameterValue(windowFs, BuiltInParameter.FAMILY_HEIGHT_PARAM);
                            Family fact = assemblyFs.Family;

                            // When the instance reports zero for both width and height, the type's
                            // size is used. For example, instance 0 and 0 with type 4.0 and 5.0
                            // gives newLen 4.0 and newHeigth 5.0, while a single zero keeps both
                            // instance values.
                            double newLen = windLen == 0 && windHeigth == 0 ? assemblyLen : windLen;
                            double newHeigth = windLen == 0 && windHeigth == 0 ? assemblyHeigth : windHeigth;

                            // The formatted AsValueString text of the same parameters is used only
                            // to build a type name below.
                            String pLen = ElementUtils.ParameterUtilsAc.GetParameter(el, BuiltInParameter.FAMILY_WIDTH_PARAM).AsValueString();
                            String pHdg = ElementUtils.ParameterUtilsAc.GetParameter(el, BuiltInParameter.FAMILY_HEIGHT_PARAM).AsValueString();

                            String wLen = ElementUtils.ParameterUtilsAc.GetParameter(windowFs, BuiltInParameter.FAMILY_WIDTH_PARAM).AsValueString();
                            String wHdg = ElementUtils.ParameterUtilsAc.GetParameter(windowFs, BuiltInParameter.FAMILY_HEIGHT_PARAM).AsValueString();

                            // The test looks for a zero instance width written with either decimal
                            // separator. On a match, both name strings come from the type;
                            // otherwise both come from the instance.
                            string nLen = pLen == "0.0" || pLen == "0,0" ? wLen : pLen;
                            string nHdg = pLen == "0.0" || pLen == "0,0" ? wHdg : pHdg;

                            FamilySymbol finalType = null;
                            //Поиск типоразмера со старыми габаритами
                            //Если не нашли, то создаем
                            {
                                // Linear search over all types in the assembly family; the first
                                // type whose width and height each lie within 0.0001 of the target
                                // wins. A target of 4.0 x 5.0 matches a type of 4.00005 x 5.0 but
                                // not 4.001 x 5.0.
                                foreach (FamilySymbol type in ElementInfoUtils.Symbols(fact))
                                {
                                    double tLen = (double)ElementUtils.ParameterUtilsAc.GetParameterValue(type, BuiltInParameter.FAMILY_WIDTH_PARAM);
                                    double tHeigth = (double)ElementUtils.ParameterUtilsAc.GetParameterValue(type, BuiltInParameter.FAMILY_HEIGHT_PARAM);

                                    if (Math.Abs(newLen - tLen) <= 0.0001 && Math.Abs(newHeigth - tHeigth) <= 0.0001)
                                    {
                                        finalType = type;
                                        break;
                                    }
                                }
                            }

                            // With no match, a new type is duplicated from the assembly type and
                            // named from the size text, such as "1200x1500" when no unit pieces
                            // are found.
                            if (finalType == null)
                            {
                                string unitLen = string.Empty;
                                string unitHeigth = string.Empty;
                                string unitSeparator = string.Empty;

                                // FindUnitNameAddin fills the unit pieces and the separator from
                                // the assembly type's name through its ref arguments; an empty
                                // separator falls back to "x".
                                CategoryBrowserController.FindUnitNameAddin(assemblyFs.Name, ref unitLen, ref unitHeigth, ref unitSeparator);
                                if (unitSeparator == "")
                                    unitSeparator = "x";
                                
                                // The cut points default to the full lengths and are replaced by
                                // separator positions in the try block below.
                                int trimPointLen = nLen.Length;
                                int trimPointHdg = nHdg.Length;
                                string windowSizeUnits;

                                #region Без пустых десятых
                                // The integer part is cut at the last decimal point or comma. For
                                // "1200.0" the cut is at 4, giving "1200". With neither separator
                                // the whole string is kept.
                                try
                                {
                                    int trimPointLenPoint = nLen.LastIndexOf('.');
                                    int trimPointHdgPoint = nHdg.LastIndexOf('.');
                                    int trimPointLenComma = nLen.LastIndexOf(',');
                                    int trimPointHdgComma = nHdg.LastIndexOf(',');
                                    if (trimPointLenPoint == -1)
                                    {
                                        // The length string decides which separator applies: with
                                        // no point in nLen, comma indices are taken for both
                                        // strings, otherwise point indices for both. If the height
                                        // lacks that separator, its index is -1 and the full
                                        // height text is kept.
                                        trimPointLen = trimPointLenComma;
                                        trimPointHdg = trimPointHdgComma;
                                    }
                                    else
                                    {
                                        trimPointLen = trimPointLenPoint;
                                        trimPointHdg = trimPointHdgPoint;
                                    }
                                    if (trimPointLen == -1)
                                        trimPointLen = nLen.Length;
                                    if (trimPointHdg == -1)
                                        trimPointHdg = nHdg.Length;
                                }
                                catch
                                {
                                }
                                #endregion
                                windowSizeUnits = string.Empty;
                                // A unit made only of spaces collapses to a single space, which
                                // selects the spaced form; a unit with text loses its spaces, so "
                                // mm" becomes "mm".
                                if (unitLen.Length > 0)
                                {
                                    unitLen = unitLen.Replace(" ", "");
                                    if (unitLen == "")
                                        unitLen = " ";
                                }
                                // The spaced form puts a space on both sides of the separator:
                                // "1200" and "1500" with "x" give "1200 x 1500" followed by
                                // unitHeigth. With "mm" the result is "1200mmx1500" plus
                                // unitHeigth.
                                if(unitLen == " ")
                                    windowSizeUnits = nLen.Substring(0, trimPointLen) + unitLen + unitSeparator + unitLen + nHdg.Substring(0, trimPointHdg) + unitHeigth;
                                else
                                    windowSizeUnits = nLen.Substring(0, trimPointLen) + unitLen + unitSeparator + nHdg.Substring(0, trimPointHdg) + unitHeigth;

                                #region Duplication
                                // The plain size name is used when IsFamilyTypeNameValid accepts
                                // it for the family. Otherwise " 1", " 2" and so on are appended
                                // to the base name until one is accepted, giving "1200x1500 2"
                                // when "1200x1500" and "1200x1500 1" are both rejected. The loop
                                // has no upper bound.
                                if (Revit.Extentions.Utilities.FamilySymbolUtilities.IsFamilyTypeNameValid(windowSizeUnits, assemblyFs.Family))
                                {
                                    finalType = (FamilySymbol)assemblyFs.Duplicate(windowSizeUnits);
                                }
                                else
                                {
                                    Int32 tNum = 1;
                                    string windowSizeUnitsNumber = windowSizeUnits;
                                    windowSizeUnitsNumber += " " + tNum.ToString();
                                    while (!Revit.Extentions.Utilities.FamilySymbolUtilities.IsFamilyTypeNameValid(windowSizeUnitsNumber, assemblyFs.Family))
                                    {
                                        windowSizeUnitsNumber = windowSizeUnits;
                                        tNum++;
                                        windowSizeUnitsNumber += " " + tNum.ToString();
                                    }
                                    finalType = (FamilySymbol)assemblyFs.Duplicate(windowSizeUnitsNumber);
                                }
                                #endregion
                            }
                            // Width and height are written on the chosen type whether it was found
                            // or duplicated, before the SubTransaction opens. A found type differs
                            // from these values by at most 0.0001.
                            ElementUtils.ParameterUtilsAc.SetParameterValue(finalType, BuiltInParameter.FAMILY_WIDTH_PARAM, newLen);
                            ElementUtils.ParameterUtilsAc.SetParameterValue(finalType, BuiltInParameter.FAMILY_HEIGHT_PARAM, newHeigth);

                            // The assembly assignment is grouped in a SubTransaction, which needs
                            // an enclosing transaction already open on doc.
                            SubTransaction subtr = new SubTransaction(doc);
                            subtr.Start();

                            if (windowFs.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                            {
                                ElementUtils.ParameterUtilsAc.SetParameterValue(windowFs, WindowsAssemblyName.AssemblyParameterName, finalType.Id);
                            }
                            else if (windowFs.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
                            {
                                ElementUtils.ParameterUtilsAc.SetParameterValue(windowFs, DoorAssemblyName.AssemblyParameterName, finalType.Id);
                            }
                            subtr.Commit();
                        }
                        else
                        {
                            // Sizes already agree, so the current assembly type id is written back
                            // to the window or door type's assembly parameter.
                            SubTransaction subtr = new SubTransaction(doc);
                            subtr.Start();

                            if (windowFs.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                            {
                                ElementUtils.ParameterUtilsAc.SetParameterValue(windowFs, WindowsAssemblyName.AssemblyParameterName, assemblyFs.Id);
                            }
                            else if (windowFs.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
                            {
                                ElementUtils.ParameterUtilsAc.SetParameterValue(windowFs, DoorAssemblyName.AssemblyParameterName, assemblyFs.Id);
                            }
                            subtr.Commit();
                        }
                    }
                    else if(el is FamilySymbol)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Follows SuperComponent links upward and returns the outermost element: for instance A
        /// nested in B nested in C it returns C, and a top-level instance returns itself. Each
        /// parent is cast to FamilyInstance, so a parent of another kind throws
        /// InvalidCastException.
        /// </summary>
        private Element GetSuperSuperComponent(FamilyInstance windowFi)
        {
            Element res = windowFi;
            if (windowFi.SuperComponent != null)
            {
                Element sc = windowFi.SuperComponent;
                FamilyInstance fi = (FamilyInstance)sc;
                res = GetSuperSuperComponent(fi);
            }

            return res;
        }

        /// <summary>
        /// Builds a type name from two dimension strings and unit pieces parsed from assemblyFS's
        /// name. Each string is cut at its last point, or at its last comma when the length has no
        /// point; "1200.0" and "1500.0" give "1200x1500" with no units.
        /// </summary>
        private string FormatName(FamilySymbol assemblyFS, string nameLength, string nameHeigth)
        {
            string units = string.Empty;
            string unitsBehind = string.Empty;
            string unitsMiddle = string.Empty;
            CategoryBrowserController.FindUnitNameAddin(assemblyFS.Name, ref units, ref unitsBehind, ref unitsMiddle);
            if (unitsMiddle == "")
                unitsMiddle = "x";
            
            int commaIndexFirst = nameLength.Length;
            int commaIndexSecond = nameHeigth.Length;
            #region Без пустых десятых
            try
            {
                int trimPointLenPoint = nameLength.LastIndexOf('.');
                int trimPointHdgPoint = nameHeigth.LastIndexOf('.');
                int trimPointLenComma = nameLength.LastIndexOf(',');
                int trimPointHdgComma = nameHeigth.LastIndexOf(',');
                if (trimPointLenPoint == -1)
                {
                    // When the length string has neither separator, the indices stay at the full
                    // lengths, so both texts are kept whole.
                    if (trimPointLenComma != -1)
                    {
                        commaIndexFirst = trimPointLenComma;
                        commaIndexSecond = trimPointHdgComma;
                    }
                }
                else
                {
                    commaIndexFirst = trimPointLenPoint;
                    commaIndexSecond = trimPointHdgPoint;
                }
            }
            catch
            {
            }
            #endregion
            string nameFinal = string.Empty;
            if (units.Length > 0)
            {
                units = units.Replace(" ", "");
                if (units == "")
                    units = " ";
            }
            // Cut text is used only when both indices are positive. A height lacking the chosen
            // separator yields -1, and the last branch then joins the untrimmed strings: "1200.0"
            // with "1500" gives "1200.0x1500".
            if (units == " " && commaIndexFirst > 0 && commaIndexSecond > 0)
                nameFinal = nameLength.Substring(0, commaIndexFirst) + units + unitsMiddle + units + nameHeigth.Substring(0, commaIndexSecond) + unitsBehind;
            else if (commaIndexFirst > 0 && commaIndexSecond > 0)
                nameFinal = nameLength.Substring(0, commaIndexFirst) + units + unitsMiddle + nameHeigth.Substring(0, commaIndexSecond) + unitsBehind;
            else
                nameFinal = nameLength + units + unitsMiddle + nameHeigth + unitsBehind;

            return nameFinal;
        }
        /// <summary>
        /// Collects placement data for a window instance: a size name from the type's width and
        /// height text, the raw type dimensions, the host, the location point, and two points of a
        /// temporary line.
        /// </summary>
        private ElementInsertionInfo GetWindowInsertInfo(ElementId windowId, Document doc)
        {
            Element el = ElementUtils.CollectorUtils.GetElement(doc, windowId);
            FamilyInstance window = (FamilyInstance)el;
            FamilySymbol windowFs = window.Symbol;

            // Both the name text and the numeric size come from the instance's type, not from
            // instance parameters.
            string nLen = ElementUtils.ParameterUtilsAc.GetParameter(windowFs, BuiltInParameter.FAMILY_WIDTH_PARAM).AsValueString();
            string nHdg = ElementUtils.ParameterUtilsAc.GetParameter(windowFs, BuiltInParameter.FAMILY_HEIGHT_PARAM).AsValueString();

            double valLen = (double)ElementUtils.ParameterUtilsAc.GetParameterValue(windowFs, BuiltInParameter.FAMILY_WIDTH_PARAM);
            double valHeigth = (double)ElementUtils.ParameterUtilsAc.GetParameterValue(windowFs, BuiltInParameter.FAMILY_HEIGHT_PARAM);

            int trimPointLen = 0;
            int trimPointHdg = 0;

            int trimPointLenPoint = nLen.LastIndexOf('.');
            int trimPointHdgPoint = nHdg.LastIndexOf('.');

            int trimPointLenComma = nLen.LastIndexOf(',');
            int trimPointHdgComma = nHdg.LastIndexOf(',');

            if (trimPointLenPoint == -1)
            {
                trimPointLen = trimPointLenComma;
                trimPointHdg = trimPointHdgComma;
            }
            else
            {
                trimPointLen = trimPointLenPoint;
                trimPointHdg = trimPointHdgPoint;
            }
            // A separator that isn't found leaves -1, which is replaced by the full length so
            // Substring keeps the whole text.
            if (trimPointLen == -1)
                trimPointLen = nLen.Length;
            if (trimPointHdg == -1)
                trimPointHdg = nHdg.Length;

            // This first value is replaced below, after the unit pattern is known. With no
            // separator the whole string is kept.
            string windSizeRepresent = nLen.Substring(0, trimPointLen) + " x " + nHdg.Substring(0, trimPointHdg);

            string units = string.Empty;
            string unitsBehind = string.Empty;
            string unitsMiddle = string.Empty;
            // Here the unit pieces come from the window type's own name, not from an assembly.
            CategoryBrowserController.FindUnitNameAddin(windowFs.Name, ref units, ref unitsBehind, ref unitsMiddle);
            if (unitsMiddle == "")
                unitsMiddle = "x";

            if (units.Length > 0)
            {
                units = units.Replace(" ", "");
                if (units == "")
                    units = " ";
            }
            // Same joining rule as the other name builders: a single-space unit gives "1200 x
            // 1500", and a textual unit sits directly before the separator.
            if (units == " ")
                windSizeRepresent = nLen.Substring(0, trimPointLen) + units + unitsMiddle + units + nHdg.Substring(0, trimPointHdg) + unitsBehind;
            else
                windSizeRepresent = nLen.Substring(0, trimPointLen) + units + unitsMiddle + nHdg.Substring(0, trimPointHdg) + unitsBehind;

            // The window's Location is read as a LocationPoint; for a location of another kind the
            // as-cast yields null and the next line throws.
            LocationPoint locPoint = window.Location as LocationPoint;
            XYZ locXYZ = locPoint.Point;

            ElementInsertionInfo eii = new ElementInsertionInfo();
            eii.Id = window.Id;
            eii.Name = windSizeRepresent;
            eii.Length = valLen;
            eii.Heigth = valHeigth;
            eii.Host = window.Host;
            eii.InsertionPoint = locXYZ;
            eii.TempLinePoint1 = locXYZ;

            // Without a host, the second line point stays at the origin.
            XYZ lp2 = new XYZ(0, 0, 0);

            if (window.Host != null)
            {
                // The host is cast to Wall, so a host of another kind throws. The second point
                // lies 10 internal units from the insertion point along the wall's orientation,
                // e.g. (1,2,0) with orientation (0,1,0) gives (1,12,0).
                XYZ orientation = ((Wall)window.Host).Orientation;
                lp2 = new XYZ(locXYZ.X, locXYZ.Y, locXYZ.Z);
                lp2 += orientation * 10;
            }

            eii.TempLinePoint2 = lp2;

            return eii;
        }

        /// <summary>
        /// Check window and window assembly dimensions for equality.
        /// </summary>
        /// <param name="windowId"></param>
        /// <param name="assemblyId"></param>
        /// <param name="doc"></param>
        /// <returns></returns>
        public bool IsWindowAndAssemblyEqual(ElementId windowId, ElementId assemblyId, Document doc)
        {
            // Both ids are resolved in doc, and sizes are read through this class's GetDimensions,
            // so an instance falls back to its type's size when both its values are zero.
            Element windowElement = ElementUtils.CollectorUtils.GetElement(doc, windowId);
            Element assemblyElement = ElementUtils.CollectorUtils.GetElement(doc, assemblyId);

            double windowWidth = 0;
            double windowHeight = 0;
            double assemblyWidth = 0;
            double assemblyHeight = 0;

            GetDimensions(windowElement, ref windowWidth, ref windowHeight);
            GetDimensions(assemblyElement, ref assemblyWidth, ref assemblyHeight);

            // An assembly whose width or height is at most 0.1 counts as matching, so it never
            // triggers a replacement.
            if (assemblyWidth <= 0.1 || assemblyHeight <= 0.1)
                return true;

            // Both sizes must agree within 0.0001: 4.0 against 4.00005 matches, but 4.0 against
            // 4.001 doesn't.
            if (Math.Abs(windowWidth - assemblyWidth) <= 0.0001 && Math.Abs(windowHeight - assemblyHeight) <= 0.0001)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Check window and window assembly dimensions for equality.
        /// </summary>
        /// <param name="window"></param>
        /// <param name="assemblyId"></param>
        /// <param name="doc"></param>
        /// <returns></returns>
        public bool IsWindowAndAssemblyEqual(FamilySymbol window, ElementId assemblyId, Document doc)
        {
            // Same rule as the id-based overload, but the window side is a family type read
            // directly, so its sizes come from the type's own parameters.
            Element assemblyElement = ElementUtils.CollectorUtils.GetElement(doc, assemblyId);

            double windowWidth = 0;
            double windowHeight = 0;
            double assemblyWidth = 0;
            double assemblyHeight = 0;

            GetDimensions(window, ref windowWidth, ref windowHeight);
            GetDimensions(assemblyElement, ref assemblyWidth, ref assemblyHeight);

            if (assemblyWidth <= 0.1 || assemblyHeight <= 0.1)
                return true;

            if (Math.Abs(windowWidth - assemblyWidth) <= 0.0001 && Math.Abs(windowHeight - assemblyHeight) <= 0.0001)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Returns window's dimensions - width and height.
        /// </summary>
        /// <param name="windowElement"></param>
        /// <param name="windowWidth"></param>
        /// <param name="windowHeight"></param>
        public void GetDimensions(Element windowElement, ref double windowWidth, ref double windowHeight)
        {
            // Resolves the type behind the element: a type stands for itself, and an instance uses
            // its Symbol.
            FamilySymbol windowFs = null;

            if (windowElement is FamilySymbol)
                windowFs = (FamilySymbol)windowElement;
            else if (windowElement is FamilyInstance)
            {
                FamilyInstance windowInstance = (FamilyInstance)windowElement;
                windowFs = windowInstance.Symbol;
            }
            double windWidthInstance = (double)ElementUtils.ParameterUtilsAc.GetParameterValue(windowElement, BuiltInParameter.FAMILY_WIDTH_PARAM);
            double windHeigthInstance = (double)ElementUtils.ParameterUtilsAc.GetParameterValue(windowElement, BuiltInParameter.FAMILY_HEIGHT_PARAM);

            double windWidthType = (double)ElementUtils.ParameterUtilsAc.GetParameterValue(windowFs, BuiltInParameter.FAMILY_WIDTH_PARAM);

            double windHeigthType = (double)ElementUtils.ParameterUtilsAc.GetParameterValue(windowFs, BuiltInParameter.FAMILY_HEIGHT_PARAM);

            // Instance values win unless both are zero, in which case the type's values are
            // returned. For a FamilySymbol input, both reads hit the same element.
            if (windWidthInstance == 0 && windHeigthInstance == 0)
            {
                windowWidth = windWidthType;
                windowHeight = windHeigthType;
            }
            else
            {
                windowWidth = windWidthInstance;
                windowHeight = windHeigthInstance;
            }

            return;
        }

        /// <summary>
        /// Creates new window assembly.
        /// </summary>
        /// <param name="windowElement"></param>
        /// <param name="assemblyElement"></param>
        /// <param name="doc"></param>
        public void CreateNewAssembly(Element windowElement, Element assemblyElement, Document doc)
        {
            // Duplicates the assembly type under a name built from the window's dimension text. It
            // sets the copy's width and height to the window's size and points both the window's
            // type and the instance at the copy through the assembly parameter.
            FamilySymbol assemblyFs = (FamilySymbol)assemblyElement;
            Family family = assemblyFs.Family;

            double newLen = 0;
            double newHeigth = 0;
            // The text starts as "0.0" and is replaced by GetNameDimensions; the numeric sizes
            // come separately from GetDimensions.
            string lenString = "0.0";
            string heigthString = "0.0";

            GetDimensions(windowElement, ref newLen, ref newHeigth);
            ElementNamingUtils.GetNameDimensions(windowElement, ref lenString, ref heigthString);

            FamilySymbol finalType = null;
            String tName = FormatName(assemblyFs, lenString, heigthString);
            // Same naming rule as in elementsAddedEvent: the formatted name, or else the first
            // accepted name with " 1", " 2" and so on appended.
            if (Revit.Extentions.Utilities.FamilySymbolUtilities.IsFamilyTypeNameValid(tName, family))
            {
                finalType = (FamilySymbol)assemblyFs.Duplicate(tName);
            }
            else
            {
                Int32 tNum = 1;
                string tName2 = tName;
                tName2 += " " + tNum.ToString();
                while (!Revit.Extentions.Utilities.FamilySymbolUtilities.IsFamilyTypeNameValid(tName2, family))
                {
                    tName2 = tName;
                    tNum++;
                    tName2 += " " + tNum.ToString();
                }
                finalType = (FamilySymbol)assemblyFs.Duplicate(tName2);
            }

            // Duplicate runs before the SubTransaction opens; only the size and assembly parameter
            // writes are inside it.
            SubTransaction subtr = new SubTransaction(doc);
            subtr.Start();

            ElementUtils.ParameterUtilsAc.SetParameterValue(finalType, BuiltInParameter.FAMILY_WIDTH_PARAM, newLen);
            ElementUtils.ParameterUtilsAc.SetParameterValue(finalType, BuiltInParameter.FAMILY_HEIGHT_PARAM, newHeigth);

            // windowElement must be a FamilyInstance here; a type passed in throws
            // InvalidCastException at this cast.
            FamilyInstance window = (FamilyInstance)windowElement;
            if (window.Symbol.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
            {
                ElementUtils.ParameterUtilsAc.SetParameterValue(window.Symbol, WindowsAssemblyName.AssemblyParameterName, finalType.Id);
                // The assembly parameter is written on both the type and the instance.
                ElementUtils.ParameterUtilsAc.SetParameterValue(window, WindowsAssemblyName.AssemblyParameterName, finalType.Id);
            }
            else if (window.Symbol.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
            {
                ElementUtils.ParameterUtilsAc.SetParameterValue(window.Symbol, DoorAssemblyName.AssemblyParameterName, finalType.Id);
                ElementUtils.ParameterUtilsAc.SetParameterValue(window, DoorAssemblyName.AssemblyParameterName, finalType.Id);
            }

            subtr.Commit();
        }

        /// <summary>
        /// Format window type name.
        /// </summary>
        /// <param name="elementFs"></param>
        /// <returns></returns>
        private String FormatDefaultName(FamilySymbol elementFs)
        {
            // Builds a name from the type's own width and height: the display text is trimmed by
            // getWithoutEmptyDecimals and joined with unit pieces parsed from the type's name.
            // With no units found, "1200,0" and "1500,0" become "1200x1500".
            string units = string.Empty;
            string unitsBehind = string.Empty;
            string unitsMiddle = string.Empty;
            double newLen = ElementUtils.ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.FAMILY_WIDTH_PARAM).AsDouble();
            double newHeigth = ElementUtils.ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.FAMILY_HEIGHT_PARAM).AsDouble();

            String lenString = ElementUtils.ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.FAMILY_WIDTH_PARAM).AsValueString();
            String heigthString = ElementUtils.ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.FAMILY_HEIGHT_PARAM).AsValueString();

            getWithoutEmptyDecimals(newLen, newHeigth, ref lenString, ref heigthString);

            CategoryBrowserController.FindUnitNameAddin(elementFs.Name, ref units, ref unitsBehind, ref unitsMiddle);
            if (unitsMiddle == "")
                unitsMiddle = "x";

            string nameFinal = string.Empty;
            if (units.Length > 0)
            {
                units = units.Replace(" ", "");
                if (units == "")
                    units = " ";
            }
            // A single-space unit produces the spaced form, e.g. "1200 x 1500"; otherwise the unit
            // sits directly before the separator.
            if (units == " ")
                nameFinal = lenString + units + unitsMiddle + units + heigthString + unitsBehind;
            else
                nameFinal = lenString + units + unitsMiddle + heigthString + unitsBehind;

            return nameFinal;
        }

        /// <summary>
        /// Отбросить дробную часть у строковых представлений обоих чисел.
        /// </summary>
        /// <param name="number1"></param>
        /// <param name="number2"></param>
        /// <param name="stringNumber1"></param>
        /// <param name="stringNumber2"></param>
        public void getWithoutEmptyDecimals(double number1, double number2, ref string stringNumber1, ref string stringNumber2)
        {
            string number1String = number1.ToString();
            string number2String = number2.ToString();

            int point = number1String.Length;
            int tire = number2String.Length;

            int lenTire = number1String.Length;
            int hdgTire = number2String.Length;

            point = stringNumber1.LastIndexOf(".");
            tire = stringNumber2.LastIndexOf(".");

            lenTire = stringNumber1.LastIndexOf(",");
            hdgTire = stringNumber2.LastIndexOf(",");

            // Commas take precedence, but only when both strings contain one; otherwise points are
            // used when both contain one. If the strings don't share a separator, both are left as
            // they are: "1200,0" and "1500,0" give "1200" and "1500", while "1200.0" and "1500"
            // stay unchanged.
            if (lenTire != -1 && hdgTire != -1)
            {
                stringNumber1 = stringNumber1.Substring(0, lenTire);
                stringNumber2 = stringNumber2.Substring(0, hdgTire);
            }
            else if (point != -1 && tire != -1)
            {
                stringNumber1 = stringNumber1.Substring(0, point);
                stringNumber2 = stringNumber2.Substring(0, tire);
            }
        }
        
        public string GetAdditionalInformation()
        {
            return "Automatically call assembly replacing";
        }

        public ChangePriority GetChangePriority()
        {
            return (ChangePriority)13;
        }

        public UpdaterId GetUpdaterId()
        {
            return this.updaterID;
        }

        public string GetUpdaterName()
        {
            return "Window's and door's assembly updater";
        }

        /// <summary>
        /// Method, which register updater.
        /// </summary>
        /// <param name="addInId"></param>
        public static void RegisterUpdater(AddInId addInId)
        {
            // A throwaway instance supplies the UpdaterId. Because the GUID is fixed, it matches
            // any earlier registration for the same add-in, so a second call does nothing.
            IUpdater myUpdater = new WindowUpdater(addInId);

            if (!UpdaterRegistry.IsUpdaterRegistered(myUpdater.GetUpdaterId()))
            {

                // Passing true registers the updater as optional. The two triggers fire on
                // geometry changes of window and door elements only.
                UpdaterRegistry.RegisterUpdater(myUpdater, true);
                ElementFilter win = new ElementCategoryFilter(BuiltInCategory.OST_Windows);
                ElementFilter door = new ElementCategoryFilter(BuiltInCategory.OST_Doors);
                UpdaterRegistry.AddTrigger(myUpdater.GetUpdaterId(), win, Element.GetChangeTypeGeometry());
                UpdaterRegistry.AddTrigger(myUpdater.GetUpdaterId(), door, Element.GetChangeTypeGeometry());
            }
        }

        /// <summary>
        /// Method, which unregisters updater.
        /// </summary>
        /// <param name="addInId"></param>
        public static void UnregisterUpdater(AddInId addInId)
        {
            // The id is rebuilt from the same add-in id and fixed GUID, so it matches the
            // registered one; a second unregister call finds nothing and does nothing.
            IUpdater myUpdater = new WindowUpdater(addInId);
            if (UpdaterRegistry.IsUpdaterRegistered(myUpdater.GetUpdaterId()))
            {
                UpdaterRegistry.UnregisterUpdater(myUpdater.GetUpdaterId());
            }
        }
    }
}
