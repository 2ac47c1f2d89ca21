/*
 * Makes sure a set of shared parameters, each described by a nested Definition and keyed by name,
 * exists in a group of an external shared-parameter file and is bound to its categories in a
 * document. CreateSharedParameters is the entry point. It opens or creates the file and group,
 * reads the document's existing bindings into per-name buckets, and asks CheckBindings whether a
 * second pass with a recreated file is needed. It then binds the parameters that are missing, adds
 * missing categories to bindings that already exist, and reports type mismatches in message boxes.
 * The AccessOrCreateExternalSharedParameterFile overloads change the application's
 * SharedParametersFilename; CreateSharedParameters saves that name first and restores it in a
 * finally block.
 */
using System;
#region Usings
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Revit.Extentions.Common;
using BelveTra.Revit.Extentions.Common.Forms;
using Microsoft.VisualBasic;

#endregion

namespace BelveTra.Revit.Extentions.Utilities
{
	class MySharedParameters_vz
	{
		/// <summary>
		/// Describes one requested parameter. InstanceParameter selects an instance binding (true,
		/// the default) or a type binding. ParameterGroup is passed to ParameterBindings.Insert,
		/// and Visible becomes the external definition's visibility.
		/// </summary>
		public class Definition
		{
			public string Name;
			public ForgeTypeId ParameterType;
			public bool InstanceParameter = true;
			public CategorySet Categories = null;
			public ForgeTypeId ParameterGroup = new ForgeTypeId();
			public bool Visible = true;

			public Definition(string Name, ForgeTypeId ParameterType, CategorySet Categories)
			{
				this.Name = Name;
				this.ParameterType = ParameterType;
				this.Categories = Categories;
				this.Visible = true;
			}

			public Definition(string Name, ForgeTypeId ParameterType, CategorySet Categories, bool Visible)
			{
				this.Name = Name;
				this.ParameterType = ParameterType;
				this.Categories = Categories;
				this.Visible = Visible;
			}

			public Definition(string Name, ForgeTypeId ParameterType, ForgeTypeId ParameterGroup,
				CategorySet Categories, bool Visible)
			{
				this.Name = Name;
				this.ParameterType = ParameterType;
				this.ParameterGroup = ParameterGroup;
				this.Categories = Categories;
				this.Visible = Visible;
			}

			public Definition(string Name, ForgeTypeId ParameterType, ForgeTypeId ParameterGroup,
				bool InstanceParameter, CategorySet Categories, bool Visible)
			{
				this.Name = Name;
				this.ParameterType = ParameterType;
				this.ParameterGroup = ParameterGroup;
				this.InstanceParameter = InstanceParameter;
				this.Categories = Categories;
				this.Visible = Visible;
			}
		}

		/// <summary>
		/// When DeleteIfExist is false, it uses the overload that may empty the file if the stored
		/// visibility flags differ from paramDefs. When it is true, it asks GetFileName for a
		/// deleted or fresh file. It returns null if the file cannot be opened, and creates the
		/// group when it is missing before fetching it again.
		/// </summary>
		private static DefinitionGroup CreateParametersDefinitionGroup(UIApplication app,
			string FileName, string GroupName, Dictionary<string, Definition> paramDefs, ref bool DeleteIfExist)
		{
			DefinitionFile informationfile = null;

			if (!DeleteIfExist)
				informationfile = AccessOrCreateExternalSharedParameterFile(app, FileName, paramDefs);
			else
				informationfile = AccessOrCreateExternalSharedParameterFile(app, FileName, DeleteIfExist);

			if (informationfile == null)
				return null;

			DefinitionGroups informationGroups = informationfile.Groups;
			var informationCollection = informationGroups.get_Item(GroupName);

			if (informationCollection == null)
			{
				informationGroups.Create(GroupName);
				informationCollection = informationGroups.get_Item(GroupName);
			}

			return informationCollection;
		}

