/*
 * Writes the "FM Module" marking onto the beam family instances of a wall frame. Each group of
 * members (T-join centre segments, vertical blocks, nogging runs, additional studs, vertical
 * supports, additional horizontal noggings, studs) is handed with a mark string to a
 * CustomJoinFmModuleManager built from that group's block settings. Marks come from the wall mark
 * given at construction; some get a join-type module text and a side letter in front. Most public
 * methods catch every exception and return the beams collected so far, so a failure gives a
 * partial or empty list instead of stopping the caller.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.T;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark
{
    public class FmModuleWriter
    {
        /// <summary>
        /// Document used to resolve segment beams in the instance methods; the static helpers do
        /// not use it.
        /// </summary>
        readonly Document _doc;
        /// <summary>
        /// Base mark that every mark string built here ends with or equals.
        /// </summary>
        readonly string _wallMark;

        public FmModuleWriter(Document doc, string wallMark)
        {
            _doc = doc;
            _wallMark = wallMark;
        }

        public void SetFmModule(TJoinManager tJoinManager)
        {
            try
            {
                int i = 1;

                foreach (TJoinInfo tJoinInfo in tJoinManager.TJoins)
                {
                    // Custom T joins get the T-join mark through their own connection's manager.
                    // All other T joins have both parameters written as empty strings through the
                    // static helper.
                    if (TJoinTypeUtils.IsCustomJoin(tJoinInfo.JoinType))
                    {
                        CustomJoinFmModuleManager fmModule = new CustomJoinFmModuleManager(tJoinInfo.ConnectionConfig.CustomConnection);
                        fmModule.SetFmModuleParameters(tJoinInfo.CenterSegment.GetAllBeams(_doc), GetTJoinFmModuleMark(_wallMark));
                    }
                    else
                    {
                        SetFmModuleParameters(tJoinInfo.CenterSegment.GetAllBeams(_doc), "", "");
                    }
                }
            }
            catch
            { }
        }

        public List<FamilyInstance> SetFmModule(AdditionalVerticalBlock block)
        {
            List<FamilyInstance> beams = new List<FamilyInstance>();

            try
            {
                // Beams are read before the manager is built, so if building the manager or
                // writing fails, the caller still gets the beams back.
                beams = block.CreatedSegment.GetAllBeams(_doc);
                CustomJoinFmModuleManager fmModule = new CustomJoinFmModuleManager(block.Settings.Block);
                fmModule.SetFmModuleParameters(beams, GetVerticalBlockFmModuleMark(_wallMark));
            }
            catch
            { }

            return beams;
        }

        public List<FamilyInstance> SetFmModule(NoggingsManager nm, TotalFrame frame)
        {
            List<FamilyInstance> beams = new List<FamilyInstance>();

            try
            {
                // A nogging run that belongs in a frame-side module or an opening module is left
                // for those writers. Here it gets no mark and the method returns an empty list.
                if (!FrameEndsFMModuleWriter.NoggingManagerShouldBeInModuleWithFrameSide(nm, frame))
                {
                    if (!NoggingsThroughOpeningShouldBeInOpeningFmModule.NoggingManagerShouldBeInModuleWithOpening2(nm, frame))
                    {
                        beams = nm.GetAllBeams(_doc);
                        CustomJoinFmModuleManager fmModule = new CustomJoinFmModuleManager(nm.Settings.Block.Block);
                        fmModule.SetFmModuleParameters(beams, GeHorizontalNoggingsFmModuleMark(_wallMark));
                    }
                }
            }
            catch
            { }

            return beams;
        }

        public List<FamilyInstance> SetAdditionalStudFmModule(TotalFrame frame, Document doc)
        {
            List<FamilyInstance> beams = new List<FamilyInstance>();

            try
            {
                // A null frame passes null down, and the overload then returns an empty list. A
                // null AdditionalElementsManager throws, and the catch also returns an empty list.
                beams = SetAdditionalStudFmModule(frame?.AdditionalElementsManager.Vertical, doc);
            }
            catch
            {

            }

            return beams;
        }

        public List<FamilyInstance> SetAdditionalStudFmModule(List<AdditionalVerticalCreateData> additionalStuds, Document doc)
        {
            List<FamilyInstance> beams = new List<FamilyInstance>();

            try
            {
                if (additionalStuds != null)
                {
                    foreach (AdditionalVerticalCreateData stud in additionalStuds)
                    {
                        // The stud's beams are collected only when non-null, but the manager is
                        // still called for that stud. Any exception ends the whole loop through
                        // the outer catch and keeps the beams gathered before it.
                        List<FamilyInstance> b = stud?.CreatedSegment?.GetAllBeams(doc);

                        if (b != null)
                        {
                            beams.AddRange(b);
                        }

                        CustomJoinFmModuleManager fmModule = new CustomJoinFmModuleManager(stud?.Settings?.Block);
                        fmModule.SetFmModuleParameters(b, GeDefaultFmModuleMark());
                    }
                }
            }
            catch
            {

            }

            return beams;
        }

        public List<FamilyInstance> SetAdditionalVerticalSupportFmModule(TotalFrame frame, Document doc)
        {
            List<FamilyInstance> beams = new List<FamilyInstance>();

            try
            {
                if (frame?.AdditionalElementsManager?.VerticalSupportStuds != null)
                {
                    foreach (AdditionalVerticalAdditionalStudCreateData additionalVerticalAdditionalStudCreateData in frame.AdditionalElementsManager.VerticalSupportStuds)
                    {

                        // Support studs whose segment has no profile curve are skipped entirely:
                        // no beams are collected and nothing is written.
                        if (additionalVerticalAdditionalStudCreateData.CreatedSegment?.ProfileCurve != null)
                        {
                            var studs = additionalVerticalAdditionalStudCreateData.CreatedSegment.GetAllBeams(doc);

                            beams.AddRange(studs);

                            CustomJoinFmModuleManager fmModule = new CustomJoinFmModuleManager(additionalVerticalAdditionalStudCreateData?.Settings?.Block);
                            fmModule.SetFmModuleParameters(studs, GeDefaultFmModuleMark());
                        }
                    }
                }
            }
            catch
            {

            }

            return beams;
        }

        public List<FamilyInstance> SetAdditionalHorNoggingsFmModule(TotalFrame frame, Document doc)
        {
            // A null frame or manager gives a null list. The foreach in the overload throws on it,
            // and the overload's catch returns an empty list.
            return SetAdditionalHorNoggingsFmModule(frame?.AdditionalElementsManager?.GetAllHorizontal(), doc);
        }

        public List<FamilyInstance> SetAdditionalHorNoggingsFmModule(List<AdditionalElementCreateData> additionalHorNoggings, Document doc)
        {
            List<FamilyInstance> beams = new List<FamilyInstance>();

            try
            {
                // An exception for one element ends the loop for every later element; beams
                // already added are still returned.
                foreach (AdditionalElementCreateData ah in additionalHorNoggings)
                {
                    var noggings = ah.GetAllBeams(doc, true);

                    if (noggings != null)
                    {
                        beams.AddRange(noggings);
                    }

                    CustomJoinFmModuleManager fmModule = new CustomJoinFmModuleManager(ah?.NoggingSettings?.Block?.Block);
                    fmModule.SetFmModuleParameters(noggings, GeDefaultFmModuleMark());
                }
            }
            catch
            { }

            return beams;
        }

        public void SetStudsFmModule(TotalFrame frame)
        {
            // Unlike the other writers this method has no try/catch, so any failure propagates to
            // the caller.
            CustomJoinFmModuleManager fmModuleManager = new CustomJoinFmModuleManager(TotalFrameGetElementsExtensions.GetStudBlock(frame));

            foreach (VerticalFrameSegment stud in TotalFrameGetElementsExtensions.GetStudSegments(frame))
            {
                fmModuleManager.SetFmModuleParameters(stud.GetAllBeams(_doc), _wallMark);
            }
        }

        public void SetMiddleStudsFmModule(TotalFrame frame)
        {
            try
            {
                // Uses the middle-stud ridge block but walks the segments from GetStudSegments,
                // writing the plain wall mark on each.
                CustomJoinFmModuleManager fmModuleManager = new CustomJoinFmModuleManager(frame.DefaultFrameInfo.RidgeSettings.MiddleStudRidge.Block);

                foreach (VerticalFrameSegment ms in TotalFrameGetElementsExtensions.GetStudSegments(frame))
                {
                    fmModuleManager.SetFmModuleParameters(ms.GetAllBeams(_doc), _wallMark);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Example: if GetFmModule returns M for the join type and the wall mark is W1, a left
        /// segment yields "M L W1". A segment with neither side yields "M W1". A null segment
        /// yields "".
        /// </summary>
        public static string GetFrameEndSegmentFmModuleMark(EndFrameSegment segment, string wallMark)
        {
            string fmModuleType = "";

            if (segment != null)
            {
                fmModuleType = WallJoinTypeUtils.GetFmModule(segment.JoinType);

                if (segment.Side == FrameSide.Left) fmModuleType += " L";
                if (segment.Side == FrameSide.Right) fmModuleType += " R";

                fmModuleType = fmModuleType + " " + wallMark;
            }

            return fmModuleType;
        }

        /// <summary>
        /// Same layout as the frame-end mark without a side letter: the T join-type module text, a
        /// space, then the wall mark.
        /// </summary>
        public static string GetTJoinFmModuleMark(string wallMark)
        {
            return WallJoinTypeUtils.GetFmModule(WallJoinType.T) + " " + wallMark;
        }

        /// <summary>
        /// Vertical-block, horizontal-nogging and default marks are all the wall mark unchanged.
        /// </summary>
        public static string GetVerticalBlockFmModuleMark(string wallMark)
        {
            return wallMark;
        }

        public static string GeHorizontalNoggingsFmModuleMark(string wallMark)
        {
            return wallMark;
        }

        public string GeDefaultFmModuleMark()
        {
            return _wallMark;
        }

        /// <summary>
        /// Writes the type to every element first, then the mark in a second pass. A failure in the
        /// second pass is swallowed and leaves types written without marks.
        /// </summary>
        public static void SetFmModuleParameters<T>(IEnumerable<T> elements, string fmModuleType, string fmModuleMark) where T : Element
        {
            try
            {
                elements.ForEachExt(e => FramingParameterUtils.SetParameterValue(e, "FM Module Type", fmModuleType));
                elements.ForEachExt(e => FramingParameterUtils.SetParameterValue(e, "FM Module Mark", fmModuleMark));
            }
            catch
            {

            }
        }
    }
}
