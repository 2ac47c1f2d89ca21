/*
 * OnNearestKing gets a NearestKingFinder, and every other split type falls back to
 * NearestVerticalElementFinder. Both finders fetch their candidate lines from the frame when they
 * are built.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.OtherElements
{
    public class SplitPartsNearestStudByOpeningFactory
    {
        public static INearestStudFinder Create(TotalFrame frame, Document doc, SplitVerticalyNearOpeningType splitType)
        {
            if (splitType == SplitVerticalyNearOpeningType.OnNearestKing) return new NearestKingFinder(frame, doc);

            return new NearestVerticalElementFinder(frame, doc);
        }
    }
}
