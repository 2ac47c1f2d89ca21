/*
 * Replaces selected Revit windows, doors, skylights or curtain walls with instances of a picked
 * family type. It also keeps the assembly type linked to each window, through a parameter, in step
 * with the window's size. List and check-box events store the picked type id, the picked assembly
 * id and the keep-size flag. Button handlers then choose a routine that reads the selection given
 * to Initialize and first records each element's placement. Then, in one transaction per element,
 * the routine finds or duplicates a type of the wanted size, swaps or re-places the element and
 * relinks its assembly. New type names follow either a stored scheme of name, separator and
 * running suffix, read from and written back to XML, or the width-x-height layout of an existing
 * type name.
 */
namespace BelveTra.Revit.Extentions.Forms
{
	using Autodesk.Revit.DB;
	using Autodesk.Revit.DB.Structure;
	using Autodesk.Revit.DB.Architecture;
	using Autodesk.Revit.UI;
	using Autodesk.Revit.UI.Selection;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Windows.Forms;
	using Ac.Mui;
	using BelveTra.ElementUtils;
	using CreateElementUtils = BelveTra.ElementUtils.CreateElementUtils;
	using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;
	using BelveTra.Geometry;
	using BelveTra.Revit.UnitUtilities;
	using BelveTra.Utilities;
	using BelveTra.Revit.Extentions.ExplodeWall;
	using BelveTra.Revit.Extentions.Utilities;
	using BelveTra.Common;
	using BelveTra.ElementExtentions;
	using System.Linq;
	using System.Text.RegularExpressions;
	///  <summary>
	/// «Контроллер».
	/// </summary>
	public class CategoryBrowserController
	{
		// Поля.
		private UIApplication _uiApp;
		/// <summary>
		/// Id of the type picked in the list by itemSelected. The replace handlers pass it on as
		/// the target, and the routines they call cast the element it names to FamilySymbol, so it
		/// must name a type.
		/// </summary>
		private ElementId _selectedElementId;
		/// <summary>
		/// Id of the assembly type picked by assemblySelected or SelectedAssemblyChanged. While it
		/// stays null, replaceAssemblyCall only repairs the windows' existing assembly links
		/// instead of applying a new assembly.
		/// </summary>
		private ElementId _selectedAssemblyId;

		/// <summary>
		/// Filled by the four-argument Initialize. The Resize* methods and the list-taking
		/// FixSelectedWindowsAssemblys replace it with the list they are given, so later handlers
		/// work on that list.
		/// </summary>
		private List<int> _selectedElementsIds; // Выбранные элементы (окна или стены с витражом).

		/// <summary>
		/// Set only by the four-argument Initialize. The window, door, skylight and curtain-wall
		/// replace routines close it once their loops end, so those routines need that overload to
		/// have run.
		/// </summary>
		private System.Windows.Forms.Form _BIDForm;

		public int selectedWindowElementIntId;

		public NewTypeNaming ntn;

		/// <summary>
		/// Chooses between the keep-size routine and the new-size routine in every replace handler.
		/// It starts true and follows the check box through cbKeepOldDimensionsCheckedChanged. The
		/// keep-size curtain-wall routine also reads it when deciding whether to fall back to the
		/// picked window type.
		/// </summary>
		public bool keepOldDimensions = true;

		/// <summary>
		/// When false, the curtain-wall routines delete each wall before placing its window. When
		/// true, the wall stays and the window is placed anyway. Set only through SetAddWindow.
		/// </summary>
		private bool addWindow = false;

		///  <summary>
		/// «Инициализатор класса».
		/// </summary>
		public CategoryBrowserController()
		{
		}

		///  <summary>
		/// «Инициализация».
		/// </summary>
		public void Initialize(UIApplication uiApp, ElementId categoryId, List<int> selectedElementsIds, System.Windows.Forms.Form parentForm)
		{
			// The selection list is kept by reference, so the replace routines see whatever ids
			// the caller's list holds when a button is pressed.
			_uiApp = uiApp;
			_BIDForm = parentForm;
			_selectedElementsIds = selectedElementsIds;
		}

		/// <summary>
		/// Stores only the application. That is enough for the Resize* and Fix* methods that take
		/// their id lists as arguments. The replace routines also need the form and the selection
		/// from the other overload.
		/// </summary>
		public void Initialize(UIApplication uiApp)
		{
			_uiApp = uiApp;
		}

		///  <summary>
		///Событие выбора элемента из списка выбора..
		/// </summary>
		public void itemSelected(Object sender, EventArgs e)
		{
			// Only a single selected row updates the id; with no rows or several rows selected,
			// the previous choice is kept. The row's Tag must hold an ElementId, or the cast
			// throws.
			ListView l = (ListView)sender;
			if (l.SelectedItems.Count == 1)
			{
				_selectedElementId = (ElementId)l.SelectedItems[0].Tag;
			}
		}
		/// <summary>
		/// Событие чеккинга.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void cbKeepOldDimensionsCheckedChanged(Object sender, EventArgs e)
		{
			// The sender is cast to CheckBox, so this handler must be wired only to a check box.
			CheckBox checkBox = (CheckBox)sender;
			keepOldDimensions = checkBox.Checked;
		}
		/// <summary>
		/// Событие по кнопке «Редактировать выбранный тип».
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void editFamilyCall(Object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Флаг добавления нового элемента.
		/// </summary>
		/// <param name="value"></param>
		public void SetAddWindow(bool value) {
			// Read by replaceCurtainWallWithWindowCall, which passes it on to both curtain-wall
			// routines.
			addWindow = value;
		}

		///  <summary>
		/// «Событие по кнопке Заменить выбраный тип».
		/// </summary>
		public void replaceWithWindowCall(Object sender, EventArgs e)
		{
			// Dispatches on keepOldDimensions to the routine that writes each element's old size
			// back, or to the one that only swaps the type. Both read the selection list and the
			// picked type id.
			if (keepOldDimensions)
			{
				replaceWithWindowOldDimension(_selectedElementId);
			}
			else
			{
				replaceWithWindowNewDimension(_selectedElementId);
			}
		}

		///  <summary>
		/// «Замена по кнопке «Заменить выбранный тип. Новое семейство получает размеры выбранного семейства».
		/// </summary>
		public void replaceWithWindowNewDimension(ElementId selectedElementId)
		{
			// The first pass snapshots each selected instance's point, host, facing, hand and
			// rotation before anything changes. The second pass swaps or re-places each instance.
			// Every selected id must name a FamilyInstance with a point location, as the casts
			// assume.
			Document doc = _uiApp.ActiveUIDocument.Document;
			List<SelectedElementsInfo> unpackList = new List<SelectedElementsInfo>();

			foreach (int item in _selectedElementsIds)
			{
				Element el = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, item);
				FamilyInstance old = (FamilyInstance)el;
				LocationPoint locPoint = el.Location as LocationPoint;
				double rotation = locPoint.Rotation;
				XYZ faceOrientation = old.FacingOrientation;
				unpackList.Add(new SelectedElementsInfo(el.Id, locPoint.Point, old.Host, faceOrientation, rotation, old.HandOrientation));
			}

			// Семейство первого в списке.
			Family family = null;
			Element element = CollectorUtils.GetElement(doc, selectedElementId);
			if (element is FamilySymbol)
			{
				FamilySymbol fs = (FamilySymbol)element;
				family = fs.Family;
			}
			else if (element is FamilyInstance)
			{
				FamilyInstance fi = (FamilyInstance)element;
				family = fi.Symbol.Family;
			}

			FamilySymbol fsFamily = (FamilySymbol)element;
			// The hosting behaviour of the target family decides below whether each element can
			// simply change type or must be placed anew.
			FamilyHostingBehavior fhb = (FamilyHostingBehavior)ParameterUtilsAc.GetParameterValue(fsFamily.Family, BuiltInParameter.FAMILY_HOSTING_BEHAVIOR);
			List<int> incorrectlySizedWindowIds = new List<int>();

			foreach (SelectedElementsInfo item in unpackList)
			{
				// Each element gets its own transaction, named after its id, so every replacement
				// is a separate undo step. CantReplaceWarningSwallower is installed as the
				// failures preprocessor, and the failure list is cleared on rollback.
				Transaction trNewType = new Transaction(doc, item.Id.ToString());
				var failOpt = trNewType.GetFailureHandlingOptions();
				failOpt.SetFailuresPreprocessor(new CantReplaceWarningSwallower());
				failOpt.SetClearAfterRollback(true);
				trNewType.SetFailureHandlingOptions(failOpt);

				try
				{
					trNewType.Start();
				}
				catch { }

				Element oldWindow = CollectorUtils.GetElement(doc, item.Id);
				FamilyHostingBehavior oldWindowBehavior = (FamilyHostingBehavior)ParameterUtilsAc.GetParameterValue(((FamilyInstance)oldWindow).Symbol.Family, BuiltInParameter.FAMILY_HOSTING_BEHAVIOR);

				// When the two hosting behaviours differ, the type is not swapped in place. If the
				// target is unhosted, a free instance is placed at the old point on the target's
				// level, then flipped so its facing and hand match the recorded ones.
				if (!(oldWindowBehavior == fhb))
				{
					if (fhb == FamilyHostingBehavior.None)
					{
						FamilyInstance fi = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(doc, item.InsertionPoint, fsFamily, LevelUtils.Level(element), StructuralType.NonStructural);
						if (!fi.FacingOrientation.IsAlmostEqualTo(item.FacingOrientation))
						{
							fi.flipFacing();
						}

						if (fi.CanFlipHand)
						{
							if (!fi.HandOrientation.IsAlmostEqualTo(item.HandOrientation))
							{
								fi.flipHand();
							}
						}

						// The axis runs from the insertion point one unit straight up. Rotating
						// about it by the recorded angle gives the new instance the old plan
						// rotation.
						XYZ ip1 = item.InsertionPoint;
						XYZ ip2 = ip1 + XYZ.BasisZ;
						Line rotationAxis = LineUtils.NewLineBound(ip1, ip2);
						TransformationUtils.RotateElement(doc, fi.Id, rotationAxis, item.Rotation, true);

						incorrectlySizedWindowIds.Add(fi.Id.IntegerValue);
					}

					// Специально добавил условие, если семейство старого окна не размещаемое на хосте.
					if (oldWindowBehavior == FamilyHostingBehavior.None)
					{
						try { trNewType.Commit(); } catch { }
						continue;
					}
				}
				else
				{
					// Same hosting behaviour: ChangeTypeId swaps the type in place, so the element
					// keeps its location and host.
					ElementId idChangedId = oldWindow.ChangeTypeId(fsFamily.Id);
					bool isParameterChanhed = false;
				}

				// After the swap, if the old element carries an assembly link whose size no longer
				// matches the element, a new assembly type of the element's size is made and
				// linked. This happens inside a subtransaction of the element's transaction.
				ElementId assemblyElementId = GetAssemblyId(oldWindow);
				if (assemblyElementId != null)
				{
					Element assemblyElement = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, assemblyElementId);

					if (!IsWindowAndAssemblyEqual(oldWindow.Id, assemblyElementId, doc))
					{
						SubTransaction subTran = new SubTransaction(doc);
						subTran.Start();
						CreateNewAssembly(oldWindow, assemblyElement, doc);
						subTran.Commit();
					}
				}

				try
				{
					trNewType.Commit();
				}
				catch { }
			}
			// The form is closed only after every element has been handled. The four-argument
			// Initialize must have supplied it.
			_BIDForm.Close();
		}

