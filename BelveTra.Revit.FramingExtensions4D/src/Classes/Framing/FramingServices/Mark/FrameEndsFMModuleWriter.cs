/*
 * Writes FM module parameters onto the beams at the left and right ends of a frame. For each side
 * segment found, a custom-join end goes through a CustomJoinFmModuleManager. It gets the end's
 * beams, the nogging beams attached to that side, and a mark built from the wall mark. Any other
 * end gets empty type and mark strings on its beams plus the attached nogging beams. A nogging
 * manager counts as attached when it passes NoggingManagerShouldBeInModuleWithFrameSide and its
 * L-bay position matches the side.
 */
using System;
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging.Bays;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark
{
    public class FrameEndsFMModuleWriter
    {
        private readonly TotalFrame _frame;
        private readonly Document _doc;
        /// <summary>
        /// Passed to FmModuleWriter to build the mark for custom-join ends.
        /// </summary>
        private readonly string _wallMark;

        public FrameEndsFMModuleWriter(TotalFrame frame, Document doc, string wallMark)
        {
            _frame = frame;
            _doc = doc;
            _wallMark = wallMark;
        }
        public void SetFmModule()
        {
            SetFmModule(_frame.SideSegments);
        }
        /// <summary>
        /// Uses only the first segment found per side and skips a missing side. One try block
        /// covers both sides, so an exception on the left side also leaves the right side
        /// unwritten.
        /// </summary>
        public void SetFmModule(List<EndFrameSegment> sideSegments)
        {
            try
            {
                var left = sideSegments.Find(x => x.Side == FrameSide.Left);
                if (left != null)
                {
                    if (left.EndType.IsCustomJoin())
                    {
                        var fmModuleManager = new CustomJoinFmModuleManager(left.ConnectionConfig.CustomConnection);
                        fmModuleManager.SetFmModuleParameters(left.GetAllBeams(_doc),
                            GetAttachedNoggingBaysToFrameSide(left.Side, _frame, _doc),
                                FmModuleWriter.GetFrameEndSegmentFmModuleMark(left, _wallMark));
                    }
                    else
                    {
                        // Ends that are not custom joins get an empty type and mark on their beams
                        // and attached noggings.
                        FmModuleWriter.SetFmModuleParameters(GetEndModuleBeams(left), "", "");
                    }
                }
                var right = sideSegments.Find(x => x.Side == FrameSide.Right);
                if (right != null)
                {
                    if (right.EndType.IsCustomJoin())
                    {
                        var fmModuleManager = new CustomJoinFmModuleManager(right.ConnectionConfig.CustomConnection);
                        fmModuleManager.SetFmModuleParameters(right.GetAllBeams(_doc),
                        GetAttachedNoggingBaysToFrameSide(right.Side, _frame, _doc), FmModuleWriter.GetFrameEndSegmentFmModuleMark(right, _wallMark));
                    }

                    else
                    {
                        FmModuleWriter.SetFmModuleParameters(GetEndModuleBeams(right), "", "");
                    }
                }
            }
            catch (Exception e)
            {
                //ignored
            }
        }
        /// <summary>
        /// Appends the side's attached nogging beams to the list from GetAllBeams and returns that
        /// same list.
        /// </summary>
        public List<FamilyInstance> GetEndModuleBeams(EndFrameSegment endSegment)
        {
            var f = endSegment.GetAllBeams(_doc);
            f.AddRange(GetAttachedNoggingBaysToFrameSide(endSegment.Side, _frame, _doc));
            return f;
        }
        /// <summary>
        /// Collects beams from nogging managers whose L-bay position matches the side. If an
        /// exception is thrown, it returns whatever was gathered before it, which may be an empty
        /// list.
        /// </summary>
        public static List<FamilyInstance> GetAttachedNoggingBaysToFrameSide(FrameSide side, TotalFrame frame,
            Document doc)
        {
            var f = new List<FamilyInstance>();
            try
            {
                var noggingManagers = frame.NoggingManagers.Managers.FindAll(nm =>
                    NoggingManagerShouldBeInModuleWithFrameSide(nm, frame));
                 
                foreach (var nm in noggingManagers)
                {
                    {
                        var lbayPossition = BayCountUtils.GetLBayPosition(frame, nm.Settings.Settings.BayPossition);
                        // Left matches StartSide, Right matches EndSide, and BothSides matches
                        // either side. For example, a manager at EndSide adds its beams only when
                        // side is Right.
                        if ((side == FrameSide.Left && lbayPossition == BaysPossitionType.StartSide) ||
                            (side == FrameSide.Right && lbayPossition == BaysPossitionType.EndSide)||
                            lbayPossition == BaysPossitionType.BothSides)
                        {
                            f.AddRange(nm.GetAllBeams(doc));        
                        }
                    }
                }
            }
            catch (Exception e)
            {
                //ignored
            }

            return f;
        }

        /// <summary>
        /// All three conditions must hold: the bay position is an L connection, its L-bay position
        /// for this frame passes IsStartOrEnd, and the bay settings are active.
        /// </summary>
        public static bool NoggingManagerShouldBeInModuleWithFrameSide(NoggingsManager nm, TotalFrame frame)
        {
            return nm.Settings.Settings.BayPossition.IsLConnection() && 
                   BayCountUtils.GetLBayPosition(frame, 
                       nm.Settings.Settings.BayPossition).IsStartOrEnd()
                   &&nm.Settings.Settings.BaySettingsAreActive();
        }
    }
}
