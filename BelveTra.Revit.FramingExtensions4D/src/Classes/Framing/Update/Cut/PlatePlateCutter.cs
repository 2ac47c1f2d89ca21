/*
 * Makes the top and bottom plates of a frame cut each other according to the frame's
 * PlatePlateCutType. Each listed case first removes the cuts between each top plate and the bottom
 * plates. Unless the type is None, one plate set then cuts the other through
 * MultiHostCutBeamsService.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut.Cutters;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Model;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut
{
    public class PlatePlateCutter
    {
        private readonly TotalFrame _frame;
        private readonly Document _doc;
        private readonly ICutBeamsWithBeamEndCutter _unCutter = new BeamsUnCuter();

        public PlatePlateCutter(TotalFrame frame, Document doc)
        {
            _frame = frame;
            _doc = doc;
        }

        public void Cut()
        {
            try
            {
                var topPlateBeams = _frame.GetAllTopPlateBeams(_doc);
                var bottomPlateBeams = _frame.GetAllBottomPlateBeams(_doc);

                // The un-cut runs in every listed case, so the previous direction's cuts between
                // plates are removed before a new direction is applied. A value outside these
                // three cases leaves the plates unchanged.
                switch (_frame.DefaultFrameInfo.PlatePlateCutType)
                {
                    case PlatePlateCutType.None:
                        topPlateBeams.ForEach(plate =>
                            _unCutter.Cut(plate, bottomPlateBeams));
                        break;

                    case PlatePlateCutType.TopPlateCutsBottomPlate:
                        topPlateBeams.ForEach(plate =>
                            _unCutter.Cut(plate, bottomPlateBeams));
                        // TopPlateCutsBottomPlate passes the bottom plates as the ones to cut and
                        // the top plates as the cutters. The next case reverses the two lists.
                        CutPlatesWithPlates(bottomPlateBeams, topPlateBeams);
                        break;

                    case PlatePlateCutType.BottomPlateCutsTopPlate:
                        topPlateBeams.ForEach(plate =>
                            _unCutter.Cut(plate, bottomPlateBeams));
                        CutPlatesWithPlates(topPlateBeams, bottomPlateBeams);
                        break;
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Each plate to cut is cut by the whole cutWith list. An exception stops the remaining
        /// plates and is swallowed here instead of reaching Cut.
        /// </summary>
        private void CutPlatesWithPlates<T>(List<T> platesToCut, List<T> cutWith)
            where T : Element
        {
            try
            {
                platesToCut.ForEach(plateToCut =>
                    MultiHostCutBeamsService.CutBeam(plateToCut, cutWith));
            }
            catch
            {
                // ignored
            }
        }
    }
}
