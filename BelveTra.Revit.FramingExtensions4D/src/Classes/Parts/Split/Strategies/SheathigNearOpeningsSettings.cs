/*
 * Holds option flags and a bottom-to-top direction for sheathing near openings. All flags default
 * to false and the direction to null.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies
{
    public class SheathigNearOpeningsSettings
    {        
        public bool IncludeElementMostInsideToOpening = false;
        public bool IncludeElementsAfterMostInsideToOpening = false;
        public bool IncludeTRotatedElement = false;
        public XYZ BottomToTopDirection = null;
    }
}
