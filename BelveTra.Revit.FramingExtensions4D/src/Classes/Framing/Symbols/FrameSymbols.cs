/*
 * Resolves the default vertical stud family type for a wall framing manager's current layer width
 * and stores it together with its B and H dimensions, which are read through FramingBeamUtils.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols
{
	public class FrameSymbols
	{
		public FamilySymbolAndDimensionData VerticalStudSymbol { get; private set; }

		public FrameSymbols(WallFramingManager frameManager)
		{
			// Any exception while resolving the defaults is swallowed. VerticalStudSymbol then
			// stays null, so callers must check it.
			try
			{
				Document doc = frameManager.FrameHost.Document;
				var defaultSymbols = frameManager.Frame.GetDefaultFrameInfo();

				VerticalStudSymbol = new FamilySymbolAndDimensionData(
					defaultSymbols.DefaultVerticalStudsInfo.GetDefaultSymbol(doc, frameManager.CurrentLayerWidth)
				);
			}
			catch
			{
			}
		}
	}

	public class FamilySymbolAndDimensionData
	{
		public FamilySymbol Symbol { get; private set; }
		public double B { get; set; }
		public double H { get; set; }

		public FamilySymbolAndDimensionData(FamilySymbol symbol)
		{
			Symbol = symbol;
			// A null symbol leaves B and H at 0.
			if (symbol != null)
			{
				B = FramingBeamUtils.GetB(symbol);
				H = FramingBeamUtils.GetH(symbol);
			}
		}
	}
}