		public static void CreateSharedParameters(UIApplication app,
			string FileName, string GroupName, Dictionary<string, Definition> paramDefs,
			Document oDocument = null, bool RecreateParameterList = true)
		{
			// Saved so the finally block can restore the application's shared-parameter file after
			// the overloads below switch it.
			string fn = app.Application.SharedParametersFilename;

			try
			{
				FormProgressThread.ProgressComment("Creating shared parameters file");

				bool DeleteIfExist = false;
				bool IsSomethingAdded = false;

				DefinitionGroup informationCollection;
				Dictionary<string, CategorySet> pcats;
				Dictionary<string, Dictionary<int, ElementBinding>> pBindings;
				Dictionary<string, Dictionary<int, Autodesk.Revit.DB.Definition>> pDefs;
				// Runs at most twice. The first pass uses the existing file; if CheckBindings
				// finds a correctly typed bound parameter that lacks requested categories,
				// DeleteIfExist becomes true and the second pass always breaks.
				do
				{
					//редактировать параметры или создать новый файл
					informationCollection = CreateParametersDefinitionGroup(app, FileName, GroupName, paramDefs, ref DeleteIfExist);
					if (informationCollection == null)
						return;

					pcats = new Dictionary<string, CategorySet>();

					pBindings = new Dictionary<string, Dictionary<int, ElementBinding>>();
					pDefs = new Dictionary<string, Dictionary<int, Autodesk.Revit.DB.Definition>>();
					foreach (var paramDef in paramDefs.Values)
					{
						// Each requested name gets empty buckets up front, so later lookups by
						// name find an entry even when the document has no binding. The scan below
						// indexes paramDefs and these buckets by the binding's name, so dictionary
						// keys must equal Definition.Name.
						pcats[paramDef.Name] = new CategorySet();
						pBindings[paramDef.Name] = new Dictionary<int, Autodesk.Revit.DB.ElementBinding>();
						pDefs[paramDef.Name] = new Dictionary<int, Autodesk.Revit.DB.Definition>();
					}

					//проверить уже созданные
					FormProgressThread.ProgressComment("Checking shared parameters");
					DefinitionBindingMapIterator iterator = null;
					// A null oDocument means the active document, both here and in
					// InsertParameterBindings.
					if (oDocument == null)
						iterator = app.ActiveUIDocument.Document.ParameterBindings.ForwardIterator();
					else
						iterator = oDocument.ParameterBindings.ForwardIterator();

					while (iterator.MoveNext())
					{
						Autodesk.Revit.DB.Binding binding = iterator.Current as Autodesk.Revit.DB.Binding;
						Autodesk.Revit.DB.Definition definition = iterator.Key;
						string ParamName = definition.Name;
						if (paramDefs.ContainsKey(ParamName))
						{
							if (binding is Autodesk.Revit.DB.ElementBinding)
							{
								var elementBinding = binding as Autodesk.Revit.DB.ElementBinding;
								foreach (Autodesk.Revit.DB.Category elementTypeCategory in elementBinding.Categories)
								{
									if (!pcats[ParamName].Contains(elementTypeCategory))
										pcats[ParamName].Insert(elementTypeCategory);
								}
								// The current Count is used as the next integer key, so bindings
								// are stored in scan order and key 0 is the first one found.
								pBindings[ParamName][pBindings[ParamName].Count] = binding as ElementBinding;
								pDefs[ParamName][pDefs[ParamName].Count] = definition;
							}
						}
					}

					FormProgressThread.ProgressComment("Creating shared parameters");

					if (DeleteIfExist)
						break;

					if (CheckBindings(paramDefs, pBindings, pDefs, pcats))
						break;

					DeleteIfExist = true;
				} while (true);

				foreach (var paramDef in paramDefs.Values)
				{
					if (pBindings[paramDef.Name].Count > 0)
					{
						//уже привязан к классу, проверить тип
						if (pDefs[paramDef.Name][0].GetDataType() != paramDef.ParameterType)
							Interaction.MsgBox("Shared parameter '" + paramDef.Name +
								"' already exists and has a wrong type.\r\n'" + paramDef.Name +
								"' must be type of '" + paramDef.ParameterType + "'.\r\nDelete this parameter and run configuration one more time.",
								MsgBoxStyle.Exclamation, "Error");
						else
						{
							//проверить привязку к классам
							bool FoundCatToAdd = false;
							string FoundCatToAddNames_message = "";

							Definition paramDef2 = paramDef;
							// Collects only the requested categories that the existing bindings
							// lack, and lists their names for the error text. Example: bound to
							// Walls, requested Walls and Doors, gives {Doors}.
							CategorySet mycats = app.Application.Create.NewCategorySet();

							foreach (Autodesk.Revit.DB.Category cat in paramDef.Categories)
							{
								if (!pcats[paramDef.Name].Contains(cat))
								{
									FoundCatToAddNames_message += cat.Name + "\r\n";
									FoundCatToAdd = true;

									mycats.Insert(cat);
								}
							}

							if (FoundCatToAdd)
							{
								bool res = false;
								try
								{
									// paramDef2 refers to the same object as paramDef, so this
									// also replaces Categories on the caller's Definition with the
									// missing subset.
									paramDef2.Categories = mycats;
									res = InsertParameterBindings(app, oDocument, informationCollection, paramDef2);
									IsSomethingAdded = true;
								}
								catch (Exception)
								{
								}
								finally
								{
									// Runs in finally, so the message appears both when Insert
									// returns false and when it throws.
									if (!res)
										Interaction.MsgBox("Unable to add categories to existing shared parameter." +
																								"\r\nShared parameter '" + paramDef.Name +
																								"' already exists." +
																								"\r\n\r\nDelete parameter and run configuration one more time or add these categories to parameter:\r\n" + FoundCatToAddNames_message,
																								MsgBoxStyle.Exclamation, "Error");
								}
							}
						}
						// Bound parameters skip the fresh binding below.
						continue;

					}

					//привязать свои элементы-классы
					InsertParameterBindings(app, oDocument, informationCollection, paramDef);
					IsSomethingAdded = true;
				}

				FormProgressThread.ProgressComment("");

				try
				{
					if (RecreateParameterList)
					{
						// This runs only for the active document, and the nested call passes a
						// document, so the recursion goes at most one level deep.
						if (IsSomethingAdded && (oDocument == null))
						{
							//попробовать создать документ, закрыть и открыть снова
							string inifile = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
							// Replaces the executable's extension with "ini". Example: "app.exe"
							// becomes "app.ini" in the same folder.
							inifile = inifile.Substring(0, inifile.LastIndexOf(".") + 1) + "ini";

							if (System.IO.File.Exists(inifile))
							{
								IniReader reg = new IniReader(inifile);

								string Template = reg.ReadString("Directories", "DefaultTemplate", "");
								if (!string.IsNullOrEmpty(Template))
								{
									// A relative DefaultTemplate from the [Directories] section
									// resolves against the ini file's folder; Path.Combine returns
									// a rooted template path unchanged.
									Template = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(inifile), Template);
									if (System.IO.File.Exists(Template))
									{
										// Applies the same parameters to a new project made from
										// the template, then closes it without saving. Any failure
										// in this block is swallowed.
										Autodesk.Revit.DB.Document oNewDocument = app.Application.NewProjectDocument(Template);
										CreateSharedParameters(app, FileName, GroupName, paramDefs, oNewDocument);
										oNewDocument.Close(false);
									}
								}
							}
						}
					}
				}
				catch (Exception)
				{

				}
			}
			finally
			{
				app.Application.SharedParametersFilename = fn;
			}
		}

