/*
 * Builds lists of oriented bounding boxes, one per framing member, which describe regions of a
 * frame that other members may not intrude on. Each box is aligned to a frame view's normal,
 * left-to-right and bottom-to-top axes. The host-based methods take these axes from the framing
 * host's view. GetBoxes takes them from the frame's own common wall info. Stud types default to
 * top and bottom cripples when no list is passed in.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils.FrameElements.Limits
{
    public static class LimiitingFrameBoxesUtils
    {
        /// <summary>
        /// Always returns an empty list, so no plate protection boxes are ever produced here.
        /// </summary>
        public static List<OrientedBoundingBoxFromElements> GetProtectionBoxesCantOverlapPlates(TotalFrame frame, FramingHost frameHost)
        {
            return new List<OrientedBoundingBoxFromElements>();
        }

        public static List<OrientedBoundingBoxFromElements> GetProtectionBoxesCantSecondaryVerticalStud(NoggingsManager nm, TotalFrame frame, FramingHost frameHost, List<StudType> additionalVerticalStuds = null)
        {
            // The default applies only when the argument is null. An empty list passed in stays
            // empty, so only plates contribute boxes.
            if (additionalVerticalStuds == null)
            {
                additionalVerticalStuds = new List<StudType>()
                    { StudType.TopCrippleStud, StudType.BottomCripleStud };

                // WallEndStud is added only to the default list on roofs. A caller-supplied list
                // is never extended.
                if (GLOBAL_STATE.IsRoof())
                {
                    additionalVerticalStuds.Add(StudType.WallEndStud);
                }
            }

            // Siding configurations return no boxes at all, before any members are read from the
            // document.
            if(nm.Settings.Settings.GetConfigurationType(frame).IsSidingConfiguration())
            {
                return new List<OrientedBoundingBoxFromElements>();
            }
            
            List<OrientedBoundingBoxFromElements> curveLoops = new List<OrientedBoundingBoxFromElements>();

            // Plate boxes are added before stud boxes, so the plates always come first in the
            // result.
            List<FamilyInstance> plates = frame.GetStudBeams(frameHost.Document);
            foreach (var item in plates)
            {
                // A new box is created for each member, so boxes are never merged even where
                // members touch.
                var curveLoop = new OrientedBoundingBoxFromElements(frameHost.Fv.Normal, frameHost.Fv.LeftToRight, frameHost.Fv.BottomToTop);
                curveLoop.Add(new List<FamilyInstance>() { item }, true);
                curveLoops.Add(curveLoop);
            }

            List<FamilyInstance> studs = frame.GetBeams(frameHost.Document, additionalVerticalStuds, null);

            foreach (var item in studs)
            {
                var curveLoop = new OrientedBoundingBoxFromElements(frameHost.Fv.Normal, frameHost.Fv.LeftToRight, frameHost.Fv.BottomToTop);
                curveLoop.Add(new List<FamilyInstance>() { item }, true);
                curveLoops.Add(curveLoop);
            }

            return curveLoops;
        }
        /// <summary>
        /// Uses the frame's own view axes and the limiting-frame beam options, whereas the other
        /// methods pass null options and use the host's view.
        /// </summary>
        public static List<OrientedBoundingBoxFromElements> GetBoxes(TotalFrame frame, Document doc, List<StudType> studTypes)
        {
            List<OrientedBoundingBoxFromElements> curveLoops = new List<OrientedBoundingBoxFromElements>();

            List<FamilyInstance> studs = frame.GetBeams(doc, studTypes, FrameBeamsOptions.GetLimitingFrameBoxesOptions());

            foreach (var item in studs)
            {
                var curveLoop = new OrientedBoundingBoxFromElements(frame.CommonWallFrameInfo.FrameV.Normal, frame.CommonWallFrameInfo.FrameV.LeftToRight, frame.CommonWallFrameInfo.FrameV.BottomToTop);
                curveLoop.Add(new List<FamilyInstance>() { item }, true);
                curveLoops.Add(curveLoop);
            }

            return curveLoops;
        }

        /// <summary>
        /// Works like the secondary-vertical-stud variant but without the roof addition, the siding
        /// check or the plate boxes.
        /// </summary>
        public static List<OrientedBoundingBoxFromElements> GetProtectionBoxesCantAddCripples(TotalFrame frame, FramingHost frameHost, List<StudType> additionalVerticalStuds = null)
        {
            if (additionalVerticalStuds == null)
            {
                additionalVerticalStuds = new List<StudType>()
                    { StudType.TopCrippleStud, StudType.BottomCripleStud };
            }
            List<OrientedBoundingBoxFromElements> curveLoops = new List<OrientedBoundingBoxFromElements>();


            List<FamilyInstance> studs = frame.GetBeams(frameHost.Document, additionalVerticalStuds, null);

            foreach (var item in studs)
            {
                var curveLoop = new OrientedBoundingBoxFromElements(frameHost.Fv.Normal, frameHost.Fv.LeftToRight, frameHost.Fv.BottomToTop);
                curveLoop.Add(new List<FamilyInstance>() { item }, true);
                curveLoops.Add(curveLoop);
            }

            return curveLoops;
        }
    }
}
