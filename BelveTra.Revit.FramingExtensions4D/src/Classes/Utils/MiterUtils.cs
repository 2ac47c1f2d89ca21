/*
 * Sets the extension and join flags of a wall frame's top and bottom plate beams and of its
 * wall-end beams, from the frame's tool settings. The frame overload reads three settings, applies
 * the segment overload to the four profile segment groups, then handles the wall-end beams. It
 * finishes with AutoJoinElements on the document. The segment overload decides each beam end from
 * the segment's IsEndLeft and IsEndRight flags, and the list overload treats every beam alike.
 * Exceptions are caught and dropped at each level.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class MiterUtils
    {
        public static void MiterTopBottomBeams(TotalFrame frame, Autodesk.Revit.DB.Document doc)
        {
            try
            {
                var mitter                  = frame.CommonWallFrameInfo.ToolsSettings.MitterTopBottomPlates.Value;
                var miterSideStudsWithPlates = frame.CommonWallFrameInfo.ToolsSettings.MitterSideStudPlates.Value;

                var disAllowJoins = frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value;

                // Each group runs in its own try, so a failure in one does not stop the other
                // groups or the wall-end step.
                try
                {
                    MiterTopBottomBeams(frame.TopLeftProfileSegmentGroup.Segments, doc, mitter, miterSideStudsWithPlates, disAllowJoins);
                }
                catch { }

                try
                {
                    MiterTopBottomBeams(frame.TopRightProfileSegmentGroup.Segments, doc, mitter, miterSideStudsWithPlates, disAllowJoins);
                }
                catch { }

                try
                {
                    MiterTopBottomBeams(frame.BottomLeftProfileSegmentGroup.Segments, doc, mitter, miterSideStudsWithPlates, disAllowJoins);
                }
                catch { }

                try
                {
                    MiterTopBottomBeams(frame.BottomRightProfileSegmentGroup.Segments, doc, mitter, miterSideStudsWithPlates, disAllowJoins);
                }
                catch { }

                // Mitering side studs with plates allows the wall-end beams' joins. Otherwise
                // their joins are disallowed only when DissallowJoins is set and left alone when
                // it is not.
                if (miterSideStudsWithPlates)
                {
                    frame.GetWallEndBeams(doc)
                        .ForEach(x => BeamCreator.AllowJoins(x));
                }
                else
                {
                    if (disAllowJoins)
                    {
                        frame.GetWallEndBeams(doc)
                             .ForEach(x => BeamCreator.DisallowJoins(x));
                    }
                }

                // The extension flag of every wall-end beam follows the side-stud setting in both
                // cases.
                frame.GetWallEndBeams(doc)
                     .ForEach(x => BeamCreator.SetExtended(x, miterSideStudsWithPlates));

                // This runs last, after all join and extension flags have been set.
                doc.AutoJoinElements();
            }
            catch { }
        }

        /// <summary>
        /// A beam is handled only when it and its ExtensionUtility are non-null. End index 0 is
        /// paired with IsEndLeft and index 1 with IsEndRight.
        /// </summary>
        public static void MiterTopBottomBeams<T>(List<T> segments,
                                                  Autodesk.Revit.DB.Document doc,
                                                  bool mitter,
                                                  bool miterSideStudWithPlate,
                                                  bool disAllowJoins) where T : ProfileSegment
        {
            // The catch lies outside both loops, so one exception skips all remaining segments and
            // beams.
            try
            {
                foreach (T topBottomProfile in segments)
                {
                    List<FamilyInstance> beams = topBottomProfile.GetAllBeams(doc);
                    foreach (FamilyInstance beam in beams)
                    {
                        if (!(beam?.ExtensionUtility is null))
                        {
                            if (mitter)
                            {
                                BeamCreator.AllowJoins(beam);
                            }

                            // Example: mitter true, miterSideStudWithPlate false, IsEndLeft true
                            // and IsEndRight false leave end 0 unextended and extend end 1. With
                            // disAllowJoins, end 0 also has its join disallowed. With mitter
                            // false, both ends stay unextended whatever the flags are.
                            var beamSetMitter = mitter && (!topBottomProfile.IsEndLeft || miterSideStudWithPlate);
                            var beamSetMitter1 = mitter && (!topBottomProfile.IsEndRight || miterSideStudWithPlate);

                            BeamCreator.SetExtended(beam, 0, beamSetMitter);
                            BeamCreator.SetExtended(beam, 1, beamSetMitter1);

                            // At a left wall end without side-stud mitering, end 0 is kept
                            // unextended and its join is blocked when asked.
                            if (topBottomProfile.IsEndLeft && !miterSideStudWithPlate)
                            {
                                BeamCreator.SetExtended(beam, 0, false);
                                if (disAllowJoins)
                                {
                                    BeamCreator.DisallowJoin(beam, 0);
                                }
                            }

                            if (topBottomProfile.IsEndRight && !miterSideStudWithPlate)
                            {
                                BeamCreator.SetExtended(beam, 1, false);
                                if (disAllowJoins)
                                {
                                    BeamCreator.DisallowJoin(beam, 1);
                                }
                            }
                        }
                    } //foreach (beam)
                }
            }
            catch { }
        }

        /// <summary>
        /// With mitter, each beam's joins are allowed and it is extended; without it, joins are
        /// left as they are and extension is turned off. An exception stops the remaining beams.
        /// </summary>
        public static void MiterTopBottomBeams(List<Autodesk.Revit.DB.FamilyInstance> beams, bool mitter)
        {
            try
            {
                foreach (var beam in beams)
                {
                    if (mitter)
                    {
                        BeamCreator.AllowJoins(beam);
                    }
                    BeamCreator.SetExtended(beam, mitter);
                } //foreach (beam)
            }
            catch { }
        }
    }
}
