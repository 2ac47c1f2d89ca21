/*
 * Builds metal metric type names from the first letter of the source name, the depth in whole
 * millimetres, the flange width in millimetres, a dash and the thickness in tenths of a
 * millimetre. For example, U, 104, 50 and 6 give U10450-6. The unrounded depth goes back through
 * finalTypeD, so the caller writes it to the new type.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols.NameGeneration
{
	public class MetalMetricTypeNameGenerator : ITypeNameGenerator
	{
		public string Generate(FamilySymbol source, double currentLayerWidth, out double finalTypeD)
		{
			string plateOrStudCode = GetPlateOrStudCode(source);

			string d = GetD(currentLayerWidth, IsPlate(plateOrStudCode, source), out finalTypeD);

			string bf = GetBf(source);
			string tf = GetTf(source);

			string name = plateOrStudCode + d + bf + "-" + tf;

			return name;
		}

		/// <summary>
		/// A leading U marks a plate; with no leading letter, BeamCreator.IsPlateForFormulas
		/// decides.
		/// </summary>
		private bool IsPlate(string plateOrStudCode, Element element)
		{
			if (string.IsNullOrWhiteSpace(plateOrStudCode))
			{
				return BeamCreator.IsPlateForFormulas(element);
			}
			else
			{
				return plateOrStudCode.ToUpper() == "U";
			}
		}

		private string GetTf(FamilySymbol source)
		{
			double tf = FramingBeamUtils.GetTF(source);
			double tfMm = tf.ConvertFromInternalUnitsToMillimeters();
			// The thickness is multiplied by 10 before rounding away from zero, so 0.6 mm gives 6
			// and 1.2 mm gives 12.
			double v = Math.Round(tfMm * 10, MidpointRounding.AwayFromZero);
			return ((int)v).ToString();
		}

		private string GetBf(FamilySymbol source)
		{
			double bf = FramingBeamUtils.GetBf(source);
			double bfMm = bf.ConvertFromInternalUnitsToMillimeters();
			// The flange width is rounded to whole millimetres away from zero, so 49.6 gives 50.
			double v = Math.Round(bfMm, MidpointRounding.AwayFromZero);
			return ((int)v).ToString();
		}

		private string GetPlateOrStudCode(FamilySymbol source)
		{
			// A name that is empty or starts with a non-letter gives an empty code, and IsPlate
			// then falls back to BeamCreator.
			char f = source.Name.FirstOrDefault();
			if (char.IsLetter(f))
			{
				return f.ToString();
			}
			return string.Empty;
		}

		/// <summary>
		/// Plates get extra depth: 4 mm up to 100 mm, 5 up to 300 and 6 above, so 100 becomes 104,
		/// 150 becomes 155 and 350 becomes 356. Studs keep the layer width.
		/// </summary>
		private string GetD(double currentLayerWidth, bool isPlate, out double finalTypeD)
		{
			int firstRange = 100;
			int secondRange = 300;

			double currentLayerWidthMm = currentLayerWidth.ConvertFromInternalUnitsToMillimeters();
			double newTypeWidthMm = currentLayerWidthMm;

			if (isPlate)
			{
				if (currentLayerWidthMm.IsLessOrEqual(firstRange))
				{
					newTypeWidthMm = newTypeWidthMm + 4;
				}
				else if (currentLayerWidthMm.IsLessOrEqual(secondRange))
				{
					newTypeWidthMm = newTypeWidthMm + 5;
				}
				else
				{
					newTypeWidthMm = newTypeWidthMm + 6;
				}
			}

			// The name uses the adjusted width rounded away from zero, while finalTypeD keeps it
			// unrounded in internal units. For a stud it is non-zero whenever the layer width is,
			// so the caller still writes d.
			int v = (int)Math.Round(newTypeWidthMm, MidpointRounding.AwayFromZero);
			finalTypeD = newTypeWidthMm.ConvertToInternalUnitsMillimeters();
			return v.ToString();
		}
	}
}
