/*
 * Places split lines along a framing stud and records which studs are to be split.
 * AddStudToSplitedStuds stores a StudSplitInstance in the frame's split list.
 * GenerateVirtualPerpendicularLinesToSplitStud later reads such an instance and walks from a
 * measuring base point at the stud's array-start end, stepping by offset, spacing and gaps. At
 * each step it intersects the stud's location curve with a left-to-right line, then moves or drops
 * the last split so it keeps a minimal distance from the opposite end. The gap helpers read
 * _lengthener, which GetMeasureBasePointInner replaces on every call, so a base point must be
 * measured before any gap is computed.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using DefaultConfigNoggingsView =
    BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit
{
	public class StudSplitter
	{
		readonly TotalFrame _frame;
		readonly Document _doc;
		/// <summary>
		/// Rebuilt for whichever stud GetMeasureBasePointInner last measured, and null until then;
		/// GetGapOnOneSide and GetGap read its end gaps.
		/// </summary>
		SplitStudStartEndLengthener _lengthener;

		public StudSplitter(TotalFrame frame, Document doc)
		{
			_frame = frame;
			_doc = doc;
		}

		/// <summary>
		/// Records a stud to be split, keyed by TMP_TAG3 when set, otherwise by UID, together with
		/// the beam number from TMP_TAG2.
		/// </summary>
		public void AddStudToSplitedStuds(VerticalFrameSegment studSegment, StudSplitSettings splitSettings)
		{
			var splitedStud = new StudSplitInstance {SplitSettings = splitSettings};
			string originalSegmentUid = GetStudSegmentUid(studSegment);
			splitedStud.SetOriginalSegmentUid(originalSegmentUid);
			splitedStud.SetOriginalBeamNumberInOriginalSegment(studSegment.TMP_TAG2);
			try
			{
				// A key that matches a free nogging in Noggings2 means the stud came from a
				// nogging split, so its offset is corrected against the rebuilt baseline in
				// GenerateVirtualPerpendicularLinesToSplitStud; any exception here just leaves the
				// flag unset.
				HorizontalFrameSegment nogging = _frame.VerticalFreeNoggingManager.Noggings2.Find(x => x.UID == originalSegmentUid);
				if (nogging != null)
				{
					splitedStud.SetNeedsToRecalculateOffsetWhenCreating(); //	becouse this came from the split of free noggin and after the free noggin split is not finished so it can't be the final one
				}
			}
			catch
			{
			}
			_frame.SplitsOfFrame.StudSplits.Splits.Add(splitedStud);
		}

		public static string GetStudSegmentUid(VerticalFrameSegment studSegment)
		{
			string uid = studSegment.TMP_TAG3;
			if (string.IsNullOrWhiteSpace(uid))
			{
				uid = studSegment.UID;
			}
			return uid;
		}

		/// <summary>
		/// Returns the split lines for one stud, or an empty list when the segment has no beam or
		/// any step throws.
		/// </summary>
		public List<CurveAndVerticalSegment> GenerateVirtualPerpendicularLinesToSplitStud
		(VerticalFrameSegment studSegment, StudSplitSettings splitSettings, Plane framePlane, StudSplitInstance studSplitInstance)
		{
			var virtualSplits = new List<CurveAndVerticalSegment>();
			try
			{
				splitSettings.Gap = _frame.CommonWallFrameInfo.ToolsSettings.SplitStudGap;
				if (studSegment != null && splitSettings != null)
				{
					// The stored offset was measured from the nogging-split stud's base point, so
					// it is shifted by the signed distance to the original stud's base point, and
					// the instance and segment are re-pointed to that original stud. The flag is
					// cleared so the correction is applied only once.
					if (studSplitInstance.NeedsToRecalculateOffsetWhenCreating())
					{
						//	To corrigate offset in relation to the new baseline
						double correction = 0;
						FamilyInstance firstBeamInStudSegment1 = studSegment.ProfileCurve.GetAllBeams(_doc).FirstOrDefault();
						if (firstBeamInStudSegment1 != null)
						{
							XYZ point;
							XYZ distDir;
							XYZ basePoint1 = GetMeasureBasePointInner(firstBeamInStudSegment1,
								_frame, out point, splitSettings.ArrayDirection);
							try
							{
								HorizontalFrameSegment originalNoggingSegment = _frame.VerticalFreeNoggingManager.Noggings2.Find(x => x.UID == studSplitInstance.GetOriginalSegmentUid());
								if (originalNoggingSegment != null)
								{
									string originalBeamNumberInOriginalSegment;
									VerticalFrameSegment originalStudSegment1 = VerticalFreeNoggingsFromHorSplitter.GetVerticalOriginalSegmentFromSplitedStudSegemt(_frame, _doc, originalNoggingSegment, out originalBeamNumberInOriginalSegment);
									if (originalStudSegment1 != null)
									{
										FamilyInstance firstBeamInStudSegment2 =
											originalStudSegment1.ProfileCurve.GetAllBeams(_doc).FirstOrDefault();
										if (firstBeamInStudSegment2 != null)
										{
											studSplitInstance.SetOriginalSegmentUid(originalStudSegment1.UID);
											studSplitInstance.SetOriginalBeamNumberInOriginalSegment(originalBeamNumberInOriginalSegment);
											studSegment = originalStudSegment1;
											XYZ basePoint2 = GetMeasureBasePointInner(firstBeamInStudSegment2, _frame, out distDir, splitSettings.ArrayDirection);
											correction = PointUtils.GetDistanceInVerctorWithSign(basePoint2, basePoint1, _frame.CommonWallFrameInfo.FrameV.BottomToTop);
											//	to take into account that the baseline has changed 
											if (DefaultConfigNoggingsView.ArrayFromTopBottomUtils.IsFromTop(splitSettings.ArrayDirection))
											{
												//	this turns everything into a mirror image
												correction = PointUtils.GetDistanceInVerctorWithSign(basePoint2, basePoint1, _frame.CommonWallFrameInfo.FrameV.BottomToTop.Negate());	
											}
										}
									}
								}
							}
							catch
							{
							}
						}
						studSplitInstance.SplitSettings.Offset += correction;
						studSplitInstance.RemoveNeedsToRecalculateOffsetWhenCreating();
					}
					FamilyInstance firstBeamInStud =
						studSegment.ProfileCurve.GetAllBeams(_doc).FirstOrDefault();
					if (firstBeamInStud != null)
					{
						XYZ offsetDir;
						XYZ offsetBasePoint = GetMeasureBasePointInner(firstBeamInStud,
							_frame, out offsetDir, splitSettings.ArrayDirection);
						double offsetReal = splitSettings.Offset;
						// A zero offset means the first split sits one spacing from the base
						// point.
						if (offsetReal.IsZero())
						{
							offsetReal = splitSettings.Spacing;
						}

						// With Offset 0, Spacing 600, Gap 10 and zero end gaps, the first split
						// lands 600 + 5 = 605 from the base point, and each later one 600 + 10 =
						// 610 further on: 1215, 1825 and so on.
						offsetBasePoint += offsetDir * (offsetReal + GetGapOnOneSide(splitSettings, splitSettings.ArrayDirection));

						Curve studCurve = firstBeamInStud.GetLocationCurveCurve();

						for (int j = 0; j < splitSettings.Number; j++)
						{
							if (j != 0)
							{
								offsetBasePoint += offsetDir * (splitSettings.Spacing + GetGap(splitSettings));
							}

							// The unbounded left-to-right line through the stepped point is cut
							// with the stud curve; once a step runs past the stud there is no
							// intersection and the loop stops early.
							XYZ point = IntersectionUtils.GetIntersectPointFirst(studCurve,
								LineUtils.NewLineUnbound(offsetBasePoint, _frame.CommonWallFrameInfo.FrameV.LeftToRight));
							if (point == null)
							{
								break;
							}
							virtualSplits.Add(CreateSplitAt(point, splitSettings, framePlane));
						}

						RearangeSplitsToAdhereToLastSplitMinimalDistaceSetting(virtualSplits, offsetDir, splitSettings, firstBeamInStud, framePlane);
					}
				}
			}
			catch
			{
			}
			return virtualSplits;
		}

		/// <summary>
		/// Half the split gap plus the end gap of the side the array starts from: End_Gap_Start
		/// when measuring from the top, End_Gap_End otherwise. It needs _lengthener to be set
		/// already.
		/// </summary>
		double GetGapOnOneSide(StudSplitSettings splitSettings, DefaultConfigNoggingsView.ArrayFromTopBottom splitSettingsArrayDirection)
		{
			double rtn = splitSettings.Gap/2;
			if (splitSettingsArrayDirection.IsFromTop())
			{
				rtn += _lengthener.End_Gap_Start;
			}
			else
			{
				rtn += _lengthener.End_Gap_End;
			}
			return rtn;
		}

		/// <summary>
		/// The full step added between two neighbouring splits: the whole gap plus both end gaps.
		/// </summary>
		double GetGap(StudSplitSettings splitSettings)
		{
			return splitSettings.Gap + _lengthener.End_Gap_Start +
			       _lengthener.End_Gap_End;
		}

		/// <summary>
		/// A short cut line across the stud through the point, projected onto the frame plane.
		/// When splitting by slope it is tagged as a vertical split on a sloped frame.
		/// </summary>
		CurveAndVerticalSegment CreateSplitAt(XYZ point, StudSplitSettings splitSettings, Plane framePlane)
		{
			Line l = LineUtils.GetLineOfMinimalLengthFromMidPoint(_doc, point, _frame.CommonWallFrameInfo.FrameV.LeftToRight);
			Line lProjected = l.CurveProjectionOnPlane(framePlane) as Line;
			var splitVertSeg = new CurveAndVerticalSegment(lProjected);
			if (splitSettings.SplitBySlope)
			{
				splitVertSeg.Tag = GLOBAL_PARAMETERS.IsSplittingElementOnSlopedFrameSplitVertically;
			}
			return splitVertSeg;
		}

        /// <summary>
        /// Keeps the split nearest the far end of the stud at least MinimalDistanceOfLastSplit plus
        /// that end's half gap away from the far end, and guarantees one split when none were
        /// produced, if that position still lies past the base point.
        /// </summary>
        void RearangeSplitsToAdhereToLastSplitMinimalDistaceSetting(List<CurveAndVerticalSegment> splits, XYZ measureDirection, StudSplitSettings splitSettings, FamilyInstance studInstance, Plane framePlane)
		{
			try
			{
				XYZ measureLastPoint;
				XYZ pointTemp;
				XYZ measureBasePoint = GetMeasureBasePointInner(studInstance, _frame, out pointTemp, splitSettings.ArrayDirection);
                // Names the far end, opposite to the array direction; its end gap is the one used
                // in the minimal-distance checks.
                var topOrbottom = DefaultConfigNoggingsView.ArrayFromTopBottom.FromBottom;
                if (splitSettings.ArrayDirection.IsFromTop())
				{
					measureLastPoint = GetMeasureBasePointInner(studInstance, _frame, out pointTemp, DefaultConfigNoggingsView.ArrayFromTopBottom.FromBottom);
				}
				else
				{
					measureLastPoint = GetMeasureBasePointInner(studInstance, _frame, out pointTemp, DefaultConfigNoggingsView.ArrayFromTopBottom.FromTop);
					topOrbottom = DefaultConfigNoggingsView.ArrayFromTopBottom.FromTop;
				}

				// Picks the last split that still lies before the far-end point when looking along
				// the measuring direction.
				CurveAndVerticalSegment lastSplit = splits
					.LastOrDefault(x => VectorUtils.GetVector(x.C.GetMiddlePointOfCurve(), measureLastPoint)
						.IsVectorPointingToSide(measureDirection, 0));
				if (lastSplit != null)
				{
					// last in the certan direction measuring - from point to point
					double distance = CurveUtils.GetMiddlePointOfCurve(lastSplit.C).GetDistance(measureLastPoint, measureDirection, 0);
					// Example: measuring from the bottom with the far end at 3000, minimum 300 and
					// a one-sided gap of 5, a split at 2800 is only 200 away. It is replaced by
					// one at 3000 − 305 = 2695.
					if (distance < splitSettings.MinimalDistanceOfLastSplit + GetGapOnOneSide(splitSettings, topOrbottom))
					{
						splits.Remove(lastSplit);
						XYZ lastSplitPoint = measureLastPoint + measureDirection.Negate()*(splitSettings.MinimalDistanceOfLastSplit + GetGapOnOneSide(splitSettings, topOrbottom));
						CurveAndVerticalSegment movedSplit = CreateSplitAt(lastSplitPoint, splitSettings, framePlane);
						// The moved split is added only if it lies past the base point. Every
						// split at or beyond it is then dropped, so none overlaps it or exceeds
						// it. Otherwise the too-close split is simply removed.
						bool anySplitRemoved = VectorUtils.GetVector(measureBasePoint, lastSplitPoint).IsVectorPointingToSide(measureDirection, 0);
						if (anySplitRemoved)
						{
							splits.RemoveAll(x => !VectorUtils
								.GetVector(x.C.GetMiddlePointOfCurve(), lastSplitPoint).IsVectorPointingToSide(measureDirection, 0) 
								|| VectorUtils.IsVectorsEqual(VectorUtils.GetVector(x.C.GetMiddlePointOfCurve(), lastSplitPoint), XYZ.Zero)
							);
							splits.Add(movedSplit);
						}
					}
				}
				// When no split fits, a single split at the minimal-distance position is added if
				// it lies past the base point.
				if ( ! splits.Any())
				{
				    var lastPt = (measureLastPoint + measureDirection.Negate() * (splitSettings.MinimalDistanceOfLastSplit + GetGapOnOneSide(splitSettings, topOrbottom)));
				    bool anySplitSet = VectorUtils.GetVector(measureBasePoint, lastPt).IsVectorPointingToSide(measureDirection, 0);
					if (anySplitSet)
					{
						splits.Add(CreateSplitAt(lastPt, splitSettings, framePlane));
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Static entry point that measures with a temporary splitter, since the measurement also
		/// builds the lengthener.
		/// </summary>
		public static XYZ GetMeasureBasePoint(Element stud, TotalFrame frame, out XYZ measureDirection, DefaultConfigNoggingsView.ArrayFromTopBottom splitSettingsArrayDirection)
		{
			return new StudSplitter(frame, stud.Document).GetMeasureBasePointInner(stud, frame, out measureDirection, splitSettingsArrayDirection);
		}

		/// <summary>
		/// Returns the stud end the array counts from, pushed outward by that end's lengthening,
		/// and sets measureDirection to point back into the stud. From the top this is the curve's
		/// end point 1 moved up; otherwise it is end point 0 moved down.
		/// </summary>
		public XYZ GetMeasureBasePointInner(Element stud, TotalFrame frame, out XYZ measureDirection, DefaultConfigNoggingsView.ArrayFromTopBottom splitSettingsArrayDirection)
		{
			XYZ rtn;
			Curve c = stud.GetLocationCurveCurve();
			// Replacing the lengthener here is what the gap helpers rely on, so the call order
			// matters.
			_lengthener = new SplitStudStartEndLengthener(stud, null, true);

			if (splitSettingsArrayDirection.IsFromTop())
			{
				measureDirection = frame.CommonWallFrameInfo.FrameV.BottomToTop.Negate();
				rtn = c.GetEndPoint(1);
				double endLengthen = GetEndLengthen(stud);
				rtn += frame.CommonWallFrameInfo.FrameV.BottomToTop*endLengthen;
			}
			else
			{
				measureDirection = frame.CommonWallFrameInfo.FrameV.BottomToTop;
				rtn = c.GetEndPoint(0);
				double startLenghetn = GetStartLenghetn(stud);
				rtn += frame.CommonWallFrameInfo.FrameV.BottomToTop.Negate()*startLenghetn;
			}
			return rtn;
		}

		/// <summary>
		/// Both lengthen helpers ignore their stud argument and read the lengthener built for the
		/// stud measured last.
		/// </summary>
		double GetStartLenghetn(Element stud)
		{
			return _lengthener.GetStartLengthen();
		}

		double GetEndLengthen(Element stud)
		{
			return _lengthener.GetEndLengthen();
		}
	}
}
