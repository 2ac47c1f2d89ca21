/*
 * Builds the vertical planes that bound each frame opening on its left and right, for laying out
 * studs between openings. The public GetOpeningPlanes walks the frame's openings and keeps a side
 * pair only when both planes exist. Each plane comes from the outermost trimmer or king stud,
 * possibly shifted by half its section, or from the opening's own edge curve, as the options
 * choose. Its normal is the frame's LeftToRight direction.
 */
using System;
using System.Collections.Generic;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator.BetweenOpenings
{
	public  class HorizontalOpeningBoundsProvider
	{
		private readonly TotalFrame _frame;
		private readonly Document _doc;
		private StudsBetweenOpeningOptions _options;

		public HorizontalOpeningBoundsProvider(TotalFrame frame, Document doc, StudsBetweenOpeningOptions options)
		{
			_options = options;
			_frame = frame;
			_doc = doc;
		}

		/// <summary>
		/// If an opening throws, the loop stops and the bounds already gathered for earlier
		/// openings are returned.
		/// </summary>
		public List<StudBound> GetOpeningPlanes()
		{
			var _ = new List<StudBound>();

			try
			{
				foreach (FrameOpening fOpening in _frame.FrameOpenings)
				{
					_.AddRange(GetOpeningPlanes(fOpening));
				}
			}
			catch
			{
			}

			return _;
		}

		private List<StudBound> GetOpeningPlanes(FrameOpening fOpening)
		{
			var _ = new List<StudBound>();

			try
			{
				StudBound leftBoundPlane = GetMostOutsidePlane(fOpening, FrameSide.Left);
				StudBound rightBoundPlane = GetMostOutsidePlane(fOpening, FrameSide.Right);

				// Only complete pairs are added. An opening with a missing side adds nothing, so
				// left and right bounds stay balanced for the pairing step.
				if (leftBoundPlane != null
					&& rightBoundPlane != null)
				{
					_.Add(leftBoundPlane);
					_.Add(rightBoundPlane);
				}
			}
			catch
			{
			}

			return _;
		}

		private StudBound GetMostOutsidePlane(FrameOpening fOpening, FrameSide side)
		{
			Plane p = null;

			try
			{
				// By default, zero-volume studs are skipped when searching for the outermost stud.
				// IncludeZeroVolumeElements admits every element.
				Func<FamilyInstance, bool> allowedElementFilter = VolumeUtils.IsNonZeroVolume;

				if (_options.IncludeZeroVolumeElements)
					allowedElementFilter = (e => true);


				var stud = fOpening.GetMostOutsideTrimmerOrKingStud(_doc, side, allowedElementFilter);

				Curve curveForPointInsert;

				// The opening's own side curve is used when no stud qualifies or when the options
				// ask to align with the opening sides.
				if (stud == null
					|| _options.AlignmentType == BetweenOpeningsStudAlignmentType.AlignWithOpeningSides)
				{
					// For a joined opening, the outermost member on that side supplies the curve,
					// so the bound encloses the whole group.
					if (fOpening.IsJoinedOpening())
					{
						if (side == FrameSide.Left)
						{
							var leftStud = fOpening.JoinedOpening.GetMostLeftOpening();
							curveForPointInsert = leftStud.OpeningInfo.GetLeftCurveWithOpeningOffset(_frame.CommonWallFrameInfo.FrameV, leftStud, true, true);
						}
						else
						{
							var rightStud = fOpening.JoinedOpening.GetMostRightOpening();
							curveForPointInsert = rightStud.OpeningInfo.GetRightCurveWithOpeningOffset(_frame.CommonWallFrameInfo.FrameV, rightStud, true, true);
						}
					}
					else
					{
						if (side == FrameSide.Left)
						{
							curveForPointInsert = fOpening.OpeningInfo.GetLeftCurveWithOpeningOffset(_frame.CommonWallFrameInfo.FrameV, fOpening, true, true);
						}
						else
						{
							curveForPointInsert = fOpening.OpeningInfo.GetRightCurveWithOpeningOffset(_frame.CommonWallFrameInfo.FrameV, fOpening, true, true);
						}
					}
				}
				else
				{
					curveForPointInsert = stud.GetLocationCurveCurve();

					if (_options.AlignmentType != BetweenOpeningsStudAlignmentType.AlignWithOpeningKinAxis)
					{
						// Other alignments shift the stud axis by half its section. That is half
						// of B when the stud connects on its B side along LeftToRight, otherwise
						// half of H, so a B of 0.15 gives a shift of 0.075.
						double offsetDistance = (FramingBeamUtils.GetB(stud) / 2);

						if (!BeamCreator.IsConnectingToBSide(stud, _frame.CommonWallFrameInfo.FrameV.LeftToRight))
							offsetDistance = (FramingBeamUtils.GetH(stud) / 2);

						if (side == FrameSide.Left)
						{
							// On the left side the shift is against LeftToRight and on the right
							// side it is along it, moving away from the opening in both cases.
							curveForPointInsert = curveForPointInsert.CreateTransformed(Transform.CreateTranslation(_frame.CommonWallFrameInfo.FrameV.LeftToRight.Negate() * offsetDistance));
						}
						else
						{
							curveForPointInsert = curveForPointInsert.CreateTransformed(Transform.CreateTranslation(_frame.CommonWallFrameInfo.FrameV.LeftToRight * offsetDistance));
						}
					}
				}

				var middlePointOfCurve = curveForPointInsert.GetMiddlePointOfCurve();

				if (middlePointOfCurve != null)
				{
					p = Plane.CreateByNormalAndOrigin(_frame.CommonWallFrameInfo.FrameV.LeftToRight, middlePointOfCurve);
				}
			}
			catch
			{
			}

			// Every opening bound is tagged KingStud whatever element produced it. A failure or a
			// missing middle point yields null.
			return p == null ? null : new StudBound(p, Classes.Mark.StudType.KingStud, side);
		}
	}
}
