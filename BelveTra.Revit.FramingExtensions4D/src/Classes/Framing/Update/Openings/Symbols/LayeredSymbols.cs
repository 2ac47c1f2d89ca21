/*
 * Holds one family symbol wrapper for each serialized layer type, in list order, and returns them
 * by a one-based layer index. Init resolves each type's symbol for the document and layer width.
 * When that gives null, the supplied default symbol is used instead.
 */
using System.Collections.Generic;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;

using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;
using Autodesk.Revit.DB;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Symbols
{
    public class LayeredSymbols
    {
        private List<FamilySymbolAndDimensionData> _symbols = new List<FamilySymbolAndDimensionData>();
        public LayeredSymbols()
        {

        }

        /// <summary>
        /// The setter replaces the list instance that Init appends to and GetSymbol reads from.
        /// </summary>
        public List<FamilySymbolAndDimensionData> Symbols
        {
            get => _symbols;
            set => _symbols = value;
        }



        public void Init<T>(List<T> serializedTypes, Document doc, double layerWidth, FamilySymbol defaultSymbol) where T:SerializedTypeByDepth
        {
            try
            {
                // Init appends and does not clear, so calling it twice doubles the list. An
                // exception stops the loop and keeps the entries added so far.
                for (int i = 0; i < serializedTypes.Count; i++)
                {
                    var cSym = serializedTypes[i].GetSymbol(doc,layerWidth);
                    if (cSym == null)
                    {
                        cSym = defaultSymbol;
                    }
                    _symbols.Add(new FamilySymbolAndDimensionData(cSym));
                }
            }
            catch
            {
                
            }


        }

        public FamilySymbolAndDimensionData GetSymbol(int index)
        {
            // The index is one-based: GetSymbol(1) returns the first entry. Passing 0, or a value
            // above Count, throws ArgumentOutOfRangeException.
            return _symbols[index - 1];
        }


    }
}