		///  <summary>
		/// «Замена по кнопке «Заменить выбранный тип. Элемент оставляет первоначальные размеры».
		/// </summary>
		public void replaceWithWindowOldDimension(ElementId windowId)
		{
			// The first pass builds a type name and an ElementInsertionInfo (size in project
			// units, point, host, orientation) for each element. The second pass finds or
			// duplicates a type of that size in the target family, swaps or re-places the element,
			// writes its old size back and relinks assemblies.
			Document doc = _uiApp.ActiveUIDocument.Document;
			Element w = CollectorUtils.GetElement(doc, windowId);

			NewTypeNaming ntn = null;
			// The naming scheme is read from the windows or the doors XML file, chosen by the
			// target's category. For any other category ntn stays null and size-based names are
			// used.
			if (w.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
			{
				ntn = (NewTypeNaming)AppDomainUtils.ApplicationData.DeserializeXml(typeof(NewTypeNaming), TypeNamingXML.WindowsTypeNamingFile);
			}
			else if (w.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
			{
				ntn = (NewTypeNaming)AppDomainUtils.ApplicationData.DeserializeXml(typeof(NewTypeNaming), TypeNamingXML.DoorsTypeNamingFile);
			}

			if (ntn != null)
			{
				// A stored Name equal to TypeNamingXML.DefaultString marks that no scheme is set,
				// so it is treated as if no file had been found.
				if (ntn.Name == TypeNamingXML.DefaultString)
				{
					ntn = null;
				}
			}

			FamilySymbol windowFamilysymbolF = (FamilySymbol)w;
			List<ElementInsertionInfo> cache = new List<ElementInsertionInfo>();
			// Suffix counter shared by all elements of this run. It starts at the stored suffix,
			// or at "a" when the stored one is empty, and is moved forward after each name is
			// built so the next element starts past it.
			string str = "";
			if (ntn != null)
			{
				str = ntn.Suffix;
				if (str == "")
				{
					str = "a";
				}
			}

			foreach (int item in _selectedElementsIds)
			{
				Element el = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, item);
				FamilyInstance window = (FamilyInstance)el;
				FamilySymbol windowFamilysymbol = window.Symbol;
				string newTypeName = "";
				if (ntn == null)
				{
					// Without a scheme, the name comes from the element's own width and height,
					// laid out like its current type name. A numeric suffix makes it unique in the
					// target family.
					newTypeName = FormatDefaultName(windowFamilysymbol, el, windowFamilysymbolF.Family, doc);
				}
				else
				{
					// The suffix is advanced until ElementNamingUtils.isValidSymbol accepts it for
					// the target family. Then Name + Separator + suffix is built and the counter
					// is advanced once more. For example, Name "W", Separator "-" and an accepted
					// suffix "c" give "W-c".
					while (!ElementNamingUtils.isValidSymbol(ntn.Separator, str, windowFamilysymbolF.Family))
					{
						str = StringUtils.getNextSymbolFromSymbol(str);
					}

					newTypeName = ntn.Name + ntn.Separator + str;
					str = StringUtils.getNextSymbolFromSymbol(str);
				}

				// FamilyFS keeps the element's old type. The assembly step below compares that
				// type's size with the linked assembly.
				ElementInsertionInfo eif = getElementInsertionInfo(window, newTypeName);
				eif.FamilyFS = windowFamilysymbol;
				cache.Add(eif);
			}

			// Same element as w: the picked target type, read again for its family and its own
			// assembly link.
			Element assemblyElement = CollectorUtils.GetElement(doc, windowId);
			FamilySymbol assemblyType = (FamilySymbol)assemblyElement;
			Family assemblyFamily = assemblyType.Family;

			ElementId assId = GetAssemblyId(assemblyElement);
			List<int> changedWindowsCache = new List<int>();

			// Second pass: one transaction per element, named "type name - element id", with the
			// same failure handling as the new-size routine.
			foreach (ElementInsertionInfo info in cache)
			{
				Transaction tr = new Transaction(doc, info.Name + " - " + info.Id.ToString());

				var failOpt = tr.GetFailureHandlingOptions();
				try
				{
					failOpt.SetFailuresPreprocessor(new CantReplaceWarningSwallower());

					failOpt.SetClearAfterRollback(true);
					tr.SetFailureHandlingOptions(failOpt);
					try
					{
						tr.Start();
					}
					catch { }
				}
				catch { }

				FamilySymbol fs = null;

				// Without an assembly link on the target, a type of the same project-unit size is
				// searched in the target family. The fallback is the family's first type, and only
				// when its width and height are both zero. With a link, the type must also be
				// linked to an assembly from the same family as the target's assembly, of matching
				// or zero size.
				if (assId == null)
				{
					fs = FindFamilySymbolInFamily(assemblyFamily, info, doc);
				}
				else
				{
					fs = FindFamilySymbolInFamilyHavingAssemblyNew(assemblyFamily, assId, info.Length, info.Heigth);
				}

				// No fitting type: the target type is duplicated under the planned name. If that
				// name is taken, " 1", " 2" and so on are appended until IsFamilyTypeNameValid
				// accepts one. With "1200x1500" and "1200x1500 1" taken, the copy is named
				// "1200x1500 2".
				if (fs == null)
				{
					SubTransaction tran = new SubTransaction(_uiApp.ActiveUIDocument.Document);
					tran.Start();
					if (FamilySymbolUtilities.IsFamilyTypeNameValid(info.Name, assemblyType.Family))
					{
						fs = (FamilySymbol)(assemblyType.Duplicate(info.Name));
					}
					else
					{
						int i = 1;
						string tempTypeName = info.Name;
						tempTypeName = tempTypeName + " " + i;

						while (!FamilySymbolUtilities.IsFamilyTypeNameValid(tempTypeName, assemblyType.Family))
						{
							tempTypeName = info.Name;
							// Суффикс.
							i++;
							// Прибавляем к С800
							tempTypeName = tempTypeName + " " + i;
						}

						fs = (FamilySymbol)(assemblyType.Duplicate(tempTypeName));
					}

					try
					{
						tran.Commit();
					}
					catch { }

					// Sizes are held in project units and are converted back to the API's internal
					// units before they are written to the new type.
					double dWidthNew = info.Length.Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);
					double dHeightNew = info.Heigth.Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);

					ParameterUtilsAc.SetParameterValue(fs, BuiltInParameter.WINDOW_HEIGHT, dHeightNew);
					ParameterUtilsAc.SetParameterValue(fs, BuiltInParameter.WINDOW_WIDTH, dWidthNew);

					// If the new type carries an assembly link, the assembly side is brought in
					// step below.
					ElementId fsAssemblyId = GetAssemblyId(fs);

					// Пересоздаем сборку.
					if (fsAssemblyId != null)
					{
						Element oldAssembly = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, assId);
						FamilySymbol assemblyFS = (FamilySymbol)oldAssembly;

						bool idIsReplaced = true;

						// When the old type's size differs from the target's assembly and that
						// assembly's size is read-only, the new type is linked to that assembly as
						// it is. Otherwise idIsReplaced stays true, and an assembly type of the
						// element's size is found in the assembly family or created.
						if (!IsWindowAndAssemblyEqual(info.FamilyFS.Id, assId, doc))
						{
							if (IsWidthAndHeightReadOnlyNoMessageBox(assId, doc))
							{
								CreateFromExistingAssembly(fs, assemblyFS, doc);
								idIsReplaced = false;
							}
						}

						if (idIsReplaced)
						{
							Element oldAss = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, assId);
							FamilySymbol oldAssFS = (FamilySymbol)oldAss;

							FamilySymbol foundFamilySymbol = FindFamilySymbolInFamily(oldAssFS.Family, info.Length, info.Heigth, doc);

							SubTransaction tran2 = new SubTransaction(_uiApp.ActiveUIDocument.Document);
							tran2.Start();

							if (foundFamilySymbol == null)
							{
								// Создаем.
								CreateNewAssembly(fs, oldAss, doc);

							}
							else
							{
								// Используем имеющуюся.
								CreateFromExistingAssembly(fs, foundFamilySymbol, doc);
							}

							try
							{
								tran2.Commit();
							}
							catch { }
						}
					}
				}
				else
				{
					ElementId fsAssemblyId = GetAssemblyId(fs);

					// Пересоздаем сборку.
					if (fsAssemblyId != null)
					{
						// An existing type was found. Its assembly is looked up from the target's
						// link, or from the type's own link when the target has none, and relinked
						// to an assembly type of the element's size.
						Element oldAssembly = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, assId ?? fsAssemblyId);
						FamilySymbol assemblyFS = (FamilySymbol)oldAssembly;

						FamilySymbol foundFamilySymbol = FindFamilySymbolInFamily(assemblyFS.Family, info.Length, info.Heigth, doc);

						SubTransaction tran2 = new SubTransaction(_uiApp.ActiveUIDocument.Document);
						tran2.Start();

						if (foundFamilySymbol == null)
						{
							// Создаем.
							CreateNewAssembly(fs, oldAssembly, doc);
						}
						else
						{
							// Используем имеющуюся.
							CreateFromExistingAssembly(fs, foundFamilySymbol, doc);
						}

                        try
                        {
                            tran2.Commit();
                        }
                        catch { }
                    }
				}

				// A temporary model line is drawn between the two points stored for the element
				// before the element is replaced.
				ModelLine modelLine = DrawUtils.DrawLine(doc, info.TempLinePoint1, info.TempLinePoint2);

				Element ifYouReplace = CollectorUtils.GetElement(doc, info.Id);

				// The hosting behaviours of the element's current family and of the chosen type's
				// family decide whether the type can be swapped in place.
				FamilyHostingBehavior oldinfBehaviour = (FamilyHostingBehavior)ParameterUtilsAc.GetParameterValue(((FamilyInstance)ifYouReplace).Symbol.Family, BuiltInParameter.FAMILY_HOSTING_BEHAVIOR);
				FamilyHostingBehavior newinfBehaviour = (FamilyHostingBehavior)ParameterUtilsAc.GetParameterValue(fs.Family, BuiltInParameter.FAMILY_HOSTING_BEHAVIOR);

				if (!(newinfBehaviour == oldinfBehaviour))
				{
					// Unhosted target: the line and the old element are deleted. A free instance
					// is placed at the stored point on the target's level, given the old width and
					// height, and flipped and rotated to match the old facing, hand and rotation.
					if (newinfBehaviour == FamilyHostingBehavior.None)
					{
						DocumentUtils.DeleteElement(doc, modelLine);
						DocumentUtils.DeleteElement(doc, info.Id);
						FamilyInstance newInfFI = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(doc, info.InsertionPoint, fs, LevelUtils.Level(assemblyElement), StructuralType.NonStructural);

						double windowWidthNew = info.Length.Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);
						double windowHeightNew = info.Heigth.Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);

						// Устанавливаем размеры.
						ParameterUtilsAc.SetParameterValue(newInfFI, BuiltInParameter.WINDOW_HEIGHT, windowHeightNew);
						ParameterUtilsAc.SetParameterValue(newInfFI, BuiltInParameter.WINDOW_WIDTH, windowWidthNew);
						if (!newInfFI.FacingOrientation.IsAlmostEqualTo(info.Direction))
						{
							newInfFI.flipFacing();
						}

						if (newInfFI.CanFlipHand)
						{
							if (!newInfFI.HandOrientation.IsAlmostEqualTo(info.HandOrientation))
							{
								newInfFI.flipHand();
							}
						}

						// Поворачиваем окно.
						XYZ ip1 = info.InsertionPoint;
						XYZ ip2 = ip1 + XYZ.BasisZ;
						Line rotationAxis = LineUtils.NewLineBound(ip1, ip2);
						TransformationUtils.RotateElement(doc, newInfFI.Id, rotationAxis, info.Rotation, true);
					}

					// The old element was unhosted and the target differs: the line is deleted,
					// the transaction committed, and the loop continues with the next element.
					if (oldinfBehaviour == FamilyHostingBehavior.None)
					{
						DocumentUtils.DeleteElement(doc, modelLine);
						try { tr.Commit(); } catch { }
						continue;
					}
				}
				else
				{
					// Same hosting: the type is swapped in place, and the old width and height are
					// written back onto the instance. This is how this routine keeps each
					// element's size.
					ifYouReplace.ChangeTypeId(fs.Id);

					double windowWidthNew = info.Length.Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);
					double windowHeightNew = info.Heigth.Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);
					ParameterUtilsAc.SetParameterValue(ifYouReplace, BuiltInParameter.WINDOW_HEIGHT, windowHeightNew);
					ParameterUtilsAc.SetParameterValue(ifYouReplace, BuiltInParameter.WINDOW_WIDTH, windowWidthNew);
					DocumentUtils.DeleteElement(doc, modelLine);

				}
				try
				{
					tr.Commit();
				}
				catch { }

			}

			// The naming record is written back to the file it came from. When no scheme was in
			// use, a record with DefaultString in every field is written, so the next run again
			// falls back to size-based names.
			if (ntn != null)
			{
				if (w.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
				{
					AppDomainUtils.ApplicationData.SerializeXml(ntn, TypeNamingXML.WindowsTypeNamingFile);
				}
				else if (w.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
				{
					AppDomainUtils.ApplicationData.SerializeXml(ntn, TypeNamingXML.DoorsTypeNamingFile);
				}
			}
			else
			{
				ntn = new NewTypeNaming(TypeNamingXML.DefaultString, TypeNamingXML.DefaultString, TypeNamingXML.DefaultString);

				if (w.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
				{
					AppDomainUtils.ApplicationData.SerializeXml(ntn, TypeNamingXML.WindowsTypeNamingFile);
				}
				else if (w.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
				{
					AppDomainUtils.ApplicationData.SerializeXml(ntn, TypeNamingXML.DoorsTypeNamingFile);
				}
			}

			_BIDForm.Close();
		}

		public static ElementId GetAssemblyId(Element window)
		{
			// Reads the assembly link from both the instance and its type; for a type, both reads
			// hit the same element. If only one is set, it wins; equal values are returned; two
			// different values, or none, give null. Any other element kind also gives null. For
			// example, an unset instance with its type linked to 5 gives 5; instance 5 with type 7
			// gives null.
			ElementId assemblyId = null;
			ElementId uId = null;

			if (window is FamilyInstance)
			{
				FamilyInstance fi = (window as FamilyInstance);
				uId = (ElementId)ParameterUtilsAc.GetParameterValue(fi, WindowsAssemblyName.AssemblyParameterName);
				assemblyId = (ElementId)ParameterUtilsAc.GetParameterValue(fi.Symbol, WindowsAssemblyName.AssemblyParameterName);
			}
			else if (window is FamilySymbol)
			{
				uId = (ElementId)ParameterUtilsAc.GetParameterValue(window, WindowsAssemblyName.AssemblyParameterName);
				assemblyId = (ElementId)ParameterUtilsAc.GetParameterValue((FamilySymbol)window, WindowsAssemblyName.AssemblyParameterName);
			}

			if (assemblyId != null && uId == null)
			{
				return assemblyId;
			}
			else if (assemblyId == null && uId != null)
			{
				return uId;
			}
			else if (assemblyId != null && uId != null)
			{
				if (assemblyId == uId)
				{
					return uId;
				}
				else
				{
					return null;
				}
			}

			return null;
		}

		///  <summary>
		/// «Событие по кнопке «Заменить выбранный тип. Арка».
		/// </summary>
		public void replaceWithDoorCall(Object sender, EventArgs e)
		{
			// Door button: same dispatch as the window button, so doors go through the window
			// routines.
			if (keepOldDimensions)
			{
				replaceWithWindowOldDimension(_selectedElementId);
			}
			else
			{
				replaceWithWindowNewDimension(_selectedElementId);
			}
		}

		public void btOkSmartDetails_Click(Object sender, EventArgs e)
		{

		}
		///  <summary>
		/// «Событие по кнопке «Заменить выбранный тип. Мансардное окно».
		/// </summary>
		public void replaceWithSkylightCall(Object sender, EventArgs e)
		{
			// Skylight button: same dispatch as the window button, so skylights go through the
			// window routines.
			if (keepOldDimensions)
			{
				replaceWithWindowOldDimension(_selectedElementId);
			}
			else
			{
				replaceWithWindowNewDimension(_selectedElementId);
			}
		}

		///  <summary>
		/// «Событие по кнопке «Заменить витраж на окна с сохранением размера».
		/// </summary>
		public void replaceCurtainWallWithWindowCall(Object sender, EventArgs e)
		{
			// Curtain-wall button. The selected ids must name walls, and addWindow decides whether
			// each wall is kept.
			if (keepOldDimensions)
			{
				replaceCurtainWallWithWindowsOldDimension(_selectedElementId, addWindow);
			}
			else
			{
				replaceCurtainWallWithWindowsNewDimension(_selectedElementId, addWindow);
			}
		}

		///  <summary>
		/// «Замена витража с сохранением размера».
		/// </summary>
		public void replaceCurtainWallWithWindowsOldDimension(ElementId windowId, bool addWindow)
		{
			// The first pass measures each curtain wall, names the window, finds a parallel
			// non-curtain wall near it to host the window, and records the placement. The second
			// pass finds or creates a window type of the wall's size and places it.
			Document doc = _uiApp.ActiveUIDocument.Document;
			Autodesk.Revit.ApplicationServices.Application app = doc.Application;
			UIDocument uiDoc = new UIDocument(doc);

			List<ElementInsertionInfo> cache = new List<ElementInsertionInfo>();

			// Only the windows naming file is read here, whatever the target's category.
			NewTypeNaming ntn = (NewTypeNaming)AppDomainUtils.ApplicationData.DeserializeXml(typeof(NewTypeNaming), TypeNamingXML.WindowsTypeNamingFile);
			if (ntn != null)
			{
				if (ntn.Name == TypeNamingXML.DefaultString)
				{
					ntn = null;
				}
			}

			// Окно для именования.
			Element windowElement = CollectorUtils.GetElement(doc, windowId);
			FamilySymbol windowFamilysymbolF = (FamilySymbol)windowElement;
			string str = "";
			if (ntn != null)
			{
				// GetLastSymbol gives "1", "A" or "a" depending on the kind of the stored suffix.
				// The loop below moves it forward for each wall.
				str = GetLastSymbol(ntn, windowFamilysymbolF);
			}

			// The decompose configuration chooses, in FindWallToPaceTo, which wall layer should
			// host the window.
			DecomposeWallsConfiguration dwc = DecomposeWallsConfiguration.GetConfiguration();

			foreach (int item in _selectedElementsIds)
			{
				Element w = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, item);
				Wall wall = (Wall)w;
				// These formatted strings are passed to GetWithoutEmptyDecimals, which overwrites
				// them from the numbers. Only the numeric length and height end up in the name.
				string width = ParameterUtilsAc.GetParameter(wall, BuiltInParameter.CURVE_ELEM_LENGTH).AsValueString();
				string height = ParameterUtilsAc.GetParameter(wall, BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsValueString();

				double length = (double)ParameterUtilsAc.GetParameterValue(wall, BuiltInParameter.CURVE_ELEM_LENGTH);
				double heigth = (double)ParameterUtilsAc.GetParameterValue(wall, BuiltInParameter.WALL_USER_HEIGHT_PARAM);

				// Wall length and unconnected height are converted from internal units to the
				// document's length units and rounded to two decimals. They become the window's
				// width and height for this wall.
				GetWidthAndHeightAsProjectUnits(wall, out length, out heigth, length, heigth, doc);

				double offset = (double)ParameterUtilsAc.GetParameterValue(wall, BuiltInParameter.WALL_BASE_OFFSET);

				string newTypeName = "";

				// Имя окна.

				if (ntn == null)
				{
					// Without a scheme, the name is width, separator and height, laid out like the
					// wall's name. For a wall named "2400 x 2700 Glass" that measures 3000 by
					// 2500, the pattern yields first " ", separator "x" and second " Glass", so
					// the name is "3000 x 2500 Glass".
					GetWithoutEmptyDecimals(length, heigth, ref width, ref height);
					string PRE, POST, MAIN;
					PRE = string.Empty;
					POST = string.Empty;
					MAIN = string.Empty;
					FindUnitNameAddin(wall.Name, ref PRE, ref POST, ref MAIN);

					// With no width-x-height pattern in the wall's name, MAIN stays empty and "x"
					// is used, giving names such as "3000x2500".
					if (MAIN == "")
					{
						MAIN = "x";
					}

					// A prefix made only of spaces collapses to one space, which is then put on
					// both sides of the separator. Any other prefix loses its spaces and is placed
					// only before the separator.
					if (PRE.Length > 0)
					{
						PRE = PRE.Replace(" ", "");
						if (PRE == "")
						{
							PRE = " ";
						}
					}
					if (PRE == " ")
					{
						newTypeName = width + PRE + MAIN + PRE + height + POST;
					}
					else
					{
						newTypeName = width + PRE + MAIN + height + POST;
					}
				}
				else
				{
					while (!ElementNamingUtils.isValidSymbol(ntn.Separator, str, windowFamilysymbolF.Family))
					{
						str = StringUtils.getNextSymbolFromSymbol(str);
					}

					newTypeName = ntn.Name + ntn.Separator + str;
					str = StringUtils.getNextSymbolFromSymbol(str);
				}

				LocationCurve wallCurve = wall.Location as LocationCurve;

				Line lWall = wallCurve.Curve as Line;

				// Середина витражной стены по длине.
				XYZ wallMid = CurveUtils.GetMiddlePointOfCurve(lWall);

				// The raised midpoint is the wall midpoint with the base offset added to Z. It
				// starts the host search, and the insertion point is projected from it.
				XYZ pointCWMidllePlusOffset = new XYZ(wallMid.X, wallMid.Y, wallMid.Z + offset);

				// Walls whose bounding box meets the curtain wall's box in the active view are the
				// host candidates.
				BoundingBoxXYZ cwBB = wall.get_BoundingBox(doc.ActiveView);
				Outline cwOutline = new Outline(cwBB.Min, cwBB.Max);

				// Create a filter that uses the outline.
				BoundingBoxIntersectsFilter filter = new BoundingBoxIntersectsFilter(cwOutline);

				// Use the filter to construct a FilteredElementCollector.
				FilteredElementCollector collector = new FilteredElementCollector(doc);

				IList<Element> wWall = collector.WherePasses(filter).
									OfCategory(BuiltInCategory.OST_Walls).ToElements();

				XYZ sidePoint = null;

				XYZ point2 = new XYZ(pointCWMidllePlusOffset.X, pointCWMidllePlusOffset.Y, pointCWMidllePlusOffset.Z);

				ElementInsertionInfo eif = new ElementInsertionInfo();
				List<Wall> possibleHostForCWall = new List<Wall>();

				// Куда смотрит витраж.
				XYZ curtWallOrient = wall.Orientation;

				// Относительный вектор смещения.
				XYZ curtWallOrient2 = curtWallOrient;
				// curtWallOrient2 is the wall orientation reversed, unless the wall is flipped.
				// The host search treats it as the positive side.
				if (!wall.Flipped)
				{
					curtWallOrient2 = curtWallOrient2.Negate();
				}

				bool foundHostWall = false;

				// For each non-curtain wall in the box, point2 is pushed out by that wall's
				// thickness and a bound line from the raised midpoint is tried; if the line cannot
				// be made, the wall is skipped. Walls whose location line is parallel to the
				// curtain wall become candidates, and point2 is reset for the next wall.
				foreach (Element trWall in wWall)
				{
					if (trWall is Wall)
					{
						if ((((Wall)trWall).WallType.Kind != WallKind.Curtain))
						{
							// Находим все стены, пересекаемые осью витража.
							LocationCurve wallCurve2 = ((Wall)trWall).Location as LocationCurve;

							Line l = wallCurve2.Curve as Line;

							XYZ l1 = ((Wall)trWall).Orientation;

							XYZ l2 = (CurveUtils.GetEndPoint(lWall, 0) - CurveUtils.GetEndPoint(lWall, 1)).Normalize();

							Wall w2 = (Wall)trWall;
							double wallThickness = GetWallThickness(w2);
							point2 += curtWallOrient * wallThickness;

							Line testWallLine = null;

							try
							{
								testWallLine = LineUtils.NewLineBound(pointCWMidllePlusOffset, point2);
							}
							catch (Exception bouns)
							{
								continue;
							}

							List<Face> faces = new List<Face>();
							List<XYZ> ips = IntersectionUtils.FindIntersectionsMethod(lWall, trWall, ref faces, _uiApp);

							// Если в поиск сов падают две паралельные стены - то выдаем пользователю сообщение.
							if (LineUtils.IsLinesParallel(l, lWall))
							{
								possibleHostForCWall.Add(w2);
							}

							point2 = pointCWMidllePlusOffset;
						}
					}
				}

				XYZ middlePoint = null;

				// A type parameter "external_layer" equal to 0 sets toExternal, which makes the
				// closest-wall search choose the farthest candidate instead.
				Parameter externalLayerIndicator = ParameterUtilsAc.GetParameter(windowFamilysymbolF, "external_layer");
				bool toExternal = false;

				if (externalLayerIndicator != null)
				{
					if (externalLayerIndicator.AsInteger() == 0)
					{
						toExternal = true;
					}
				}

				// With at least one candidate, a host is chosen, and foundHostWall is set true
				// even if the chosen strategy left Host null. The insertion point is the raised
				// midpoint projected onto the host's location line, keeping the raised Z. Without
				// a host it is the raised midpoint itself.
				if (!(possibleHostForCWall.Count < 1))
				{
					FindWallToPaceTo(dwc, pointCWMidllePlusOffset, ref point2, eif, possibleHostForCWall, curtWallOrient2, ref foundHostWall, toExternal);

					foundHostWall = true;
					eif.FacingFliped = wall.Flipped;
					eif.Direction = curtWallOrient;
					middlePoint = pointCWMidllePlusOffset;

					if (eif.Host != null)
					{
						if (eif.Host.Location is LocationCurve)
						{
							middlePoint = (eif.Host.Location as LocationCurve).Curve.Project(pointCWMidllePlusOffset).XYZPoint;

							middlePoint = new XYZ(middlePoint.X, middlePoint.Y, pointCWMidllePlusOffset.Z);
						}
					}
				}
				else
				{
					foundHostWall = false;
				}

				// No parallel candidate: a warning naming the wall id is shown. OK is the only
				// button, so the wall is skipped.
				if (!foundHostWall)
				{
					string message = Localization.GetString("messageCurrtainWallDoesNotHaveHost");
					message = string.Format(message, wall.Id.ToString());

					string caption = Localization.GetString("messageBoxCaptionCurrtainWallDoesNotHaveHostError");

					DialogResult MessageBoxResult = MessageBox.Show(
													message,
													caption,
													MessageBoxButtons.OK,
													MessageBoxIcon.Warning,
													MessageBoxDefaultButton.Button1);

					if (MessageBoxResult == DialogResult.OK)
					{
						continue;
					}
				}

				// The record keeps the size in project units, the raised midpoint and the probe
				// point for the temporary line, and the facing data set above.
				eif.Id = wall.Id;
				eif.Name = newTypeName;
				eif.Length = length;
				eif.Heigth = heigth;
				eif.BaseOffset = offset;
				eif.InsertionPoint = middlePoint;
				eif.TempLinePoint1 = pointCWMidllePlusOffset;
				eif.TempLinePoint2 = point2;

				try
				{
					// Rotation is copied only when the target element has a point location;
					// otherwise it keeps its default.
					LocationPoint windowLocationPoint = windowElement.Location as LocationPoint;
					if (windowLocationPoint != null)
					{
						eif.Rotation = windowLocationPoint.Rotation;
					}
				}
				catch (Exception rotationOnWindow)
				{
				}

				cache.Add(eif);
			}

			Element assemblyElement = CollectorUtils.GetElement(doc, windowId);
			FamilySymbol assemblyFamilysymbol = (FamilySymbol)assemblyElement;
			Family assemblyFamily = assemblyFamilysymbol.Family;

			List<int> changedWindowsCache = new List<int>();


			// Second pass: one transaction per wall, with the same failure handling as the window
			// routines.
			foreach (ElementInsertionInfo info in cache)
			{
				Transaction tr = new Transaction(doc, info.Name + " - " + info.Id.ToString());
				var failOpt = tr.GetFailureHandlingOptions();
				failOpt.SetFailuresPreprocessor(new CantReplaceWarningSwallower());
				failOpt.SetClearAfterRollback(true);

				tr.SetFailureHandlingOptions(failOpt);
				try
				{
					tr.Start();
				}
				catch { }

				FamilySymbol fs = null;

				// The picked type's assembly link selects the search. With a read-only assembly
				// size, a type linked into the same assembly family is enough. Otherwise the
				// linked assembly must also match the size or be zero-sized.
				ElementId assId = GetAssemblyId(assemblyElement);

				if (assId != null)
				{
					if (IsWidthAndHeightReadOnlyNoMessageBox(assId, doc))
					{
						fs = FindFamilySymbolInFamilyHavingWxHAndAssemblyFamily(assemblyFamily, assId, info.Length, info.Heigth);
					}
					else
					{
						fs = FindFamilySymbolInFamilyHavingAssemblyNew(assemblyFamily, assId, info.Length, info.Heigth);
					}
				}
				else
				{
					// Without an assembly link, a type of the wall's size is searched. For window
					// families in keep-size mode, the picked type replaces the result whenever
					// none was found or a different one was. Any error there is ignored.
					fs = FindFamilySymbolInFamily(assemblyFamily, info, doc);
					try
					{
						if ((assemblyFamily.Category.Id).IntegerValue == (int)BuiltInCategory.OST_Windows && keepOldDimensions && (fs == null || (windowId != ElementId.InvalidElementId && fs.Id != windowId)))
						{
							fs = assemblyFamilysymbol;
						}
					}
					catch { }
				}

				// No type: the picked type is duplicated under the planned name, or under that
				// name with " 1", " 2" and so on, and given the wall's size. Regenerate runs after
				// the duplicate and again after the sizes are set.
				if (fs == null)
				{
					// Создаем тип окна.
					SubTransaction tranNew = new SubTransaction(doc);
					tranNew.Start();

					if (FamilySymbolUtilities.IsFamilyTypeNameValid(info.Name, assemblyFamilysymbol.Family))
					{
						fs = (FamilySymbol)(assemblyFamilysymbol.Duplicate(info.Name));
					}
					else
					{
						int i = 1;
						string tempTypeName = info.Name;
						tempTypeName = tempTypeName + " " + i;

						while (!FamilySymbolUtilities.IsFamilyTypeNameValid(tempTypeName, assemblyFamilysymbol.Family))
						{
							tempTypeName = info.Name;
							// Суффикс.
							i++;
							// Прибавляем к С800
							tempTypeName = tempTypeName + " " + i;
						}

						fs = (FamilySymbol)(assemblyFamilysymbol.Duplicate(tempTypeName));
					}

					tranNew.Commit();

					doc.Regenerate();

					double widthNew = info.Length.Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);
					double heightNew = info.Heigth.Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);

					ParameterUtilsAc.SetParameterValue(fs, BuiltInParameter.WINDOW_HEIGHT, heightNew);
					ParameterUtilsAc.SetParameterValue(fs, BuiltInParameter.WINDOW_WIDTH, widthNew);

					doc.Regenerate();
				}

				ModelLine modelLine = null;

				try
				{
					modelLine = DrawUtils.DrawLine(doc, info.TempLinePoint1, info.TempLinePoint2);
				}
				catch { }

				// Unless addWindow is set, the wall is deleted and the transaction is committed
				// and restarted, so the deletion is committed before the window is placed.
				if (!addWindow)
				{
					DocumentUtils.DeleteElement(doc, info.Id);
					try
					{
						tr.Commit();
						tr.Start();
					}
					catch { }
				}


				// Доделываем.
				int hostingBehaviour = (int)ParameterUtilsAc.GetParameterValue(assemblyFamily, BuiltInParameter.FAMILY_HOSTING_BEHAVIOR);
				List<int> changedWindowsIds1 = new List<int>();

				ElementId result = null;
				// Hosting behaviour 0 is treated as unhosted: the window is placed free at the
				// insertion point, on the level LevelUtils gives for the picked type. Any other
				// value places it on the chosen host wall.
				if (hostingBehaviour == 0)
				{
					FamilyInstance fiAssemblyInstance = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(doc, info.InsertionPoint, fs, LevelUtils.Level(assemblyElement), StructuralType.NonStructural);

					double windowWidthNew = info.Length.Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);
					double windowHeightNew = info.Heigth.Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);

					// Устанавливаем размеры.
					ParameterUtilsAc.SetParameterValue(fiAssemblyInstance, BuiltInParameter.WINDOW_HEIGHT, windowHeightNew);
					ParameterUtilsAc.SetParameterValue(fiAssemblyInstance, BuiltInParameter.WINDOW_WIDTH, windowWidthNew);

					// Facing rule: for an unflipped curtain wall the window must face against the
					// wall orientation; for a flipped one it must face along it. When the rule is
					// broken, facing and hand are flipped together.
					if (!info.FacingFliped)
					{
						if (fiAssemblyInstance.FacingOrientation.IsAlmostEqualTo(info.Direction))
						{
							fiAssemblyInstance.flipFacing();
							fiAssemblyInstance.flipHand();
						}
					}
					else
					{
						if (!fiAssemblyInstance.FacingOrientation.IsAlmostEqualTo(info.Direction))
						{
							fiAssemblyInstance.flipFacing();
							fiAssemblyInstance.flipHand();
						}
					}

					// After the hand check, the turn still needed is the angle on the XY plane
					// from the current facing to the wanted one, measured about +Z. Facing (1,0,0)
					// with wanted (0,1,0) gives π/2, applied about a vertical axis through the
					// insertion point.
					FixFamilyInstanceHandOrientation(fiAssemblyInstance, info);

					// Поворачиваем окно.
					double angle = fiAssemblyInstance.FacingOrientation.AngleOnPlaneTo(info.FacingFliped ? info.Direction : info.Direction.Negate(), XYZ.BasisZ);
					XYZ ip1 = info.InsertionPoint;
					XYZ ip2 = ip1 + XYZ.BasisZ;
					Line rotationAxis = LineUtils.NewLineBound(ip1, ip2);
					TransformationUtils.RotateElement(doc, fiAssemblyInstance.Id, rotationAxis, angle, true);

					changedWindowsIds1.Add(fiAssemblyInstance.Id.IntegerValue);

					changedWindowsCache.Add(fiAssemblyInstance.Id.IntegerValue);
					result = fiAssemblyInstance.Id;
				}
				else
				{
					// Hosted case: the window is placed on info.Host at the host's level and given
					// the size, then its point is set to the stored insertion point. If that
					// throws, a localized warning is shown and the window stays where host
					// placement put it.
					FamilyInstance fiAssemblyInstance = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(doc, info.InsertionPoint, fs, info.Host, LevelUtils.Level(info.Host), StructuralType.NonStructural);

					double windowWidthNew = info.Length.Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);
					double windowHeightNew = info.Heigth.Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);

					// Устанавливаем размеры.
					ParameterUtilsAc.SetParameterValue(fiAssemblyInstance, BuiltInParameter.WINDOW_HEIGHT, windowHeightNew);
					ParameterUtilsAc.SetParameterValue(fiAssemblyInstance, BuiltInParameter.WINDOW_WIDTH, windowWidthNew);

					TransformationUtils.MoveElement(fiAssemblyInstance, XYZ.Zero, true);

					LocationPoint loc = fiAssemblyInstance.Location as LocationPoint;
					if (loc != null)
					{
						if(!loc.IsReadOnly)
						{
							try
							{
								loc.Point = info.InsertionPoint;
							}
							catch (Exception exc)
							{
								string message = Localization.GetString("messageCantSetLocationPoint");

								string caption = Localization.GetString("messageBoxCaptionMessage");

								DialogResult MessageBoxResult = MessageBox.Show(
																message,
																caption,
																MessageBoxButtons.OK,
																MessageBoxIcon.Warning,
																MessageBoxDefaultButton.Button1);

								if (MessageBoxResult == DialogResult.OK)
								{
								}
							}

						}
					}

					if (!info.FacingFliped)
					{
						if (fiAssemblyInstance.FacingOrientation.IsAlmostEqualTo(info.Direction))
						{
							fiAssemblyInstance.flipFacing();
							fiAssemblyInstance.flipHand();
						}
					}
					else
					{
						if (!fiAssemblyInstance.FacingOrientation.IsAlmostEqualTo(info.Direction))
						{
							fiAssemblyInstance.flipFacing();
							fiAssemblyInstance.flipHand();
						}
					}

					FixFamilyInstanceHandOrientation(fiAssemblyInstance, info);

					changedWindowsIds1.Add(fiAssemblyInstance.Id.IntegerValue);

					changedWindowsCache.Add(fiAssemblyInstance.Id.IntegerValue);
					result = fiAssemblyInstance.Id;
				}

				// Удаляем временную линию.
				DocumentUtils.DeleteElement(doc, modelLine);

				// Fix assembly sizes.
				if (assId != null)
				{
					// With an assembly linked to the picked type and a writable assembly size, the
					// new window's own link is checked against its size. It is then relinked to a
					// matching assembly type or to a newly created one.
					if (!IsWidthAndHeightReadOnlyNoMessageBox(assId, doc))
					{
						Element win = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, result);
						FamilyInstance fiN = (FamilyInstance)win;
						FamilySymbol fsNN = fiN.Symbol;

						ElementId assemblyId = GetAssemblyId(fiN);

						Element oldAssembly = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, assemblyId);
						FamilySymbol assemblyFS = (FamilySymbol)oldAssembly;

						if (!IsWindowAndAssemblyEqual(result, assemblyFS.Id, doc))
						{
							double tempWidth = 0;
							double tempHeight = 0;

							GetDimensions(win, ref tempWidth, ref tempHeight, doc);

							FamilySymbol foundFamilySymbol = FindFamilySymbolInFamily(assemblyFS.Family, tempWidth, tempHeight, doc);
							SubTransaction tran3 = new SubTransaction(_uiApp.ActiveUIDocument.Document);

							tran3.Start();


							if (foundFamilySymbol == null)
							{
								// Создаем.
								CreateNewAssembly(win, oldAssembly, doc);

							}
							else
							{
								// Используем имеющуюся.
								CreateFromExistingAssembly(fiN, foundFamilySymbol, doc);
							}

							tran3.Commit();
						}
					}
				}


				// ResizeAssemblyByWindowOne opens no transaction of its own, so it runs inside
				// this wall's transaction on the new window alone.
				List<int> changedWindowsCache2 = new List<int>();
				changedWindowsCache2.Add(result.IntegerValue);
				bool resizeResult = ResizeAssemblyByWindowOne(changedWindowsCache2);

                try
                {
                    tr.Commit();
                }
                catch { }
            }

			// The naming record is always written back to the windows file; a DefaultString record
			// stands for "no scheme".
			if (ntn != null)
			{
				AppDomainUtils.ApplicationData.SerializeXml(ntn, TypeNamingXML.WindowsTypeNamingFile);
			}
			else
			{
				ntn = new NewTypeNaming(TypeNamingXML.DefaultString, TypeNamingXML.DefaultString, TypeNamingXML.DefaultString);

				AppDomainUtils.ApplicationData.SerializeXml(ntn, TypeNamingXML.WindowsTypeNamingFile);
			}

			_BIDForm.Close();
		}

		private void FindWallToPaceTo(DecomposeWallsConfiguration dwc, XYZ pointCWMidllePlusOffset, ref XYZ point2, ElementInsertionInfo info, List<Wall> possibleHostForCWall, XYZ curtWallOrient, ref bool foundHostWall, bool toExternal)
		{
			// Picks the host strategy from the configuration. The external-layer and
			// structural-layer searches each fall back to the closest-wall search when they leave
			// Host null; any other setting uses the closest-wall search directly. Exceptions are
			// swallowed, so Host may stay null.
			try
			{
				if (dwc.ConfigurationType == DecomposeWallConfigurationType.PutOpeningsToExternalLayer)
				{
					FindMostExternalWall(dwc, pointCWMidllePlusOffset, ref point2, info, possibleHostForCWall, curtWallOrient, ref foundHostWall, toExternal);
					if (info.Host == null)
					{
						FindMostClosestWall(dwc, pointCWMidllePlusOffset, ref point2, info, possibleHostForCWall, curtWallOrient, ref foundHostWall, toExternal);
					}
				}
				else if (dwc.ConfigurationType == DecomposeWallConfigurationType.PutOpeningsToStructuralLayer)
				{
					FindStructuralWall(dwc, pointCWMidllePlusOffset, ref point2, info, possibleHostForCWall, curtWallOrient, ref foundHostWall, toExternal);

					if (info.Host == null)
					{
						FindMostClosestWall(dwc, pointCWMidllePlusOffset, ref point2, info, possibleHostForCWall, curtWallOrient, ref foundHostWall, toExternal);
					}
				}
				else
				{
					FindMostClosestWall(dwc, pointCWMidllePlusOffset, ref point2, info, possibleHostForCWall, curtWallOrient, ref foundHostWall, toExternal);
				}
			}
			catch { }
		}

		private void FindMostClosestWall(DecomposeWallsConfiguration dwc, XYZ pointCWMidllePlusOffset, ref XYZ point2, ElementInsertionInfo info, List<Wall> possibleHostForCWall, XYZ curtWallOrient, ref bool foundHostWall, bool toExternal)
		{
			// Projects the raised midpoint onto each candidate's location line at the same Z and
			// keeps the nearest wall, or the farthest when toExternal is set. Each new best also
			// moves point2 by that wall's thickness along the given direction, so several
			// improvements add up. With distances 0.5, 0.2 and 0.8, the nearest search sets Host
			// twice and ends on the 0.2 wall.
			double dWS = Double.MaxValue;
			double dWSEx = Double.MinValue;
			List<double> distance = new List<double>();

			for (int i = 0; i < possibleHostForCWall.Count; i++)
			{
				Line l2 = (possibleHostForCWall[i].Location as LocationCurve).Curve as Line;

				IntersectionResult result = l2.Project(pointCWMidllePlusOffset);
				XYZ point = PointUtils.GetXYZWithZ(result.XYZPoint, pointCWMidllePlusOffset.Z);

				double currentDistance = point.DistanceTo(pointCWMidllePlusOffset);

				if (!toExternal)
				{
					if (currentDistance < dWS)
					{
						dWS = currentDistance;
						info.Host = possibleHostForCWall[i];
						double wallThickness = GetWallThickness(possibleHostForCWall[i]);
						point2 = point2 + curtWallOrient * wallThickness;

						foundHostWall = true;
					}
				}
				else
				{
					if (currentDistance > dWSEx)
					{
						dWSEx = currentDistance;
						info.Host = possibleHostForCWall[i];
						double wallThickness = GetWallThickness(possibleHostForCWall[i]);
						point2 = point2 + curtWallOrient * wallThickness;

						foundHostWall = true;
					}
				}
			}
		}

		private void FindMostExternalWall(DecomposeWallsConfiguration dwc, XYZ pointCWMidllePlusOffset, ref XYZ point2, ElementInsertionInfo info, List<Wall> possibleHostForCWall, XYZ curtWallOrient, ref bool foundHostWall, bool toExternal)
		{
			// Signs each candidate's distance: positive when the vector from the raised midpoint
			// to its projection matches curtWallOrient, negative otherwise. The wall with the
			// largest non-negative distance wins; if there is none, the one with the most negative
			// distance wins. So 0.4 and 0.9 pick 0.9, while only -0.3 and -1.2 pick -1.2.
			double dWS = Double.MaxValue;
			double dWSEx = Double.MinValue;
			List<Tuple<double, Wall>> distance = new List<Tuple<double, Wall>>();

			for (int i = 0; i < possibleHostForCWall.Count; i++)
			{
				Line l2 = (possibleHostForCWall[i].Location as LocationCurve).Curve as Line;

				IntersectionResult result = l2.Project(pointCWMidllePlusOffset);
				XYZ point = PointUtils.GetXYZWithZ(result.XYZPoint, pointCWMidllePlusOffset.Z);

				double currentDistance = point.DistanceTo(pointCWMidllePlusOffset);

				XYZ wallVector = VectorUtils.GetVector(pointCWMidllePlusOffset, point);

				if (wallVector.IsAlmostEqualTo(curtWallOrient))
				{
					distance.Add(new Tuple<double, Wall>(currentDistance, possibleHostForCWall[i]));
				}
				else
				{
					distance.Add(new Tuple<double, Wall>((-1 * currentDistance), possibleHostForCWall[i]));
				}
			}

			try
			{
				Tuple<double, Wall> tr = distance.FindAll(x => x.Item1 >= 0).OrderByDescending(x => x.Item1).ToList().FirstOrDefault();
				if (tr != null)
				{
					info.Host = tr.Item2;
				}
			}
			catch { }

			if (info.Host == null)
			{
				try
				{
					Tuple<double, Wall> tr2 = distance.FindAll(x => x.Item1 < 0).OrderBy(y => y.Item1).ToList().FirstOrDefault();
					if (tr2 != null)
					{
						info.Host = tr2.Item2;
					}
				}
				catch { }
			}
		}

		private void FindStructuralWall(DecomposeWallsConfiguration dwc, XYZ pointCWMidllePlusOffset, ref XYZ point2, ElementInsertionInfo info, List<Wall> possibleHostForCWall, XYZ curtWallOrient, ref bool foundHostWall, bool toExternal)
		{
			// Only walls whose type has exactly one compound layer with the Structure function are
			// considered, signed as in FindMostExternalWall. The nearest non-negative wall wins,
			// else the negative one closest to zero; First throws on an empty list, and the catch
			// leaves Host unchanged. So 0.4 and 0.9 pick 0.4, while -0.3 and -1.2 pick -0.3.
			double dWS = Double.MaxValue;
			double dWSEx = Double.MinValue;
			List<Tuple<double, Wall>> distance = new List<Tuple<double, Wall>>();

			for (int i = 0; i < possibleHostForCWall.Count; i++)
			{
				List<CompoundStructureLayer> csl = CompoundStructureLayerUtils.GetCompoundStructureLayers(possibleHostForCWall[i].WallType);

				if (csl != null)
				{
					if (csl.Count == 1 && csl[0].Function == MaterialFunctionAssignment.Structure)
					{
						Line l2 = (possibleHostForCWall[i].Location as LocationCurve).Curve as Line;

						IntersectionResult result = l2.Project(pointCWMidllePlusOffset);
						XYZ point = PointUtils.GetXYZWithZ(result.XYZPoint, pointCWMidllePlusOffset.Z);

						double currentDistance = point.DistanceTo(pointCWMidllePlusOffset);

						XYZ wallVector = VectorUtils.GetVector(pointCWMidllePlusOffset, point);

						if (wallVector.IsAlmostEqualTo(curtWallOrient))
						{
							distance.Add(new Tuple<double, Wall>(currentDistance, possibleHostForCWall[i]));
						}
						else
						{
							distance.Add(new Tuple<double, Wall>((-1 * currentDistance), possibleHostForCWall[i]));
						}
					}
				}
			}

			try
			{
				info.Host = distance.FindAll(x => x.Item1 >= 0).OrderBy(x => x.Item1).ToList().First().Item2;
			}
			catch { }

			if (info.Host == null)
			{
				try
				{
					info.Host = distance.FindAll(x => x.Item1 < 0).OrderByDescending(x => x.Item1).ToList().First().Item2;
				}
				catch { }
			}
		}
		///  <summary>
		/// «Замена витража с новым размером».
		/// </summary>
		public void replaceCurtainWallWithWindowsNewDimension(ElementId windowId, bool addWindow)
		{
			// Same host search as the keep-size curtain-wall routine, but every wall gets the
			// picked type itself. There is no naming, no type search and no size written.
			Document doc = _uiApp.ActiveUIDocument.Document;
			Autodesk.Revit.ApplicationServices.Application app = doc.Application;
			UIDocument uiDoc = new UIDocument(doc);

			List<ElementInsertionInfo> cache = new List<ElementInsertionInfo>();

			// Окно для именования.
			Element windowElement = CollectorUtils.GetElement(doc, windowId);
			FamilySymbol windowFamilysymbolF = (FamilySymbol)windowElement;

			DecomposeWallsConfiguration dwc = DecomposeWallsConfiguration.GetConfiguration();

			foreach (int item in _selectedElementsIds)
			{
				Element w = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, item);
				Wall wall = (Wall)w;

				// Length and height stay in internal units here. They are recorded, but the
				// placement below does not write them to the window.
				double width = (double)ParameterUtilsAc.GetParameterValue(wall, BuiltInParameter.CURVE_ELEM_LENGTH);
				double height = (double)ParameterUtilsAc.GetParameterValue(wall, BuiltInParameter.WALL_USER_HEIGHT_PARAM);

				double offset = (double)ParameterUtilsAc.GetParameterValue(wall, BuiltInParameter.WALL_BASE_OFFSET);

				LocationCurve wallCurve = wall.Location as LocationCurve;
				ElementArray arr1 = wallCurve.get_ElementsAtJoin(0);
				ElementArray arr2 = wallCurve.get_ElementsAtJoin(1);
				Line lWall = wallCurve.Curve as Line;

				// Середина витражной стены по длине.
				XYZ wallMid = CurveUtils.GetMiddlePointOfCurve(lWall);

				XYZ pointCWMidllePlusOffset = new XYZ(wallMid.X, wallMid.Y, wallMid.Z + offset);

				BoundingBoxXYZ cwBB = wall.get_BoundingBox(doc.ActiveView);
				Outline cwOutline = new Outline(cwBB.Min, cwBB.Max);

				// Create a filter that uses the outline.
				BoundingBoxIntersectsFilter filter = new BoundingBoxIntersectsFilter(cwOutline);

				// Use the filter to construct a FilteredElementCollector.
				FilteredElementCollector collector = new FilteredElementCollector(doc);

				IList<Element> wWall = collector.WherePasses(filter).
									OfCategory(BuiltInCategory.OST_Walls).ToElements();

				XYZ sidePoint = null;

				XYZ point2 = new XYZ(pointCWMidllePlusOffset.X, pointCWMidllePlusOffset.Y, pointCWMidllePlusOffset.Z);

				ElementInsertionInfo eif = new ElementInsertionInfo();
				List<Wall> possibleHostForCWall = new List<Wall>();

				// Куда смотрит витраж.
				XYZ curtWallOrient = wall.Orientation;

				// Относительный вектор смещения.
				XYZ curtWallOrient2 = curtWallOrient;
				if (!wall.Flipped)
				{
					curtWallOrient2 = curtWallOrient2.Negate();
				}

				bool foundHostWall = false;

				// This routine looks up "External_Layer". A value of 0 makes the closest-wall
				// search prefer the farthest candidate.
				Parameter externalLayerIndicator = ParameterUtilsAc.GetParameter(windowFamilysymbolF, "External_Layer");
				bool toExternal = false;

				if (externalLayerIndicator != null)
				{
					if (externalLayerIndicator.AsInteger() == 0)
					{
						toExternal = true;
					}
				}

				foreach (Element trWall in wWall)
				{
					if (trWall is Wall)
					{
						if ((((Wall)trWall).WallType.Kind != WallKind.Curtain))
						{
							// Находим все стены, пересекаемые осью витража.
							LocationCurve wallCurve2 = ((Wall)trWall).Location as LocationCurve;

							Line l = wallCurve2.Curve as Line;

							XYZ l1 = ((Wall)trWall).Orientation;

							XYZ l2 = (CurveUtils.GetEndPoint(lWall, 0) - CurveUtils.GetEndPoint(lWall, 1)).Normalize();

							Wall w2 = (Wall)trWall;
							double wallThickness = GetWallThickness(w2);
							point2 += curtWallOrient * wallThickness;

							Line testWallLine = null;

							try
							{
								testWallLine = LineUtils.NewLineBound(pointCWMidllePlusOffset, point2);
							}
							catch (Exception bouns)
							{
								continue;
							}
							List<Face> faces = new List<Face>();
							List<XYZ> ips = IntersectionUtils.FindIntersectionsMethod(lWall, trWall, ref faces, _uiApp);

							// Если в поиск сов падают две паралельные стены - то выдаем пользователю сообщение.
							if (LineUtils.IsLinesParallel(l, lWall))
							{
								possibleHostForCWall.Add(w2);
							}

							point2 = pointCWMidllePlusOffset;
						}
					}
				}

				if (!(possibleHostForCWall.Count < 1))
				{
					FindWallToPaceTo(dwc, pointCWMidllePlusOffset, ref point2, eif, possibleHostForCWall, curtWallOrient2, ref foundHostWall, toExternal);

					foundHostWall = true;
					eif.FacingFliped = wall.Flipped;
					eif.Direction = curtWallOrient;

					sidePoint = pointCWMidllePlusOffset;

					if (eif.Host != null)
					{
						if (eif.Host.Location is LocationCurve)
						{
							// The insertion point is the raised midpoint projected onto the host
							// line. It takes the projected Z, lowered by a fixed small constant.
							sidePoint = (eif.Host.Location as LocationCurve).Curve.Project(pointCWMidllePlusOffset).XYZPoint;

							sidePoint = new XYZ(sidePoint.X, sidePoint.Y, sidePoint.Z - 0.0032808398950131233);
						}
					}
				}
				else
				{
					foundHostWall = false;
				}

				if (!foundHostWall)
				{
					string message = Localization.GetString("messageCurrtainWallDoesNotHaveHost");
					message = string.Format(message, wall.Id.ToString());

					string caption = Localization.GetString("messageBoxCaptionCurrtainWallDoesNotHaveHostError");

					DialogResult MessageBoxResult = MessageBox.Show(
													message,
													caption,
													MessageBoxButtons.OK,
													MessageBoxIcon.Warning,
													MessageBoxDefaultButton.Button1);

					if (MessageBoxResult == DialogResult.OK)
					{
						continue;
					}
				}

				eif.Id = wall.Id;
				eif.Length = width;
				eif.Heigth = height;
				eif.BaseOffset = offset;
				eif.InsertionPoint = sidePoint;
				eif.TempLinePoint1 = pointCWMidllePlusOffset;
				eif.TempLinePoint2 = point2;

				try
				{
					// The target element's location is cast to LocationPoint. If that fails, the
					// rotation keeps its default.
					LocationPoint windowLocationPoint = (LocationPoint)windowElement.Location;
					eif.Rotation = windowLocationPoint.Rotation;
				}
				catch (Exception rotationOnWindow)
				{
				}

				cache.Add(eif);
			}

			Element assemblyElement = CollectorUtils.GetElement(doc, windowId);
			FamilySymbol assemblyFamilysymbol = (FamilySymbol)assemblyElement;
			Family assemblyFamily = assemblyFamilysymbol.Family;

			List<int> changedWindowsCache = new List<int>();


			foreach (ElementInsertionInfo info in cache)
			{
				Transaction tr = new Transaction(doc, info.Name + " - " + info.Id.ToString());
				var failOpt = tr.GetFailureHandlingOptions();
				failOpt.SetFailuresPreprocessor(new CantReplaceWarningSwallower());
				failOpt.SetClearAfterRollback(true);

				tr.SetFailureHandlingOptions(failOpt);
				try
				{
					tr.Start();
				}
				catch { }

				ModelLine modelLine = null;

				// Unless addWindow is set, the wall is deleted. Unlike the keep-size routine, the
				// transaction is not committed in between.
				if (!addWindow)
				{
					DocumentUtils.DeleteElement(doc, info.Id);
				}
				DocumentUtils.DeleteElement(doc, modelLine);

				// Доделываем.
				int hostingBehaviour = (int)ParameterUtilsAc.GetParameterValue(assemblyFamily, BuiltInParameter.FAMILY_HOSTING_BEHAVIOR);
				List<int> changedWindowsIds1 = new List<int>();

				ElementId result = null;
				if (hostingBehaviour == 0)
				{
					// Placement, facing and rotation follow the same rules as in the keep-size
					// routine, but always use the picked type.
					FamilyInstance fiNN = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(doc, info.InsertionPoint, assemblyFamilysymbol, LevelUtils.Level(assemblyElement), StructuralType.NonStructural);

					if (!info.FacingFliped)
					{
						if (fiNN.FacingOrientation.IsAlmostEqualTo(info.Direction))
						{
							fiNN.flipFacing();
							fiNN.flipHand();
						}
					}
					else
					{
						if (!fiNN.FacingOrientation.IsAlmostEqualTo(info.Direction))
						{
							fiNN.flipFacing();
							fiNN.flipHand();
						}
					}

					FixFamilyInstanceHandOrientation(fiNN, info);

					// Поворачиваем окно.
					double angle = fiNN.FacingOrientation.AngleOnPlaneTo(info.FacingFliped ? info.Direction : info.Direction.Negate(), XYZ.BasisZ);
					XYZ ip1 = info.InsertionPoint;
					XYZ ip2 = ip1 + XYZ.BasisZ;
					Line rotationAxis = LineUtils.NewLineBound(ip1, ip2);
					TransformationUtils.RotateElement(doc, fiNN.Id, rotationAxis, angle, true);

					changedWindowsIds1.Add(fiNN.Id.IntegerValue);

					changedWindowsCache.Add(fiNN.Id.IntegerValue);
					result = fiNN.Id;
				}
				else
				{
					FamilyInstance fiNN = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(doc, info.InsertionPoint, assemblyFamilysymbol, info.Host, LevelUtils.Level(info.Host), StructuralType.NonStructural);

					LocationPoint loc = fiNN.Location as LocationPoint;
					if (loc != null)
					{
						if(!loc.IsReadOnly)
						{
							try
							{
								loc.Point = info.InsertionPoint;
							}
							catch (Exception exc)
							{
								string message = Localization.GetString("messageCantSetLocationPoint");

								string caption = Localization.GetString("messageBoxCaptionMessage");

								DialogResult MessageBoxResult = MessageBox.Show(
																message,
																caption,
																MessageBoxButtons.OK,
																MessageBoxIcon.Warning,
																MessageBoxDefaultButton.Button1);

								if (MessageBoxResult == DialogResult.OK)
								{
								}
							}

						}
					}

					if (!info.FacingFliped)
					{
						if (fiNN.FacingOrientation.IsAlmostEqualTo(info.Direction))
						{
							fiNN.flipFacing();
							fiNN.flipHand();
						}
					}
					else
					{
						if (!fiNN.FacingOrientation.IsAlmostEqualTo(info.Direction))
						{
							fiNN.flipFacing();
							fiNN.flipHand();
						}
					}

					FixFamilyInstanceHandOrientation(fiNN, info);

					changedWindowsIds1.Add(fiNN.Id.IntegerValue);

					changedWindowsCache.Add(fiNN.Id.IntegerValue);
					result = fiNN.Id;
				}

                // The new window's assembly link is brought in line with its size inside this
                // wall's transaction.
                List <int> changedWindowsCache2 = new List<int>();
				changedWindowsCache2.Add(result.IntegerValue);
				bool resizeResult = ResizeAssemblyByWindowOne(changedWindowsCache2);

                try
                {
                    tr.Commit();
                }
                catch { }
            }

            _BIDForm.Close();
		}



		private string getLattestSymbol(string separator, Family _family)
		{
			// Collects the text after the separator in every type name of the family and returns
			// the one ranking highest. Whole numbers rank by value, lower- or upper-case letters
			// by StringUtils' letter number. Ties keep the earlier one; if nothing ranks above
			// zero, the first suffix is returned. An empty separator or no suffixes gives "". For
			// example, "2", "5" and "3" give "5".
			List<string> allSymbols = new List<string>();
			int symbolIndex = 0;

			if (separator != "")
			{
				string symbolSuffix = "";
				foreach (FamilySymbol e in ElementInfoUtils.Symbols(_family))
				{
					symbolSuffix = StringUtils.getSymbolsAfterSeparator(e.Name, separator);
					if (symbolSuffix != string.Empty)
						allSymbols.Add(symbolSuffix);
					symbolSuffix = string.Empty;
				}

				int maxIterator = 0;
				int curIterator = 0;
				foreach (string item in allSymbols)
				{
					bool isInt = false;
					int number = 0;
					try
					{
						number = Convert.ToInt32(item);
						isInt = true;
					}
					catch (FormatException)
					{
						//Not int.
					}

					// A whole number that sets a new maximum skips the letter checks through
					// continue.
					if (isInt)
					{
						curIterator = number;
						if (curIterator > maxIterator)
						{
							symbolIndex = allSymbols.IndexOf(item);
							maxIterator = curIterator;
							continue;
						}
					}

					if (StringUtils.IsLower(item))
					{
						curIterator = StringUtils.LetterToNumberLower(item);
						if (curIterator > maxIterator)
						{
							symbolIndex = allSymbols.IndexOf(item);
							maxIterator = curIterator;
						}

					}
					else if (StringUtils.IsUpper(item))
					{
						curIterator = StringUtils.LetterToNumber(item);
						if (curIterator > maxIterator)
						{
							symbolIndex = allSymbols.IndexOf(item);
							maxIterator = curIterator;
						}
					}
				}

				if (allSymbols.Count == 0)
				{
					return "";
				}
			}
			else
			{
				return "";
			}

			return allSymbols[symbolIndex];
		}
		private bool isValidSymbol(NewTypeNaming ntn, FamilySymbol famFs)
		{
			// True when the stored suffix is not among the strings findFamilyTypesHavingSeparator
			// returns for this separator and family.
			Document doc = _uiApp.ActiveUIDocument.Document;
			List<string> typenames = ElementNamingUtils.findFamilyTypesHavingSeparator(ntn.Separator, famFs.Family);

			if (typenames.Contains(ntn.Suffix))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Метод возвращает первую, вторую и трерью группу, найденную в Unit Name.
		/// </summary>
		/// <param name="input">Строка из Unit Name.</param>
		/// <param name="first">Строковое значение первой группы.</param>
		/// <param name="second">Строковое значение второй группы.</param>
		/// <param name="separatorX">Строковое значение разделителя («x» или «X») в строке из Unit Name.</param>
		public static void FindUnitNameAddin(string input, ref string first, ref string second, ref string separatorX)
		{
			// Looks for digits, a middle part, an x or X, digits and a tail. first gets the middle
			// part, separator the letter and second the tail, all taken from the last match. "2400
			// x 2700 Glass" gives " ", "x" and " Glass"; "1200x1500" gives "", "x" and "". Text
			// without such a pattern leaves all three refs unchanged.
			Regex reg = new Regex(@"(\d+)(?<first>(.*)(\s*))((?<separator>[xX]))(\s*)(\d+)(?<second>(.*)(\s*)(\w*))");

			MatchCollection matches = reg.Matches(input);

			foreach (Match match in matches)
			{
				first = match.Groups["first"].Value;
				second = match.Groups["second"].Value;
				separatorX = match.Groups["separator"].Value;
			}
		}
		/// <summary>
		/// Создание нового экземпляра.
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="hostingBehaviour"></param>
		/// <param name="newType"></param>
		/// <param name="element"></param>
		/// <param name="insertInfo"></param>
		/// <returns></returns>
		private int NewFamilyInstance(Document doc, int hostingBehaviour, FamilySymbol newType, Element element, ElementInsertionInfo insertInfo)
		{
			// Unhosted case: the instance is placed free on the element's level, flipped to the
			// recorded direction, matched in hand and rotated by the recorded angle about a
			// vertical axis through the insertion point. Returns the new instance's integer id.
			if (hostingBehaviour == 0)
			{
				FamilyInstance newWindowInstance = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(doc, insertInfo.InsertionPoint, newType, LevelUtils.Level(element), StructuralType.NonStructural);
				if (!newWindowInstance.FacingOrientation.IsAlmostEqualTo(insertInfo.Direction))
				{
					newWindowInstance.flipFacing();
				}

				FixFamilyInstanceHandOrientation(newWindowInstance, insertInfo);

				// Поворачиваем окно.
				XYZ p1 = insertInfo.InsertionPoint;
				XYZ p2 = p1 + XYZ.BasisZ;
				Line rotationAxis = LineUtils.NewLineBound(p1, p2);
				TransformationUtils.RotateElement(doc, newWindowInstance.Id, rotationAxis, insertInfo.Rotation, true);


				return newWindowInstance.Id.IntegerValue;
			}
			else
			{
				// Hosted case: the instance is placed on the recorded host at its level, its point
				// is reset to the recorded one, and facing and hand are matched. No rotation is
				// applied.
				FamilyInstance fiAssemblyInstance = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(doc, insertInfo.InsertionPoint, newType, insertInfo.Host, LevelUtils.Level(insertInfo.Host), StructuralType.NonStructural);
				LocationPoint loc = fiAssemblyInstance.Location as LocationPoint;
				if (loc != null)
				{
					loc.Point = insertInfo.InsertionPoint;
				}

				if (!fiAssemblyInstance.FacingOrientation.IsAlmostEqualTo(insertInfo.Direction))
				{
					fiAssemblyInstance.flipFacing();
				}

				FixFamilyInstanceHandOrientation(fiAssemblyInstance, insertInfo);

				return fiAssemblyInstance.Id.IntegerValue;
			}
		}


		private int NewFamilyInstance(Document doc, int hostingBehaviour, FamilySymbol newType, Element element, ElementInsertionInfo insertInfo, ElementId realAssId)
		{

			// Same placement as the overload above, after which the new instance and its type are
			// linked to realAssId.
			if (hostingBehaviour == 0)
			{
				FamilyInstance newWindowInstance = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(doc, insertInfo.InsertionPoint, newType, LevelUtils.Level(element), StructuralType.NonStructural);
				if (!newWindowInstance.FacingOrientation.IsAlmostEqualTo(insertInfo.Direction))
				{
					newWindowInstance.flipFacing();
				}

				FixFamilyInstanceHandOrientation(newWindowInstance, insertInfo);

				// Поворачиваем окно.
				XYZ p1 = insertInfo.InsertionPoint;
				XYZ p2 = p1 + XYZ.BasisZ;
				Line rotationAxis = LineUtils.NewLineBound(p1, p2);
				TransformationUtils.RotateElement(doc, newWindowInstance.Id, rotationAxis, insertInfo.Rotation, true);

				SetAssemblyParameter(newWindowInstance, realAssId);
				return newWindowInstance.Id.IntegerValue;
			}
			else
			{
				FamilyInstance fiAssemblyInstance = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(doc, insertInfo.InsertionPoint, newType, insertInfo.Host, LevelUtils.Level(insertInfo.Host), StructuralType.NonStructural);
				LocationPoint loc = fiAssemblyInstance.Location as LocationPoint;
				if (loc != null)
				{
					loc.Point = insertInfo.InsertionPoint;
				}



				if (!fiAssemblyInstance.FacingOrientation.IsAlmostEqualTo(insertInfo.Direction))
				{
					fiAssemblyInstance.flipFacing();
				}

				FixFamilyInstanceHandOrientation(fiAssemblyInstance, insertInfo);

				SetAssemblyParameter(fiAssemblyInstance, realAssId);
				return fiAssemblyInstance.Id.IntegerValue;
			}
		}

		private void FixFamilyInstanceHandOrientation(FamilyInstance fi, ElementInsertionInfo insertInfo)
		{
			// Flips only when the family allows it, a hand orientation was recorded, and it
			// differs from the current one. A second call therefore leaves the instance unchanged.
			if (fi.CanFlipHand)
			{
				if (insertInfo.HandOrientation != null)
				{
					if (!fi.HandOrientation.IsAlmostEqualTo(insertInfo.HandOrientation))
					{
						fi.flipHand();
					}
				}
			}
		}

		/// <summary>
		/// Получение информации о размещении элемента.
		/// </summary>
		/// <param name="curtainWall"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		private ElementInsertionInfo getElementInsertionInfo(FamilyInstance curtainWall, string name)
		{
			ElementInsertionInfo eif = new ElementInsertionInfo();
			double windowWidth = 0.0, windowHeigth = 0.0;

			// BeamUtils supplies width and height, which are then converted to project units and
			// rounded; the element's width and height parameters are not read here.
			BeamUtils.GetWidthAndHeight(curtainWall, ref windowWidth, ref windowHeigth);
			GetWidthAndHeightAsProjectUnits(curtainWall, out windowWidth, out windowHeigth, windowWidth, windowHeigth, _uiApp.ActiveUIDocument.Document);

			LocationPoint curtainLocationPoint = curtainWall.Location as LocationPoint;
			XYZ ip = curtainLocationPoint.Point;

			eif.Id = curtainWall.Id;
			eif.Name = name;
			eif.Length = windowWidth;
			eif.Heigth = windowHeigth;
			eif.Host = curtainWall.Host;
			eif.InsertionPoint = ip;

			// The second temporary-line point lies 10 units along the wall orientation for a wall
			// host, 1 unit along +Y for a roof host, and at the origin otherwise.
			eif.TempLinePoint1 = ip;
			XYZ p3 = new XYZ(0.0, 0.0, 0.0);
			if (curtainWall.Host != null)
			{
				if (curtainWall.Host is Wall)
				{
					XYZ dir = (curtainWall.Host as Wall).Orientation;
					p3 = new XYZ(ip.X, ip.Y, ip.Z);
					p3 = p3 + (dir) * 10;
				}
				else if (curtainWall.Host is RoofBase)
				{
					XYZ p4 = new XYZ(ip.X, ip.Y + 1, ip.Z);
					p3 = p4;
				}
			}
			eif.TempLinePoint2 = p3;

			if (curtainWall.Host is Wall)
			{
				Wall w = curtainWall.Host as Wall;
				eif.Direction = w.Orientation;
			}
			else
			{
				eif.Direction = curtainWall.FacingOrientation;
			}

			// The later assignment leaves Direction equal to the instance's FacingOrientation for
			// every host kind. Flip state and hand orientation are recorded for the replacement to
			// copy.
			eif.Rotation = curtainLocationPoint.Rotation;

			eif.Direction = curtainWall.FacingOrientation;
			eif.FacingFliped = curtainWall.FacingFlipped;
			eif.HandFliped = curtainWall.HandFlipped;
			eif.HandOrientation = curtainWall.HandOrientation;

			return eif;
		}

		///  <summary>
		/// «Выбирает соответствующий типоразмер в семействе».
		/// </summary>
		private FamilySymbol FindFamilySymbolInFamily(Family family, ElementInsertionInfo info, Document doc)
		{
			// Passes returnAnyIfInstance as true. When no type matches the size, the family's
			// first type is returned, but only if its width and height are both zero.
			bool returnAnyIfInstance = true;

			return FindFamilySymbolInFamily(family, info.Length, info.Heigth, doc, returnAnyIfInstance);
		}

		/// <summary>
		/// «Выбирает соответствующий типоразмер в семействе по размерам экземпляров».
		/// </summary>
		private static FamilySymbol FindFamilySymbolInFamilyUsingInstanceDimensions(Family assemblyFamily, double requiredWidth, double requiredHeight, Document doc, bool returnAnyIfInstance = false)
		{
			// Instance mode: for every type, each placed instance is measured with GetDimensions,
			// and the first type with an instance within 0.0001 of the size in both directions is
			// returned. In the other mode only the family's first type is checked, and it is
			// returned when both its width and height read 0; exceptions give null.
			if (!returnAnyIfInstance)
			{
				FilteredElementCollector col = new FilteredElementCollector(doc);

				double width = 0.0;
				double heigth = 0.0;

				foreach (FamilySymbol item in ElementInfoUtils.Symbols(assemblyFamily))
				{
					FamilyInstanceFilter fif = new FamilyInstanceFilter(doc, item.Id);
					col = new FilteredElementCollector(doc);
					var builtInInst = col.WherePasses(fif).ToElements();

					foreach (Element elm in builtInInst)
					{
						GetDimensions(elm, ref width, ref heigth, doc);

						if (Math.Abs(requiredWidth - width) <= 0.0001 && Math.Abs(requiredHeight - heigth) <= 0.0001)
						{
							return item;
						}
					}
				}
			}
			else
			{
				try
				{
					foreach (FamilySymbol item in ElementInfoUtils.Symbols(assemblyFamily))
					{
						if (ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(item, BuiltInParameter.WINDOW_WIDTH) == 0
							&& ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(item, BuiltInParameter.WINDOW_HEIGHT) == 0)
						{
							return item;
						}
						break;
					}
				}
				catch { }
			}
			return null;
		}
		/// <summary>
		/// «Выбирает соответствующий типоразмер в семействе».
		/// </summary>
		public static FamilySymbol FindFamilySymbolInFamily(Family assemblyFamily, double requiredWidth, double requiredHeight, Document doc, bool returnAnyIfInstance = false)
		{
			// Returns the first type whose project-unit size is within 0.0001 of the request in
			// both directions, else the result of the instance-based search. A type read as 1200
			// by 1500 after rounding matches a request of 1200 by 1500, but not one of 1200 by
			// 1500.01.
			FamilySymbol returnFamilySymbol = null;

			foreach (FamilySymbol item in ElementInfoUtils.Symbols(assemblyFamily))
			{
				double width = (double)ParameterUtilsAc.GetParameterValue(item, BuiltInParameter.WINDOW_WIDTH);
				double height = (double)ParameterUtilsAc.GetParameterValue(item, BuiltInParameter.WINDOW_HEIGHT);

				GetWidthAndHeightAsProjectUnits(item, out width, out height, doc);

				FilteredElementCollector col = new FilteredElementCollector(doc);

				if (Math.Abs(requiredWidth - width) <= 0.0001 && Math.Abs(requiredHeight - height) <= 0.0001)
				{
					returnFamilySymbol = item;
					break;
				}
			}

			if (returnFamilySymbol != null)
			{
				return returnFamilySymbol;
			}
			else
			{
				return FindFamilySymbolInFamilyUsingInstanceDimensions(assemblyFamily, requiredWidth, requiredHeight, doc, returnAnyIfInstance);
			}
		}

		/// <summary>
		/// «Выбирает соответствующий типоразмер в семействе».
		/// </summary>
		private static FamilySymbol FindFamilySymbolInFamilyHavingAssembly(Family windowFamily, ElementId assemblyId, double requiredWidth, double requiredHeight, Document doc)
		{
			// Among types of the requested size, returns the first that is linked to assemblyId or
			// has no link at all. Types linked to other assemblies are passed over; null when none
			// qualifies.
			FamilySymbol returnFamilySymbol = null;

			foreach (FamilySymbol item in ElementInfoUtils.Symbols(windowFamily))
			{
				double width = (double)ParameterUtilsAc.GetParameterValue(item, BuiltInParameter.WINDOW_WIDTH);
				double height = (double)ParameterUtilsAc.GetParameterValue(item, BuiltInParameter.WINDOW_HEIGHT);

				GetWidthAndHeightAsProjectUnits(item, out width, out height, doc);

				if (Math.Abs(requiredWidth - width) <= 0.0001 && Math.Abs(requiredHeight - height) <= 0.0001)
				{
					ElementId itemId = GetAssemblyId(item);

					if (itemId != assemblyId)
					{
						returnFamilySymbol = null;

						if (itemId == null)
						{
							return item;
						}
					}
					else
					{
						return item;
					}
				}
			}
			return null;
		}

		///  <summary>
		/// «Выбирает соответпруюший тип».
		/// </summary>
		private FamilySymbol FindFamilySymbolInFamilyHavingAssemblyNew(Family windowFamily, ElementId assemblyId, double requiredWidth, double requiredHeight)
		{
			// A type qualifies only if it has the size and an assembly link, and that assembly's
			// family is the given assembly's family. The linked assembly must also have the same
			// size or a zero size. Unlinked types are skipped.
			Element assemblyElement = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, assemblyId);
			FamilySymbol assemblyType = (FamilySymbol)assemblyElement;
			Family assemblyFamily = assemblyType.Family;

			foreach (FamilySymbol item in ElementInfoUtils.Symbols(windowFamily))
			{
				double width = (double)ParameterUtilsAc.GetParameterValue(item, BuiltInParameter.WINDOW_WIDTH);
				double height = (double)ParameterUtilsAc.GetParameterValue(item, BuiltInParameter.WINDOW_HEIGHT);

				GetWidthAndHeightAsProjectUnits(item, out width, out height, _uiApp.ActiveUIDocument.Document);

				if (Math.Abs(requiredWidth - width) <= 0.0001 && Math.Abs(requiredHeight - height) <= 0.0001)
				{
					ElementId itemId = GetAssemblyId(item);
					if (itemId == null)
					{
						continue;
					}

					Element elemId = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, itemId);

					FamilySymbol assemblyFamilySymbol = (FamilySymbol)elemId;
					Family itemFamily = assemblyFamilySymbol.Family;

					if (itemFamily.Id != assemblyFamily.Id)
					{
						continue;
					}

					double wR = (double)ParameterUtilsAc.GetParameterValue(assemblyFamilySymbol, BuiltInParameter.WINDOW_WIDTH);
					double hR = (double)ParameterUtilsAc.GetParameterValue(assemblyFamilySymbol, BuiltInParameter.WINDOW_HEIGHT);

					GetWidthAndHeightAsProjectUnits(assemblyFamilySymbol, out wR, out hR, _uiApp.ActiveUIDocument.Document);

					if (Math.Abs(requiredWidth - wR) <= 0.0001 && Math.Abs(requiredHeight - hR) <= 0.0001)
					{
						return item;
					}
					else if (Math.Abs(wR) <= 0.0001 && Math.Abs(hR) <= 0.0001)
					{
						return item;
					}
				}
			}
			return null;
		}

		///  <summary>
		/// «Выбирает соответпруюший тип с указанным семейством сборки и ее размерами».
		/// </summary>
		private FamilySymbol FindFamilySymbolInFamilyHavingWxHAndAssemblyFamily(Family windowFamily, ElementId assemblyId, double requiredWidth, double requiredHeight)
		{
			// Like the search above, but without checking the linked assembly's size: a size match
			// plus an assembly from the same family is enough.
			Element assemblyElement = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, assemblyId);

			FamilySymbol assemblyType = (FamilySymbol)assemblyElement;
			Family assemblyFamily = assemblyType.Family;

			foreach (FamilySymbol item in ElementInfoUtils.Symbols(windowFamily))
			{
				double width = (double)ParameterUtilsAc.GetParameterValue(item, BuiltInParameter.WINDOW_WIDTH);
				double height = (double)ParameterUtilsAc.GetParameterValue(item, BuiltInParameter.WINDOW_HEIGHT);

				GetWidthAndHeightAsProjectUnits(item, out width, out height, _uiApp.ActiveUIDocument.Document);

				if (Math.Abs(requiredWidth - width) <= 0.0001 && Math.Abs(requiredHeight - height) <= 0.0001)
				{
					ElementId itemId = GetAssemblyId(item);

					Element elemId = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, itemId);

					FamilySymbol assemblyFamilySymbol = (FamilySymbol)elemId;
					Family itemFamily = assemblyFamilySymbol.Family;

					if (itemFamily.Id != assemblyFamily.Id)
					{
						continue;
					}

					return item;
				}
			}

			return null;
		}

		///  <summary>
		/// «Получает последний суффикс для созданной новой группы».
		/// </summary>
		private static string GetLastSymbol(NewTypeNaming ntn, FamilySymbol windowFamilysymbolF)
		{
			// The earliest suffix read from the family is replaced right away, so the start
			// depends only on the kind of the stored suffix. A whole number gives "1", upper case
			// gives "A", anything else gives "a"; for example, "12" gives "1" and "B" gives "A".
			string str = ElementNamingUtils.getEarliestSymbol(ntn.Separator, windowFamilysymbolF.Family);

			string symb = ntn.Suffix;
			bool isInt = false;

			try
			{
				int number = Convert.ToInt32(symb);
				isInt = true;
			}
			catch (Exception ex)
			{
			}

			if (isInt)
			{
				str = "1";
			}
			else
			{
				if (StringUtils.IsUpper(symb))
				{
					str = "A";
				}
				else
				{
					str = "a";
				}
			}

			return str;
		}

		///  <summary>
		/// «Форматирует именя для нового семейства при пакетной замене по имени с панелью переименования».
		/// </summary>
		private string FormatCustomName(NewTypeNaming ntn, FamilySymbol windowFamilysymbolF)
		{
			// Starts from the earliest suffix in the family, falling back to "1", "A" or "a" by
			// the stored suffix's kind only when there is none. It then advances to the first
			// valid suffix, stores it in ntn.Suffix and returns Name + Separator + suffix.
			string str = ElementNamingUtils.getEarliestSymbol(ntn.Separator, windowFamilysymbolF.Family);

			if (str == "")
			{
				string symb = ntn.Suffix;
				bool isInt = false;

				try
				{
					int number = Convert.ToInt32(symb);
					isInt = true;
				}
				catch (Exception ex)
				{
				}

				if (isInt)
				{
					str = "1";
				}
				else
				{
					if (StringUtils.IsUpper(symb))
					{
						str = "A";
					}
					else
					{
						str = "a";
					}
				}
			}

			while (!ElementNamingUtils.isValidSymbol(ntn.Separator, str, windowFamilysymbolF.Family))
			{
				str = StringUtils.getNextSymbolFromSymbol(str);
			}

			ntn.Suffix = str;

			return ntn.Name + ntn.Separator + str;
		}

		///  <summary>
		/// «получение размеров семейства с округлением до десятых (не миллиметров)».
		/// </summary>
		private static void GetWidthAndHeightAsProjectUnits(FamilySymbol fs, out double width, out double height, Document doc)
		{
			// Converts the type's width and height from internal units to document length units.
			// They are rounded to two decimals with Math.Round's default half-to-even rule, then
			// passed through MyUnit.FloorValueIfMillimeters. Rounding first turns 1199.996 into
			// 1200 before that step.
			width = 0;
			height = 0;
			double unFormatedWidth = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(fs, BuiltInParameter.WINDOW_WIDTH);
			double unFormatedHeight = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(fs, BuiltInParameter.WINDOW_HEIGHT);

			width = unFormatedWidth.Document_Length_DUT_FromApi(doc);
			height = unFormatedHeight.Document_Length_DUT_FromApi(doc);

			double roundedWidth = Math.Round(width, 2);
			double roundedHeight = Math.Round(height, 2);

			width = MyUnit.FloorValueIfMillimeters(doc, roundedWidth);
			height = MyUnit.FloorValueIfMillimeters(doc, roundedHeight);
		}

		private static void GetWidthAndHeightAsProjectUnits(Element el, out double width, out double height, Document doc)
		{
			// Same conversion, using the element's own width and height parameters.
			double unFormatedWidth = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(el, BuiltInParameter.WINDOW_WIDTH);
			double unFormatedHeight = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(el, BuiltInParameter.WINDOW_HEIGHT);

			width = unFormatedWidth.Document_Length_DUT_FromApi(doc);
			height = unFormatedHeight.Document_Length_DUT_FromApi(doc);

			double roundedWidth = Math.Round(width, 2);
			double roundedHeight = Math.Round(height, 2);

			width = MyUnit.FloorValueIfMillimeters(doc, roundedWidth);
			height = MyUnit.FloorValueIfMillimeters(doc, roundedHeight);
		}

		private static void GetWidthAndHeightAsProjectUnits(Element el, out double width, out double height, double width0, double height0, Document doc)
		{
			// Same conversion for values the caller has already read; the element is not
			// consulted.
			width = 0;
			height = 0;

			double unFormatedWidth = width0;
			double unFormatedHeight = height0;

			width = unFormatedWidth.Document_Length_DUT_FromApi(doc);
			height = unFormatedHeight.Document_Length_DUT_FromApi(doc);

			double roundedWidth = Math.Round(width, 2);
			double roundedHeight = Math.Round(height, 2);

			width = MyUnit.FloorValueIfMillimeters(doc, roundedWidth);
			height = MyUnit.FloorValueIfMillimeters(doc, roundedHeight);
		}

		public static void GetWithoutEmptyDecimals(double number1, double number2, ref string stringNumber1, ref string stringNumber2)
		{
			// The incoming strings are replaced by the numbers' ToString in the current culture
			// and cut at the decimal separator. If both contain a comma, both are cut at it;
			// otherwise each is cut at its last period. So 1200.5 and 1500 give "1200" and "1500".
			string numberText1 = number1.ToString();
			string numberText2 = number2.ToString();
			int numIndex1 = numberText1.Length;
			int numIndex2 = numberText2.Length;
			int lastIndex1 = numberText1.Length;
			int lastIndex2 = numberText2.Length;

			numIndex1 = numberText1.LastIndexOf(",");
			numIndex2 = numberText2.LastIndexOf(",");
			lastIndex1 = numberText1.LastIndexOf(".");
			lastIndex2 = numberText2.LastIndexOf(".");

			stringNumber1 = numberText1;
			stringNumber2 = numberText2;

			if (!(numIndex1 == -1) && !(numIndex2 == -1))
			{
				stringNumber1 = stringNumber1.Substring(0, numIndex1);
				stringNumber2 = stringNumber2.Substring(0, numIndex2);
			}
			else
			{
				if (!(lastIndex1 == -1))
				{
					stringNumber1 = stringNumber1.Substring(0, lastIndex1);
				}
				if (!(lastIndex2 == -1))
				{
					stringNumber2 = stringNumber2.Substring(0, lastIndex2);
				}
			}
		}

		/// <summary>
		/// Формирует сборку с указанным окном.
		/// </summary>
		public static void CreateNewAssembly(Element windowElement, Element assemblyElement, Document doc)
		{
			// Reads the window's size and names a new assembly type from the assembly type's name
			// pattern. It duplicates the assembly type under that name, or with " 1", " 2" and so
			// on appended, sets the size and links the window to it. Duplicate runs before the
			// first subtransaction, so an open transaction is required.
			FamilySymbol assemblyType = (FamilySymbol)assemblyElement;
			Family assemblyFamily = assemblyType.Family;
			double width = 0;
			double heigth = 0;
			string nameLength = "0.0";
			string nameHeigth = "0.0";
			GetDimensions(windowElement, ref width, ref heigth, doc);
			ElementNamingUtils.GetNameDimensions(windowElement, ref nameLength, ref nameHeigth);
			string newTypeName = FormatName(assemblyType, nameLength, nameHeigth);

			FamilySymbol newNameAndDimension = null;

			if (FamilySymbolUtilities.IsFamilyTypeNameValid(newTypeName, assemblyFamily))
			{
				newNameAndDimension = (FamilySymbol)(assemblyType.Duplicate(newTypeName));
			}
			else
			{
				int i = 1;
				string tempTypeName = newTypeName;
				tempTypeName = tempTypeName + " " + i;

				while (!FamilySymbolUtilities.IsFamilyTypeNameValid(tempTypeName, assemblyFamily))
				{
					tempTypeName = newTypeName;
					// Суффикс.
					i++;
					// Прибавляем к С800
					tempTypeName = tempTypeName + " " + i;
				}

				newNameAndDimension = (FamilySymbol)(assemblyType.Duplicate(tempTypeName));
			}

			// One SubTransaction object is started twice: first to write the size, converted back
			// to internal units, and then to link the window.
			SubTransaction tran = new SubTransaction(doc);
			tran.Start();

			double newWidth = width.Document_Length_DUT_ToApi(doc);
			double newHeigth = heigth.Document_Length_DUT_ToApi(doc);

			ParameterUtilsAc.SetParameterValue(newNameAndDimension, BuiltInParameter.WINDOW_WIDTH, newWidth);
			ParameterUtilsAc.SetParameterValue(newNameAndDimension, BuiltInParameter.WINDOW_HEIGHT, newHeigth);

			tran.Commit();

			FamilySymbol windowElementFamilSymbol = null;
			if (windowElement is FamilySymbol)
			{
				windowElementFamilSymbol = (FamilySymbol)windowElement;
			}
			else if (windowElement is FamilyInstance)
			{
				FamilyInstance fi = (FamilyInstance)windowElement;
				windowElementFamilSymbol = fi.Symbol;
			}

			tran.Start();
			SetAssemblyParameter(windowElement, newNameAndDimension.Id);
			tran.Commit();
		}

		private static void SetAssemblyParameter(Element windowElement, ElementId assemblyId)
		{
			// An instance gets the link on itself and on its type; a type gets it only on itself.
			// The value on the type is shared by every instance of that type.
			if (windowElement is FamilyInstance)
			{
				FamilyInstance fiFamilyInstance = (FamilyInstance)windowElement;
				ParameterUtilsAc.SetParameterValue(fiFamilyInstance, WindowsAssemblyName.AssemblyParameterName, assemblyId);
				ParameterUtilsAc.SetParameterValue(fiFamilyInstance.Symbol, WindowsAssemblyName.AssemblyParameterName, assemblyId);
			}
			else if (windowElement is FamilySymbol)
			{
				ParameterUtilsAc.SetParameterValue((FamilySymbol)windowElement, WindowsAssemblyName.AssemblyParameterName, assemblyId);
			}
		}

		private static string FormatName(FamilySymbol assemblyFS, string nameLength, string nameHeigth)
		{
			// Builds "<length><PRE><MAIN><height><POST>" from the assembly type's name pattern.
			// Both numbers are cut where the length has its period, or its comma if it has no
			// period. If the height has no such mark, the full strings are used. "1200.0",
			// "1500.0" and an assembly named "900 x 2100 Door" give "1200 x 1500 Door".
			string PRE = string.Empty;
			string POST = string.Empty;
			string MAIN = string.Empty;

			FindUnitNameAddin(assemblyFS.Name, ref PRE, ref POST, ref MAIN);

			if (MAIN == "")
			{
				MAIN = "x";
			}

			int lengthNumber1 = nameLength.Length;
			int lengthNumber2 = nameHeigth.Length;
			try
			{
				int lastIndex1 = nameLength.LastIndexOf('.');
				int lastIndex2 = nameHeigth.LastIndexOf('.');

				int numIndex1 = nameLength.LastIndexOf(',');
				int numIndex2 = nameHeigth.LastIndexOf(',');

				if (lastIndex1 == -1)
				{
					if (!(numIndex1 == -1))
					{
						lengthNumber1 = numIndex1;
						lengthNumber2 = numIndex2;
					}
				}
				else
				{
					lengthNumber1 = lastIndex1;
					lengthNumber2 = lastIndex2;
				}
			}
			catch
			{
			}
			string newTypeName = string.Empty;
			if (PRE.Length > 0)
			{
				PRE = PRE.Replace(" ", "");
				if (PRE == "")
				{
					PRE = " ";
				}
			}
			if (PRE == " " && lengthNumber1 > 0 && lengthNumber2 > 0)
			{
				newTypeName = nameLength.Substring(0, lengthNumber1) + PRE + MAIN + PRE + nameHeigth.Substring(0, lengthNumber2) + POST;
			}
			else if (lengthNumber1 > 0 && lengthNumber2 > 0)
			{
				newTypeName = nameLength.Substring(0, lengthNumber1) + PRE + MAIN + nameHeigth.Substring(0, lengthNumber2) + POST;
			}
			else
			{
				newTypeName = nameLength + PRE + MAIN + nameHeigth + POST;
			}

			return newTypeName;
		}

		///  <summary>
		/// «Использует имеющийся в проекте типоразмер сборки с указанными в нем размерами».
		/// </summary>
		public static void CreateFromExistingAssembly(FamilyInstance windowElement, FamilySymbol newAssemblyType, Document doc)
		{
			// Links the window instance and its type to the given assembly type inside a
			// subtransaction, so the caller must hold an open transaction.
			SubTransaction tran = new SubTransaction(doc);
			tran.Start();
			SetAssemblyParameter(windowElement, newAssemblyType.Id);
			tran.Commit();
		}

		public static void CreateFromExistingAssembly(FamilySymbol windowElement, FamilySymbol newAssemblyType, Document doc)
		{
			// Type overload: links only the type, inside a subtransaction of the caller's
			// transaction.
			SubTransaction tran = new SubTransaction(doc);
			tran.Start();
			SetAssemblyParameter(windowElement, newAssemblyType.Id);

			tran.Commit();
		}

		///  <summary>
		/// «Замена по кнопке «Заменить элементы с сохранением своих размеров».
		/// </summary>
		public void replaceAssemblyCall(Object sender, EventArgs e)
		{
			// Assembly button. Keep-size mode fits the assemblies to the windows; otherwise the
			// windows are fitted to the picked assembly.
			if (keepOldDimensions)
			{
				replaceWindowAssemblyCall();
			}
			else
			{
				replaceWindowAssemblyNewDimensionCall();
			}
		}

		///  <summary>
		/// «Замена окна сборкой с размерами окна».
		/// </summary>
		private void replaceWindowAssemblyNewDimensionCall()
		{
			// Fits each selected window to the picked assembly's size. Windows that already match
			// are only linked. Others are moved to a type of that size in their own family that is
			// linked to the assembly or unlinked, or to a new duplicate named by the scheme or by
			// the assembly's size. With no assembly picked, existing links are repaired instead.
			if (_selectedAssemblyId != null)
			{
				Element selectedAssembly = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, _selectedAssemblyId);
				FamilySymbol ass = (FamilySymbol)selectedAssembly;
				Family assFamily = ass.Family;

				Document doc = _uiApp.ActiveUIDocument.Document;
				NewTypeNaming ntn = null;
				if (selectedAssembly.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
				{
					ntn = (NewTypeNaming)AppDomainUtils.ApplicationData.DeserializeXml(typeof(NewTypeNaming), TypeNamingXML.WindowsTypeNamingFile);
				}
				else if (selectedAssembly.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
				{
					ntn = (NewTypeNaming)AppDomainUtils.ApplicationData.DeserializeXml(typeof(NewTypeNaming), TypeNamingXML.DoorsTypeNamingFile);
				}

				if (ntn != null)
				{
					if (ntn.Name == TypeNamingXML.DefaultString)
					{
						ntn = null;
					}
				}



				// Длина and Высота.
				double tempWidth = 0.0f;
				double tempHeight = 0.0f;
				// Assembly size in project units; every selected window is compared with it and
				// resized to it.
				GetFamilySymbolsWidthAndHeight(ass, ref tempWidth, ref tempHeight, doc);

				List<int> changedWindowIds = new List<int>();

				foreach (int item in _selectedElementsIds)
				{
					// Окно с сборкой выбранного типа - не меняем. 
					if (IsWindowAndAssemblyEqual(new ElementId(item), _selectedAssemblyId, doc))
					{
						// The window already has the assembly's size, or the assembly has no
						// usable size, so only the link is written, in its own transaction.
						Element ele = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, item);
						FamilyInstance familyInstance = (FamilyInstance)ele;

						Transaction dif = new Transaction(_uiApp.ActiveUIDocument.Document, "name");
						try
						{
							dif.Start();
						}
						catch { }
						SetAssemblyParameter(familyInstance, ass.Id);

						try
						{
							dif.Commit();
						}
						catch { }
					}
					else
					{
						Element ele = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, item);
						FamilySymbol familySymbol = null;

						if (ele is FamilySymbol)
						{
							familySymbol = (FamilySymbol)ele;
						}
						else if (ele is FamilyInstance)
						{
							FamilyInstance familyInstance = (FamilyInstance)ele;
							familySymbol = familyInstance.Symbol;
						}

						string str = "";
						if (ntn != null)
						{
							// Each window restarts the suffix from the stored suffix's kind, so
							// the loop below looks for a valid suffix for each window.
							str = GetLastSymbol(ntn, familySymbol);
						}

						// Семейство окна или стены с семейством окна.
						FamilySymbol newWindowType = FindFamilySymbolInFamilyHavingAssembly(familySymbol.Family, _selectedAssemblyId, tempWidth, tempHeight, doc);


						if (newWindowType == null)
						{
							string newTypeName = "";

							// Создаем новый тип с нужным семейством, названием и необходимыми размерами.
							if (ntn == null)
							{
								// Name built from the assembly's size, laid out like the assembly
								// type's name, and made unique within the window's family.
								newTypeName = FormatDefaultName(ass, selectedAssembly, familySymbol.Family, doc);
							}
							else
							{
								while (!ElementNamingUtils.isValidSymbol(ntn.Separator, str, familySymbol.Family))
								{
									str = StringUtils.getNextSymbolFromSymbol(str);
								}

								newTypeName = ntn.Name + ntn.Separator + str;
								str = StringUtils.getNextSymbolFromSymbol(str);
							}

							Transaction tr = new Transaction(_uiApp.ActiveUIDocument.Document, "name");

							try
							{
								tr.Start();
							}
							catch { }

							// The duplicate gets the assembly size and link. After the type
							// change, any instance-level width or height that reads non-zero and
							// differs is overwritten too.
							newWindowType = (FamilySymbol)(familySymbol.Duplicate(newTypeName));

							double widthNew = tempWidth.Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);
							double heightNew = tempHeight.Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);

							ParameterUtilsAc.SetParameterValue(newWindowType, BuiltInParameter.WINDOW_HEIGHT, heightNew);
							ParameterUtilsAc.SetParameterValue(newWindowType, BuiltInParameter.WINDOW_WIDTH, widthNew);
							ParameterUtilsAc.SetParameterValue(newWindowType, WindowsAssemblyName.AssemblyParameterName, _selectedAssemblyId);

							try
							{
								ele.ChangeTypeId(newWindowType.Id);
								SetAssemblyParameter(ele, _selectedAssemblyId);

								double w = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ele, BuiltInParameter.WINDOW_WIDTH);
								double h = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ele, BuiltInParameter.WINDOW_HEIGHT);

								if (!DoubleUtilities.IsDoublesEqual(w, 0) && !DoubleUtilities.IsDoublesEqual(widthNew, w))
								{
									ParameterUtilsAc.SetParameterValue(ele, BuiltInParameter.WINDOW_WIDTH, widthNew);
								}

								if (!DoubleUtilities.IsDoublesEqual(h, 0) && !DoubleUtilities.IsDoublesEqual(heightNew, h))
								{
									ParameterUtilsAc.SetParameterValue(ele, BuiltInParameter.WINDOW_HEIGHT, heightNew);
								}
							}
							catch (Exception exc)
							{
							}

							try
							{
								tr.Commit();
							}
							catch { }
						}
						else
						{
							// A fitting type exists: the element changes to it, and the type's
							// link is set to the picked assembly.
							Transaction tr = new Transaction(_uiApp.ActiveUIDocument.Document, "name");

							try
							{
								tr.Start();
							}
							catch { }


							try
							{
								ele.ChangeTypeId(newWindowType.Id);
								SetAssemblyParameter(newWindowType, _selectedAssemblyId);
							}
							catch (Exception exc)
							{
							}

							try
							{
								tr.Commit();
							}
							catch { }
						}
					}
				}
			}
			else
			{
				FixSelectedWindowsAssemblys();
			}
		}

		public static void replaceWindowByAssemblyDimensionOne(ElementId _selectedAssemblyId, int selectedWindowId, Document doc)
		{
			// Static single-window form of the fit above. Each change opens its own Transaction,
			// named "name".
			if (_selectedAssemblyId != null)
			{
				Element selectedAssembly = CollectorUtils.GetElement(doc, _selectedAssemblyId);
				FamilySymbol ass = (FamilySymbol)selectedAssembly;
				Family assFamily = ass.Family;

				NewTypeNaming ntn = null;
				if (selectedAssembly.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
				{
					ntn = (NewTypeNaming)AppDomainUtils.ApplicationData.DeserializeXml(typeof(NewTypeNaming), TypeNamingXML.WindowsTypeNamingFile);
				}
				else if (selectedAssembly.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
				{
					ntn = (NewTypeNaming)AppDomainUtils.ApplicationData.DeserializeXml(typeof(NewTypeNaming), TypeNamingXML.DoorsTypeNamingFile);
				}

				if (ntn != null)
				{
					if (ntn.Name == TypeNamingXML.DefaultString)
					{
						ntn = null;
					}
				}



				// Длина and Высота.
				double tempWidth = 0.0f;
				double tempHeight = 0.0f;
				GetFamilySymbolsWidthAndHeight(ass, ref tempWidth, ref tempHeight, doc);

				List<int> changedWindowIds = new List<int>();

				if (IsWindowAndAssemblyEqual(new ElementId(selectedWindowId), _selectedAssemblyId, doc))
				{
					Element ele = CollectorUtils.GetElement(doc, selectedWindowId);
					FamilyInstance familyInstance = (FamilyInstance)ele;

					Transaction dif = new Transaction(doc, "name");
					try
					{
						dif.Start();
					}
					catch { }
					SetAssemblyParameter(familyInstance, ass.Id);

					try
					{
						dif.Commit();
					}
					catch { }
				}
				else
				{
					Element ele = CollectorUtils.GetElement(doc, selectedWindowId);
					FamilySymbol familySymbol = null;

					if (ele is FamilySymbol)
					{
						familySymbol = (FamilySymbol)ele;
					}
					else if (ele is FamilyInstance)
					{
						FamilyInstance familyInstance = (FamilyInstance)ele;
						familySymbol = familyInstance.Symbol;
					}

					string str = "";
					if (ntn != null)
					{
						str = GetLastSymbol(ntn, familySymbol);
					}

					FamilySymbol newWindowType = FindFamilySymbolInFamilyHavingAssembly(familySymbol.Family, _selectedAssemblyId, tempWidth, tempHeight, doc);

					if (newWindowType == null)
					{
						string newTypeName = "";

						// Создаем новый тип с нужным семейством, названием и необходимыми размерами.
						if (ntn == null)
						{
							newTypeName = FormatDefaultName(ass, selectedAssembly, familySymbol.Family, doc);
						}
						else
						{
							while (!ElementNamingUtils.isValidSymbol(ntn.Separator, str, familySymbol.Family))
							{
								str = StringUtils.getNextSymbolFromSymbol(str);
							}

							newTypeName = ntn.Name + ntn.Separator + str;
							str = StringUtils.getNextSymbolFromSymbol(str);
						}

						Transaction tr = new Transaction(doc, "name");

						try
						{
							tr.Start();
						}
						catch { }

						newWindowType = (FamilySymbol)(familySymbol.Duplicate(newTypeName));

						double widthNew = tempWidth.Document_Length_DUT_ToApi(doc);
						double heightNew = tempHeight.Document_Length_DUT_ToApi(doc);

						ParameterUtilsAc.SetParameterValue(newWindowType, BuiltInParameter.WINDOW_HEIGHT, heightNew);
						ParameterUtilsAc.SetParameterValue(newWindowType, BuiltInParameter.WINDOW_WIDTH, widthNew);


						// Width and height are written to the instance as well as to the new type
						// before the type change.
						ParameterUtilsAc.SetParameterValue(ele, BuiltInParameter.WINDOW_HEIGHT, heightNew);
						ParameterUtilsAc.SetParameterValue(ele, BuiltInParameter.WINDOW_WIDTH, widthNew);

						SetAssemblyParameter(newWindowType, _selectedAssemblyId);
						SetAssemblyParameter(ele, _selectedAssemblyId);

						try
						{
							ele.ChangeTypeId(newWindowType.Id);
							SetAssemblyParameter(ele, _selectedAssemblyId);
						}
						catch (Exception exc)
						{
						}

						try
						{
							tr.Commit();
						}
						catch { }
					}
					else
					{
						Transaction tr = new Transaction(doc, "name");

						try
						{
							tr.Start();
						}
						catch { }

						try
						{
							ele.ChangeTypeId(newWindowType.Id);
							SetAssemblyParameter(newWindowType, _selectedAssemblyId);
						}
						catch (Exception exc)
						{
						}

						try
						{
							tr.Commit();
						}
						catch { }
					}
				}
			}
		}

		public static void replaceWindowByAssemblyDimensionOneNoTransaction(ElementId _selectedAssemblyId, int selectedWindowId, Document doc)
		{
			// Same as replaceWindowByAssemblyDimensionOne but with SubTransactions, so the caller
			// must already hold an open transaction.
			if (_selectedAssemblyId != null)
			{
				Element selectedAssembly = CollectorUtils.GetElement(doc, _selectedAssemblyId);
				FamilySymbol ass = (FamilySymbol)selectedAssembly;
				Family assFamily = ass.Family;

				NewTypeNaming ntn = null;
				if (selectedAssembly.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
				{
					ntn = (NewTypeNaming)AppDomainUtils.ApplicationData.DeserializeXml(typeof(NewTypeNaming), TypeNamingXML.WindowsTypeNamingFile);
				}
				else if (selectedAssembly.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
				{
					ntn = (NewTypeNaming)AppDomainUtils.ApplicationData.DeserializeXml(typeof(NewTypeNaming), TypeNamingXML.DoorsTypeNamingFile);
				}

				if (ntn != null)
				{
					if (ntn.Name == TypeNamingXML.DefaultString)
					{
						ntn = null;
					}
				}



				// Длина and Высота.
				double tempWidth = 0.0f;
				double tempHeight = 0.0f;
				GetFamilySymbolsWidthAndHeight(ass, ref tempWidth, ref tempHeight, doc);

				List<int> changedWindowIds = new List<int>();

				if (IsWindowAndAssemblyEqual(new ElementId(selectedWindowId), _selectedAssemblyId, doc))
				{
					Element ele = CollectorUtils.GetElement(doc, selectedWindowId);
					FamilyInstance familyInstance = (FamilyInstance)ele;

					SubTransaction dif = new SubTransaction(doc);

					dif.Start();
					SetAssemblyParameter(familyInstance, ass.Id);

					dif.Commit();
				}
				else
				{
					Element ele = CollectorUtils.GetElement(doc, selectedWindowId);
					FamilySymbol familySymbol = null;

					if (ele is FamilySymbol)
					{
						familySymbol = (FamilySymbol)ele;
					}
					else if (ele is FamilyInstance)
					{
						FamilyInstance familyInstance = (FamilyInstance)ele;
						familySymbol = familyInstance.Symbol;
					}

					string str = "";
					if (ntn != null)
					{
						str = GetLastSymbol(ntn, familySymbol);
					}

					FamilySymbol newWindowType = FindFamilySymbolInFamilyHavingAssembly(familySymbol.Family, _selectedAssemblyId, tempWidth, tempHeight, doc);

					if (newWindowType == null)
					{
						string newTypeName = "";

						// Создаем новый тип с нужным семейством, названием и необходимыми размерами.
						if (ntn == null)
						{
							newTypeName = FormatDefaultName(ass, selectedAssembly, familySymbol.Family, doc);
						}
						else
						{
							while (!ElementNamingUtils.isValidSymbol(ntn.Separator, str, familySymbol.Family))
							{
								str = StringUtils.getNextSymbolFromSymbol(str);
							}

							newTypeName = ntn.Name + ntn.Separator + str;
							str = StringUtils.getNextSymbolFromSymbol(str);
						}

						SubTransaction tr = new SubTransaction(doc);

						tr.Start();

						newWindowType = (FamilySymbol)(familySymbol.Duplicate(newTypeName));

						double widthNew = tempWidth.Document_Length_DUT_ToApi(doc);
						double heightNew = tempHeight.Document_Length_DUT_ToApi(doc);

						ParameterUtilsAc.SetParameterValue(newWindowType, BuiltInParameter.WINDOW_HEIGHT, heightNew);
						ParameterUtilsAc.SetParameterValue(newWindowType, BuiltInParameter.WINDOW_WIDTH, widthNew);


						ParameterUtilsAc.SetParameterValue(ele, BuiltInParameter.WINDOW_HEIGHT, heightNew);
						ParameterUtilsAc.SetParameterValue(ele, BuiltInParameter.WINDOW_WIDTH, widthNew);

						SetAssemblyParameter(newWindowType, _selectedAssemblyId);
						SetAssemblyParameter(ele, _selectedAssemblyId);

						try
						{
							ele.ChangeTypeId(newWindowType.Id);
							SetAssemblyParameter(ele, _selectedAssemblyId);
						}
						catch (Exception exc)
						{
						}

						tr.Commit();
					}
					else
					{
						SubTransaction tr = new SubTransaction(doc);

						tr.Start();

						try
						{
							ele.ChangeTypeId(newWindowType.Id);
							SetAssemblyParameter(newWindowType, _selectedAssemblyId);
						}
						catch (Exception exc)
						{
						}

						tr.Commit();
					}
				}
			}
		}

		private void replaceWindowByAssemblyDimensionOneNoTrans(ElementId _selectedAssemblyId, int selectedWindowId)
		{
			// Fits one window to the assembly without a transaction of its own. Instead of
			// changing the type in place, ReplaceWindows deletes the window and places a new
			// instance of the fitting type. The new id then goes to FixSelectedWindowsAssemblys.
			if (_selectedAssemblyId != null)
			{
				Element selectedAssembly = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, _selectedAssemblyId);
				FamilySymbol ass = (FamilySymbol)selectedAssembly;
				Family assFamily = ass.Family;

				Document doc = _uiApp.ActiveUIDocument.Document;
				NewTypeNaming ntn = null;
				if (selectedAssembly.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
				{
					ntn = (NewTypeNaming)AppDomainUtils.ApplicationData.DeserializeXml(typeof(NewTypeNaming), TypeNamingXML.WindowsTypeNamingFile);
				}
				else if (selectedAssembly.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
				{
					ntn = (NewTypeNaming)AppDomainUtils.ApplicationData.DeserializeXml(typeof(NewTypeNaming), TypeNamingXML.DoorsTypeNamingFile);
				}

				if (ntn != null)
				{
					if (ntn.Name == TypeNamingXML.DefaultString)
					{
						ntn = null;
					}
				}

				// Длина and Высота.
				double tempWidth = 0.0f;
				double tempHeight = 0.0f;
				GetFamilySymbolsWidthAndHeight(ass, ref tempWidth, ref tempHeight, doc);

				List<int> changedWindowIds = new List<int>();

				if (IsWindowAndAssemblyEqual(new ElementId(selectedWindowId), _selectedAssemblyId, doc))
				{
					Element ele = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, selectedWindowId);
					FamilyInstance familyInstance = (FamilyInstance)ele;

					SetAssemblyParameter(familyInstance, ass.Id);
				}
				else
				{
					Element ele = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, selectedWindowId);
					FamilySymbol familySymbol = null;

					if (ele is FamilySymbol)
					{
						familySymbol = (FamilySymbol)ele;
					}
					else if (ele is FamilyInstance)
					{
						FamilyInstance familyInstance = (FamilyInstance)ele;
						familySymbol = familyInstance.Symbol;
					}

					string str = "";
					if (ntn != null)
					{
						str = GetLastSymbol(ntn, familySymbol);
					}

					FamilySymbol newWindowType = FindFamilySymbolInFamilyHavingAssembly(familySymbol.Family, _selectedAssemblyId, tempWidth, tempHeight, doc);

					if (newWindowType == null)
					{
						string newTypeName = "";

						// Создаем новый тип с нужным семейством, названием и необходимыми размерами.
						if (ntn == null)
						{
							newTypeName = FormatDefaultName(ass, selectedAssembly, familySymbol.Family, doc);
						}
						else
						{
							while (!ElementNamingUtils.isValidSymbol(ntn.Separator, str, familySymbol.Family))
							{
								str = StringUtils.getNextSymbolFromSymbol(str);
							}

							newTypeName = ntn.Name + ntn.Separator + str;
							str = StringUtils.getNextSymbolFromSymbol(str);
						}

						newWindowType = (FamilySymbol)(familySymbol.Duplicate(newTypeName));

						double widthNew = tempWidth.Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);
						double heightNew = tempHeight.Document_Length_DUT_ToApi(_uiApp.ActiveUIDocument.Document);

						ParameterUtilsAc.SetParameterValue(newWindowType, BuiltInParameter.WINDOW_HEIGHT, heightNew);
						ParameterUtilsAc.SetParameterValue(newWindowType, BuiltInParameter.WINDOW_WIDTH, widthNew);


						ParameterUtilsAc.SetParameterValue(ele, BuiltInParameter.WINDOW_HEIGHT, heightNew);
						ParameterUtilsAc.SetParameterValue(ele, BuiltInParameter.WINDOW_WIDTH, widthNew);

						SetAssemblyParameter(newWindowType, _selectedAssemblyId);
						SetAssemblyParameter(ele, _selectedAssemblyId);

						changedWindowIds.Add(ReplaceWindows(new ElementId(selectedWindowId), newWindowType, _selectedAssemblyId));
					}
					else
					{
						SetAssemblyParameter(newWindowType, _selectedAssemblyId);
						changedWindowIds.Add(ReplaceWindows(new ElementId(selectedWindowId), newWindowType, _selectedAssemblyId));
					}
				}

				// This call replaces _selectedElementsIds with the list of new ids, which is empty
				// when the window already matched.
				FixSelectedWindowsAssemblys(changedWindowIds);
			}
		}

		private int ReplaceWindows(ElementId elementId, FamilySymbol newWindowType)
		{
			// Records the old instance's placement. Then, in one subtransaction, it draws and
			// deletes a temporary line, deletes the old instance and places a new one according to
			// the new family's hosting behaviour. The id must name a FamilyInstance; the new
			// instance's integer id is returned.
			Document doc = _uiApp.ActiveUIDocument.Document;
			Element el = CollectorUtils.GetElement(doc, elementId);
			FamilySymbol elementFs = null;
			FamilyInstance oldWindow = null;

			if (el is FamilySymbol)
			{
				elementFs = (FamilySymbol)el;
			}
			else if (el is FamilyInstance)
			{
				oldWindow = (FamilyInstance)el;
				elementFs = oldWindow.Symbol;
			}

			ElementInsertionInfo infoFamilyInstance = getElementInsertionInfo(oldWindow, "test");

			// Транзакция на поворот и создание элемента.
			SubTransaction tran3 = new SubTransaction(doc);
			tran3.Start();
			ModelLine m = DrawUtils.DrawLine(doc, infoFamilyInstance.TempLinePoint1, infoFamilyInstance.TempLinePoint2);
			DocumentUtils.DeleteElement(doc, infoFamilyInstance.Id);
			DocumentUtils.DeleteElement(doc, m);
			int hostingBehaviour = (int)ParameterUtilsAc.GetParameterValue(newWindowType.Family, BuiltInParameter.FAMILY_HOSTING_BEHAVIOR);
			int resultId = NewFamilyInstance(doc, hostingBehaviour, newWindowType, el, infoFamilyInstance);
			tran3.Commit();

			return resultId;
		}

		private int ReplaceWindows(ElementId elementId, FamilySymbol newWindowType, ElementId realAssId)
		{
			// Same as the overload above, and the new instance and its type are also linked to
			// realAssId.
			Document doc = _uiApp.ActiveUIDocument.Document;
			Element el = CollectorUtils.GetElement(doc, elementId);
			Element realAss = CollectorUtils.GetElement(doc, realAssId);
			FamilySymbol elementFs = null;
			FamilyInstance oldWindow = null;

			if (el is FamilySymbol)
			{
				elementFs = (FamilySymbol)el;
			}
			else if (el is FamilyInstance)
			{
				oldWindow = (FamilyInstance)el;
				elementFs = oldWindow.Symbol;
			}

			ElementInsertionInfo infoFamilyInstance = getElementInsertionInfo(oldWindow, "test");
			infoFamilyInstance.Direction = oldWindow.FacingOrientation;

			// Транзакция на поворот и создание элемента.
			SubTransaction tran3 = new SubTransaction(doc);
			tran3.Start();
			ModelLine m = DrawUtils.DrawLine(doc, infoFamilyInstance.TempLinePoint1, infoFamilyInstance.TempLinePoint2);
			DocumentUtils.DeleteElement(doc, infoFamilyInstance.Id);
			DocumentUtils.DeleteElement(doc, m);
			int hostingBehaviour = (int)ParameterUtilsAc.GetParameterValue(newWindowType.Family, BuiltInParameter.FAMILY_HOSTING_BEHAVIOR);
			int resultId = NewFamilyInstance(doc, hostingBehaviour, newWindowType, el, infoFamilyInstance, realAssId);
			tran3.Commit();

			return resultId;
		}

		public void assemblySelected(Object sender, EventArgs e)
		{
			// Reacts only to a single selected row, whose Tag must be an ElementId; it behaves the
			// same as SelectedAssemblyChanged.
			ListView l = (ListView)sender;
			if (l.SelectedItems.Count == 1)
			{
				_selectedAssemblyId = (ElementId)l.SelectedItems[0].Tag;
			}
		}

		///  <summary>
		/// «Происходит замена окна сборкой».
		/// </summary>
		private void replaceWindowAssemblyCall()
		{
			// Windows keep their size and the assembly side follows. A window whose type size
			// differs from the picked assembly is linked to it unchanged if the assembly size is
			// read-only. Otherwise it is linked to a type of the window's size in the assembly
			// family, created if missing. A matching window is linked directly.
			Document doc = _uiApp.ActiveUIDocument.Document;

			if (_selectedAssemblyId != null)
			{
				Element ele = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, _selectedAssemblyId);
				FamilySymbol ass = (FamilySymbol)ele;

				foreach (int item in _selectedElementsIds)
				{
					ElementId eleId = new ElementId(item);
					Element selectedElement = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, eleId);
					FamilyInstance selectedInstance = (FamilyInstance)selectedElement;
					FamilySymbol fSymbol = selectedInstance.Symbol;

					if (!IsWindowAndAssemblyEqual(fSymbol.Id, _selectedAssemblyId, doc))
					{
						if (IsWidthAndHeightReadOnlyNoMessageBox(_selectedAssemblyId, doc))
						{
							Transaction tr50 = new Transaction(_uiApp.ActiveUIDocument.Document, "name");

							try
							{
								tr50.Start();
							}
							catch { }

							CreateFromExistingAssembly(selectedInstance, ass, doc);
							try
							{
								tr50.Commit();
							}
							catch { }
						}
						else
						{
							//Обновляем сборку.
							double tempWidth = 0;
							double tempHeight = 0;

							GetDimensions(selectedElement, ref tempWidth, ref tempHeight, doc);

							FamilySymbol foundFamilySymbol = FindFamilySymbolInFamily(ass.Family, tempWidth, tempHeight, doc);

							Transaction tr3 = new Transaction(_uiApp.ActiveUIDocument.Document, "name");

							try
							{
								tr3.Start();
							}
							catch { }

							if (foundFamilySymbol == null)
							{
								// Создаем.
								CreateNewAssembly(selectedElement, ele, doc);

							}
							else
							{
								// Используем имеющуюся.
								CreateFromExistingAssembly(selectedInstance, foundFamilySymbol, doc);
							}

							try
							{
								tr3.Commit();
							}
							catch { }
						}
					}
					else
					{
						Transaction tr = new Transaction(_uiApp.ActiveUIDocument.Document, "name");

						try
						{
							tr.Start();
						}
						catch { }

						CreateFromExistingAssembly(selectedInstance, ass, doc);

						try
						{
							tr.Commit();
						}
						catch { }
					}
				}
			}
			else
			{
				FixSelectedWindowsAssemblys();
			}
		}

		///  <summary>
		/// «Заблокированы ли размеры: сборки».
		/// </summary>
		private bool IsWidthAndHeightReadOnly(ElementId assemblyId)
		{
			// Same check as IsWidthAndHeightReadOnlyNoMessageBox, but a locked size is also
			// reported in a warning, and true is returned once OK, the only button, is pressed.
			Element ass = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, assemblyId);

			FamilySymbol assemblySymbol = null;
			if (ass is FamilyInstance)
			{
				FamilyInstance assemblyInstance = (FamilyInstance)ass;
				assemblySymbol = assemblyInstance.Symbol;
			}
			else
			{
				assemblySymbol = (FamilySymbol)ass;
			}

			Parameter wParam = ParameterUtilsAc.GetParameter(assemblySymbol, BuiltInParameter.WINDOW_WIDTH);
			Parameter hParam = ParameterUtilsAc.GetParameter(assemblySymbol, BuiltInParameter.WINDOW_HEIGHT);

			if (wParam.IsReadOnly || hParam.IsReadOnly)
			{
				string message = Localization.GetString("messageAssemblyLockedWidthHeight");

				string caption = Localization.GetString("messageBoxCaptionAssemblyLockedWidthHeight");

				DialogResult MessageBoxResult = MessageBox.Show(
												message,
												caption,
												MessageBoxButtons.OK,
												MessageBoxIcon.Warning,
												MessageBoxDefaultButton.Button1);

				if (MessageBoxResult == DialogResult.OK)
				{
					return true;
				}
			}
			else
			{
				return false;
			}

			return false;
		}

		public static bool IsWidthAndHeightReadOnlyNoMessageBox(ElementId assemblyId, Document doc)
		{
			// An instance is read through its type; any other element is cast to FamilySymbol.
			// Returns true when either the width or the height parameter is read-only.
			Element ass = CollectorUtils.GetElement(doc, assemblyId);

			FamilySymbol assemblySymbol = null;
			if (ass is FamilyInstance)
			{
				FamilyInstance assemblyInstance = (FamilyInstance)ass;
				assemblySymbol = assemblyInstance.Symbol;
			}
			else
			{
				assemblySymbol = (FamilySymbol)ass;
			}

			Parameter wParam = ParameterUtilsAc.GetParameter(assemblySymbol, BuiltInParameter.WINDOW_WIDTH);
			Parameter hParam = ParameterUtilsAc.GetParameter(assemblySymbol, BuiltInParameter.WINDOW_HEIGHT);

			if (wParam.IsReadOnly || hParam.IsReadOnly)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// «Fix selected windows broken assembly types».
		/// </summary>
		private void FixSelectedWindowAssembly(List<int> id)
		{
			// For each given window whose assembly link has a different size, relinks the window
			// to an assembly type of its size, or to a new one, each in its own transaction. A
			// read-only assembly size is not checked here.
			Document doc = _uiApp.ActiveUIDocument.Document;

			foreach (int item in id)
			{
				ElementId eleId = new ElementId(item);
				Element selectedElement = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, eleId);
				FamilyInstance selectedInstance = (FamilyInstance)selectedElement;
				FamilySymbol fSymbol = selectedInstance.Symbol;

				ElementId assemblyId = GetAssemblyId(selectedInstance);

				if (assemblyId == null)
				{
					continue;
				}

				Element oldAssembly = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, assemblyId);
				FamilySymbol assemblyFS = (FamilySymbol)oldAssembly;

				if (!IsWindowAndAssemblyEqual(eleId, assemblyFS.Id, doc))
				{
					//Обновляем сборку.
					double tempWidth = 0;
					double tempHeight = 0;

					GetDimensions(selectedElement, ref tempWidth, ref tempHeight, doc);

					FamilySymbol foundFamilySymbol = FindFamilySymbolInFamily(assemblyFS.Family, tempWidth, tempHeight, doc);
					Transaction tr = new Transaction(_uiApp.ActiveUIDocument.Document, "name");

					try
					{
						tr.Start();
					}
					catch { }

					if (foundFamilySymbol == null)
					{
						// Создаем.
						CreateNewAssembly(selectedElement, oldAssembly, doc);

					}
					else
					{
						// Используем имеющуюся.
						CreateFromExistingAssembly(selectedInstance, foundFamilySymbol, doc);
					}

					try
					{
						tr.Commit();
					}
					catch { }
				}
			}
		}

		///  <summary>
		/// «Fix selected windows broken assembly types».
		/// </summary>
		private void FixSelectedWindowsAssemblys()
		{
			// Like FixSelectedWindowAssembly, but works over the stored selection and skips
			// assemblies whose size is read-only.
			Document doc = _uiApp.ActiveUIDocument.Document;

			foreach (int item in _selectedElementsIds)
			{
				ElementId eleId = new ElementId(item);
				Element selectedElement = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, eleId);
				FamilyInstance selectedInstance = (FamilyInstance)selectedElement;
				FamilySymbol fSymbol = selectedInstance.Symbol;

				ElementId assemblyId = GetAssemblyId(selectedInstance);

				if (assemblyId == null)
				{
					continue;
				}

				Element oldAssembly = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, assemblyId);
				FamilySymbol assemblyFS = (FamilySymbol)oldAssembly;

				if (!IsWidthAndHeightReadOnlyNoMessageBox(assemblyId, doc))
				{
					if (!IsWindowAndAssemblyEqual(eleId, assemblyFS.Id, doc))
					{
						//Обновляем сборку.
						double tempWidth = 0;
						double tempHeight = 0;

						GetDimensions(selectedElement, ref tempWidth, ref tempHeight, doc);

						FamilySymbol foundFamilySymbol = FindFamilySymbolInFamily(assemblyFS.Family, tempWidth, tempHeight, doc);

						Transaction tr = new Transaction(_uiApp.ActiveUIDocument.Document, "name");

						try
						{
							tr.Start();
						}
						catch { }

						if (foundFamilySymbol == null)
						{
							// Создаем.
							CreateNewAssembly(selectedElement, oldAssembly, doc);
						}
						else
						{
							// Используем имеющуюся.
							CreateFromExistingAssembly(selectedInstance, foundFamilySymbol, doc);
						}

						try
						{
							tr.Commit();
						}
						catch { }
					}
				}
			}
		}
		/// <summary>
		/// Изменяет размер родительского окна по сборке. Не изменяет сборку.
		/// </summary>
		/// <param name="selectedWindowsIds"></param>
		public void ResizeWindowByAssembly(List<int> selectedWindowsIds)
		{
			// Replaces the stored selection, then fits each linked window whose size differs to
			// its own assembly, using the transaction-opening single-window fit.
			_selectedElementsIds = selectedWindowsIds;
			Document doc = _uiApp.ActiveUIDocument.Document;

			foreach (int item in selectedWindowsIds)
			{
				ElementId eleId = new ElementId(item);
				Element selectedElement = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, eleId);
				FamilyInstance selectedInstance = (FamilyInstance)selectedElement;
				FamilySymbol fSymbol = selectedInstance.Symbol;

				ElementId assemblyId = GetAssemblyId(selectedInstance);

				if (assemblyId == null)
				{
					continue;
				}

				Element oldAssembly = CollectorUtils.GetElement(doc, assemblyId);
				FamilySymbol assemblyFS = (FamilySymbol)oldAssembly;

				if (!IsWindowAndAssemblyEqual(eleId, assemblyFS.Id, doc))
				{
					replaceWindowByAssemblyDimensionOne(assemblyFS.Id, item, doc);
				}
			}
		}
		/// <summary>
		/// Изменяет размер родительского окна по сборке. Не изменяет сборку.
		/// </summary>
		/// <param name="selectedWindowsIds"></param>
		public void ResizeWindowByAssemblyOne(List<int> selectedWindowsIds)
		{
			// Same, but through the transaction-free variant, which recreates each window; the
			// caller must hold an open transaction.
			_selectedElementsIds = selectedWindowsIds;
			Document doc = _uiApp.ActiveUIDocument.Document;

			foreach (int item in selectedWindowsIds)
			{
				ElementId eleId = new ElementId(item);
				Element selectedElement = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, eleId);
				FamilyInstance selectedInstance = (FamilyInstance)selectedElement;
				FamilySymbol fSymbol = selectedInstance.Symbol;

				ElementId assemblyId = GetAssemblyId(selectedInstance);

				if (assemblyId == null)
				{
					continue;
				}

				Element oldAssembly = CollectorUtils.GetElement(doc, assemblyId);
				FamilySymbol assemblyFS = (FamilySymbol)oldAssembly;

				if (!IsWindowAndAssemblyEqual(eleId, assemblyFS.Id, doc))
				{
					replaceWindowByAssemblyDimensionOneNoTrans(assemblyFS.Id, item);
				}
			}
		}
		/// <summary>
		/// Меняет сборку на сборку с подстановочным именем.
		/// </summary>
		/// <param name="selectedWindowsIds"></param>
		public void ResizeAssemblyByWindow(List<int> selectedWindowsIds)
		{
			// For each mismatched window, relinks the assembly to one of the window's size, in its
			// own transaction. Assemblies with a read-only size are left alone.
			_selectedElementsIds = selectedWindowsIds;
			Document doc = _uiApp.ActiveUIDocument.Document;

			foreach (int item in selectedWindowsIds)
			{
				ElementId eleId = new ElementId(item);
				Element selectedElement = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, eleId);
				FamilyInstance selectedInstance = (FamilyInstance)selectedElement;
				FamilySymbol fSymbol = selectedInstance.Symbol;

				ElementId assemblyId = GetAssemblyId(selectedInstance);

				if (assemblyId == null)
				{
					continue;
				}

				Element oldAssembly = CollectorUtils.GetElement(doc, assemblyId);
				FamilySymbol assemblyFS = (FamilySymbol)oldAssembly;

				if (!IsWindowAndAssemblyEqual(eleId, assemblyFS.Id, doc))
				{
					if (!IsWidthAndHeightReadOnlyNoMessageBox(assemblyFS.Id, doc))
					{
						//Обновляем сборку.
						double tempWidth = 0;
						double tempHeight = 0;

						GetDimensions(selectedElement, ref tempWidth, ref tempHeight, doc);

						FamilySymbol foundFamilySymbol = FindFamilySymbolInFamily(assemblyFS.Family, tempWidth, tempHeight, doc);

						Transaction tr3 = new Transaction(doc, "name");

						try
						{
							tr3.Start();
						}
						catch { }

						if (foundFamilySymbol == null)
						{
							// Создаем.
							CreateNewAssembly(selectedElement, oldAssembly, doc);

						}
						else
						{
							// Используем имеющуюся.
							CreateFromExistingAssembly(selectedInstance, foundFamilySymbol, doc);
						}

						try
						{
							tr3.Commit();
						}
						catch { }
					}
				}
			}
		}
		/// <summary>
		/// Меняет сборку на сборку с подстановочным именем.
		/// </summary>
		/// <param name="selectedWindowsIds"></param>
		public bool ResizeAssemblyByWindowOne(List<int> selectedWindowsIds)
		{
			// Transaction-free. Returns false at the first mismatched window whose assembly size
			// is read-only, and true at the first linked window that already matches, without
			// looking at later ids. Unlinked windows are skipped, and an empty list gives true.
			_selectedElementsIds = selectedWindowsIds;
			Document doc = _uiApp.ActiveUIDocument.Document;

			foreach (int item in selectedWindowsIds)
			{
				ElementId eleId = new ElementId(item);
				Element selectedElement = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, eleId);
				FamilyInstance selectedInstance = (FamilyInstance)selectedElement;
				FamilySymbol fSymbol = selectedInstance.Symbol;

				ElementId assemblyId = GetAssemblyId(selectedInstance);

				if (assemblyId == null)
				{
					continue;
				}

				Element oldAssembly = CollectorUtils.GetElement(doc, assemblyId);
				FamilySymbol assemblyFS = (FamilySymbol)oldAssembly;

				if (!IsWindowAndAssemblyEqual(eleId, assemblyFS.Id, doc))
				{
					if (!IsWidthAndHeightReadOnlyNoMessageBox(assemblyFS.Id, doc))
					{
						//Обновляем сборку.
						double tempWidth = 0;
						double tempHeight = 0;

						GetDimensions(selectedElement, ref tempWidth, ref tempHeight, doc);

						FamilySymbol foundFamilySymbol = FindFamilySymbolInFamily(assemblyFS.Family, tempWidth, tempHeight, doc);

						if (foundFamilySymbol == null)
						{
							// Создаем.
							CreateNewAssembly(selectedElement, oldAssembly, doc);

						}
						else
						{
							// Используем имеющуюся.
							CreateFromExistingAssembly(selectedInstance, foundFamilySymbol, doc);
						}
					}
					else
					{
						return false;
					}
				}
				else
				{
					return true;
				}
			}

			return true;
		}
		/// <summary>
		/// Меняет сборку на сборку с подстановочным именем.
		/// </summary>
		/// <param name="selectedWindowsIds"></param>
		public void FixSelectedWindowsAssemblys(List<int> selectedWindowsIds)
		{
			// Like ResizeAssemblyByWindow, but a window whose assembly size is read-only is
			// instead resized to the assembly by replaceWindowByAssemblyDimensionOne.
			_selectedElementsIds = selectedWindowsIds;
			Document doc = _uiApp.ActiveUIDocument.Document;

			foreach (int item in selectedWindowsIds)
			{
				ElementId eleId = new ElementId(item);
				Element selectedElement = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, eleId);
				FamilyInstance selectedInstance = (FamilyInstance)selectedElement;
				FamilySymbol fSymbol = selectedInstance.Symbol;

				ElementId assemblyId = GetAssemblyId(selectedInstance);

				if (assemblyId == null)
				{
					continue;
				}

				Element oldAssembly = CollectorUtils.GetElement(doc, assemblyId);
				FamilySymbol assemblyFS = (FamilySymbol)oldAssembly;

				if (!IsWindowAndAssemblyEqual(eleId, assemblyFS.Id, doc))
				{
					if (!IsWidthAndHeightReadOnlyNoMessageBox(assemblyFS.Id, doc))
					{
						//Обновляем сборку.
						double tempWidth = 0;
						double tempHeight = 0;

						GetDimensions(selectedElement, ref tempWidth, ref tempHeight, doc);

						FamilySymbol foundFamilySymbol = FindFamilySymbolInFamily(assemblyFS.Family, tempWidth, tempHeight, doc);

						Transaction tr3 = new Transaction(doc, "name");

						try
						{
							tr3.Start();
						}
						catch { }

						if (foundFamilySymbol == null)
						{
							// Создаем.
							CreateNewAssembly(selectedElement, oldAssembly, doc);
						}
						else
						{
							// Используем имеющуюся.
							CreateFromExistingAssembly(selectedInstance, foundFamilySymbol, doc);
						}

						try
						{
							tr3.Commit();
						}
						catch { }
					}
					else
					{
						replaceWindowByAssemblyDimensionOne(assemblyId, item, doc);
					}
				}
			}
		}

		/// <summary>
		/// Событие выбора элемента из списка выбора сборок.
		/// </summary>
		public void SelectedAssemblyChanged(Object sender, EventArgs e)
		{
			// Reacts only to a single selected row, whose Tag must be an ElementId.
			ListView l = (ListView)sender;
			if (l.SelectedItems.Count == 1)
			{
				_selectedAssemblyId = (ElementId)l.SelectedItems[0].Tag;
			}
		}

		/// <summary>
		/// Проверяет, совпадают ли размеры у окна и сборки. (При отсутствии сборки - возвращает «правда»).
		/// </summary>
		public static bool IsWindowAndAssemblyEqual(ElementId windowId, ElementId assemblyId, Document doc)
		{
			// Compares project-unit sizes read through GetDimensions. An assembly width or height
			// at or below 0.1 counts as no assembly and yields true; otherwise both sizes must
			// agree within 0.0001. A 1200 by 1500 window gives true against a 0 by 0 assembly and
			// false against 1200 by 1600.
			Element window = CollectorUtils.GetElement(doc, windowId);
			Element assembly = CollectorUtils.GetElement(doc, assemblyId);

			double wWidth = 0, wHeight = 0, aWidth = 0, aHeight = 0;
			GetDimensions(window, ref wWidth, ref wHeight, doc);
			GetDimensions(assembly, ref aWidth, ref aHeight, doc);

			// Если размер сборки нулевой - значит нет сборки у окна, или сборка «невалидна».
			if (aWidth <= 0.1 || aHeight <= 0.1)
			{
				return true;
			}

			if (Math.Abs(wWidth - aWidth) <= 0.0001 && Math.Abs(wHeight - aHeight) <= 0.0001)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		private string FormatDefaultName(FamilySymbol elementFs, Element el, Document doc)
		{
			// Width and height start from the type but GetDimensions overwrites them from the
			// element, and GetWithoutEmptyDecimals then overwrites the AsValueString names. The
			// name therefore uses the element's size with decimals cut, laid out like the type's
			// name, and made unique in the type's own family.
			string first = string.Empty;
			string second = string.Empty;
			string separatorX = string.Empty;
			double width = (double)ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.WINDOW_WIDTH).AsDouble();
			double height = (double)ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.WINDOW_HEIGHT).AsDouble();
			GetDimensions(el, ref width, ref height, doc);
			string nameLength = ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.WINDOW_WIDTH).AsValueString();
			string nameHeigth = ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.WINDOW_HEIGHT).AsValueString();
			ElementNamingUtils.GetNameDimensions(el, ref nameLength, ref nameHeigth);
			GetWithoutEmptyDecimals(width, height, ref nameLength, ref nameHeigth);
			FindUnitNameAddin(elementFs.Name, ref first, ref second, ref separatorX);
			string newTypeName = string.Empty;
			if (separatorX == "")
			{
				separatorX = "x";
			}
			if (first.Length > 0)
			{
				first = first.Replace(" ", "");
				if (first == "")
				{
					first = " ";
				}
			}
			if (first == " ")
			{
				newTypeName = nameLength + first + separatorX + first + nameHeigth + second;
			}
			else
			{
				newTypeName = nameLength + first + separatorX + nameHeigth + second;
			}

			// An accepted name is used as is; otherwise " 1", " 2" and so on are appended until
			// the family accepts one.
			if (FamilySymbolUtilities.IsFamilyTypeNameValid(newTypeName, elementFs.Family))
			{
			}
			else
			{
				int i = 1;
				string tempTypeName = newTypeName;
				tempTypeName = tempTypeName + " " + i;

				while (!FamilySymbolUtilities.IsFamilyTypeNameValid(tempTypeName, elementFs.Family))
				{
					tempTypeName = newTypeName;
					// Суффикс.
					i++;
					// Прибавляем к С800
					tempTypeName = tempTypeName + " " + i;
				}

				newTypeName = tempTypeName;
			}
			return newTypeName;
		}
		public static string FormatDefaultName(FamilySymbol elementFs, Element el, Family windowFamily, Document doc, double w = 0, double h = 0)
		{
			// As above, but a non-zero w or h, given in internal units, overrides the element's
			// size, and uniqueness is checked against windowFamily.
			string first = string.Empty;
			string second = string.Empty;
			string separatorX = string.Empty;
			double width = (double)ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.WINDOW_WIDTH).AsDouble();
			double height = (double)ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.WINDOW_HEIGHT).AsDouble();
			GetDimensions(el, ref width, ref height, doc);
			if (!DoubleUtilities.IsDoublesEqual(0, w))
			{
				width = w.Document_Length_DUT_FromApi(doc);
			}
			if (!DoubleUtilities.IsDoublesEqual(0, h))
			{
				height = h.Document_Length_DUT_FromApi(doc);
			}


			string nameLength = ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.WINDOW_WIDTH).AsValueString();
			string nameHeigth = ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.WINDOW_HEIGHT).AsValueString();
			ElementNamingUtils.GetNameDimensions(el, ref nameLength, ref nameHeigth);
			GetWithoutEmptyDecimals(width, height, ref nameLength, ref nameHeigth);
			FindUnitNameAddin(elementFs.Name, ref first, ref second, ref separatorX);
			string newTypeName = string.Empty;
			if (separatorX == "")
			{
				separatorX = "x";
			}
			if (first.Length > 0)
			{
				first = first.Replace(" ", "");
				if (first == "")
				{
					first = " ";
				}
			}
			if (first == " ")
			{
				newTypeName = nameLength + first + separatorX + first + nameHeigth + second;
			}
			else
			{
				newTypeName = nameLength + first + separatorX + nameHeigth + second;
			}

			if (FamilySymbolUtilities.IsFamilyTypeNameValid(newTypeName, windowFamily))
			{
			}
			else
			{
				int i = 1;
				string tempTypeName = newTypeName;
				tempTypeName = tempTypeName + " " + i;

				while (!FamilySymbolUtilities.IsFamilyTypeNameValid(tempTypeName, windowFamily))
				{
					tempTypeName = newTypeName;
					// Суффикс.
					i++;
					// Прибавляем к С800
					tempTypeName = tempTypeName + " " + i;
				}

				newTypeName = tempTypeName;
			}
			return newTypeName;
		}

		public static string FormatDefaultName(FamilySymbol elementFs, Family windowFamily, Document doc, double w, double h)
		{
			// Builds the name only from w and h, given in internal units, laid out like the type's
			// name and made unique in windowFamily. Sizes of 1200 and 1500 project units with a
			// type named "900x2100" give "1200x1500".
			string first = string.Empty;
			string second = string.Empty;
			string separatorX = string.Empty;
			double width = w.Document_Length_DUT_FromApi(doc);
			double height = h.Document_Length_DUT_FromApi(doc);

			string nameLength = "";
			string nameHeigth = "";
			GetWithoutEmptyDecimals(width, height, ref nameLength, ref nameHeigth);
			FindUnitNameAddin(elementFs.Name, ref first, ref second, ref separatorX);
			string newTypeName = string.Empty;
			if (separatorX == "")
			{
				separatorX = "x";
			}
			if (first.Length > 0)
			{
				first = first.Replace(" ", "");
				if (first == "")
				{
					first = " ";
				}
			}
			if (first == " ")
			{
				newTypeName = nameLength + first + separatorX + first + nameHeigth + second;
			}
			else
			{
				newTypeName = nameLength + first + separatorX + nameHeigth + second;
			}

			if (FamilySymbolUtilities.IsFamilyTypeNameValid(newTypeName, windowFamily))
			{
			}
			else
			{
				int i = 1;
				string tempTypeName = newTypeName;
				tempTypeName = tempTypeName + " " + i;

				while (!FamilySymbolUtilities.IsFamilyTypeNameValid(tempTypeName, windowFamily))
				{
					tempTypeName = newTypeName;
					// Суффикс.
					i++;
					// Прибавляем к С800
					tempTypeName = tempTypeName + " " + i;
				}

				newTypeName = tempTypeName;
			}
			return newTypeName;
		}

		/// <summary>
		/// Получает размеры семейства.
		/// </summary>
		public static void GetFamilySymbolsWidthAndHeight(FamilySymbol elementFs, ref double returnWidth, ref double returnHeight, Document doc)
		{
			// The first reads are replaced by GetWidthAndHeightAsProjectUnits, so the results are
			// the type's size in project units, rounded.
			returnWidth = (double)ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.WINDOW_WIDTH).AsDouble();
			returnHeight = (double)ParameterUtilsAc.GetParameter(elementFs, BuiltInParameter.WINDOW_HEIGHT).AsDouble();

			GetWidthAndHeightAsProjectUnits(elementFs, out returnWidth, out returnHeight, doc);
		}

		///  <summary>
		/// «Получает размеры у елемента вида: FamilyInstance или FamilySymbol».
		/// </summary>
		public static void GetDimensions(Element el, ref double Width, ref double Height, Document doc)
		{
			// An instance is measured by its own width and height; if both read 0, the type's size
			// is used instead, and any exception gives 0 by 0. A type is measured directly. Any
			// other element leaves the ref values unchanged.
			if (el is FamilyInstance)
			{
				FamilyInstance winMet = (FamilyInstance)el;
				FamilySymbol m = winMet.Symbol;

				try
				{
					double width = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(el, BuiltInParameter.WINDOW_WIDTH);
					double height = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(el, BuiltInParameter.WINDOW_HEIGHT);
					GetWidthAndHeightAsProjectUnits(el, out width, out height, doc);

					double widthM = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(m, BuiltInParameter.WINDOW_WIDTH);
					double heightM = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(m, BuiltInParameter.WINDOW_HEIGHT);
					GetWidthAndHeightAsProjectUnits(m, out widthM, out heightM, doc);

					if (width == 0 && height == 0)
					{
						Width = widthM;
						Height = heightM;
					}
					else
					{
						Width = width;
						Height = height;
					}
				}
				catch (Exception bouns)
				{
					Width = 0;
					Height = 0;
				}
			}
			else if (el is FamilySymbol)
			{
				FamilySymbol fs = (FamilySymbol)el;
				Width = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(fs, BuiltInParameter.WINDOW_WIDTH);
				Height = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(fs, BuiltInParameter.WINDOW_HEIGHT);
				GetWidthAndHeightAsProjectUnits(fs, out Width, out Height, doc);
			}
		}

		///  <summary>
		/// «Получает толщину стены».
		/// </summary>
		private double GetWallThickness(Wall wall)
		{
			// Wall type width in the API's internal units; the host search adds it directly to
			// coordinates.
			WallType wallType = wall.WallType;
			Parameter widthWallParameter = ParameterUtilsAc.GetParameter(wallType, BuiltInParameter.WALL_ATTR_WIDTH_PARAM);

			return widthWallParameter.AsDouble();
		}

		public static void GetPreAndPost(string input, out string PRE, out string POST)
		{
			// Splits a name around its width-x-height part. MAIN is that part from the last match,
			// PRE is the text before it and POST the text after. "Window 1200x1500 white" gives
			// "Window " and " white".
			PRE = input;
			POST = "";
			string MAIN = "";
			Regex reg1 = new Regex(@"(?<MAIN>(?<first>(\d+)*(\.)*(\d+)*)((?<separator>(\s*)[xX])(\s*))(?<second>(\d+)*(\.)*(\d+)*))");

			MatchCollection matches1 = reg1.Matches(input);

			foreach (Match match1 in matches1)
			{
				MAIN = match1.Groups["MAIN"].Value;
			}

			string d = @"(?<PRE>(.*))" + MAIN + @"(?<POST>(.*))";
			Regex reg = new Regex(d);

			MatchCollection matches = reg.Matches(input);

			foreach (Match match in matches)
			{
				PRE = match.Groups["PRE"].Value;
				POST = match.Groups["POST"].Value;
			}
		}
	}
}
