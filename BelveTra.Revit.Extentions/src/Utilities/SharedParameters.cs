using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.Utilities
{
	/// <summary>
	/// Creates shared parameters in a shared-parameter file and binds them to categories of a document.
	/// The names of the parameters created and of those already bound are kept for the caller's message.
	/// </summary>
	public static class SharedParameters
	{
		/// <summary>The tools' own shared-parameter file, kept in the application data folder.</summary>
		public static string tools4RevitSharedFile = "C_S_P.txt";

		/// <summary>Names of the parameters bound by the last call, one a line.</summary>
		public static string CreatedParameters = string.Empty;

		/// <summary>Names of the parameters the last call found bound already, one a line.</summary>
		public static string ExistingParameters = string.Empty;

		/// <summary>
		/// One shared parameter to create: its type, the categories it is bound to, the group it shows
		/// under, whether users see it and whether it is a type parameter.
		/// </summary>
		public class Definition
		{
			public string Name;
			public ForgeTypeId ParameterType;
			public CategorySet Categories;
			public ForgeTypeId ParameterGroup = GroupTypeId.Data;
			public bool Visible = true;
			public bool TypeParameter;

			public Definition(string name, ForgeTypeId parameterType, CategorySet categories, ForgeTypeId parameterGroup)
			{
				Name = name;
				ParameterType = parameterType;
				Categories = categories;
				ParameterGroup = parameterGroup;
			}

			public Definition(string name, ForgeTypeId parameterType, CategorySet categories, bool visible)
			{
				Name = name;
				ParameterType = parameterType;
				Categories = categories;
				Visible = visible;
			}

			public Definition(string name, ForgeTypeId parameterType, CategorySet categories, ForgeTypeId parameterGroup, bool visible, bool typeParameter)
				: this(name, parameterType, categories, parameterGroup)
			{
				Visible = visible;
				TypeParameter = typeParameter;
			}
		}

		/// <param name="fileName">The file's name in the application data folder, or its full path with <paramref name="fullPath"/>.</param>
		/// <param name="deleteIfExist">Start the file anew.</param>
		/// <param name="notifyUser">Tell the user of parameters bound already with another type.</param>
		/// <param name="fullPath">The file name is a full path (from the user's settings).</param>
		/// <param name="addCategories">Bind a parameter that is bound already to the categories it lacks.</param>
		/// <param name="unused1">False in every caller; no caller tells what it chose.</param>
		/// <param name="unused2">False in every caller; no caller tells what it chose.</param>
		/// <remarks>The shared-parameter file of the application stays set to this file.</remarks>
		public static void CreateSharedParametersNew(Document doc, string fileName, string groupName, Dictionary<string, Definition> definitions,
			bool deleteIfExist, bool notifyUser = false, bool fullPath = false, bool addCategories = false, bool unused1 = false, bool unused2 = false)
		{
			CreatedParameters = string.Empty;
			ExistingParameters = string.Empty;
			string path = fullPath ? fileName : ApplicationData.GetFileName(fileName, deleteIfExist);
			if (fullPath && deleteIfExist && File.Exists(path))
				File.Delete(path);
			if (!File.Exists(path))
				File.WriteAllText(path, "# This is a Revit shared parameter file.\r\n*META\tVERSION\tMINVERSION\r\nMETA\t2\t1\r\n");
			doc.Application.SharedParametersFilename = path;
			DefinitionFile file = doc.Application.OpenSharedParameterFile();
			if (string.IsNullOrEmpty(groupName))
				groupName = ConfigAppDomain.GetComponentDisplayName();
			DefinitionGroup group = file.Groups.get_Item(groupName) ?? file.Groups.Create(groupName);

			var bound = new Dictionary<string, KeyValuePair<Autodesk.Revit.DB.Definition, ElementBinding>>();
			var iterator = doc.ParameterBindings.ForwardIterator();
			while (iterator.MoveNext())
				if (iterator.Current is ElementBinding binding)
					bound[iterator.Key.Name] = new KeyValuePair<Autodesk.Revit.DB.Definition, ElementBinding>(iterator.Key, binding);

			string wrongType = string.Empty;
			foreach (var def in definitions.Values)
			{
				if (bound.TryGetValue(def.Name, out var existing))
				{
					ExistingParameters += def.Name + "\r\n";
					if (existing.Key.GetDataType() != def.ParameterType)
						wrongType += def.Name + "\r\n";
					else if (addCategories)
					{
						var categories = existing.Value.Categories;
						foreach (Category category in def.Categories)
							if (!categories.Contains(category))
								categories.Insert(category);
						doc.ParameterBindings.ReInsert(existing.Key, existing.Value);
					}
					continue;
				}
				var external = group.Definitions.get_Item(def.Name)
					?? group.Definitions.Create(new ExternalDefinitionCreationOptions(def.Name, def.ParameterType) { Visible = def.Visible });
				ElementBinding newBinding = def.TypeParameter
					? (ElementBinding)doc.Application.Create.NewTypeBinding(def.Categories)
					: doc.Application.Create.NewInstanceBinding(def.Categories);
				if (doc.ParameterBindings.Insert(external, newBinding, def.ParameterGroup))
					CreatedParameters += def.Name + "\r\n";
			}
			if (notifyUser && wrongType.Length > 0)
				MessageBoxUtilities.ShowMessage1(Ac.Mui.Localization.GetString("messageSharedParameterHasWrongType",
					"These shared parameters exist with another type and were not bound:") + "\r\n" + wrongType, MessageBoxIcon.Warning);
		}
	}
}
