/*
 * Merges the sheeting parts under one parent part into larger parts, pairing neighbours bottom to
 * top, left to right, or both, in the order the PartMergeType picks. Each round rebuilds
 * _partInfos from the parent's current parts and sorts it along one frame direction. It then pairs
 * each free part with the first later part that can sit on top of it or beside it and whose merged
 * size the SheetDimensions allow, and asks PartsToMerge to create the merged parts. The NRounds
 * methods repeat rounds, calling the GlobalTransaction commit after each one, until a round
 * creates no merged part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.SheetingDimensions;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Merge
{
    public class PartsMerger
    {
        #region Fields

        /// <summary>
        /// Assigned at the start of every round, before InitPartInfos, which reads its Normal,
        /// LeftToRight and BottomToTop vectors, so it must be set first.
        /// </summary>
        private FrameVectors _frameVectors;
        /// <summary>
        /// Rebuilt by every round, so it only holds the parts of the round in progress; parts whose
        /// front-face profile could not be built are absent and never merged.
        /// </summary>
        private List<MergablePartInfo> _partInfos = new();

        #endregion

        #region Methods

        /// <summary>
        /// Any PartMergeType other than the four handled here, such as Disabled or Invalid, falls
        /// through and merges nothing.
        /// </summary>
        public void Merge(Part sheetingPart, SheetDimensions sheetDimensions, FrameVectors frameVectors, PartMergeType mergeType)
        {
            if (mergeType == PartMergeType.HorizontalFirstVerticalSecond)
            {
                MergePartsLeftToRightNRounds(sheetingPart, sheetDimensions, frameVectors);
                // The commit runs between the two directions, and the second direction re-reads
                // the parent's parts, so it works on the parts the first direction left, merged
                // ones included.
                GlobalTransaction.CommitTransactionWallPlus();
                MergePartsBottomToTopNRounds(sheetingPart, sheetDimensions, frameVectors);
            }
            else if (mergeType == PartMergeType.VerticalFirstHorizontalSecond)
            {
                MergePartsBottomToTopNRounds(sheetingPart, sheetDimensions, frameVectors);
                GlobalTransaction.CommitTransactionWallPlus();
                MergePartsLeftToRightNRounds(sheetingPart, sheetDimensions, frameVectors);
            }
            else if (mergeType == PartMergeType.VerticallyOnly)
            {
                MergePartsBottomToTopNRounds(sheetingPart, sheetDimensions, frameVectors);
            }
            else if (mergeType == PartMergeType.HorizontallyOnly)
            {
                MergePartsLeftToRightNRounds(sheetingPart, sheetDimensions, frameVectors);
            }
        }

        public void MergePartsBottomToTopNRounds(Part parentPart, SheetDimensions sheetDimensions, FrameVectors frameVectors)
        {
            try
            {
                // A round returns true when at least one merged part was created, and rounds
                // repeat so merged parts can be joined again; for example, four stacked pieces may
                // become two pairs in round one and one part in round two. An exception ends the
                // loop silently.
                while (MergePartsBottomToTop(parentPart, sheetDimensions, frameVectors))
                {
                    GlobalTransaction.CommitTransactionWallPlus();
                }
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Runs one vertical round and reports whether PartsToMerge created at least one merged
        /// part.
        /// </summary>
        public bool MergePartsBottomToTop(Part parentPart, SheetDimensions sheetDimensions, FrameVectors frameVectors)
        {
            // Created outside the try so that pairs found before an exception are still handed to
            // Revit at the end.
            PartsToMerge p = new();

            try
            {
                _frameVectors = frameVectors;
                InitPartInfos(parentPart);
                XYZ_ByDirectionComparer comparer = new(frameVectors.BottomToTop);
                // Sorting by the start point of each part's first bottom curve along BottomToTop
                // puts lower parts first, so each part only looks at later parts for a partner.
                _partInfos = _partInfos.OrderBy(x => CurveUtils.GetEndPoint(x.PartProfile.BottomCurves.First(), 0), comparer).ToList();

                // ReSharper disable once ForCanBeConvertedToForeach
                for (int i = 0; i < _partInfos.Count(); i++)
                {
                    MergablePartInfo info1 = _partInfos[i];
                    // A part joins at most one pair per round, so parts already grouped in this
                    // round are skipped on both sides.
                    if (p.IsAlreadyInMerge(info1.Part.Id)) continue;
                    for (int j = i + 1; j < _partInfos.Count(); j++)
                    {
                        MergablePartInfo info2 = _partInfos[j];
                        if (p.IsAlreadyInMerge(info2.Part.Id)) continue;
                        if (info1.CanMergePartOnTop(info2))
                        {
                            //Check merged size allowed
                            double partHeight = info1.Part.GetPartHeight() + info2.Part.GetPartHeight();
                            // Stacking adds the heights and keeps the larger length: parts 1200
                            // and 1300 high with lengths 600 and 625 give 2500 by 625, which
                            // AllowsDimensions must accept.
                            double partLength = Math.Max(info1.Part.GetPartLength(), info2.Part.GetPartLength());
                            //Finish check merged size allowed
                            if (sheetDimensions.AllowsDimensions(partHeight, partLength))
                            {
                                p.MergeParts(info1.Part.Id, info2.Part.Id);
                                // The first acceptable partner in sort order wins, and info1 stops
                                // searching once paired.
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // Reached even after an exception in the pairing loop.
            return p.MergePartsRevit(parentPart.Document);
        }

        public void MergePartsLeftToRightNRounds(Part parentPart, SheetDimensions sheetDimensions, FrameVectors frameVectors)
        {
            try
            {
                while (MergePartsLeftToRight(parentPart, sheetDimensions, frameVectors))
                {
                    GlobalTransaction.CommitTransactionWallPlus();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Horizontal counterpart of MergePartsBottomToTop that orders along LeftToRight and uses
        /// CanMergePartOnSide; it has no try of its own, so exceptions reach
        /// MergePartsLeftToRightNRounds, which swallows them.
        /// </summary>
        public bool MergePartsLeftToRight(Part parentPart, SheetDimensions sheetDimensions, FrameVectors frameVectors)
        {
            _frameVectors = frameVectors;
            InitPartInfos(parentPart);

            XYZ_ByDirectionComparer comparer = new(frameVectors.LeftToRight);
            _partInfos = _partInfos.OrderBy(x => CurveUtils.GetEndPoint(x.PartProfile.BottomCurves.First(), 0), comparer).ToList();

            PartsToMerge p = new PartsToMerge();

            // ReSharper disable once ForCanBeConvertedToForeach
            for (int i = 0; i < _partInfos.Count() - 1; i++)
            {
                MergablePartInfo info1 = _partInfos[i];
                if (p.IsAlreadyInMerge(info1.Part.Id)) continue;
                for (int j = i + 1; j < _partInfos.Count(); j++)
                {
                    MergablePartInfo info2 = _partInfos[j];
                    if (p.IsAlreadyInMerge(info2.Part.Id)) continue;
                    if (info1.CanMergePartOnSide(info2))
                    {
                        //Check merged size allowed
                        double frameHeight = Math.Max(info1.Part.GetPartHeight(), info2.Part.GetPartHeight());
                        // Side-by-side merging adds the lengths and keeps the larger height; for
                        // example, lengths 600 and 625 with heights 2500 and 2400 give 2500 by
                        // 1225.
                        double frameLength = info1.Part.GetPartLength() + info2.Part.GetPartLength();
                        //Finish check merged size allowed
                        if (sheetDimensions.AllowsDimensions(frameHeight, frameLength))
                        {
                            p.MergeParts(info1.Part.Id, info2.Part.Id);
                            break;
                        }
                    }
                }
            }

            // True only when at least one merged part was created, which keeps the loop in
            // MergePartsLeftToRightNRounds running.
            return p.MergePartsRevit(parentPart.Document);
        }

        /// <summary>
        /// Re-reads parentPart.GetAllParts() on every call, so each round sees the parts produced
        /// by earlier rounds.
        /// </summary>
        private void InitPartInfos(Part parentPart)
        {
            _partInfos = new List<MergablePartInfo>();
            List<Part> parts = parentPart.GetAllParts();
            foreach (Part part in parts)
            {
                // Parts reported by IsBuildInPlace are left out of merging.
                if (part.IsBuildInPlace()) continue;
                List<Face> faces = part.GetFacesAll(out Transform transform, true, false);
                PlanarFace partFrontFace = faces.GetPartFrontFace(transform, _frameVectors.Normal); 
                // The front face, chosen by the frame normal, becomes a profile in the
                // LeftToRight/BottomToTop frame, and a null profile drops the part from this
                // round.
                ProfileCurveModel? profile = ProfileCurveUtils.GetFaceProfileModel(partFrontFace, _frameVectors.LeftToRight, _frameVectors.BottomToTop, true);
                if (profile != null)
                {
                    _partInfos.Add(new MergablePartInfo(part, profile));
                }
            }
        }

        #endregion
    }
}
