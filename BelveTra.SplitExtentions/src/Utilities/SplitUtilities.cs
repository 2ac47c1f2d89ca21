/*
 * Splits Revit Line and Arc curves into ordered segment lists: into equal pieces, by a fixed
 * spacing laid from the start, the end, both ends or the middle, by a maximal spacing, or with
 * gaps spread over the joints. The fixed-spacing modes end in GetSplitedCurveBySpacing, which
 * steps through normalized parameters and cuts each piece with GetNewCurve. Lengths are compared
 * against LineUtils.ShortCurveTolerance, and most public methods return null for other curve
 * types.
 */
using BelveTra.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Utilities;
using BelveTra.SplitExtentions.Enums;
using Autodesk.Revit.DB;
using BelveTra.SplitExtentions.Models;
using BelveTra.Geometry.Extensions;



namespace BelveTra.SplitExtentions.Utilities
{
    public static class SplitUtilities
    {
        /// <summary>
        /// Upper factor of spacingStep within which RecalculateDglrFromSpacing keeps an oversized
        /// dglr as given.
        /// </summary>
        public static double AllowedSpacingCoef = 1.5;

		private static bool IsCurveTypeAllowable(Curve curve)
		{
			if (curve is Line || curve is Arc)
				return true;
			return false;
		}

		/// <summary>
		/// Hands length/amount to the spacing splitter; for example, length 10 and amount 4 give
		/// four pieces of 2.5. Returns null for amount ≤ 0 or for a curve that is neither Line nor
		/// Arc.
		/// </summary>
		public static List<Curve> GetSplitedCurveByAmount (Curve curve, int amount)
		{
			if (amount <= 0 || !IsCurveTypeAllowable(curve))
				return null;

			List<Curve> result = new List<Curve>();
			double curveLength = curve.GetLength();
			double spacing = curveLength / amount;

			return GetSplitedCurveBySpacing(curve, spacing, true);
		}

		/// <summary>
		/// Cuts between two normalized parameters (0 is the start, 1 the end). A Line is rebuilt
		/// between the evaluated points; an Arc is split at the start point keeping the tail, then
		/// at the end point keeping the head, and the previous curve is kept when a split returns
		/// null.
		/// </summary>
		private static Curve GetNewCurve (Curve curve, double startParameter, double endParameter)
		{
			Curve newC = null;

			var startpoint = curve.Evaluate(startParameter, true);
			var endpoint = curve.Evaluate(endParameter, true);

			if (curve is Line)
			{
				newC = LineUtils.NewLineBound(startpoint, endpoint);
			} else if (curve is Arc)
			{
				newC = curve.Clone();

				var parts = curve.SplitCurve(startpoint);
				if (parts != null)
					newC = parts[1];

				parts = newC.SplitCurve(endpoint);
				if (parts != null)
					newC = parts[0];
			}

			return newC;
		}

