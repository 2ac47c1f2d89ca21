/*
 * Builds and refreshes the trimmer stud managers of a joined frame opening, and prepares the
 * in-between data and the header and sill pieces those trimmers rest on. CalculateIntermediateData
 * must run first, because it caches _inBetweens and _calculationModel, which the later passes
 * read. CreateUpdateHeaderSill then builds the sills and headers. CreateUpdateTrimmer walks the
 * in-betweens in order. It places a main trimmer at the first and at the last in-between, and a
 * set of four single trimmers at each in-between between them. Each trimmer is positioned between
 * a header and a sill taken from the opening's pools. The public passes return true only when the
 * user cancels the progress bar; any exception is swallowed and reported as false.
 */
using Ac.ProgressBar;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;
using Autodesk.Revit.DB.Analysis;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings
{

    public partial class JoinedOpeningUpdater : InBetweenBase
    {
        #region Trimmers
        /// <summary>
        /// Returns true only when the user cancels. Any exception, including First or Last on an
        /// empty header or sill list, ends the whole pass with false. Trimmers already updated
        /// before that point keep their changes.
        /// </summary>
        private bool CreateUpdateTrimmer(JoinedFrameOpening jOpening)
        {
            try
            {
                // OtherTrimmerManagers holds one entry per middle in-between, which is every
                // in-between except the first and the last. The list is therefore trimmed to
                // _inBetweens.Count - 2 entries.
                if(jOpening.OtherTrimmerManagers == null)
                    jOpening.OtherTrimmerManagers = new List<InBetweenTrimmers>();
                else if(jOpening.OtherTrimmerManagers.Count > _inBetweens.Count - 2)
                {
                    // For example, with 4 in-betweens and 3 stored managers, index is 2 and count
                    // is 1. The beams of the entry at index 2 are deleted from the document before
                    // it is removed from the list.
                    int index = _inBetweens.Count - 2;
                    int count = jOpening.OtherTrimmerManagers.Count - index;
                    for (int i = index; i < jOpening.OtherTrimmerManagers.Count; i++)
                        DocumentUtils.DeleteElements(jOpening.OtherTrimmerManagers[i].GetAllBeams(_doc), _doc);

                    jOpening.OtherTrimmerManagers.RemoveRange(index, count);
                }

                // The i == 0 test comes first, so with a single in-between only the left main
                // trimmer is built.
                for (int i = 0; i < _inBetweens.Count; i++)
                {
                    if (i == 0)
                    {
                        // The first in-between carries the opening's left main trimmer, which
                        // follows that in-between's Right line.
                        InBetweenVerticalOpeningJoin inBetween = _inBetweens[i];

                        CustomTrimmerType trimmerSettings = jOpening.GetTrimmerSettings(FrameSide.Left, _frame, _frameHost);
                        Line rightInBetweenLine = inBetween.InBetween.Right.Line.GetLine();

                        // A missing manager is created with one left stud on the line. An existing
                        // one only has its curve moved, so its beams manager is kept.
                        if (jOpening.LeftTrimmerManager == null)
                        {
                            var leftStud = new VerticalFrameSegment(rightInBetweenLine, 0, FrameSide.Left);
                            jOpening.LeftTrimmerManager = new MainTrimmerStudManager(MainTrimmerStudManager.CountOfTrimmerManagers);
                            jOpening.LeftTrimmerManager.LeftStuds.Segments.Add(leftStud);
                        }
                        else
                            jOpening.LeftTrimmerManager.GetLeftSegment().ProfileCurve.SetCurve(rightInBetweenLine);

                        jOpening.LeftTrimmerManager.CustomTrimmerType = trimmerSettings;
                        jOpening.LeftTrimmerManager.AttachedToOpeningUid = inBetween.InBetween.Right.Item;

                        // Main trimmers are always updated with the preassembled flag set to
                        // false, unlike the middle trimmers.
                        DataClasses.DefaultConfig.TrimmerVM.UpdateTrimmerManager(jOpening.LeftTrimmerManager, trimmerSettings, _doc, _frame, false);

                        var sills = jOpening.SillPool.FindSegmentByInBetween(inBetween);
                        var headers = jOpening.HeaderPool.FindSegmentByInBetween(inBetween);
                        // The left main trimmer spans from the first header to the first sill
                        // found for this in-between.
                        var lastHeader = headers.First();
                        var firstSill = sills.First();

                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                            return true;

                        // The layer direction is LeftToRight negated and the offset is 0, so this
                        // stud is laid out toward the left of the frame.
                        UpdateSingleTrimmerLayer(jOpening.LeftTrimmerManager.GetLeftSegment(), jOpening.LeftTrimmerManager,
                            lastHeader, firstSill, _frameVectors.LeftToRight.Negate(), jOpening.OpeningUid, 0);

                        TrimmerStartEndDataSetter.SetForTrimmerManager(jOpening.LeftTrimmerManager, lastHeader, firstSill, _doc, _frameVectors.Normal);

                        // Beams of any child managers of the main trimmer are deleted from the
                        // host document on every pass.
                        if (jOpening.LeftTrimmerManager.Children != null)
                        {
                            foreach (var child in jOpening.LeftTrimmerManager.Children)
                                DocumentUtils.DeleteElements(child.GetAllBeams(_frameHost.Document), _frameHost.Document);
                        }
                    }
                    else if (i == _inBetweens.Count - 1)
                    {
                        // The last in-between carries the right main trimmer. It mirrors the left
                        // branch, but follows the Left line and uses the last header and last
                        // sill.
                        InBetweenVerticalOpeningJoin inBetween = _inBetweens[i];

                        CustomTrimmerType trimmerSettings = jOpening.GetTrimmerSettings(FrameSide.Right, _frame, _frameHost);
                        Line leftInBetweenLine = inBetween.InBetween.Left.Line.GetLine();

                        if (jOpening.RightTrimmerManager == null)
                        {
                            var rightStud = new VerticalFrameSegment(leftInBetweenLine, 0, FrameSide.Right);
                            jOpening.RightTrimmerManager = new MainTrimmerStudManager(MainTrimmerStudManager.CountOfTrimmerManagers);
                            jOpening.RightTrimmerManager.LeftStuds.Segments.Add(rightStud);
                        }
                        else
                            jOpening.RightTrimmerManager.GetLeftSegment().ProfileCurve.SetCurve(leftInBetweenLine);

                        jOpening.RightTrimmerManager.CustomTrimmerType = trimmerSettings;
                        jOpening.RightTrimmerManager.AttachedToOpeningUid = inBetween.InBetween.Left.Item;

                        // The extra true argument is passed only for the right main trimmer.
                        DataClasses.DefaultConfig.TrimmerVM.UpdateTrimmerManager(jOpening.RightTrimmerManager,
                            trimmerSettings, _doc, _frame, false, true);

                        var sills = jOpening.SillPool.FindSegmentByInBetween(inBetween);
                        var headers = jOpening.HeaderPool.FindSegmentByInBetween(inBetween);
                        var firstHeader = headers.Last();
                        var lastSill = sills.Last();

                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                            return true;

                        // LeftToRight is used without negation here, mirroring the negated
                        // direction of the left main trimmer.
                        UpdateSingleTrimmerLayer(jOpening.RightTrimmerManager.GetLeftSegment(), jOpening.RightTrimmerManager,
                            firstHeader, lastSill, _frameVectors.LeftToRight, jOpening.OpeningUid, 0);

                        TrimmerStartEndDataSetter.SetForTrimmerManager(jOpening.RightTrimmerManager, firstHeader, lastSill, _doc, _frameVectors.Normal);

                        if (jOpening.RightTrimmerManager.Children != null)
                        {
                            foreach (var child in jOpening.RightTrimmerManager.Children)
                                DocumentUtils.DeleteElements(child.GetAllBeams(_frameHost.Document), _frameHost.Document);
                        }
                    }
                    else
                    {
                        // Middle in-between i maps to OtherTrimmerManagers[i - 1]. An entry is
                        // reused when the list already reaches that index; otherwise a new one is
                        // built.
                        bool newTrimmerMng = true;
                        InBetweenTrimmers trimmer = new InBetweenTrimmers();

                        // Because i rises by one each step and new entries are appended, an
                        // appended entry lands at index i - 1 when all earlier ones exist.
                        if (jOpening.OtherTrimmerManagers.Count >= (i))
                        {
                            trimmer = jOpening.OtherTrimmerManagers[i - 1];
                            newTrimmerMng = false;
                        }

                        // The stored entry takes the uid of the current in-between, so a reused
                        // entry is relabelled to match it.
                        trimmer.Uid = _inBetweens[i].Uid;

                        InBetweenVerticalOpeningJoin inBetween = _inBetweens[i];

                        var sills = jOpening.SillPool.FindSegmentByInBetween(inBetween);
                        var headers = jOpening.HeaderPool.FindSegmentByInBetween(inBetween);

                        // The left single trimmer of a middle in-between follows that in-between's
                        // Left line, stored here as commonLineForCenters.
                        Line commonLineForCenters = inBetween.InBetween.Left.Line.GetLine();

                        var inBetweenTrimmerLeft = trimmer.Left; //Left project Boudary
                        if (inBetweenTrimmerLeft == null)
                        {
                            inBetweenTrimmerLeft = new SingleTrimmerStudManager(0);
                            var leftStud = new VerticalFrameSegment(commonLineForCenters, 0, FrameSide.Right);
                            inBetweenTrimmerLeft.LeftStuds.Segments.Add(leftStud);
                        }
                        else
                            inBetweenTrimmerLeft.GetLeftSegment().ProfileCurve.SetCurve(commonLineForCenters);

                        trimmer.Left = inBetweenTrimmerLeft;
                        inBetweenTrimmerLeft.InBetweenUid = inBetween.Uid;
                        inBetweenTrimmerLeft.AttachedToOpeningUid = inBetween.InBetween.Left.Item;

                        // By default the left trimmer uses LeftCustom and both side sills start as
                        // the first sill. Insertion from the right swaps these below.
                        CustomTrimmerType trimmerLeftCustom = inBetween.Config.Trimmer.LeftCustom; //Left project Boudary
                        var firstHeader = headers.First();
                        var firstSillLeft = sills.First();
                        var firstSillRight = sills.First();
                        var lastSillRight = sills.Last();
                        Line inBetweenLineRight = inBetween.InBetween.Right.Line.GetLine();

                        // When inserting from the right, the left trimmer takes RightCustom and
                        // the sills on the right side switch to the last sill.
                        if (inBetween.InsertFromRight)
                        {
                            trimmerLeftCustom = inBetween.Config.Trimmer.RightCustom;
                            // With a bottom-frame-to-sill position, the left stud is rebuilt. It
                            // runs from the start point of the Right line, projected onto the
                            // common line, up to the common line's end.
                            if (trimmerLeftCustom.ContainsTrimmerPosition(TrimmerType.BottomFrameToSill))
                            {
                                //shorten the trimmer manager top left stud
                                Line shrtSillToCommonLine = LineUtils.NewLineBound(
                                    ProjectionUtils.GetPointProjected(commonLineForCenters, inBetweenLineRight.GetEndPoint(0)),
                                    commonLineForCenters.GetEndPoint(1));

                                VerticalFrameSegment rightStudShortened = new VerticalFrameSegment(shrtSillToCommonLine, 0, FrameSide.Left);

                                // The beams manager is copied from the old segment before the list
                                // is cleared, so the beams already tied to the stud stay tracked.
                                rightStudShortened.ProfileCurve.FramingBeamsMngr = inBetweenTrimmerLeft.GetLeftSegment().ProfileCurve.FramingBeamsMngr;

                                inBetweenTrimmerLeft.LeftStuds.Segments.Clear();
                                inBetweenTrimmerLeft.LeftStuds.Segments.Add(rightStudShortened);
                            }

                            firstSillRight = sills.Last();
                            lastSillRight = sills.Last();
                        }

                        // The preassembled flag of the join config applies to all four single
                        // trimmers of this in-between.
                        bool useTriple = inBetween.Config.Trimmer.IsPreassembled;

                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                            return true;

                        DataClasses.DefaultConfig.TrimmerVM.UpdateTrimmerManager(inBetweenTrimmerLeft, trimmerLeftCustom,
                           _doc, _frame, useTriple, false);

                       
                        // The left single trimmer spans from the first header to the first sill,
                        // laid out in the LeftToRight direction with no offset.
                        UpdateSingleTrimmerLayer(inBetweenTrimmerLeft.GetLeftSegment(), inBetweenTrimmerLeft,
                            firstHeader, firstSillLeft, _frameVectors.LeftToRight, 
                            jOpening.OpeningUid, 0);

                        TrimmerStartEndDataSetter.SetForTrimmerManager(
                            inBetweenTrimmerLeft, firstHeader, firstSillLeft, _doc, _frameVectors.Normal);

                        //RIGHT Project boudary
                        var inBetweenManagerRight = trimmer.Right;
                        // The right single trimmer follows the in-between's Right line and is
                        // created or moved in the same way as the left one.
                        if (inBetweenManagerRight == null)
                        {
                            inBetweenManagerRight = new SingleTrimmerStudManager(0);
                            var rightStud = new VerticalFrameSegment(inBetweenLineRight, 0, FrameSide.Left);
                            inBetweenManagerRight.LeftStuds.Segments.Add(rightStud);
                        }
                        else
                            inBetweenManagerRight.GetLeftSegment().ProfileCurve.SetCurve(inBetweenLineRight);

                        trimmer.Right = inBetweenManagerRight;
                        inBetweenManagerRight.AttachedToOpeningUid = inBetween.InBetween.Right.Item;

                        // Insertion from the right swaps the configs, giving this side LeftCustom.
                        // Otherwise a door on the right side may shorten the stud.
                        CustomTrimmerType trimmerRightCustom = inBetween.Config.Trimmer.RightCustom; //Right project Boudary
                        if (inBetween.InsertFromRight)
                            trimmerRightCustom = inBetween.Config.Trimmer.LeftCustom;
                        else if (RightSideOfInBetweenIsDoor(inBetween.InBetween, jOpening))
                        {
                            // The shortened stud runs from the start of the common line, projected
                            // onto the Right line, up to the Right line's end.
                            if (trimmerRightCustom.ContainsTrimmerPosition(TrimmerType.BottomFrameToSill))
                            {

                                //shorten the trimmer manager top right stud
                                Line shrtSillToCommonLine = LineUtils.NewLineBound(
                                    ProjectionUtils.GetPointProjected(inBetweenLineRight, commonLineForCenters.GetEndPoint(0)),
                                    inBetweenLineRight.GetEndPoint(1));

                                VerticalFrameSegment leftStudShortened = new VerticalFrameSegment(shrtSillToCommonLine, 0, FrameSide.Right);
                                leftStudShortened.ProfileCurve.FramingBeamsMngr = inBetweenManagerRight.GetLeftSegment().ProfileCurve.FramingBeamsMngr;

                                // The replacement segment keeps the old beams manager, as on the
                                // left side.
                                inBetweenManagerRight.LeftStuds.Segments.Clear();
                                inBetweenManagerRight.LeftStuds.Segments.Add(leftStudShortened);

                                //switch the placement of sills
                                lastSillRight = firstSillLeft;
                            }
                        }

                        DataClasses.DefaultConfig.TrimmerVM.UpdateTrimmerManager(inBetweenManagerRight, trimmerRightCustom,
                            _doc, _frame, useTriple, false);

                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                            return true;

                        // The last header is shared by the right, middle and rotated trimmers of
                        // this in-between.
                        var lastHeaderRight = headers.Last();
                        // The direction is LeftToRight negated, so this stud is laid out mirrored
                        // to the left trimmer.
                        UpdateSingleTrimmerLayer(inBetweenManagerRight.GetLeftSegment(), inBetweenManagerRight,
                             lastHeaderRight, lastSillRight,
                            _frameVectors.LeftToRight.Negate(), jOpening.OpeningUid, 0);

                        TrimmerStartEndDataSetter.SetForTrimmerManager(inBetweenManagerRight, lastHeaderRight, lastSillRight,
                            _doc, _frameVectors.Normal);

                        //CENTER TRIMMERS

                        var inBetweenTrimmerMiddle = trimmer.Middle;
                        // Both center trimmers follow the Common line of the in-between.
                        Line inBetweenLineCommon = inBetween.InBetween.Common.Line.GetLine();

                        if (inBetweenTrimmerMiddle == null)
                        {
                            var leftStud = new VerticalFrameSegment(inBetweenLineCommon, 0, FrameSide.Left);
                            inBetweenTrimmerMiddle = new SingleTrimmerStudManager(0);
                            inBetweenTrimmerMiddle.LeftStuds.Segments.Add(leftStud);
                        }
                        else
                            inBetweenTrimmerMiddle.GetLeftSegment().ProfileCurve.SetCurve(inBetweenLineCommon);

                        trimmer.Middle = inBetweenTrimmerMiddle;

                        CustomTrimmerType trimmerMiddleCustom = inBetween.Config.Trimmer.CenterCustom;

                        DataClasses.DefaultConfig.TrimmerVM.UpdateTrimmerManager(inBetweenTrimmerMiddle, trimmerMiddleCustom,
                            _doc, _frame, useTriple, false);

                        // The half widths of the middle trimmer cancel out, so the offset equals
                        // the left trimmer width plus the side-to-middle distance minus half the
                        // gap. For example, with left width 38, distance 100, middle width 76 and
                        // gap 200: 38 + 100 + 38 = 176, minus 100 gives 76, minus 38 gives 38.
                        double halfGap = inBetween.InBetween.GapWidth / 2;
                        double sideOuterToOuterDistance = inBetweenTrimmerLeft.GetWidthLeft() +
                            inBetween.Config.Trimmer.GetDistanceFromSideOuterToOuterMiddle(_frameVectors, inBetween, _doc, _coreLayerWidth) + inBetweenTrimmerMiddle.GetWidthLeft() / 2;

                        double projectedLeftOffset = sideOuterToOuterDistance - halfGap;
                        double trimmerHalfWidth = -(inBetweenTrimmerMiddle.GetWidthLeft() / 2);
                        double trimmerOffset = projectedLeftOffset + trimmerHalfWidth;

                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                            return true;

                        // The middle trimmer spans from the last header to the right-side sill,
                        // moved by the computed offset along LeftToRight.
                        UpdateSingleTrimmerLayer(inBetweenTrimmerMiddle.GetLeftSegment(), inBetweenTrimmerMiddle,
                            lastHeaderRight, firstSillRight, _frameVectors.LeftToRight, jOpening.OpeningUid, trimmerOffset);

                        TrimmerStartEndDataSetter.SetForTrimmerManager(inBetweenTrimmerMiddle,
                             lastHeaderRight, firstSillRight, _doc, _frameVectors.Normal);

                        var inBetweenTrimmerRotatedMiddle = trimmer.RotatedCenter;

                        if (inBetweenTrimmerRotatedMiddle == null)
                        {
                            var leftStud = new VerticalFrameSegment(inBetweenLineCommon, 0, FrameSide.Left);
                            inBetweenTrimmerRotatedMiddle = new SingleTrimmerStudManager(0);
                            inBetweenTrimmerRotatedMiddle.LeftStuds.Segments.Add(leftStud);
                        }
                        else
                            inBetweenTrimmerRotatedMiddle.GetLeftSegment().ProfileCurve.SetCurve(inBetweenLineCommon);

                        trimmer.RotatedCenter = inBetweenTrimmerRotatedMiddle;

                        // A new entry is added only after its left, right, middle and rotated
                        // managers are set. A cancel or an exception before this point leaves it
                        // out of the list.
                        if (newTrimmerMng)
                            jOpening.OtherTrimmerManagers.Add(trimmer);

                        CustomTrimmerType trimmerMiddleRotatedCustom = inBetween.Config.Trimmer.CenterCustomRotated;

                        DataClasses.DefaultConfig.TrimmerVM.UpdateTrimmerManager(inBetweenTrimmerRotatedMiddle, trimmerMiddleRotatedCustom,
                           _doc, _frame, useTriple, false);

                        // The rotated center is offset by minus half the dimension of its first
                        // item, which centres it on the common line. It does not use the
                        // side-to-middle distance.
                        double trimmerRotatedHalfWidth = -(inBetweenTrimmerRotatedMiddle.GetFirstItemDimension(FrameSide.Left) / 2);

                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                            return true;

                        UpdateSingleTrimmerLayer(inBetweenTrimmerRotatedMiddle.GetLeftSegment(), inBetweenTrimmerRotatedMiddle,
                            lastHeaderRight, firstSillRight, _frameVectors.LeftToRight, jOpening.OpeningUid, trimmerRotatedHalfWidth);

                        TrimmerStartEndDataSetter.SetForTrimmerManager(inBetweenTrimmerRotatedMiddle,
                             lastHeaderRight, firstSillRight, _doc, _frameVectors.Normal);
                    }
                }
            }
            catch { }

            return false;
        }

       
        #endregion

        #region Calculate/Update/Create/Delete/Recreate
        /// <summary>
        /// Builds the in-betweens when none exist. Otherwise they are rebuilt only if
        /// updateInBetweens is set. The wall-link flag is read from the _jOpening field, not from
        /// the jOpening parameter.
        /// </summary>
        public void CalculateIntermediateData(JoinedFrameOpening jOpening,
            bool updateInBetweens = true)
        {
            // A null list and an empty list are treated alike. The first build passes false as the
            // wall-link argument.
            if (jOpening.InBetweens == null || (jOpening.InBetweens != null && jOpening.InBetweens.InBetweens.Count == 0))
            {
                jOpening.InBetweens = new JoinedOpeningInBetweens();
                jOpening.InBetweens.InBetweens = GetInBetweens(jOpening, false);
            }
            else
            {
                if (updateInBetweens)
                {
                    var inBetweens = GetInBetweens(jOpening, _jOpening.UpdateOpeningByWallLink);
                    jOpening.InBetweens.InBetweens = inBetweens;
                }
            }

            // These cached fields are read by CreateUpdateTrimmer and by CreateUpdateHeaderSill
            // through the calculation model, so this method must run before them.
            _inBetweens = jOpening.InBetweens.InBetweens;

            _calculationModel = new JoinedOpeningCalculationModel(jOpening, _inBetweens,
                _frameVectors, _coreLayerWidth, this);
        }

        /// <summary>
        /// Sills are built only when the model's bottom is valid, and the header and top support
        /// header only when its top is valid. Returns true on cancel and false otherwise, including
        /// after an exception.
        /// </summary>
        public bool CreateUpdateHeaderSill(JoinedFrameOpening jOpening)
        {
            try
            {
                // This fills jOpening.SillPool, which CreateUpdateTrimmer reads. Running this pass
                // first gives the trimmers the current sills.
                if(_calculationModel.IsBottomValid())
                    CreateUpdateOpeningSill(jOpening);

                if (Progress.IsShown && Progress.WasTerminatedByUser)
                    return true;

                if (_calculationModel.IsTopValid())
                {
                    CreateUpdateOpeningHeader(jOpening, Mark.StudType.HeaderStud);
                    CreateUpdateOpeningTopSupportHeader(jOpening, Mark.StudType.TopSupportHeaderStud);
                }

                if (Progress.IsShown && Progress.WasTerminatedByUser)
                    return true;

                // The document is regenerated only when both passes finish without a cancel.
                DocumentRefreshUtils.RegenerateDocument(_doc);
            }
            catch { }
            return false;
        }
        #endregion
        #region Helpers
        /// <summary>
        /// The left uid is the last opening sharing the left line and the right uid is the first
        /// sharing the right line. Any failure, such as an empty list, returns null.
        /// </summary>
        public JoinedOpeningConfig GetJoinConfig(SharedBetweenOpenings<Line> fromRight, SharedBetweenOpenings<Line> fromLeft)
        {
            JoinedOpeningConfig config = null;
            try
            {
                string uidLeftInJoin = fromLeft.SharedBetween.Last();
                string uidRightInJoin = fromRight.SharedBetween.First();

                config = GetJoinConfig(uidLeftInJoin, uidRightInJoin);
            }
            catch { }
            return config;
        }
        /// <summary>
        /// Both uids are resolved through the _jOpening field, and GetConfig is called with false.
        /// Any exception gives a null config.
        /// </summary>
        private JoinedOpeningConfig GetJoinConfig(string leftInJoinUid, string rightInJoinUid)
        {
            JoinedOpeningConfig config = null;
            try
            {
                var leftOpening = _jOpening.FindFrameOpening(leftInJoinUid);
                var rightOpening = _jOpening.FindFrameOpening(rightInJoinUid);
                config = GetConfig(leftOpening, rightOpening, _jOpening, false);
            }
            catch { }
            return config;
        }

        #endregion
        #region Sill
        /// <summary>
        /// The new pool is assigned only after every shared sill has been created or updated. A
        /// cancel or an exception leaves the previous SillPool in place.
        /// </summary>
        private void CreateUpdateOpeningSill(JoinedFrameOpening jOpening)
        {
            try
            {
                // The new or updated shared sills are computed before any of them is written to
                // the document.
                var newModelSills = GetNewOrUpdatedSharedSills(jOpening);

                foreach (var newSharedSill in newModelSills.SharedSegments)
                {
                    CreateUpdateOpeningSill(newSharedSill, jOpening.OpeningUid);

                    // Cancelling here returns before the new pool is stored, even though some
                    // sills may already have been written.
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                        return;
                }

                jOpening.SillPool = newModelSills;
            }
            catch { }
        }
        #endregion
    }
}
