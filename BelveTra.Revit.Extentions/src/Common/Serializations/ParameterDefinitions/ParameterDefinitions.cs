/*
 * Loads a list of parameter definitions from an XML file in a library folder and uses it on the
 * active Revit document in three ways: adding shared parameters, filling special parameters with
 * default values, and reporting definitions that are not bound or lack categories. The
 * constructors and the static DeserializeXml fill the paths and the application, which every other
 * method reads. InitFolders sets the shared-parameter file and the XML path, and InituiApp sets
 * the document. The XML holds an instance of this same class, so an object read from it gets the
 * paths and application again before use. Each creation goes through
 * SharedParameters.CreateSharedParametersNew and is followed by document regeneration.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;

using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.Controls.DataReader;
using static BelveTra.Revit.Extentions.Common.Controls.DataReader.DataReaderData;
using BelveTra.Revit.Extentions.Common.Normatives;
using BelveTra.Revit.Extentions.Common.Serializations.ParameterDefinitions;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities.SerializationUtils;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using Microsoft.VisualBasic;

using static BelveTra.ElementUtils.DocumentRefreshUtils;
using static BelveTra.ElementUtils.SharedParameterUtils;
using static BelveTra.Revit.Extentions.Export.Excel;
using static BelveTra.Revit.UnitUtilities.UnitsToApiConversionExtensionMethods;
using static BelveTra.Utilities.SerializationUtils.Serializer;
using static Ac.Mui.Localization;
using static BelveTra.ElementUtils.ParameterUtilsAc;
using static BelveTra.ElementUtils.CollectorUtils;
using static Ac.ProgressBar.Progress;

namespace BelveTra.Revit.Extentions.Common.Serializations.ParameterDefinitions
{
	public class ParameterDefinitions
	{
		/// <summary>
		/// Definitions list filled by deserialization. ToDataTable and GetParameter return null
		/// when it is null, and CheckParameters returns false with an empty report.
		/// </summary>
		public List<ParameterDefinition> Parameters;
		private string _builtInParametersFileName;
		private string _fileName;
		private string _libraryLocation;
		/// <summary>
		/// Full path of the definitions XML, which the private DeserializeXml reads. It stays null
		/// unless both the library location and the file name are non-empty.
		/// </summary>
		private string _normativePath;
		/// <summary>
		/// Group in the shared-parameter file under which new parameters are written; the
		/// UIApplication constructor always passes Default.
		/// </summary>
		private string _parametersGroup = "Default";
		private UIApplication _uiApp;
		/// <summary>
		/// Active model used by creation and checking. CreateParametersFromXml(UIDocument) is the
		/// exception: it uses the document passed to it.
		/// </summary>
		private Document _document;

		/// <summary>
		/// Coнструктор пустышка
		/// </summary>
		public ParameterDefinitions()
		{
		}

		/// <summary>
		/// Конструктор, параметр инициализирует
		/// </summary>
		/// <param name="libraryLocation">Расположение библиотеки</param>
		/// <param name="builtInParametersFileName">Имя файла для сериализации (пример: iModelParameters.xml)</param>
		/// <param name="sharedParametersFileName">Полный путь к и имя файла общих параметров</param>
		/// <param name="parametersGroup">Имя группы добавляемых параметров</param>
		public ParameterDefinitions(string libraryLocation, string builtInParametersFileName,
			string sharedParametersFileName, string parametersGroup)
		{
			InitFolders(libraryLocation, builtInParametersFileName, sharedParametersFileName);

			_parametersGroup = parametersGroup;
		}

		/// <summary>
		/// Конструктор, параметры инициализируют
		/// </summary>
		/// <param name="uiApp">uiApplication</param>
		/// <param name="libraryLocation"></param>
		/// <param name="builtInParametersFileName"></param>
		/// <param name="sharedParametersFileName"></param>
		public ParameterDefinitions(UIApplication uiApp, string libraryLocation, string builtInParametersFileName,
			string sharedParametersFileName) : this(libraryLocation, builtInParametersFileName,
			sharedParametersFileName, "Default")
		{
			// The chained constructor first sets the paths and the Default group, then binds the
			// document. An active UI document is therefore required.
			InituiApp(uiApp);
		}

		/// <summary>
		/// Caches the application and the document of its active UI document; it needs a document
		/// to be open.
		/// </summary>
		private void InituiApp(UIApplication uiApp)
		{
			_uiApp = uiApp;
			_document = _uiApp.ActiveUIDocument.Document;
		}

		private void InitFolders(string libraryLocation, string builtInParametersFileName, string sharedParametersFileName)
		{
			_builtInParametersFileName = builtInParametersFileName;
			_fileName = sharedParametersFileName;
			_libraryLocation = libraryLocation;

			// Combines the parts only when both are present. For example, library folder Lib and
			// file iModelParameters.xml give Lib\iModelParameters.xml.
			if (!string.IsNullOrEmpty(_libraryLocation) && !string.IsNullOrEmpty(_builtInParametersFileName))
				_normativePath = Path.Combine(_libraryLocation, _builtInParametersFileName);
		}

		/// <summary>
		/// Десериализация из XML
		/// </summary>
		/// <param name="uiApp"></param>
		/// <param name="libraryLocation"></param>
		/// <param name="builtInParametersFileName"></param>
		/// <param name="sharedParametersFileName"></param>
		/// <returns></returns>
		public static ParameterDefinitions DeserializeXml(UIApplication uiApp, string libraryLocation, string builtInParametersFileName,
			string sharedParametersFileName)
		{
			// This first object only carries the paths into the private DeserializeXml, which
			// builds a new instance from the file.
			ParameterDefinitions o = new ParameterDefinitions(uiApp, libraryLocation, builtInParametersFileName, sharedParametersFileName);
			o.InitFolders(libraryLocation, builtInParametersFileName, sharedParametersFileName);
			o.InituiApp(uiApp);

			ParameterDefinitions o1 = o.DeserializeXml();
			if (o1 == null)
				return null;

			// The instance read from XML gets the same paths and application so that its creation
			// and check methods can run.
			o1.InitFolders(libraryLocation, builtInParametersFileName, sharedParametersFileName);
			o1.InituiApp(uiApp);

			return o1;
		}


		/// <summary>
		/// Закрузка собственных параметров для автоматической проверки и расчета энергопотребления
		/// </summary>
		public void CreateParameters4BuildingEnergy(UIApplication uiApp)
		{
			// Runs three steps in order: XML definitions, then every SP_A_ data file with element
			// lists, then the θit parameter on MEP spaces.
			_document = uiApp.ActiveUIDocument.Document;

			CreateParametersFromXml(uiApp);
			CreateParametersFromTxt(uiApp, true);

			// This is the default written into spaces whose θit parameter has no value yet.
			double ololo0 = 0d.DUT_CELSIUS_ToApi();
			CreateParametersSpecial(BuiltInCategory.OST_MEPSpaces, "θit",
				SpecTypeId.HvacTemperature, GroupTypeId.EnergyAnalysis, ololo0);
		}

		/// <summary>
		/// Adds a parameter to one category when it is missing and fills values that are unset. It
		/// returns at once when the category has no elements. For each element it reads the
		/// parameter; if the parameter is absent and nothing has been created yet, it creates it,
		/// regenerates and reads again. After that single creation, the first element still without
		/// the parameter ends the whole pass, so later elements stay unfilled. Values that already
		/// exist are never overwritten.
		/// </summary>
		public void CreateParametersSpecial(BuiltInCategory category, string parameterName,
			ForgeTypeId pt, ForgeTypeId pg, object value, bool regenerate = false)
		{
			List<Element> oElement = _document.GetElementsOfCategory(category);
			if (oElement == null)
			{
				return;
			}
			if (oElement.Count == 0)
			{
				return;
			}

			// Limits creation to one attempt per call; without it, a creation that never makes the
			// parameter readable would keep the while loop running.
			bool IsCreatedFirstall = false;
			//цикл для случая когда поиск завершен не нахождением первого же элемента
			foreach (Element oElem in oElement)
			{
				Parameter oPar;
				while (true)
				{
					oPar = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(oElem, parameterName);
					if (IsCreatedFirstall || oPar != null)
						break;
					// параметр еще не создан - создаем
					CreateParameter(parameterName, category, pt, pg);
					_document.RegenerateDocument();
					IsCreatedFirstall = true;
				}

				if (oPar == null)
					break;
				if (!oPar.HasValue)
					oPar.SetParameterValue(value);
			}

			if (regenerate) _document.RegenerateDocument();
		}

		/// <summary>
		/// Binds one new shared parameter to a single built-in category, found through the
		/// document's category indexer, under _fileName and _parametersGroup. It then regenerates
		/// the document.
		/// </summary>
		public void CreateParameter(string name, BuiltInCategory cat,
			ForgeTypeId parameterType, ForgeTypeId builtInParameterGroup)
		{
			Categories OST_SpaceCategory = _document.Settings.Categories;
			Dictionary<string, SharedParameters.Definition> defs = new Dictionary<string, SharedParameters.Definition>();

			// здесь собираются категории для параметра. Если их несколько then надо "пробежать по ним"
			CategorySet cs = _document.Application.Create.NewCategorySet();
			cs.Insert(OST_SpaceCategory[cat]);

			SharedParameters.Definition def = new SharedParameters.Definition(name, parameterType, cs, builtInParameterGroup);
			defs.Add(def.Name, def);

			//  внесение созданного параметра в задание и регенерация документа
			SharedParameters.CreateSharedParametersNew(_document, _fileName, _parametersGroup, defs, false, true, false, false, false, false);
			_document.RegenerateDocument();
		}

		/// <summary>
		/// Reads the definitions again and writes each of their names to debug output next to each
		/// string in the app-domain list stored under vzDebug.
		/// </summary>
		private void ProceedDebugInfo()
		{
			ParameterDefinitions oPD = DeserializeXml();
			var curList = AppDomain.CurrentDomain.GetData("vzDebug") as List<string>;

			foreach (string s in curList)
			{
				foreach (var p in oPD.Parameters)
				{
					Debug.WriteLine("p.Name == " + p.Name + "  col == " + s);

					if (p.Name == s)
					{
						string x = "";
					}
				}
			}
		}

		/// <summary>
		/// Binds the application's active document, then delegates to the UIDocument overload.
		/// </summary>
		public void CreateParametersFromXml(UIApplication uiApp)
		{
			InituiApp(uiApp);

			CreateParametersFromXml(uiApp.ActiveUIDocument);
		}

		/// <summary>
		/// Feeds every data file in the library folder found with the SP_A_ prefix, one at a time,
		/// through an auto-running GeneralParameterCreatorForm, with a progress bar. An exception
		/// for one file is swallowed so that the next file still runs. An exception outside the
		/// loop ends the pass, but the progress display is still closed afterwards.
		/// </summary>
		public void CreateParametersFromTxt(UIApplication uiApp, bool initElements)
		{
			ProgressUtilities.Show(GetString("globalCaptionProceedingData"));
			try
			{
				InituiApp(uiApp);

				NormativeData normativeData = new NormativeData(_uiApp, _libraryLocation, null);

				DataTable normativeTableFiles =
					normativeData.GetNormativeFilesDataTable(_libraryLocation, @"SP_A_");
				// The progress total is the file count and advances once per row, before that file
				// is processed.
				ProgressInit(normativeTableFiles.Rows.Count);

				foreach (DataRow fileRow in normativeTableFiles.Rows)
				{
					try
					{
						ProgressNext();
						string fullPath = fileRow["FullPath"].ToString();

						var fileNameData = FileNameInfoData.Init(fullPath);
						// Files whose path does not parse into FileNameInfoData are skipped
						// without a progress change beyond the one already made.
						if (fileNameData == null) continue;


						// Stays null for project information, when initElements is false or when
						// collecting throws; the form's own element list is then left as
						// constructed.
						List<Element> elementsList = null;
						if (initElements)
						{
							try
							{
								//если равна то используем другиую службу
								if (fileNameData.Category != BuiltInCategory.OST_ProjectInformation)
								{
									FilteredElementCollector col
										= new FilteredElementCollector(_document);
									elementsList = col.OfCategory(fileNameData.Category)
										.WhereElementIsNotElementType().ToList();
								}
							}
							catch
							{
							}
						}

						// Configures the form to run unattended with its buttons disabled,
						// tooltips created and AutoRun set.
						GeneralParameterCreatorForm oForm =
							new GeneralParameterCreatorForm(uiApp, "", true, 0)
							{
								DisableButtons = true,
								InsertOnlyYellowFieldsToConfigure = true, //только желтенькие			
								dataReader =
								{
									UseProjectInfoFilter = true //вносить только общие параметры
								},
								CreateParametersToolTips = true,
								AutoRun = true
							};
						if (elementsList != null)
						{
							oForm._elementsList = elementsList;
						}

						oForm.dataReader.OpenFileFromString(fullPath);

						// The dialog result is not used. Each form is disposed, the document is
						// regenerated and a garbage collection is forced before the next file.
						var dr = oForm.ShowDialog();
						oForm.Dispose();
						oForm = null;

						_document.RegenerateDocument();
						GC.Collect();
					}
					catch
					{
					}
				}
			}
			catch (Exception)
			{
			}

			ProgressMargue();
			Hide();
		}

		/// <summary>
		/// Reads definitions from _normativePath and builds one shared-parameter definition per
		/// entry, bound to all of its listed categories. It then creates them all in a single call,
		/// using this object's file and group rather than the deserialized one's. An entry that
		/// throws while being built is skipped, for example a duplicate name rejected by
		/// Dictionary.Add. The method returns with no changes when the XML cannot be read.
		/// </summary>
		public void CreateParametersFromXml(UIDocument document)
		{
			ParameterDefinitions curPD = DeserializeXml();

			if (curPD == null)
				return;

			Categories cat = document.Document.Settings.Categories;
			Dictionary<string, SharedParameters.Definition> defs = new Dictionary<string, SharedParameters.Definition>();


			foreach (ParameterDefinition curParameter in curPD.Parameters)
			{
				try
				{
					CategorySet cs = document.Document.Application.Create.NewCategorySet();
					foreach (Category curCategory in curParameter.Categories)
					{
						cs.Insert(cat[curCategory.Id]);
					}

					SharedParameters.Definition def = new SharedParameters.Definition(curParameter.Name,
						curParameter.ParameterType, cs, curParameter.ParameterGroup);
					defs.Add(def.Name, def);
				}
				catch (Exception)
				{
				}
			}

			// внесение созданного параметра в задание и регенерация документа 
			SharedParameters.CreateSharedParametersNew(document.Document, _fileName, _parametersGroup, defs, false, true, false, false, false, false);
			document.Document.RegenerateDocument();
		}

		/// <summary>
		/// Builds a name row for each parameter followed by one row per category with an empty
		/// name, then hands the table to ExportToExcel. For example, a parameter on two categories
		/// gives three rows.
		/// </summary>
		private void Export2Excel(ParameterDefinitions oParameterDefinitions)
		{
			DataTable mDataTable = new DataTable();
			mDataTable.Columns.Add("ParamName");
			mDataTable.Columns.Add("Category");

			foreach (ParameterDefinition parameter in oParameterDefinitions.Parameters)
			{
				mDataTable.Rows.Add(parameter.Name);
				foreach (Category cat in parameter.Categories)
				{
					mDataTable.Rows.Add("", cat.Id.ToString());
				}
			}
			ExportToExcel(mDataTable);
		}

		/// <summary>
		/// Any exception while reading returns null instead of propagating.
		/// </summary>
		private ParameterDefinitions DeserializeXml()
		{
			try
			{
				ParameterDefinitions o = new ParameterDefinitions();
				o = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(o.GetType(), _normativePath, false, false) as ParameterDefinitions;

				return o;
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Produces one row per definition, with its categories joined as enum names each followed
		/// by a semicolon, for example OST_Walls;OST_Doors;. The optional third column holds the
		/// definition object itself. Any exception, such as a null Parameters list, returns null.
		/// </summary>
		public DataTable ToDataTable(bool addParameterDefinitionObject)
		{
			try
			{
				DataTable ret = new DataTable();
				ret.Columns.Add("Name");
				ret.Columns.Add("Categories");
				if (addParameterDefinitionObject)
				{
					ret.Columns.Add("ParameterDefinition", typeof(ParameterDefinition));
				}
				foreach (ParameterDefinition curParameter in Parameters)
				{
					var row = ret.NewRow();
					row["Name"] = curParameter.Name;
					if (addParameterDefinitionObject)
					{
						row["ParameterDefinition"] = curParameter;
					}

					string categories = "";
					foreach (Category curCategories in curParameter.Categories)
					{
						categories = categories + curCategories.Id + ";";
					}

					row["Categories"] = categories;
					ret.Rows.Add(row);
				}

				return ret;
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Compares each definition with the document's parameter bindings. A name with no binding
		/// adds a 0_NotCreated row, and a bound name adds a 1_HaveNotCategories row listing only
		/// the categories its binding lacks. The method returns true when there are no rows, or
		/// when all rows are of the second kind. Otherwise it returns false with message002, which
		/// replaces any message001 set for project parameters. Exceptions and a null list also
		/// return false.
		/// </summary>
		public bool CheckParameters(out DataTable notFoundData, ref string message)
		{
			message = null;
			notFoundData = null;

			try
			{
				notFoundData = new DataTable();
				notFoundData.Columns.Add("ParameterDefinition", typeof(ParameterDefinition));
				notFoundData.Columns.Add("Name");
				notFoundData.Columns.Add("Categories");
				notFoundData.Columns.Add("NotFoundType");
				notFoundData.Columns.Add("Comments");

				// Check if all parameters exist
				if (Parameters != null)
				{
					BindingMap pb = _document.ParameterBindings;

					foreach (ParameterDefinition curParameter in Parameters)
					{
						CategorySet cs = null;
						Definition def = GetParametersDefinition(pb, curParameter.Name, out cs);

						if (def == null)
						{
							string categories = "";
							foreach (Category curCategories in curParameter.Categories)
							{
								categories = categories + curCategories.Id + ";";
							}

							AddRow(ref notFoundData, curParameter, categories, "0_NotCreated");
						}
						else
						{
							string categories = "";
							foreach (Category curCategory in curParameter.Categories)
							{
								if (!HaveCategory(curCategory, cs))
								{
									categories = categories + curCategory.Id + ";";
								}
							}

							if (!string.IsNullOrEmpty(categories))
								AddRow(ref notFoundData, curParameter, categories, "1_HaveNotCategories");
						}
					}

					if (notFoundData.Rows.Count == 0) return true;

					// Filters on NotFoundType so that Comments can be written in place on the
					// matching rows.
					DataView view = new DataView(notFoundData, "NotFoundType = '0_NotCreated'", "", DataViewRowState.CurrentRows);
					foreach (DataRowView r in view)
					{
						r["Comments"] = GetString("messageParameterNotCreated");
					}

					DataView view1 = new DataView(notFoundData, "NotFoundType = '1_HaveNotCategories'", "", DataViewRowState.CurrentRows);
					foreach (DataRowView r in view1)
					{
						ParameterDefinition pd = r["ParameterDefinition"] as ParameterDefinition;
						// Labels each row with a partial binding as a project parameter, a shared
						// parameter or not checkable, using whatever element carries the name.
						TriState projectParameter = pd.IsProjectParameter(_document, pd.Name);
						r["Comments"] = projectParameter.ToString();
						if (projectParameter == TriState.True)
							r["Comments"] = GetString("globalCaptionProjectParameter");
						else if (projectParameter == TriState.False)
							r["Comments"] = GetString("globalCaptionSharedParameter");
						else
							r["Comments"] = GetString("messageCannotCheck");

						if (projectParameter == TriState.True)
							message = GetString("message001");
					}

					if (view.Count == 0)
					{
						view = null;
						GC.Collect();
						return true;
					}
					message = GetString("message002");
				}
			}
			catch (Exception)
			{
			}

			return false;
		}

		/// <summary>
		/// Appends one report row; Comments stays empty until CheckParameters fills it.
		/// </summary>
		private void AddRow(ref DataTable notFoundData, ParameterDefinition pd, string categories1, string NotFoundType)
		{
			var notCreatdeRow = notFoundData.NewRow();
			notCreatdeRow["ParameterDefinition"] = pd;
			notCreatdeRow["Name"] = pd.Name;
			notCreatdeRow["Categories"] = categories1;
			notCreatdeRow["NotFoundType"] = NotFoundType;
			notFoundData.Rows.Add(notCreatdeRow);
		}

		/// <summary>
		/// Compares the enum's integer with each Revit category's id integer; for built-in
		/// categories these match, so OST_Walls finds the Walls category.
		/// </summary>
		private bool HaveCategory(Category category, CategorySet categories)
		{
			foreach (Autodesk.Revit.DB.Category curCategory in categories)
			{
				if (((int)category.Id) == curCategory.Id.IntegerValue)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the first definition whose name matches exactly, case-sensitive. It returns null
		/// when none matches or when Parameters is null.
		/// </summary>
		public ParameterDefinition GetParameter(string name)
		{
			try
			{
				foreach (ParameterDefinition curParameter in Parameters)
				{
					if (curParameter.Name == name)
					{
						return curParameter;
					}
				}
			}
			catch (Exception)
			{
			}

			return null;
		}
	}
}