		/// <summary>
		/// Lays full pieces of spacing, an optional first piece of firstStepLenght, and a shorter
		/// leftover at the far end. From the end it cuts mirrored parameters and reverses the list,
		/// so the pieces still run start to end. Length 10, spacing 4: 4,4,2 from the start and
		/// 2,4,4 from the end; with a first step of 1 from the start: 1,4,4,1.
		/// </summary>
		private static List<Curve> GetSplitedCurveBySpacing(Curve curve, double spacing, bool beginFromStart, double firstStepLenght = 0)
		{
			List<Curve> result = new List<Curve>();
			double curveLength = curve.GetLength();

			if(curveLength < spacing || (spacing < LineUtils.ShortCurveTolerance))
			{
				result.Add(curve.Clone());
				return result;
			} else
            {
                double step = spacing / curveLength;
                double lastStep = spacing / curveLength;

                double currStrP = 0;
                double currEndP = step;

                double firstStep = 0;
                if (DoubleUtilities.IsDoublesEqual(firstStepLenght, 0) == false)
                {
                    firstStep = firstStepLenght / curveLength;
                }

                while (true)
                {
                    // Snaps the end to 1 when less than the tolerance would remain, so no sliver
                    // is cut.
                    if ((1 - currEndP) < LineUtils.ShortCurveTolerance / curveLength) currEndP = 1;



                    if (beginFromStart == true)
                    {
                        if (DoubleUtilities.IsDoublesEqual(firstStep, 0) == false)
                        {
                            result.Add(GetNewCurve(curve, currStrP, firstStep));
                        }
                        else
                        {
                            result.Add(GetNewCurve(curve, currStrP, currEndP));
                        }
                    }
                    else
                    {
                        if (DoubleUtilities.IsDoublesEqual(firstStep, 0) == false)
                        {
                            result.Add(GetNewCurve(curve, 1 - firstStep, 1 - currStrP));
                        }
                        else
                        {
                            result.Add(GetNewCurve(curve, 1 - currEndP, 1 - currStrP));
                        }
                    }

				// While a first step is pending, the loop stops only if that first piece already
				// reaches the end within tolerance.
				if (currEndP == 1 && (DoubleUtilities.IsDoublesEqual(firstStep, 0) || DoubleUtilities.IsLessOrEqual(1 - firstStep, LineUtils.ShortCurveTolerance / curveLength))) break;

                // After the first piece, the next piece starts at firstStep and its end moves by
                // firstStep, so it spans exactly one spacing; then regular steps resume.
                if (DoubleUtilities.IsDoublesEqual(firstStep, 0) == false)
                {
                    currStrP = firstStep;
                }
                else { currStrP = currEndP; }

                if (DoubleUtilities.IsDoublesEqual(firstStep, 0) == false)
                {
                    lastStep = firstStep;
                }

                // When less than a full step is left, the next piece runs to the end as the
                // leftover.
                if ((1 - currEndP) < lastStep)
                {
                    currEndP = 1;
                } else
                {
                    currEndP += lastStep;
                }

                if (DoubleUtilities.IsDoublesEqual(firstStep, 0) == false)
                {
                    firstStep = 0;
                    lastStep = step;
                }
            }

            if (beginFromStart == false)
				result.Reverse();

			return result;
			}
		}

		public static List<Curve> GetSplitedCurveBySpacingFromStart (Curve curve, double spacing, double firstStepLenght = 0)
		{
			if (!IsCurveTypeAllowable(curve))
				return null;

			return GetSplitedCurveBySpacing(curve, spacing, true, firstStepLenght);
		}

		public static List<Curve> GetSplitedCurveBySpacingFromEnd (Curve curve, double spacing, double firstStepLenght = 0)
		{
			if (!IsCurveTypeAllowable(curve))
				return null;

			return GetSplitedCurveBySpacing(curve, spacing, false, firstStepLenght);
		}

		/// <summary>
		/// Picks the fewest equal pieces, none longer than spacing. Length 10 with spacing 4 gives
		/// 2.5, rounded up to 3 pieces of about 3.33; length 8 gives exactly 2.
		/// </summary>
		public static List<Curve> GetSplitedCurveByMaximalSpacing (Curve curve, double spacing)
		{
			if (!IsCurveTypeAllowable(curve))
				return null;

			double amount = (curve.Length / spacing);
			int amounti;
			if (DoubleUtilities.IsLessOrEqual(curve.Length, spacing))
			{
				amounti = 1; //one segment
			} else
			{
				double rest = amount - (int)amount;
				if (DoubleUtilities.IsLessOrEqual(rest, 0))
				{
					amounti = (int)amount; //amount of segments
				} else
				{
					amounti = (int)Math.Ceiling(amount);
				}
					
			}

			return GetSplitedCurveByAmount(curve, amounti);
		}

		/// <summary>
		/// Splits the start half from its start and the end half from its end, each beginning with
		/// a startEndSpacing piece when that is non-zero, so the two leftovers meet at the
		/// midpoint.
		/// </summary>
		public static List<Curve> GetSplitedCurveBySpacingFromBoth (Curve curve, double spacing, double startEndSpacing = 0)
		{
			if (!IsCurveTypeAllowable(curve))
				return null;

			List<Curve> crvs = new List<Curve>();
			List<Curve> startHalfCurves = GetSplitedCurveBySpacingFromStart (GetNewCurve (curve, 0, 0.5), spacing, startEndSpacing);
			List<Curve> endHalfCurves = GetSplitedCurveBySpacingFromEnd (GetNewCurve (curve, 0.5, 1), spacing, startEndSpacing);

			Curve c1 = startHalfCurves.Last();
			Curve c2 = endHalfCurves.First();

			// If leftovers c1 and c2 together exceed spacing by at least tolerance, their joint
			// moves by dif = spacing − c1.Length so that c1 becomes a full spacing; otherwise both
			// become one straight Line. Length 12, spacing 4: 4,2|2,4 becomes 4,4,4. Length 14:
			// 4,3|3,4 becomes 4,4,2,4.
			if (DoubleUtilities.IsDoublesEqual(c1.Length, spacing) == false)
			{
				double rest = c1.Length + c2.Length - spacing;
				if (((c1.Length + c2.Length) > spacing) && rest >= LineUtils.ShortCurveTolerance)
				{
					double dif = spacing - c1.Length;
					startHalfCurves[startHalfCurves.Count - 1] = CurveUtils.LenthenCurve(c1, 0, dif);
					endHalfCurves[0] = CurveUtils.LenthenCurve(c2, -1 * dif, 0);
				} else
				{
					Line ln = Line.CreateBound(c1.GetEndPoint(0), c2.GetEndPoint(1));
					startHalfCurves[startHalfCurves.Count - 1] = ln;
					endHalfCurves.Remove(c2);
				}
			}

			crvs.AddRange(startHalfCurves);
			crvs.AddRange (endHalfCurves);
			return crvs;

		}

