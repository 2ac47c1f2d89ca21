/*
 * Manipulates Revit dimensions: creating one along a line, rebuilding it without zero-length
 * segments, re-creating one whose type name contains "Flipped" along the reversed line, dropping
 * one of two given references, deleting value-equal duplicates, and converting between
 * ReferenceArray and List<Reference>. Edits never change a dimension in place. They create a
 * replacement with NewDimension and delete the original only once the replacement exists, so
 * callers must keep the returned dimension and run inside an open Revit transaction. Many methods
 * swallow exceptions and report failure as null, false, 0 or the unchanged input.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using System.Collections.Generic;
using System;
using System.Windows;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Common.StorageClasses;
using BelveTra.Geometry.Comparers;
using BelveTra.Utilities;
using Autodesk.Revit.UI;
using DocumentUtils = BelveTra.ElementUtils.DocumentUtils;

namespace BelveTra.Revit.Extentions.Utilities
{
	/// <summary>
	/// Maps a value to its replacement when TransformationItems holds it as a key, otherwise
	/// returns it unchanged; e.g. with {A→B}, Transform(A) is B and Transform(C) is C.
	/// TransformationItems must be assigned before Transform is called.
	/// </summary>
	public class Transformation<T>
	{
		public Dictionary<T, T> TransformationItems { get; set; }

		public T Transform(T obj)
		{
			T res = obj;
			if (TransformationItems.ContainsKey(obj))
			{
				res = TransformationItems[obj];
			}
			return res;
		}
	}
	public class DimensionUtilities
	{
		/// <summary>
		/// Creates the dimension with or without an explicit type, then passes it through
		/// RemoveZeroSegments and FlipIfIsOrdinateAndFlipped. Either step may delete the dimension
		/// it gets and return a replacement, so the result can be a different element from the one
		/// first created. Null means creation or cleanup produced nothing.
		/// </summary>
		public static Dimension CreateDimension(View view, Line dimensionLine, ReferenceArray refArray, DimensionType dimensionType)
		{
			Func<Dimension> del;
			if (dimensionType == null)
				del = () => view.Document.Create.NewDimension(view, dimensionLine, refArray);
			else
				del = () => view.Document.Create.NewDimension(view, dimensionLine, refArray, dimensionType);
			Dimension res=null;
			// A failing NewDimension is swallowed, leaving res null so both cleanup steps are
			// skipped.
			try
			{
				res = del();
			}
			catch (Exception e)
			{

			}
			if(res!=null)
			{
				// RemoveZeroSegments leaves a dimension out of its result when its rebuild yields
				// no new dimension, so this can be null while the created dimension stays in the
				// document.
				res = RemoveZeroSegments(new List<Dimension>() { res },view)
					.FirstOrDefault();
				//wrong ordinate flip 180
				if (res != null)
					res = FlipIfIsOrdinateAndFlipped(res, view);
			}
			return res;
		}

		/// <summary>
		/// Triggers only on a type name containing "Flipped". It recreates the dimension on the
		/// reversed line with the same references and type, and deletes the original only if the
		/// new one exists.
		/// </summary>
		private static Dimension FlipIfIsOrdinateAndFlipped(Dimension dimension, View view)
		{
			if (dimension.DimensionType.Name.Contains("Flipped"))
			{
				var newDim = view.Document.Create.NewDimension(view, LineUtils.ReverseLine(dimension.Curve as Line), dimension.References, dimension.DimensionType);
				if(newDim!=null)
				{
					DocumentUtils.DeleteElement(dimension);
					dimension = newDim;
				}
			}
			return dimension;
		}

		/// <summary>
		/// Uses the first segment's value as the reference and compares each later one with
		/// IsDoublesEqual. An empty segment array gives true. A null dimension, null Segments, or
		/// any exception gives false.
		/// </summary>
		public static bool AreDimesionSegmentsEqual(Dimension dimension)
		{
			try
			{
				if (dimension != null && dimension.Segments != null)
				{
					double segmentValue = -1;
					foreach (var segment in dimension.Segments)
					{
						if (segmentValue == -1)
						{
							segmentValue = segment.Value.Value;
						}
						else
						{
							if (!DoubleUtilities.IsDoublesEqual(segment.Value.Value, segmentValue))
							{
								return false;
							}
						}
					}
					return true;
				}
			}
			catch { }
			return false;
		}

		/// <summary>
		/// Scans from the last segment backwards and returns the first index whose value is not
		/// zero. For example, values [2, 3, 0, 0] give 1. When all segments are zero, there are
		/// none, or an exception occurs, it returns 0, the same as a real answer of index 0.
		/// </summary>
		public static int GetLastIndexOfNonZeroSegment(Dimension dim)
		{
			int lastIndex = 0;
			try
			{
				if (dim != null)
				{
					for (int i = dim.Segments.Size - 1; i >= 0; i--)
					{
						if (!DoubleUtilities.IsDoublesEqual(dim.Segments.get_Item(i).Value.Value, 0))
							return i;
					}
				}
			}
			catch { }
			return lastIndex;
		}

		/// <summary>
		/// Visible when two neighbouring referenced elements, in the order
		/// DimensionUtils.GetElements returns them, are both among the view's non-type elements.
		/// For example, flags [true, false, true] give false and [false, true, true] give true.
		/// Fewer than two elements gives false, and an exception gives true.
		/// </summary>
		public static bool IsDimensionVisibleInView(ViewSection view, Dimension dimension)
		{
			try
			{
				if (view == null || dimension == null)
					return false;
				var ids = DimensionUtils.GetElements(dimension);
				if (ids.Count >= 2)
				{
					var visibleIds = new FilteredElementCollector(view.Document, view.Id).WhereElementIsNotElementType().ToElementIds();
					List<bool> visibileFlags = ids.Select(element => visibleIds.Contains(element.Id)).ToList();
					bool areNearestVisible = false;
					for (int i = 0; i < visibileFlags.Count - 1; i++)
					{
						if (visibileFlags[i] && visibileFlags[i + 1])
							return true;
					}
					return areNearestVisible;
				}
				else return false;
			}
			catch { }
			return true;
		}

		/// <summary>
		/// Ordinate dimensions always report false. Otherwise any segment within 0.001 of zero
		/// gives true, and a null dimension or an exception gives false.
		/// </summary>
		public static bool HasZeroSegments(Dimension dim)
		{
			int lastIndex = 0;
			try
			{
				if (dim != null)
				{
					if (DimensionUtils.IsDimensionOrdinate(dim))
						return false;
					for (int i = dim.Segments.Size - 1; i >= 0; i--)
					{
						if (DoubleUtilities.IsDoublesEqual(dim.Segments.get_Item(i).Value.Value, 0,0.001))
							return true;
					}
				}
			}
			catch { }
			return false;
		}

		/// <summary>
		/// A dimension with at least two segments and a zero segment is rebuilt on the same line
		/// and type from a reduced reference array, and the original is deleted only if the rebuild
		/// succeeds. Dimensions that need no rebuild pass through unchanged. Those whose rebuild
		/// yields nothing are left out of the result but stay in the document.
		/// </summary>
		public static List<Dimension> RemoveZeroSegments(List<Dimension> dims, View v ,bool reiterate=true)
		{
			List<Dimension> resultList = new List<Dimension>();
			try
			{				
				foreach (Dimension dimension in dims)
				{
					try
					{
						if (dimension != null && dimension.Segments!=null && dimension.NumberOfSegments>=2 && HasZeroSegments(dimension))
						{
							double segmentValue = -1;
							ReferenceArray refArr = new ReferenceArray();
							int lastIndex = GetLastIndexOfNonZeroSegment(dimension);
							// The outer references are always kept, with grid references swapped
							// by FixIfGridReference, so the rebuilt dimension spans the same
							// extent.
							int refSize = dimension.References.Size;
							refArr.Append(FixIfGridReference(dimension.References.get_Item(0), dimension.Document));
							refArr.Append(FixIfGridReference(dimension.References.get_Item(refSize - 1), dimension.Document));
							// Reference i lies between segment i-1 and segment i, and is kept only
							// when segment i-1 is nonzero, since otherwise it coincides with
							// reference i-1. For example, segments [2, 0, 3] with references
							// R0..R3 keep R1, drop R2, and the rebuild over R0, R3, R1 has
							// segments 2 and 3.
							for (int i = 1; i < dimension.Segments.Size; i++)
							{
								DimensionSegment segment = dimension.Segments.get_Item(i-1);
								if (!DoubleUtilities.IsDoublesEqual(segment.Value.Value, 0,0.001))
								{
									bool createReference = true;
									try
									{
										var first = i == 1;
										var last = dimension.Segments.Size - 1 == i;
										// For the last inner reference, a zero final segment means
										// it coincides with the end reference. For example,
										// segments [2, 3, 0] drop R2.
										if (last)
										{
											var zeroNext= DoubleUtilities.IsDoublesEqual(dimension.Segments.get_Item(i).Value.Value, 0, 0.001);
											if (zeroNext)
											{
												createReference = false;
											}
										}
										if (first)
										{
											var zeroPrev = DoubleUtilities.IsDoublesEqual(dimension.Segments.get_Item(0).Value.Value, 0, 0.001);
											if (zeroPrev)
											{
												createReference = false;
											}
										}
									}
									catch
									{ }
									if (createReference)
									{
										refArr.Append(FixIfGridReference(dimension.References.get_Item(i), dimension.Document));
									}
								}
							}
							var l = dimension.Curve as Line;
							// A dimension needs at least two references, so a smaller array
							// creates nothing.
							if(refArr.Size>1)
							{
								Dimension cm = null;
								if (dimension.DimensionType == null)
									cm = v.Document.Create.NewDimension(v, l, refArr);
								else
									cm = v.Document.Create.NewDimension(v, l, refArr, dimension.DimensionType);
								if (cm != null)
								{
									resultList.Add(cm);
									DocumentUtils.DeleteElement(dimension);
								}
							}
						}
						else
						{
							resultList.Add(dimension);
						}
					}
					catch { }
				}

				// The recursive call passes false, so at most two passes run.
				if (reiterate)
				{
					if (resultList.Any(x => HasZeroSegments(x)))
					{
						resultList = DimensionUtilities.RemoveZeroSegments(resultList, v, false);
					}
				}
			}
			catch { }
			return resultList;
		}

		/// <summary>
		/// When the reference's element is a Grid, substitutes the first reference-bearing line
		/// from the grid's geometry in the document's active view. Any other element, a grid
		/// without such a line, or an exception returns the input reference.
		/// </summary>
		public static Reference FixIfGridReference(Reference r, Document doc)
		{
			try
			{
				var grid = CollectorUtils.GetElement(doc, r.ElementId) as Grid;
				if (grid != null)
				{
					var lint = GetLineWithReferenceFromGrid(doc, grid);
					if (lint != null)
						return lint.L.Reference;
				}
			}
			catch { }
			return r;
		}

		public static LineAndTransform GetLineWithReferenceFromGrid(View view, Element grid)
		{
			try
			{
				// ComputeReferences is needed for the returned line to carry a Reference.
				// IncludeNonVisibleObjects also searches geometry hidden in this view.
				Options options = new Options() { ComputeReferences = true, IncludeNonVisibleObjects = true, View = view };
				GeometryElement geometryGrid = GeometryObjectUtils.GetGeometryElement(grid, options);
				Line line = GeometryObjectUtils.GetFirstLineWithreference(geometryGrid);
				if (line == null)
					return null;
				return (new LineAndTransform(line, Transform.Identity));
			}
			catch { }
			return null;
		}
		public static LineAndTransform GetLineWithReferenceFromGrid(Document doc, Element grid)
		{
			return GetLineWithReferenceFromGrid(doc.ActiveView, grid);
		}

		/// <summary>
		/// Returns false only for a non-null dimension whose NumberOfSegments is nonzero. Null, a
		/// zero count, or an exception gives true.
		/// </summary>
		public static bool IsDimensionSingleSegment(Dimension dimension)
		{
			try
			{
				if (dimension != null && dimension.NumberOfSegments != 0)
					return false;
			}
			catch { }
			return true;
		}

		/// <summary>
		/// Wraps the single dimension in a temporary list, so the caller sees only the document
		/// deletion, not a list change.
		/// </summary>
		public static void DeleteEqualDimensions(Dimension checkForDuplicatesInThis, List<Dimension> checkAgainst)
		{
			try
			{
				if(checkForDuplicatesInThis!=null)
				{
					DeleteEqualDimensions(new List<Dimension>() { checkForDuplicatesInThis },checkAgainst);
				}
			}
			catch { }
		}
		/// <summary>
		/// Walks the list backwards so RemoveAt does not shift unvisited indexes. Each item equal
		/// to any dimension in checkAgainst is deleted from the document and removed from the
		/// caller's list, which is mutated in place.
		/// </summary>
		public static void DeleteEqualDimensions(List<Dimension> checkForDuplicatesInThisList, List<Dimension> checkAgainst)
		{
			try
			{
				if (checkForDuplicatesInThisList != null && checkAgainst != null)
				{
					for (int i = checkForDuplicatesInThisList.Count - 1; i >= 0; i--)
					{
						foreach(var d in checkAgainst)
						{
							if(IsDimensionsEqual(checkForDuplicatesInThisList[i],d))
							{
								DocumentUtils.DeleteElement(checkForDuplicatesInThisList[i]);
								checkForDuplicatesInThisList[i] = null;
								checkForDuplicatesInThisList.RemoveAt(i);
								break;
							}
						}
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Compares segment counts and segment values only, not position, so equal-valued
		/// dimensions anywhere in the model count as equal. Either one null, or an exception, gives
		/// false.
		/// </summary>
		public static bool IsDimensionsEqual(Dimension dim1, Dimension dim2)
		{
			try
			{
				if(dim1!=null && dim2!=null)
				{
					if (dim1.NumberOfSegments == dim2.NumberOfSegments)
					{						
						for(int i=1;i< dim1.Segments.Size;i++)
						{
							if(!IsSegmentsEqual(dim1.Segments.get_Item(i),dim2.Segments.get_Item(i)))
							{
								return false;
							}
						}
						return true;
					}
				}
			}
			catch { }
			return false;
		}

		/// <summary>
		/// Segments are equal when both values match within IsDoublesEqual's tolerance, or when
		/// neither has a value. One with a value and one without is unequal.
		/// </summary>
		private static bool IsSegmentsEqual(DimensionSegment dimensionSegment1, DimensionSegment dimensionSegment2)
		{
			try
			{
				if(dimensionSegment1!=null && dimensionSegment2!=null)
				{
					bool bothHaveValues = dimensionSegment1.Value.HasValue && dimensionSegment2.Value.HasValue;
					if(bothHaveValues)
					{
						if (DoubleUtilities.IsDoublesEqual(dimensionSegment1.Value.Value, dimensionSegment2.Value.Value))
						{
							return true;
						}
					}
					else
					{ 
						if(!dimensionSegment1.Value.HasValue && !dimensionSegment2.Value.HasValue)
						{
							return true;
						}
					}
				}
			}
			catch { }
			return false;
		}

		/// <summary>
		/// Sorts the reference points along the dimension line and finds r1 and r2 by stable
		/// representation. It removes whichever is nearer an end of the dimension, then rebuilds
		/// the dimension from the remaining references. Without both matches, a line curve, or more
		/// than two references, the input dimension is returned unchanged, as it is when the
		/// rebuild fails.
		/// </summary>
		public static Dimension RemoveOneOfPassedReferences (Dimension dimension, Reference r1, Reference r2)
		{
			try
			{
				if(dimension!=null && dimension.Segments!=null && dimension.NumberOfSegments>=2)
				{
					var l = dimension.Curve as Line;
					if(l!=null)
					{
						var refDir = l.Direction;
						var refList = ReferenceArrayToList(dimension.References);
						var referenceAndPoints = DimensionUtils.GetReferencesAndPoints(dimension, false);
						referenceAndPoints = referenceAndPoints.OrderBy(x => x.Point, new XYZ_ByDirectionComparer(refDir)).ToList();
						// More than two references ensures at least two remain after one is
						// removed.
						if (refList.Count > 2)
						{
							ReferenceAndPointInDimension r1Point = null;
							ReferenceAndPointInDimension r2Point = null;
							if(r1!=null)
							{
								// Matching by stable representation lets separate Reference
								// objects to the same geometry match.
								var r1Stable = r1.ConvertToStableRepresentation(dimension.Document);
								r1Point = referenceAndPoints.Find(x => x.Reference.ConvertToStableRepresentation(dimension.Document)==r1Stable);
							}
							if(r2!=null)
							{
								var r2Stable = r2.ConvertToStableRepresentation(dimension.Document);
								r2Point = referenceAndPoints.Find(x => x.Reference.ConvertToStableRepresentation(dimension.Document) == r2Stable);
							}
							if(r1Point!=null && r2Point!=null)
							{
								var r1MinDistance = PointUtils.GetDistance(referenceAndPoints.First().Point, r1Point.Point, refDir, 0);
								var r1MaxDistance = PointUtils.GetDistance(referenceAndPoints.Last().Point, r1Point.Point, refDir, 0);
								var r2MinDistance = PointUtils.GetDistance(referenceAndPoints.First().Point, r2Point.Point, refDir, 0);
								var r2MaxDistance = PointUtils.GetDistance(referenceAndPoints.Last().Point, r2Point.Point, refDir, 0);

								var r1AndMinDistanceToEnds = new Tuple<ReferenceAndPointInDimension, double>(r1Point, DoubleUtilities.GetMin(r1MinDistance, r1MaxDistance));
								var r2AndMinDistanceToEnds = new Tuple<ReferenceAndPointInDimension, double>(r2Point, DoubleUtilities.GetMin(r2MinDistance, r2MaxDistance));
								// Taking GetDistance values as positions, with points at 0, 2, 5
								// and 9, r1 at 2 and r2 at 5: r1 is min(2, 7) = 2 from an end and
								// r2 is min(5, 4) = 4, so r1 is removed. On a tie, r1 is removed
								// only if it lies farther from the second point than r2 lies from
								// the second-to-last point.
								if (DoubleUtilities.IsDoublesEqual(r1AndMinDistanceToEnds.Item2, r2AndMinDistanceToEnds.Item2))
								{
									if(PointUtils.GetDistance(r1Point.Point, referenceAndPoints[1].Point, refDir, 0)
										> PointUtils.GetDistance(r2Point.Point, referenceAndPoints[referenceAndPoints.Count-2].Point, refDir, 0))
									{
										// RemoveAll drops every reference with that stable
										// representation, including repeats.
										refList.RemoveAll(x => x.ConvertToStableRepresentation(dimension.Document) == r1AndMinDistanceToEnds.Item1.Reference.ConvertToStableRepresentation(dimension.Document));
									}
									else
									{
										refList.RemoveAll(x => x.ConvertToStableRepresentation(dimension.Document) == r2AndMinDistanceToEnds.Item1.Reference.ConvertToStableRepresentation(dimension.Document));
									}
								}
								else
								if(r1AndMinDistanceToEnds.Item2 < r2AndMinDistanceToEnds.Item2)
								{
									refList.RemoveAll(x => x.ConvertToStableRepresentation(dimension.Document) == r1AndMinDistanceToEnds.Item1.Reference.ConvertToStableRepresentation(dimension.Document));
								}
								else
								{
									refList.RemoveAll(x => x.ConvertToStableRepresentation(dimension.Document) == r2AndMinDistanceToEnds.Item1.Reference.ConvertToStableRepresentation(dimension.Document));
								}
								var refArr = ToRefreneceArray(refList);
								Dimension dimNew = null;
								if (dimension.DimensionType == null)
									dimNew = dimension.Document.Create.NewDimension(dimension.View, l, refArr);
								else
									dimNew =dimension.Document.Create.NewDimension(dimension.View, l, refArr, dimension.DimensionType);
								if(dimNew!=null)
								{
									// The original is deleted only after the replacement exists,
									// so a failed rebuild keeps it.
									DocumentUtils.DeleteElement(dimension.Document, dimension);
									return dimNew;
								}
							}
						}
						 
					}

				}
			}
			catch { }
			return dimension;
		}

		/// <summary>
		/// Takes the first and last reference points along the curve direction, and takes each
		/// plane's smaller distance to either point. Returns true only when the first plane's
		/// distance is strictly smaller. For example, distances of 1 and 4 to the first plane and 2
		/// and 0.5 to the second compare 1 with 0.5, giving false. Ties, no points, or an exception
		/// give false.
		/// </summary>
		public static bool IsMostExtremeDimensionPointsCloserToFirstPlane(Dimension dimension, Plane firstPlane, Plane secondPlane,bool includeStartEndPointsWhenNoSegments)
		{
			try
			{
				var refTree = DimensionUtils.GetReferencesAndPoints(dimension, includeStartEndPointsWhenNoSegments);				
				refTree = refTree.OrderBy(x => x.Point, new XYZ_ByDirectionComparer(VectorUtils.GetVectorOfCurve(dimension.Curve))).ToList();
				var firstRef = refTree.FirstOrDefault();
				var lastRef = refTree.LastOrDefault();
				if(firstRef!=null && lastRef!=null)
				{
					var distanceToFirstPlane = DoubleUtilities.GetMin
						(
							ProjectionUtils.PointProjectionOnPlane(firstPlane, firstRef.Point).DistanceTo(firstRef.Point),
							ProjectionUtils.PointProjectionOnPlane(firstPlane, lastRef.Point).DistanceTo(lastRef.Point)
						);
					var distanceToSecondPlane = DoubleUtilities.GetMin
						(
							ProjectionUtils.PointProjectionOnPlane(secondPlane, firstRef.Point).DistanceTo(firstRef.Point),
							ProjectionUtils.PointProjectionOnPlane(secondPlane, lastRef.Point).DistanceTo(lastRef.Point)
						);
					if ((distanceToFirstPlane < distanceToSecondPlane))
					{
						return true;
					}
				}
			}
			catch { }
			return false;
		}

		/// <summary>
		/// Keeps list order, and returns a new empty array for a null or empty list.
		/// </summary>
		public static ReferenceArray ToRefreneceArray(List<Reference> referenceList)
		{
			if(referenceList!=null && referenceList.Any())
			{ 
				ReferenceArray refArray = new ReferenceArray();
				for (int i = 0; i < referenceList.Count; i++)
				{
					refArray.Append(referenceList[i]);
				}
				return refArray;
			}
			return new ReferenceArray();
		}
		/// <summary>
		/// Never returns null: a null or empty array gives an empty list.
		/// </summary>
		public static List<Reference> ReferenceArrayToList(ReferenceArray ra)
		{
			List<Reference> sourceReferenceList = new List<Reference>();
			if (ra!=null && ra.Size>0)
			{
				foreach (Reference r in ra)
				{
					sourceReferenceList.Add(r);
				}
			}
			return sourceReferenceList;
		}

		/// <summary>
		/// Returns a new array in reverse order, while a null input is returned as null.
		/// </summary>
		public static ReferenceArray ReverseReferenceArray(ReferenceArray references)
		{
			if(references!=null)
			{
				var refList = ReferenceArrayToList(references);
				refList.Reverse();
				return ToRefreneceArray(refList);
			}
			return references;
		}
	}
}