		/// <summary>
		/// Returns false on the first bound parameter whose data type matches but whose bindings
		/// lack at least one requested category. Parameters that are unbound or have the wrong type
		/// never cause false.
		/// </summary>
		private static bool CheckBindings(Dictionary<string, Definition> paramDefs, Dictionary<string, Dictionary<int, ElementBinding>> pBindings,
			Dictionary<string, Dictionary<int, Autodesk.Revit.DB.Definition>> pDefs,
			Dictionary<string, CategorySet> pCatsBinded
			)
		{
			foreach (var paramDef in paramDefs.Values)
			{
				if (pBindings[paramDef.Name].Count > 0)
				{
					//уже привязан к классу, проверить тип
					if (pDefs[paramDef.Name][0].GetDataType() != paramDef.ParameterType)
						continue;
					else
					{
						//проверить привязку к классам
						bool FoundCatToAdd = false;
						string FoundCatToAddNames_message = "";

						foreach (Autodesk.Revit.DB.Category cat in paramDef.Categories)
						{
							if (!pCatsBinded[paramDef.Name].Contains(cat))
							{
								FoundCatToAddNames_message += cat.Name + "\r\n";
								FoundCatToAdd = true;
							}
						}

						if (FoundCatToAdd)
						{
							return false;
						}
					}
				}
			}
			return true;
		}

