/*
 * Builds metal imperial type names from a depth code, S or T, a flange code, a dash and the
 * GetFmMis string. It always returns 0 for finalTypeD, so the caller writes no d parameter.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols.NameGeneration
{
	public class MetalImperialTypeNameGenerator : ITypeNameGenerator
	{
		public string Generate(FamilySymbol source, double currentLayerWidth, out double finalTypeD)
		{
			finalTypeD = 0;
			string plateOrStudCode = GetPlateOrStudCode(source);
			string d = GetD(currentLayerWidth);
			string bf = GetBf(source);
			string fmMills = GetFmMills(source);
			string name = d + plateOrStudCode + bf + "-" + fmMills;
			return name;
		}

		private string GetFmMills(FamilySymbol source)
		{
			return FramingBeamUtils.GetFmMis(source);
		}

		/// <summary>
		/// The value in inches is rounded to three decimals before it is scaled by 100 and floored,
		/// so 1.9999999 becomes 2.0 and gives 200 rather than 199, and 1.625 gives 162.
		/// </summary>
		private string GetBf(FamilySymbol source)
		{
			double bf = FramingBeamUtils.GetBf(source);
			double bfInch = bf.ConvertFromInternalUnitsToDecimalInches();
			bfInch = Round(bfInch);
			double v1 = Math.Floor((bfInch * 100));
			return v1.ToString();
		}

		/// <summary>
		/// T only when the name has a T and no S; every other name, including one with both, gives
		/// S.
		/// </summary>
		private string GetPlateOrStudCode(FamilySymbol source)
		{
			string value = "S";
			if (source.Name.Contains("T") && !source.Name.Contains("S"))
			{
				value = "T";
			}
			return value.ToString();
		}

		/// <summary>
		/// Same rounding as the flange code: a 3.625 layer gives 362.
		/// </summary>
		private string GetD(double currentLayerWidth)
		{
			double currentLayerWidthInch = currentLayerWidth.ConvertFromInternalUnitsToDecimalInches();
			currentLayerWidthInch = Round(currentLayerWidthInch);
			double v2 = Math.Floor(currentLayerWidthInch * 100);
			return v2.ToString();
		}

		private static double Round(double value)
		{
			return Math.Round(value, 3);
		}
	}
}
