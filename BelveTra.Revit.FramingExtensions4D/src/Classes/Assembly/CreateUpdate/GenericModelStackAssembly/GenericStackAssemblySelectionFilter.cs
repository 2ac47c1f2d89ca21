/*
 * Lets a pick accept only assembly instances named by the Generic Model category that contain a
 * generic-model family instance whose family name, lowercased, is "framing assembly".
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System;
using System.Linq;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.GenericModelStackAssembly
{
	public class GenericStackAssemblySelectionFilter : ISelectionFilter
	{
		public bool AllowElement(Element elem)
		{
			AssemblyInstance assemblyInstance = elem as AssemblyInstance;
			if (assemblyInstance?.NamingCategoryId.GetBuiltInCategory() == BuiltInCategory.OST_GenericModel)
			{
				if (assemblyInstance.GetMembers().Any(x =>
						x.IsElementOfCategory(BuiltInCategory.OST_GenericModel) &&
						(x as FamilyInstance)?.Symbol?.FamilyName?.ToLower() == "framing assembly"))
				{
					return true;
				}
			}

			return false;
		}

		public bool AllowReference(Reference reference, XYZ position)
		{
			// References are always rejected, so only whole elements can be picked.
			return false;
		}
	}
}
