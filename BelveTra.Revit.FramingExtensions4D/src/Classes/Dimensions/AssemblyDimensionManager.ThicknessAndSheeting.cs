/*
 * Creates and arranges Revit dimensions on assembly section views: an overall thickness dimension
 * across the sheeting and the bottom beam, and a vertical dimension chaining noggings to a bottom
 * beam. It also sorts the Parts and host walls of an assembly into the front or back sheeting side
 * for the requested elevation. Faces are found by casting unbound lines along the view normal
 * through each element's bounding box midpoint. If a line misses, it is retried at shifted
 * positions. Dimension and filter helpers swallow exceptions and return null or an empty or
 * fallback list, so callers must expect missing results rather than errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Repository;
using static BelveTra.Revit.FramingExtensions4D.GLOBAL_STATE;
using ARAPI = Autodesk.Revit.DB.ReferenceArray;
using RevitLocationCurveAPI = Autodesk.Revit.DB.Curve;
using RevitLocationLineAPI = Autodesk.Revit.DB.Line;
using RevitLocationPointAPI = Autodesk.Revit.DB.XYZ;
using RevitPlaneAPI = Autodesk.Revit.DB.Plane;
using RevitVectorAPI = Autodesk.Revit.DB.XYZ;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.Comparers;
using BelveTra.Geometry.DataClasses;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
namespace BelveTra.Revit.FramingExtensions4D.Classes.Dimensions
{
	public partial class AssemblyDimensionManager
	{
		/// <summary>
		/// Builds one dimension spanning the outermost sheeting face to the far width face of the
		/// bottom beam nearest the host origin. Sheeting Parts are used when there are any;
		/// otherwise the sheeting walls are used. Any exception leaves the result null, including
		/// the case where no bottom beam is found.
		/// </summary>
		Autodesk.Revit.DB.Dimension CreateDimensionAssemblyThickness(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.ViewSection view, FrameDimensionConfig dimConfig, List<Autodesk.Revit.DB.HostObject> backOrFrontSheetingWalls, List<WallPartInfo> backOrFrontSheetngParts, List<Autodesk.Revit.DB.FamilyInstance> bottomBeams, FramingHost frameHost)
		{
			Autodesk.Revit.DB.Dimension result = null;
			try
			{
				Autodesk.Revit.DB.XYZ framehostOrigin = HostObjectUtilities.GetHostObjectOrigin(frameHost.ParentHost);
				Autodesk.Revit.DB.XYZ dimensionPlaneNormal = frameHost.Fv.Normal; 
				Autodesk.Revit.DB.XYZ dimensionPosition = frameHost.Fv.LeftToRight;
				List<PointAndReference> intersections = new List<PointAndReference>();
				if (view != null)
				{
					if (backOrFrontSheetngParts.Count == 0)
					{
						foreach (Autodesk.Revit.DB.HostObject item in backOrFrontSheetingWalls)
						{
							Autodesk.Revit.DB.XYZ wp = BoundingBoxUtils.GetBoundingBoxMidPoint(item);
							Autodesk.Revit.DB.Line isPlane = LineUtils.NewLineUnbound(wp, dimensionPlaneNormal);
							List<Autodesk.Revit.DB.Face> faceSelected = null;
							List<Autodesk.Revit.DB.XYZ> inters = IntersectionUtils.FindIntersectionsMethod(isPlane, item, ref faceSelected);
							if (inters.Count == 0)
							{
								// When the line through the midpoint misses, it is moved 1 to 9
								// units along the view's left-to-right direction, stopping at the
								// first offset that hits.
								for (int yy = 1; yy < 10; yy++)
								{
									isPlane = LineUtils.NewLineUnbound(wp + dimensionPosition * 1 * yy, dimensionPlaneNormal);
									inters = IntersectionUtils.FindIntersectionsMethod(isPlane, item, ref faceSelected);
									if (inters.Count > 0) { break; }
								}
							}
							if (inters != null && inters.Count > 0)
							{
								for (int ii = 0; ii < inters.Count; ii++)
								{
									// Each intersection is paired with the face at the same index;
									// a hit without a matching face is dropped silently.
									try
									{
										intersections.Add(new PointAndReference(inters[ii], faceSelected[ii].Reference, ""));
									}
									catch
									{
									}
								}
							}
						}
					}
					else
					{
						// Same face search as the wall branch, run on each Part's element instead
						// of a wall.
						foreach (WallPartInfo item in backOrFrontSheetngParts)
						{
							Autodesk.Revit.DB.XYZ wp = BoundingBoxUtils.GetBoundingBoxMidPoint(item.WallPart);
							Autodesk.Revit.DB.Line isPlane = LineUtils.NewLineUnbound(wp, dimensionPlaneNormal);
							List<Autodesk.Revit.DB.Face> faceSelected = null;
							List<Autodesk.Revit.DB.XYZ> inters = IntersectionUtils.FindIntersectionsMethod(isPlane, item.WallPart, ref faceSelected);
							if (inters.Count == 0)
							{
								for (int yy = 1; yy < 10; yy++)
								{
									isPlane = LineUtils.NewLineUnbound(wp + dimensionPosition * 1 * yy, dimensionPlaneNormal);
									inters = IntersectionUtils.FindIntersectionsMethod(isPlane, item.WallPart, ref faceSelected);
									if (inters.Count > 0) { break; }
								}
							}
							if (inters != null && inters.Count > 0)
							{
								for (int ii = 0; ii < inters.Count; ii++)
								{
									try
									{
										intersections.Add(new PointAndReference(inters[ii], faceSelected[ii].Reference, ""));
									}
									catch
									{
									}
								}
							}
						}
					}
					List<PointAndReference> refList = new List<PointAndReference>();
					foreach (PointAndReference item in intersections)
					{
						refList.Add(item);
					}
					Autodesk.Revit.DB.FamilyInstance bottomBeamClosestToOrigin = GetTopBottomBeamClosestToPoint(bottomBeams, framehostOrigin);
					if (bottomBeamClosestToOrigin != null)
					{
						var refWidth = GetTopBottomWidthPointReferences(doc, bottomBeamClosestToOrigin, null, dimensionPlaneNormal);
						if (refWidth != null)
						{
							refList.AddRange(refWidth);
						}
					}
					PointAndReferenceComparer refereceComp = new PointAndReferenceComparer(dimensionPlaneNormal, doc);
					// Sorting along the view normal puts the extreme faces at both ends, so only
					// the first and last are kept and intermediate layer faces do not split the
					// dimension. With fewer than two references the list stays empty and no
					// dimension is created.
					refList.Sort(refereceComp);
					List<PointAndReference> refListFinal = new List<PointAndReference>();
					if (refList.Count > 1)
						refListFinal = new List<PointAndReference>() { refList.First(), refList.Last() };
					List<PointAndReference> refListFinal1 = new List<PointAndReference>();
					refListFinal1.AddRange(refListFinal);
					FrameDimensionConfigItem ffi = dimConfig.GetDimensionParameters(FrameDimensionType.Vertical);
					Autodesk.Revit.DB.DimensionType dt = null;
					// Default placement: a vertical line starting 1 unit before the bottom beam's
					// start point, opposite to the beam direction. It is replaced below only for
					// Left or Right positions.
					RevitLocationLineAPI verticalDimensionLine = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(bottomBeamClosestToOrigin), 0) + LocationUtils.GetVectorOfElementLocationLine(bottomBeamClosestToOrigin).Negate() * 1, FrameHostBottomToTopDirection);
					ReferenceArray raAPI = new ReferenceArray();
					refListFinal1.ForEach(x => raAPI.Append(x.ReferenceAPI));
					// If the type or offset lookup fails, dt stays null, the default line is kept,
					// and the dimension is still created with the document's default type.
					try
					{
						dt = ffi.GetDimensionType(doc);
						var offset = ffi.GetDimensionDistanceFromFrame(doc, dt, view, verticalDimensionLine, raAPI);

						int point = 0;
						Autodesk.Revit.DB.Curve bottomBeamCurve = null;
						switch (ffi.PositionType)
						{
							// Takes the bottom beam nearest a point 500 units left of the view
							// origin. End 0 is used when the beam runs along RightDirection, since
							// that end is then its left end; otherwise end 1 is used. The line is
							// pushed further left by the configured offset.
							case FrameDimensionPositionType.Left:
								bottomBeamClosestToOrigin = GetTopBottomBeamClosestToPoint(bottomBeams, view.Origin + (view.RightDirection.Negate() * 500));
								bottomBeamCurve = LocationUtils.GetLocationCurveCurve(bottomBeamClosestToOrigin);
								if (!VectorUtils.Get2DVector(bottomBeamCurve).IsAlmostEqualTo(view.RightDirection))
								{
									point = 1;
								}
								verticalDimensionLine = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(bottomBeamCurve, point) + view.RightDirection.Negate() * offset, dimensionPlaneNormal);
								break;
							// Mirror of the Left case: uses the beam's right end and pushes the
							// line right by the offset.
							case FrameDimensionPositionType.Right:
								bottomBeamClosestToOrigin = GetTopBottomBeamClosestToPoint(bottomBeams, view.Origin + (view.RightDirection * 500));
								bottomBeamCurve = LocationUtils.GetLocationCurveCurve(bottomBeamClosestToOrigin);
								if (VectorUtils.Get2DVector(bottomBeamCurve).IsAlmostEqualTo(view.RightDirection))
								{
									point = 1;
								}
								verticalDimensionLine = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(bottomBeamCurve, point) + view.RightDirection * offset, dimensionPlaneNormal);
								break;
						}
					}
					catch
					{
					}
					if (refListFinal1 != null)
					{
						if (refListFinal1.Count > 1)
						{
							if (dt == null)
							{
								result = doc.Create.NewDimension(view, verticalDimensionLine, raAPI);
							}
							else
							{
								result = doc.Create.NewDimension(view, verticalDimensionLine, raAPI, dt);
							}
						}

					}
				}
			}
			catch
			{
			}
			return result;
		}
		/// <summary>
		/// Splits the Parts into two sides relative to the host plane. Each Part is tested by
		/// casting a line along the view normal through it. The direction from each hit point
		/// toward its projection on the host plane is compared with the view normal. Back
		/// elevations get the side that matches the normal, front elevations get the other side,
		/// and any other view type gets both.
		/// </summary>
		List<WallPartInfo> GetSheetingParts(List<Autodesk.Revit.DB.Part> partsInAssembly, RevitAssemblyViewType viewType, FramingHost frameHost)
		{
			List<WallPartInfo> partsA = new List<WallPartInfo>();
			try
			{
				Autodesk.Revit.DB.XYZ dimensionPlaneNormal = frameHost.Fv.Normal;
				List<WallPartInfo> partsWorking = new List<WallPartInfo>(); List<WallPartInfo> partsNotWorking = new List<WallPartInfo>();
				Autodesk.Revit.DB.XYZ framehostOrigin = HostObjectUtilities.GetHostObjectOrigin(frameHost.ParentHost); Autodesk.Revit.DB.Plane frameHostPlane = HostObjectUtilities.GetHostObjectPlane(frameHost.ParentHost);
				Autodesk.Revit.DB.XYZ frameHostNormal = HostObjectUtilities.GetHostObjectNormal(frameHost.ParentHost);
				foreach (Autodesk.Revit.DB.Part item in partsInAssembly)
				{
					if (item != null)
					{
						try
						{
							Autodesk.Revit.DB.Plane pml = null; RevitLocationCurveAPI line = null;
							try
							{
								Autodesk.Revit.DB.XYZ wp = BoundingBoxUtils.GetBoundingBoxMidPoint(item);
								pml = PlaneUtils.NewPlane(dimensionPlaneNormal, wp);
								line = LineUtils.NewLineUnbound(wp, dimensionPlaneNormal);
							}
							catch
							{

							}
							// Fallback line through the host curve's midpoint, raised by
							// INTERSECTION_OFFSET and running along the host normal, used when the
							// bounding-box line could not be built.
							if (line == null)
							{
								line = LineUtils.NewLineUnbound(CurveUtils.GetMiddlePointOfCurve(LocationUtils.GetLocationCurveCurve(frameHost.ParentHost)) + FrameHostBottomToTopDirection * INTERSECTION_OFFSET,
									frameHostNormal);
							}
							RevitLocationPointAPI sheetMiddle = null;
							List<Autodesk.Revit.DB.Face> faceSelected = new List<Autodesk.Revit.DB.Face>();
							List<Autodesk.Revit.DB.XYZ> inters = new List<Autodesk.Revit.DB.XYZ>();
							Autodesk.Revit.DB.XYZ customMidPoint = null;
							bool isOnUnwantedSide = false;
							if (frameHost != null)
							{
								inters = IntersectionUtils.FindIntersectionsMethod(line, item, ref faceSelected);
								if (inters.Count == 0)
								{
									Autodesk.Revit.DB.XYZ wp = BoundingBoxUtils.GetBoundingBoxMidPoint(item);
									var offset = FrameHostStartToEndDirection;
									// Retries shifted 1 to 9 units along the host start-to-end
									// direction, the same stepping as the thickness dimension.
									for (int yy = 1; yy < 10; yy++)
									{
										line = LineUtils.NewLineUnbound(wp + offset * 1 * yy, dimensionPlaneNormal);
										inters = IntersectionUtils.FindIntersectionsMethod(line, item, ref faceSelected);
										if (inters.Count > 0) { break; }
									}
								}
								if (inters != null)
								{
									foreach (Autodesk.Revit.DB.XYZ inte in inters)
									{
										RevitPlaneAPI plane = frameHostPlane;
										Autodesk.Revit.DB.XYZ ptProj = ProjectionUtils.PointProjectionOnPlane(plane, inte);
										Autodesk.Revit.DB.XYZ ptProj2 = VectorUtils.Get2DVector(inte, ptProj);
										// A single hit whose direction to the host plane differs
										// from the view normal marks the whole Part as being on
										// that side.
										if (!ptProj2.IsAlmostEqualTo(dimensionPlaneNormal))
										{
											isOnUnwantedSide = true;
											break;
										}
									}
									// The stored midpoint exists only when exactly two faces were
									// hit, for example hits at X=0 and X=0.1 give X=0.05.
									// Otherwise it stays null.
									if (inters.Count == 2)
										customMidPoint = (inters[0] + inters[1]) / 2;
								}
							}
							try
							{
								// For wall hosts the midpoint is moved to the host origin's Z. A
								// failure here, such as a null midpoint, is ignored so the Part is
								// still classified.
								if (frameHost.ParentHost is Autodesk.Revit.DB.Wall)
								{
									customMidPoint = PointUtils.GetXYZWithZ(customMidPoint, framehostOrigin.Z);
								}
							}
							catch
							{

							}
							if (isOnUnwantedSide)
								partsWorking.Add(new WallPartInfo(item, customMidPoint));
							else
								partsNotWorking.Add(new WallPartInfo(item, customMidPoint));
						}
						catch
						{
						}
					}
				}
				switch (viewType)
				{
					case RevitAssemblyViewType.ElevationBack:
						partsA = partsNotWorking;
						break;
					case RevitAssemblyViewType.ElevationFront:
						partsA = partsWorking;
						break;
					default:
						partsA = partsNotWorking;
						// The default case appends to partsNotWorking itself, so the returned list
						// is that same instance holding both sides.
						partsA.AddRange(partsWorking);
						break;
				}
			}
			catch
			{

			}
			return partsA;
		}
		/// <summary>
		/// Keeps non-null elements with a category whose integer id equals the fixed value and
		/// casts them to Part. If any kept element cannot be cast, or elements is null, an empty
		/// list is returned.
		/// </summary>
		public static List<Autodesk.Revit.DB.Part> GetPartsInElements(List<Autodesk.Revit.DB.Element> elements)
		{
			List<Autodesk.Revit.DB.Part> result = new List<Autodesk.Revit.DB.Part>();
			try
			{
				if (elements.Any())
					result = elements.FindAll(x => x != null && x.Category != null && x.Category.Id.IntegerValue == -2000269).Cast<Autodesk.Revit.DB.Part>().ToList();
			}
			catch
			{

			}
			return result;
		}
		/// <summary>
		/// Narrows the assembly's Parts to those on sheeting layers of type flt, then removes Parts
		/// hidden in view v. If any step throws, all Parts are returned unfiltered, hidden ones
		/// included.
		/// </summary>
		public static List<Autodesk.Revit.DB.Part> GetPartsInAssemblyOnlySpecifiedSheathing(List<Autodesk.Revit.DB.Element> elements, FrameLayerType flt,FramingHost frameHost, Autodesk.Revit.DB.View v, Autodesk.Revit.DB.XYZ bottomToTop)
		{
			List<Autodesk.Revit.DB.Part> parts = GetPartsInElements(elements);
			try
			{
				List<BelveTra.CompoundStructureExtensions.Classes.CompoundStructureLayerInfo> sl = FrameAssemblyUtilities.GetSheetingLayers(frameHost, x => x == flt);
				List<Autodesk.Revit.DB.Part> partsA = AssemblyPartsByConfigUtilities.GetLayerParts( frameHost, sl, parts,  bottomToTop);
				partsA.RemoveAll(x => x.IsHidden(v));
				return partsA;
			}
			catch { }
			return parts;
		}
		/// <summary>
		/// Classifies host walls by the direction from their location curve midpoint to its
		/// projection on the frame host plane. A direction equal to the view normal counts as
		/// negative and goes to back elevations; the rest are positive and go to front elevations;
		/// other view types get both. Walls without a location curve are skipped.
		/// </summary>
		List<Autodesk.Revit.DB.HostObject> GetSheetingWalls(List<Autodesk.Revit.DB.HostObject> wallsInAssembly, RevitAssemblyViewType viewType, FramingHost frameHost)
		{
			List<Autodesk.Revit.DB.HostObject> sheetingWalls = new List<Autodesk.Revit.DB.HostObject>();
			try
			{
				Autodesk.Revit.DB.Plane frameHostPlane = HostObjectUtilities.GetHostObjectPlane(frameHost.ParentHost);
				Autodesk.Revit.DB.XYZ dimensionPlaneNormal = frameHost.Fv.Normal;
				List<Autodesk.Revit.DB.HostObject> sheetingWallsNegative = new List<Autodesk.Revit.DB.HostObject>(); List<Autodesk.Revit.DB.HostObject> sheetingWallsPositive = new List<Autodesk.Revit.DB.HostObject>();
				foreach (Autodesk.Revit.DB.HostObject item in wallsInAssembly)
				{
					if (item != null)
					{
						try
						{
							Autodesk.Revit.DB.XYZ farw = CurveUtils.GetMiddlePointOfCurve(LocationUtils.GetLocationCurveCurve(item));
							Autodesk.Revit.DB.XYZ farw2 = ProjectionUtils.PointProjectionOnPlane(frameHostPlane, farw);
							Autodesk.Revit.DB.XYZ farw3 = VectorUtils.Get2DVector(farw, farw2);
							if (!farw3.IsAlmostEqualTo(dimensionPlaneNormal))
								sheetingWallsPositive.Add(item);
							else
								sheetingWallsNegative.Add(item);
						}
						catch
						{

						}
					}
				}


				switch (viewType)
				{
					case RevitAssemblyViewType.ElevationBack:
						sheetingWalls = sheetingWallsNegative;
						break;
					case RevitAssemblyViewType.ElevationFront:
						sheetingWalls = sheetingWallsPositive;
						break;
					default:
						sheetingWalls = sheetingWallsNegative;
						sheetingWalls.AddRange(sheetingWallsPositive);
						break;
				}
			}
			catch
			{

			}
			return sheetingWalls;
		}
		
		/// <summary>
		/// Returns the frame hosts found by GLOBAL_STATE among the elements, or an empty list if
		/// the input is empty, null, or the lookup or cast fails.
		/// </summary>
		public static List<Autodesk.Revit.DB.HostObject> GetFrameHostInElement(List<Autodesk.Revit.DB.Element> elements)
		{
			List<Autodesk.Revit.DB.HostObject> result = new List<Autodesk.Revit.DB.HostObject>();
			try
			{
				if (elements.Any())
					result = GLOBAL_STATE.GetFrameHostFromElements(elements).Cast<Autodesk.Revit.DB.HostObject>().ToList();
			}
			catch
			{

			}
			return result;
		}
		/// <summary>
		/// Only Top and Bottom groups are handled; Left and Right entries are ignored. Top groups
		/// are flattened and spaced upward through ShiftDimensions. Bottom groups are spaced
		/// downward, opposite to FrameHostBottomToTopDirection, with failures swallowed.
		/// </summary>
		void ChangeVerticalDimensionsPositions(ViewSection viewSectionA, List<Tuple<List<Autodesk.Revit.DB.Dimension>, FrameDimensionPositionType>> horizontalDimensions)
		{
			List<List<Autodesk.Revit.DB.Dimension>> bottomDimensions = new List<List<Autodesk.Revit.DB.Dimension>>();
			foreach (Tuple<List<Autodesk.Revit.DB.Dimension>, FrameDimensionPositionType> item in horizontalDimensions)
			{
				if (item != null && item.Item2 == FrameDimensionPositionType.Bottom)
				{
					bottomDimensions.Add(item.Item1);
				}
			}
			List<List<Autodesk.Revit.DB.Dimension>> topDimensions = new List<List<Autodesk.Revit.DB.Dimension>>();
			foreach (Tuple<List<Autodesk.Revit.DB.Dimension>, FrameDimensionPositionType> item in horizontalDimensions)
			{
				if (item != null && item.Item2 == FrameDimensionPositionType.Top)
				{
					topDimensions.Add(item.Item1);
				}
			}
			if (topDimensions.Count > 0)
			{
				List<Autodesk.Revit.DB.Dimension> dims = new List<Autodesk.Revit.DB.Dimension>();
				topDimensions.ForEach(x => dims.AddRange(x));
				ShiftDimensions(viewSectionA, dims, FrameHostBottomToTopDirection);
			}
			if (bottomDimensions.Count > 0)
			{
				try
				{
					List<Autodesk.Revit.DB.Dimension> dims = new List<Autodesk.Revit.DB.Dimension>();
					bottomDimensions.ForEach(x => dims.AddRange(x));
					// Walks adjacent pairs from the end: with three dimensions the pair (1,2) is
					// passed first, then (0,1), and i == 0 stops the loop.
					for (int i = dims.Count - 1; i >= 0; i--)
					{
						if (i == 0)
						{
							break;
						}
						DimensionUtils.ChangeDimensionOffsetFromAnotherDimension(dims[i - 1], dims[i],
							this.FrameHostBottomToTopDirection.Negate(), 0, viewSectionA.Scale, viewSectionA.ViewDirection);
					}
				}
				catch
				{

				}
			}
		}
		/// <summary>
		/// Passes each adjacent pair (i-1, i), last pair first, to
		/// ChangeDimensionOffsetFromAnotherDimension with direction vec. Lists with zero or one
		/// dimension leave everything unchanged.
		/// </summary>
		void ShiftDimensions(ViewSection viewSectionA, List<Autodesk.Revit.DB.Dimension> dims, Autodesk.Revit.DB.XYZ vec)
		{
			for (int i = dims.Count - 1; i >= 0; i--)
			{
				if (i == 0)
				{
					break;
				}
				DimensionUtils.ChangeDimensionOffsetFromAnotherDimension(dims[i - 1], dims[i],
					vec, 0, viewSectionA.Scale, viewSectionA.ViewDirection);
			}
		}
		/// <summary>
		/// Chains a bottom beam reference with one reference from each nogging into a vertical
		/// dimension through the first nogging's midpoint. An empty elements list throws on
		/// elements[0] and yields null.
		/// </summary>
		Autodesk.Revit.DB.Dimension CretateSimpleDimensionsNoggings(Autodesk.Revit.DB.Document doc, List<Autodesk.Revit.DB.FamilyInstance> bottomBeams, List<Autodesk.Revit.DB.FamilyInstance> elements, Autodesk.Revit.DB.ViewSection view,
			Autodesk.Revit.DB.XYZ vector, FrameDimensionConfig dimConfig)
		{
			Autodesk.Revit.DB.Dimension result = null;
			try
			{
				if (elements != null)
				{
					if (view != null)
					{
						// The bottom beam is chosen as the one nearest a point 500 units below the
						// first nogging's midpoint.
						Autodesk.Revit.DB.FamilyInstance bottomBeamClosestToOrigin = GetTopBottomBeamClosestToPoint(bottomBeams,
							CurveUtils.GetMiddlePointOfCurve(LocationUtils.GetLocationCurveCurve(elements[0])) + FrameHostBottomToTopDirection.Negate() * 500);
						ARAPI bottomBeamSearchRef = GetBottomBeamReferences(view, vector, bottomBeamClosestToOrigin);
						foreach (Autodesk.Revit.DB.FamilyInstance item in elements)
						{
							if (item != null)
							{
								ARAPI raList1 = GetTopBottomReferences(doc, item, null, vector);
								// Only noggings that give exactly one top/bottom reference are
								// added, so each contributes a single point to the chain.
								if (raList1.Size == 1)
								{
									foreach (Autodesk.Revit.DB.Reference item1 in raList1)
									{
										bottomBeamSearchRef.Append(item1);
									}
								}
							}
						}
						RevitLocationCurveAPI backMainLocationCurve = LocationUtils.GetLocationCurveCurve(elements[0]);
						RevitLocationLineAPI line = LineUtils.NewLineUnbound(CurveUtils.GetMiddlePointOfCurve(backMainLocationCurve), FrameHostBottomToTopDirection);
						FrameDimensionConfigItem ffi = dimConfig.GetDimensionParameters(FrameDimensionType.Vertical);
						Autodesk.Revit.DB.DimensionType dt = ffi.GetDimensionType(doc);
						if (dt == null)
						{
							result = doc.Create.NewDimension(view, line, bottomBeamSearchRef);
						}
						else
						{
							result = doc.Create.NewDimension(view, line, bottomBeamSearchRef, dt);
						}
						if (result != null)
						{
							try
							{
								var d = DimensionUtils.GetDimensionSnapDistance(result.DimensionType);
								// Moves the new dimension along the host start-to-end direction by
								// the snap distance times the view scale. For example, a snap
								// distance of 0.01 at scale 50 gives 0.5. If the move fails, the
								// dimension stays where it was created.
								ElementTransformUtils.MoveElement(result.Document, result.Id, FrameHostStartToEndDirection * d * view.Scale);
							}
							catch
							{

							}
						}
					}
				}
			}
			catch
			{

			}
			return result;
		}
		
		
		/// <summary>
		/// Flattens the most-bottom beams of every frame into one list. Any exception, including a
		/// null frame list, gives an empty list.
		/// </summary>
		static List<Autodesk.Revit.DB.FamilyInstance> GetAllMostBotomBottomBeams(Autodesk.Revit.DB.Document doc, List<TotalFrame> totalWallFrames)
		{
			List<Autodesk.Revit.DB.FamilyInstance> result = new List<Autodesk.Revit.DB.FamilyInstance>();
			try
			{
				return totalWallFrames.SelectMany(x => x.GetBottomProfileMostBottomBeams(doc)).ToList();
			}
			catch
			{

			}
			return result;
		}
	}
}
