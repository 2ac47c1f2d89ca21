/*
 * Splits a wall frame into spans for placing studs between openings. The two frame end planes and
 * the opening side planes are gathered and sorted along the frame's LeftToRight direction. They
 * are then paired into StudBounds, with the pairing rule chosen by the stud spacing type. An
 * exception ends the work and returns the pairs found so far.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator.BetweenOpenings
{
	public  class StudBoundsInFrameCalculator
	{
		private readonly TotalFrame _frame;
		private readonly WallFramingManager _frameManager;
		private readonly HorizontalOpeningBoundsProvider _openingBoundsProvider;
		private SpacingType _studSpacingType;

		public StudBoundsInFrameCalculator(WallFramingManager frameManager, StudsBetweenOpeningOptions options, SpacingType studSpacingType)
		{
			_studSpacingType = studSpacingType;

			_frameManager = frameManager;
			_frame = _frameManager.Frame;

			_openingBoundsProvider = new HorizontalOpeningBoundsProvider(_frame, _frameManager.FrameHost.Document, options);
		}

		public List<StudBounds> CalculateBounds()
		{
			var _ = new List<StudBounds>();

			try
			{
				var wallEndPlane1 = GetFrameEndPlane(FrameSide.Left);
				var wallEndPlane2 = GetFrameEndPlane(FrameSide.Right);

				var openingsPlanes = _openingBoundsProvider.GetOpeningPlanes();

				var bounds = new List<StudBound>();
				bounds.Add(wallEndPlane1);
				bounds.Add(wallEndPlane2);

				bounds.AddRange(openingsPlanes);

				bounds.RemoveAll(x => x == null);

				// The sort relies on every bound sharing the LeftToRight normal, so origins alone
				// fix their order across the frame.
				bounds = bounds.OrderBy(x => x.Plane.Origin, new XYZ_ByDirectionComparer(_frame.CommonWallFrameInfo.FrameV.LeftToRight)).ToList();


				// For spacing other than End, each start bound is paired with the first later
				// bound whose Side is Right. Skipped bounds advance i, so after the break the
				// matched bound starts the next pair.
				if (_studSpacingType != SpacingType.End)
				{
					for (int i = 0; i < bounds.Count - 1; i++)
					{
						var b1 = bounds[i];

						for (var j = i + 1; j < bounds.Count; j++)
						{
							if (bounds[j].Side == FrameSide.Right)
							{
								var b2 = bounds[j];
								var sb = new StudBounds(b1, b2);

								_.Add(sb);
								break;
							}

							i = j;
						}
					}
				}
				else
				{
					// With End spacing, the partner is the first later left bound or the right
					// frame end. An opening's right bound therefore never closes a pair here, and
					// skipped bounds advance i the same way.
					for (int i = 0; i < bounds.Count - 1; i++)
					{
						var b1 = bounds[i];

						for (var j = i + 1; j < bounds.Count; j++)
						{
							if (bounds[j].Side == FrameSide.Left || (bounds[j].Side == FrameSide.Right && bounds[j].BoundIsFrameEnd()))
							{
								var b2 = bounds[j];
								var sb = new StudBounds(b1, b2);

								_.Add(sb);
								break;
							}
							else
								i = j;
						}
					}
				}
			}
			catch
			{
			}

			return _;
		}

		private StudBound GetFrameEndPlane(FrameSide side)
		{
			// The end plane is built with the same LeftToRight normal as the opening bounds, so
			// all bounds are parallel.
			var pos = TotalFrameUtils.GetLeftRightOrigin(_frameManager, side);
			var plane = Plane.CreateByNormalAndOrigin(_frame.CommonWallFrameInfo.FrameV.LeftToRight, pos);

			return new StudBound(plane, StudType.WallEndStud, (side));
		}
	}
}
