/*
 * Derives suffixes from a family's type names and answers naming questions with them, and reads
 * width and height text for family types and instances. The suffix finder is shared: the validity
 * check and the earliest-suffix search both start from its list of non-empty text found after a
 * separator in each type name. The earliest-suffix search ranks suffixes either as integers or
 * through letter-to-number helpers and keeps the lowest. The two dimension readers pick the
 * instance's own furniture width and height, or fall back to its type's, and pass the chosen text
 * back through ref arguments.
 */
namespace BelveTra.ElementUtils
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Autodesk.Revit.DB;

	using BelveTra.Revit.UnitUtilities;
	using BelveTra.Utilities;

	public class ElementNamingUtils
	{
		public static bool isValidSymbol(string separator, string symbolToCheck, Family fam)
		{
			// Contains is case-sensitive, so only the all-lower and all-upper forms are tested:
			// with existing suffixes {"A","B"}, checking "a" finds "A" and gives false, but an
			// existing "Ab" would not block "ab".
			List<string> FamSymbols = ElementNamingUtils.findFamilyTypesHavingSeparator(separator, fam);

			Boolean isValid = true;

			if (FamSymbols.Contains(symbolToCheck.ToLower()))
				isValid = false;

			if (FamSymbols.Contains(symbolToCheck.ToUpper()))
				isValid = false;

			return isValid;
		}

		public static List<string> findFamilyTypesHavingSeparator(string separator, Family _family)
		{
			var Symbols = new List<string>();
			var symbolAfterSeparator = "";

			// Type order is kept and duplicate suffixes are not removed; a family with no types
			// yields an empty list.
			var fam_types = ElementInfoUtils.Symbols(_family);

			if (!CollectionUtils.IsNullOrEmptyIList(fam_types))
			{
				foreach (var fam_type in fam_types)
				{
					symbolAfterSeparator = StringUtils.getSymbolsAfterSeparator(fam_type.Name, separator);
					// Names that give an empty suffix are skipped, so the list holds only
					// non-empty suffixes.
					if (symbolAfterSeparator != string.Empty)
						Symbols.Add(symbolAfterSeparator);
					symbolAfterSeparator = string.Empty;
				}
			}
			return Symbols;
		}

		static public string getEarliestSymbol(string separator, Family _family)
		{
			var Symbols = new List<string>();
			var minIndex = 0;

			// An empty separator ends the search at once with an empty string.
			if (separator != "")
			{
				var symbolAfterSeparator = "";

				var fam_types = ElementInfoUtils.Symbols(_family);

				if (!CollectionUtils.IsNullOrEmptyIList(fam_types))
				{
					foreach (var fam_type in fam_types)
					{
						symbolAfterSeparator = StringUtils.getSymbolsAfterSeparator(fam_type.Name, separator);
						if (symbolAfterSeparator != string.Empty)
							Symbols.Add(symbolAfterSeparator);
						symbolAfterSeparator = string.Empty;
					}
				}

				// Only ranks below 1000 can win; if none does, minIndex stays 0 and the first
				// suffix is returned.
				var min = 1000;
				var cur = 0;

				foreach (var symbol in Symbols)
				{
					var intParsed = false;

					var currentInt = 0;

					try
					{
						// Convert.ToInt32 throws FormatException for non-numeric text, which is
						// caught so the suffix can still be ranked as letters.
						currentInt = Convert.ToInt32(symbol);
						intParsed = true;
					}
					catch (FormatException)
					{
					}

					if (intParsed)
					{
						cur = currentInt;
						// The comparison is strict, so equal ranks keep the earlier suffix; with
						// suffixes {"3","1"}, "3" sets min to 3 at index 0, then "1" sets min to 1
						// at index 1, and "1" is returned.
						if (cur < min)
						{
							minIndex = Symbols.IndexOf(symbol);
							min = cur;
							continue;
						}
					}

					if (StringUtils.IsLower(symbol))
					{
						cur = StringUtils.LetterToNumberLower(symbol);
						if (cur < min)
						{
							minIndex = Symbols.IndexOf(symbol);
							min = cur;
						}
					}
					else if (StringUtils.IsUpper(symbol))
					{
						cur = StringUtils.LetterToNumber(symbol);
						if (cur < min)
						{
							minIndex = Symbols.IndexOf(symbol);
							min = cur;
						}
					}
				}

				// No suffix at all gives an empty string rather than indexing an empty list.
				if (Symbols.Count == 0)
					return "";
			}
			else
				return "";

			return Symbols[minIndex];
		}

		public static string GetNameDimensions(Element element, ref string stringWidth, ref string stringHeight)
		{
			string unitSymbol = "";
			FamilySymbol symbol = null;

			// A type element is its own symbol; an instance uses its family type.
			if (element is FamilySymbol)
			{
				symbol = element as FamilySymbol;
			}

			if (element is FamilyInstance)
			{
				FamilyInstance familyInstance = element as FamilyInstance;
				symbol = familyInstance.Symbol;
			}

			if (symbol != null)
			{
				Parameter paramSelfElementWidth = element.GetParameter(BuiltInParameter.FURNITURE_WIDTH);
				Parameter paramSymbolWidth = symbol.GetParameter(BuiltInParameter.FURNITURE_WIDTH);

				// A missing parameter is read as 0, so the type's values are then used.
				double selfElementWidth = paramSelfElementWidth?.AsDouble() ?? 0;

				if (DoubleUtilities.IsDoublesEqual(selfElementWidth, 0))
				{
					// The unit symbol comes from the width parameter that supplied the text; when
					// no symbol can be resolved, the method returns an empty string.
					unitSymbol = paramSymbolWidth?.GetUnitTypeId().GetLenghtUnitsSymbol() ?? "";
					stringWidth = paramSymbolWidth?.AsValueString() ?? "0";
					stringHeight = symbol.GetParameter(BuiltInParameter.FURNITURE_HEIGHT)?.AsValueString() ?? "0";
				}
				else
				{
					unitSymbol = paramSelfElementWidth.GetUnitTypeId().GetLenghtUnitsSymbol();
					stringWidth = element.GetParameter(BuiltInParameter.FURNITURE_WIDTH)?.AsValueString() ?? "0";
					stringHeight = element.GetParameter(BuiltInParameter.FURNITURE_HEIGHT)?.AsValueString() ?? "0";
				}
			}
			else
			{
				// Elements that are neither types nor instances use their own parameters, and no
				// unit symbol is returned.
				stringWidth = element.GetParameter(BuiltInParameter.FURNITURE_WIDTH)?.AsValueString() ?? "0";
				stringHeight = element.GetParameter(BuiltInParameter.FURNITURE_HEIGHT)?.AsValueString() ?? "0";
			}

			return unitSymbol;
		}

		public static void GetNameDimensions1(Element element, ref string stringWidth, ref string stringHeight)
		{
			FamilySymbol symbol = null;

			if (element is FamilySymbol)
			{
				symbol = element as FamilySymbol;
			}

			if (element is FamilyInstance)
			{
				FamilyInstance familyInstance = element as FamilyInstance;
				symbol = familyInstance.Symbol;
			}

			if (symbol != null)
			{
				double selfWidth = element.GetParameter(BuiltInParameter.FURNITURE_WIDTH)?.AsDouble() ?? 0;
				double selfHeight = element.GetParameter(BuiltInParameter.FURNITURE_HEIGHT)?.AsDouble() ?? 0;

				double symbolWidth = symbol.GetParameter(BuiltInParameter.FURNITURE_WIDTH)?.AsDouble() ?? 0;
				double symbolHeight = symbol.GetParameter(BuiltInParameter.FURNITURE_HEIGHT)?.AsDouble() ?? 0;


				string stringSelfWidth = element.GetParameter(BuiltInParameter.FURNITURE_WIDTH)?.AsValueString() ?? "0";
				string stringSelfHeight = element.GetParameter(BuiltInParameter.FURNITURE_HEIGHT)?.AsValueString() ?? "0";

				string stringSymbolWidth = symbol.GetParameter(BuiltInParameter.FURNITURE_WIDTH)?.AsValueString() ?? "0";
				string stringSymbolHeight = symbol.GetParameter(BuiltInParameter.FURNITURE_HEIGHT)?.AsValueString() ?? "0";

				// The choice depends on the formatted text rather than the number: "0.0" and "0,0"
				// cover both decimal separators, and "0" matches a missing parameter.
				if (stringSelfWidth == "0.0" || stringSelfWidth == "0,0" || stringSelfWidth == "0")
				{
					stringWidth = stringSymbolWidth;
					stringHeight = stringSymbolHeight;
				}
				else
				{
					stringWidth = stringSelfWidth;
					stringHeight = stringSelfHeight;
				}
			}
			else
			{
				stringWidth = element.GetParameter(BuiltInParameter.FURNITURE_WIDTH)?.AsValueString() ?? "0";
				stringHeight = element.GetParameter(BuiltInParameter.FURNITURE_HEIGHT)?.AsValueString() ?? "0";
			}
		}
	}
}
