/*
 * Extension methods that set a filled region type's background and foreground colours and fill
 * pattern ids, and look up fill pattern elements in a document. The setters change the document,
 * so they need an open transaction. The solid-fill lookup tries two known names for drafting
 * patterns before scanning every fill pattern element.
 */
namespace BelveTra.ElementUtils
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Autodesk.Revit.DB;

	public static class FilledRegionExtensions
	{
		public static void SetColor(this FilledRegionType frt, Color color)
		{
			frt.BackgroundPatternColor = color;
		}

		public static void SetFillPatternId(this FilledRegionType frt, ElementId id)
		{
			frt.BackgroundPatternId = id;
		}

		public static void SetForegroundColor(this FilledRegionType frtForegroundPatternColor, Color color)
		{
			frtForegroundPatternColor.ForegroundPatternColor = color;
		}
		
		public static void SetForegroundFillPatternId(this FilledRegionType frtForegroundPatternId, ElementId id)
		{
			frtForegroundPatternId.ForegroundPatternId = id;
		}

		public static List<FillPatternElement> GetFillPatternElements(this Document doc)
		{
			var collection = new FilteredElementCollector(doc);
			// The collector runs at once and returns every fill pattern element, drafting and
			// model alike.
			return collection.OfClass(typeof(FillPatternElement)).Cast<FillPatternElement>().ToList();
		}
		
		public static FillPatternElement GetSolidFillPatternElement(this Document doc)
		{
			FillPatternElement getFillPatternElement = null;

			try
			{
				getFillPatternElement = FillPatternElement.GetFillPatternElementByName(doc,
					FillPatternTarget.Drafting, "Solid fill");

				if (getFillPatternElement == null)
				{
					// The second name is tried only when the first finds nothing.
					getFillPatternElement = FillPatternElement.GetFillPatternElementByName(doc,
						FillPatternTarget.Drafting, "<Solid fill>");
				}

				if (getFillPatternElement == null)
				{
					List<FillPatternElement> fillpatternelements = doc.GetFillPatternElements();
					// This fallback takes the first solid pattern of any target; a pattern that is
					// null counts as not solid.
					getFillPatternElement = fillpatternelements.FirstOrDefault(fill => fill.GetFillPattern()?.IsSolidFill ?? false);
				}
			}
			catch (Exception)
			{
			}

			// Any exception is swallowed, so callers get null both on failure and when no solid
			// pattern exists.
			return getFillPatternElement;
		}
	}
}