		private static bool InsertParameterBindings(UIApplication app, Document doc,
			DefinitionGroup informationCollection, Definition paramDef)
		{
			// Reuses a definition of the same name already in the group, and creates a
			// user-modifiable one with the requested visibility only when none exists.
			Autodesk.Revit.DB.Definition definitionColumnCommentsType =
				informationCollection.Definitions.get_Item(paramDef.Name);

			if (definitionColumnCommentsType == null)
			{
				ExternalDefinitionCreationOptions option = new ExternalDefinitionCreationOptions(
					  paramDef.Name, paramDef.ParameterType);
				option.UserModifiable = true;
				option.Visible = paramDef.Visible;
				definitionColumnCommentsType = informationCollection.Definitions.Create(option);
			}

			ElementBinding elementBinding = null;
			if (paramDef.InstanceParameter)
				elementBinding = app.Application.Create.NewInstanceBinding(paramDef.Categories);
			else
				elementBinding = app.Application.Create.NewTypeBinding(paramDef.Categories);

			// Binding: Attach the the definition of the parameter to the category set.
			bool res_insert = false;
			if (doc == null)
				res_insert = app.ActiveUIDocument.Document.ParameterBindings.Insert(definitionColumnCommentsType, elementBinding, paramDef.ParameterGroup);
			else
				res_insert = doc.ParameterBindings.Insert(definitionColumnCommentsType, elementBinding, paramDef.ParameterGroup);

			// Returns ParameterBindings.Insert's result unchanged to the caller.
			return res_insert;
		}


		/// <summary>
		/// Takes the Application rather than a UIApplication and never asks for deletion. If the
		/// file is missing, it creates it empty in UTF-16 before opening it.
		/// </summary>
		public static DefinitionFile AccessOrCreateExternalSharedParameterFile(Autodesk.Revit.ApplicationServices.Application app, string SharedParameterFileName)
		{
			DefinitionFile sharedParameterFile = null;

			//создаст или получит имя файла
			string fileName = ApplicationData.GetFileName(SharedParameterFileName, false);
			//файл параметров куда будем загружать параметры
			var x = new Microsoft.VisualBasic.Devices.Computer();
			if (!x.FileSystem.FileExists(fileName))
			{
				//создать пустой файл параметров
				x.FileSystem.WriteAllText(fileName, string.Empty, false, System.Text.Encoding.Unicode);
			}
			//как правило в настоящее время используется другой файл				
			app.SharedParametersFilename = fileName;
			//открыть файл
			sharedParameterFile = app.OpenSharedParameterFile();

			return sharedParameterFile;

		}