		/// <summary>
		/// Centers one full spacing on the midpoint and splits outward, the left part from its end
		/// and the right part from its start, so the leftovers land at the curve ends. Length 14,
		/// spacing 4: 1,4,4,4,1; length 10: 3,4,3.
		/// </summary>
		public static List<Curve> GetSplitedCurveBySpacingFromMiddle (Curve curve, double spacing)
		{
			if (!IsCurveTypeAllowable(curve))
				return null;

			List<Curve> crvs = new List<Curve>();
			var length = curve.GetLength();

			var alln = (int)(length / spacing);

			if (alln == 0 || DoubleUtilities.IsLessOrEqual((length - spacing) / 2, LineUtils.ShortCurveTolerance))
			{
				crvs.Add(GetNewCurve(curve, 0, 1));
				return crvs;

			}

			double centerOfCurve = length / 2;
			double gap = spacing / 2;

			double startHole = (centerOfCurve - gap) / length;
			double endholePara = (centerOfCurve + gap) / length;

			Curve centerHole = GetNewCurve(curve, 0, startHole);
			Curve endHole = GetNewCurve(curve, endholePara, 1);

			List<Curve> centerSegs = GetSplitedCurveBySpacingFromEnd(centerHole, spacing);
			Curve centerSegment = GetNewCurve(curve, startHole, endholePara);
			List<Curve> endSegs = GetSplitedCurveBySpacingFromStart(endHole, spacing);

			crvs.AddRange(centerSegs);
			crvs.Add(centerSegment);
			crvs.AddRange(endSegs);


			return crvs;

		}

		/// <summary>
		/// Puts a joint at the midpoint and lays full spacings outward from it; length 10 with
		/// spacing 4 gives 1,4,4,1.
		/// </summary>
		public static List<Curve> GetSplitedCurveBySpacingInMiddle (Curve curve, double spacing)
		{
			if (!IsCurveTypeAllowable(curve))
				return null;

			List<Curve> crvs = new List<Curve>();
			List<Curve> left = GetSplitedCurveBySpacingFromEnd(GetNewCurve(curve, 0, 0.5), spacing);
			List<Curve> right = GetSplitedCurveBySpacingFromStart(GetNewCurve(curve, .5, 1), spacing);

			crvs.AddRange(left);
			crvs.AddRange(right);

			return crvs;
			}

		/// <summary>
		/// Splits at the middle point without the Line/Arc check.
		/// </summary>
		public static List<Curve> GetSplitedCurveBySpacingInHalf (Curve curve)
		{
			var point = curve.GetMiddlePointOfCurve();
			return curve.SplitCurve(point);
		}

