/*
 * Answers every custom join item symbol request with one fixed symbol and size, ignoring the item,
 * document and layer widths it is given. Each call returns the same FamilySymbolAndDimensionData
 * instance, created with a null symbol.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings.Preview3D
{
    public class VirtualFamilySymbolAndDimensionProvider : IFamilySymbolAndDimensionDataProvider
    {
        /// <summary>
        /// One instance shared by all calls, so a caller that changes B or H changes the result of
        /// later calls too.
        /// </summary>
        readonly FamilySymbolAndDimensionData _defaultSymbol = new FamilySymbolAndDimensionData(null) { B = 5.0, H = 20.0 };

        public FamilySymbolAndDimensionData GetCustomItemSymbol(CustomJoinItemWithType groupItem, Autodesk.Revit.DB.Document doc, double coreLayerWidth, double connectingLayerWidth)
        {
            var defaultItemSymbol = _defaultSymbol;

            return defaultItemSymbol;
        }
    }
}