		public static DefinitionFile AccessOrCreateExternalSharedParameterFile(UIApplication app,
		  string SharedParameterFileName, bool DeleteIfExist)
		{
			DefinitionFile sharedParameterFile = null;

			//создаст или получит имя файла
			string fileName = ApplicationData.GetFileName(SharedParameterFileName, DeleteIfExist);
			//файл параметров куда будем загружать параметры
			var x = new Microsoft.VisualBasic.Devices.Computer();
			if (!x.FileSystem.FileExists(fileName))
			{
				//создать пустой файл параметров
				x.FileSystem.WriteAllText(fileName, string.Empty, false, System.Text.Encoding.Unicode);
			}
			//как правило в настоящее время используется другой файл
			app.Application.SharedParametersFilename = fileName;
			//открыть файл
			sharedParameterFile = app.Application.OpenSharedParameterFile();

			return sharedParameterFile;

		}

		/// <summary>
		/// Before opening an existing file, it compares each requested parameter's stored
		/// visibility flag with Definition.Visible. On the first difference it empties the file, so
		/// the parameters are written again with the new settings.
		/// </summary>
		public static DefinitionFile AccessOrCreateExternalSharedParameterFile(UIApplication app,
			string	SharedParameterFileName, Dictionary<string, Definition> paramDefs)
		{
			DefinitionFile sharedParameterFile = null;

			//создаст или получит имя файла
			string fileName = ApplicationData.GetFileName(SharedParameterFileName, false);
			//файл параметров куда будем загружать параметры
			var x = new Microsoft.VisualBasic.Devices.Computer();
			if (!x.FileSystem.FileExists(fileName))
			{
				//создать пустой файл параметров
				x.FileSystem.WriteAllText(fileName, string.Empty, false, System.Text.Encoding.Unicode);
			}
			else
			{
				bool IsParameters = false;

				System.IO.StreamReader sr = new System.IO.StreamReader(fileName);
				string line = null;
				do
				{
					line = sr.ReadLine();
					if (line == null)
						break;

					//читаем от детали до детали
					if (IsParameters)
					{
						//*TYPE	{bbdb69c1-b28b-43db-b50e-8835be1ec8e6}	KC_PRESSURE	KC_PRESSURE ( , )	STRING	VISIBLE	0
						string[] dats = line.Split("\t".ToCharArray());
						// Only rows of at least seven tab-separated fields are parsed as parameter
						// rows; the seventh is the visibility flag.
						if (dats.Length >= 7)
						{
							bool Visible = false;
							// A seventh field that is not an integer makes Convert.ToInt32 throw.
							// Values other than 0 or 1 leave Visible false.
							int d = Convert.ToInt32(dats[6]);
							if (d == 0)
								Visible = false;
							else if (d == 1)
								Visible = true;

							string ParamName = dats[2];
							if (paramDefs.ContainsKey(ParamName))
							{
								if (Visible != paramDefs[ParamName].Visible)
								{
									// The reader is closed before the file is rewritten. The
									// second Close after the loop is harmless because closing a
									// StreamReader twice is allowed.
									sr.Close();

									//очистить файл параметров, перезапись всех параметров с заново выставленными настройками
									fileName = ApplicationData.GetFileName(SharedParameterFileName, true);
									x.FileSystem.WriteAllText(fileName, string.Empty, false, System.Text.Encoding.Unicode);

									break;
								}
							}

							continue;
						}
					}

					// Parsing starts on the line after the first line beginning with "*PARAM" (any
					// case), so the header line itself is never parsed as a parameter.
					if (line.Length >= 6 && line.Substring(0, 6).ToUpper() == "*PARAM")
						IsParameters = true;
				} while (line != null);
				sr.Close();
			}

			//как правило в настоящее время используется другой файл
			app.Application.SharedParametersFilename = fileName;
			//открыть файл
			sharedParameterFile = app.Application.OpenSharedParameterFile();

			return sharedParameterFile;

		}
	}

}