		/// <summary>
		/// Returns dglr modulo spacingStep, but keeps dglr when allowed and spacingStep &lt; dglr ≤
		/// AllowedSpacingCoef × spacingStep; a zero or negative result becomes spacingStep. With
		/// spacing 4: dglr 5 gives 5 if allowed, else 1; dglr 10 gives 2; dglr 8 gives 4.
		/// </summary>
		public static double RecalculateDglrFromSpacing (double dglr, double spacingStep, bool allowDglrBiggerThenStudSpacing)
		{
			double ndglt = dglr % spacingStep;

			if (dglr > spacingStep & allowDglrBiggerThenStudSpacing == true)
			{
				if (DoubleUtilities.IsLessOrEqual(dglr, (AllowedSpacingCoef * spacingStep)) == true)
				{
					ndglt = dglr;
				}
				
			}

			if (ndglt < 0) ndglt = 0;

			if (DoubleUtilities.IsDoublesEqual(ndglt, 0))
				ndglt = spacingStep;

			return ndglt;
		}
		/// <summary>
		/// Keeps the maximal-spacing piece count n and spreads n − 1 gaps over the joints. With s =
		/// (length − gap·(n−1))/n, the end pieces are s + gap/2 and the inner ones s + gap. Length
		/// 10, spacing 4, gap 0.5 gives 3.25, 3.5, 3.25. One or two pieces come back unchanged, and
		/// any exception yields null.
		/// </summary>
		public static List<Curve> SplitByMaximalSpacing (Curve c, double spacing, double gap)
		{
			try
			{
				var segments = GetSplitedCurveByMaximalSpacing(c, spacing);
				if (segments.IsNullOrEmptyIList() == false && segments.Count > 2)
				{
					Curve remainingCurve = c.Clone();
					XYZ vector = c.GetVectorOfCurve();

					int gaps = segments.Count - 1;
					double fullGapsLength = gap * gaps;

					double smallerSegL = (c.ApproximateLength - fullGapsLength) / segments.Count;

					double point = (smallerSegL + (gap / 2)) / remainingCurve.ApproximateLength;

					List<Curve> rslt = new List<Curve>();

					
					XYZ midpoint = remainingCurve.Evaluate(point, true);
					var parts = remainingCurve.SplitCurve(midpoint);
					rslt.Add(parts[0]);
					remainingCurve = parts[1];

					for (int i = 1; i < segments.Count - 1; i++)
					{
						// The parameter is normalized against the remaining curve, which shrinks
						// after each split.
						point = (smallerSegL + gap) / remainingCurve.ApproximateLength;
						midpoint = remainingCurve.Evaluate(point, true);
						parts = remainingCurve.SplitCurve(midpoint);
						if (parts != null)
						{
							rslt.Add(parts[0]);
							remainingCurve = parts[1];
						}
					}

					rslt.Add(remainingCurve);

					return rslt;
				} else if (segments.IsNullOrEmptyIList() == false)
				{
					return segments;
				}

				
			} catch
			{

			}

			return null;
		}

		/// <summary>
		/// Cuts a first piece of spacing + gap/2, then pieces of spacing + gap while more remains,
		/// and keeps the remainder only if it is longer than shortCurveTollerance. With fromStart
		/// false it works on a reversed copy. Length 10, spacing 3, gap 1 gives 3.5, 4, 2.5. A
		/// curve shorter than the first piece comes back as one clone.
		/// </summary>
		public static List<Curve> SplitBySpacing (this Curve c, double spacing, double gap, bool fromStart = true, double shortCurveTollerance = Constants.DefaultShortCurveTolerance)
		{
			List<Curve> result = new List<Curve>();   
			try
			{
				if (spacing + (gap / 2) > c.ApproximateLength)
				{
					return new List<Curve>() { c.Clone()};
				}
				// build split point
				Curve startcrv = fromStart ? c.Clone() : c.Clone().CreateReversed();
				var point = (spacing + (gap / 2)) / startcrv.ApproximateLength;
				XYZ midpoint = startcrv.Evaluate(point, true);
				var parts = startcrv.SplitCurve(midpoint);
				if (parts != null)
				{
					result.Add(parts[0]);
					startcrv = parts[1];

					if (startcrv.ApproximateLength > shortCurveTollerance)
					{
						if (DoubleUtilities.IsDoublesEqual(startcrv.ApproximateLength, spacing + gap) == false) //if it is not perfect fit of spacing
						{
							// A remainder equal to spacing + gap is not cut and becomes the last
							// piece.
							while (startcrv.ApproximateLength > spacing + gap && !DoubleUtilities.IsDoublesEqual(startcrv.ApproximateLength, spacing + gap))
							{
								point = (spacing + gap) / startcrv.ApproximateLength;
								midpoint = startcrv.Evaluate(point, true);

								parts = startcrv.SplitCurve(midpoint);
								if (parts != null)
								{
									result.Add(parts[0]);
									startcrv = parts[1];
								}
								else
								{
									break;
								}
							}

						}
						result.Add(startcrv);
					}

					return result;

				}
			}
			catch
			{

			}

			// A null first split or an exception returns the pieces collected so far, possibly
			// none.
			return result;
		}

	}
}
