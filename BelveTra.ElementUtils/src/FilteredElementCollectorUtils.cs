/*
 * Builds FilteredElementCollector queries from points, boxes, elements, classes and filters for
 * spatial and category searches in a Revit document. Most methods make an Outline or bounding-box
 * filter and apply it to a new collector over the whole document. Collectors are returned
 * unexecuted, so elements are collected only when the caller enumerates them. Most methods catch
 * any exception and return null, so callers must check for null; the outline-based and two-point
 * box methods let exceptions through.
 */
namespace BelveTra.ElementUtils
{
	using System;
	using System.Collections.Generic;

	using Autodesk.Revit.DB;

	using BelveTra.Utilities;

	using BelveTra.Geometry;

	public static class FilteredElementCollectorUtils
	{
		/// <summary>verilen noktayı içerenler listesi</summary>
		public static FilteredElementCollector GetFilteredElementCollectorByPointContains(Document document, XYZ point)
		{
			try
			{
				//BoundingBoxContainsPointFilter
				BoundingBoxContainsPointFilter bbCntPntFltr = new BoundingBoxContainsPointFilter(point);

				FilteredElementCollector elements = new FilteredElementCollector(document);
				// Element types are excluded, so only placed elements whose box holds the point
				// remain.
				elements.WherePasses(bbCntPntFltr).WhereElementIsNotElementType();

				return elements;
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>Verili iki nokta arasına kareleme yapıp içine giren Revit öğelerini Filtreler</summary>
		public static FilteredElementCollector GetFilteredElementCollectorByOutlinePoints(Document document, XYZ point0, XYZ point1, double distanceUp)
		{
			try
			{
				FilteredElementCollector collCantilever = null;

				XYZ bMin = null, bMax = null;
				// bMin and bMax are filled from the two points by the helper before the box is
				// built.
				BoundingBoxUtils.ArrangePoints4Outline(document.Application, point0, point1, ref bMin, ref bMax);

				XYZ min = bMin;
				// Only the top corner is raised along Z by distanceUp, so the box reaches above
				// the points' level.
				XYZ max = bMax + XYZ.BasisZ * distanceUp;

				Outline myOutlnKNLVR = new Outline(min, max);

				BoundingBoxIntersectsFilter bBIntersectsFltr = null;

				try
				{
					bBIntersectsFltr = new BoundingBoxIntersectsFilter(myOutlnKNLVR);
				}
				catch (Exception) //if the max and min points are given backwards
				{
					collCantilever = null;

					try
					{
						// The fallback uses the raw points rather than the arranged ones, with
						// point1 as the low corner.
						min = point1;
						max = point0 + XYZ.BasisZ * distanceUp;

						myOutlnKNLVR = new Outline(min, max);
						bBIntersectsFltr = new BoundingBoxIntersectsFilter(myOutlnKNLVR);
					}
					catch
					{
						collCantilever = null;
					}
				}

				// Null is returned when neither outline gave a usable filter.
				if (bBIntersectsFltr != null)
				{
					collCantilever = new FilteredElementCollector(document);
					collCantilever.WherePasses(bBIntersectsFltr).WhereElementIsNotElementType();
				}
				else
					return null;

				return collCantilever;
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>Verili iki nokta arasına kareleme yapıp içine giren Revit öğelerini Filtreler Dikey Eksen için</summary>
		public static FilteredElementCollector GetFilteredElementCollectorByOutlinePointsVertical(Document document, XYZ point0, XYZ point1)
		{
			try
			{
				FilteredElementCollector collCantilever = null;

				XYZ bMin = null, bMax = null;
				// Unlike the method above, the box is not raised, so the points alone must span
				// the needed height.
				BoundingBoxUtils.ArrangePoints4Outline(document.Application, point0, point1, ref bMin, ref bMax);

				XYZ min = bMin;
				XYZ max = bMax;

				Outline myOutlnKNLVR = new Outline(min, max);

				BoundingBoxIntersectsFilter bBIntersectsFltr = null;

				try
				{
					bBIntersectsFltr = new BoundingBoxIntersectsFilter(myOutlnKNLVR);
				}
				catch (Exception) //if the max and min points are given backwards
				{
					collCantilever = null;

					try
					{
						min = point1;
						max = point0;
						myOutlnKNLVR = new Outline(min, max);
						bBIntersectsFltr = new BoundingBoxIntersectsFilter(myOutlnKNLVR);
					}
					catch
					{
						collCantilever = null;
					}
				}

				if (bBIntersectsFltr != null)
				{
					collCantilever = new FilteredElementCollector(document);
					collCantilever.WherePasses(bBIntersectsFltr).WhereElementIsNotElementType();
				}
				else
					return null;

				return collCantilever;
			}
			catch (Exception)
			{
			}

			return null;
		}

		public static FilteredElementCollector GetFilteredElementCollectorByBoundingBoxXYZ(
			this Element element, bool justNotElementTypes = false)
		{
			try
			{
				// A null view asks for the element's model bounding box.
				BoundingBoxXYZ bbox0019 = element.get_BoundingBox(null);

				Outline outln = BoundingBoxUtils.GetOutline(bbox0019);

				// A null outline, such as one built from an element without a box, gives null.
				if (outln == null)
					return null;

				BoundingBoxIntersectsFilter bBoxFltr = new BoundingBoxIntersectsFilter(outln);

				FilteredElementCollector coll = new FilteredElementCollector(element.Document);
				coll.WherePasses(bBoxFltr);

				// Element types are excluded only on request.
				if (justNotElementTypes)
				{
					coll.WhereElementIsNotElementType();
				}
				return coll;
			}
			catch (Exception)
			{
			}

			return null;
		}

		public static FilteredElementCollector GetFilteredElementCollectorByPointCubic(Document document, XYZ point,
			double distance = 2)
		{
			try
			{
				// The box is a cube around the point: for point (10,10,10) and distance 2, min is
				// (8,8,8) and max is (12,12,12); a negative distance inverts the corners, and the
				// resulting exception gives null.
				XYZ min = new XYZ(point.X - distance, point.Y - distance, point.Z - distance);
				XYZ max = new XYZ(point.X + distance, point.Y + distance, point.Z + distance);

				Outline outln = new Outline(min, max);

				BoundingBoxIntersectsFilter bBoxFltr = new BoundingBoxIntersectsFilter(outln);

				FilteredElementCollector coll = new FilteredElementCollector(document);
				coll.WherePasses(bBoxFltr);

				return coll;
			}
			catch (Exception)
			{
			}

			return null;
		}

		public static FilteredElementCollector GetFilteredElementCollectorByPoint(Document document, XYZ point,
			double distanceUp = 2)
		{
			try
			{
				// The outline comes from the point and distanceUp.
				Outline outln = BoundingBoxUtils.GetOutline(point, distanceUp);

				if (outln == null)
					return null;

				return FilteredElementCollectorUtils.GetFilteredElementCollectorByOutline(document, outln);
			}
			catch (Exception)
			{
			}

			return null;
		}

		public static FilteredElementCollector GetFilteredElementCollectorByOutline(Document document, Outline bBoxOutline)
		{
			// There is no try block here, so exceptions from building the filter reach the caller.
			if (bBoxOutline != null)
			{
				BoundingBoxIntersectsFilter bBoxFltr = new BoundingBoxIntersectsFilter(bBoxOutline);

				FilteredElementCollector coll = new FilteredElementCollector(document);
				coll.WherePasses(bBoxFltr);

				return coll;
			}
			else
				return null;
		}

		public static FilteredElementCollector GetFilteredElementCollectorByElementFilter(this Document document, ElementFilter filter)
		{
			try
			{
				// Any filter is applied unchanged, and no element-type exclusion is added.
				var coll = new FilteredElementCollector(document);
				coll.WherePasses(filter);

				return coll;
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>verilen noktayı içerenler listesi</summary>
		public static FilteredElementCollector GetFilteredElementCollectorByPointContains(
			Document document, XYZ point, double tolerance, List<ElementId> searchInElements = null)
		{
			try
			{
				//BoundingBoxContainsPointFilter
				BoundingBoxContainsPointFilter bbCntPntFltr = new BoundingBoxContainsPointFilter(point, tolerance);

				FilteredElementCollector elements = null;
				// The Revit collector constructor that takes element ids throws on an empty
				// collection, so an empty or null list falls back to searching the whole document.
				if (!CollectionUtils.IsNullOrEmptyIList(searchInElements))
				{
					elements = new FilteredElementCollector(document, searchInElements);
				}
				else
				{
					elements = new FilteredElementCollector(document);
				}

				elements.WherePasses(bbCntPntFltr).WhereElementIsNotElementType();

				return elements;
			}
			catch (Exception)
			{
			}

			return null;
		}

		public static FilteredElementCollector GetFilteredElementCollectorByBoundingBoxXYZ(
			this Document document, XYZ p0, XYZ p1, bool justNotElementTypes = false)
		{
			// Unlike the element overload, exceptions here are not caught.
			Outline outln = BoundingBoxUtils.GetOutline(document, p0, p1);

			if (outln == null)
				return null;

			BoundingBoxIntersectsFilter bBoxFltr = new BoundingBoxIntersectsFilter(outln);

			FilteredElementCollector coll = new FilteredElementCollector(document);
			coll.WherePasses(bBoxFltr);

			if (justNotElementTypes)
			{
				coll.WhereElementIsNotElementType();
			}
			return coll;
		}

		public static FilteredElementCollector GetFilteredElementCollectorByClass(
			this Document document, Type type)
		{
			try
			{
				FilteredElementCollector coll = new FilteredElementCollector(document);
				// Exceptions from OfClass for an unsupported type are caught and give null.
				coll.OfClass(type).WhereElementIsNotElementType();

				return coll;
			}
			catch (Exception)
			{
			}

			return null;
		}

		public static ElementMulticategoryFilter ModelCategoriesMultiFilter(this Document doc)
		{
			// Collect model categories.

			List<BuiltInCategory> model_cate_list = new List<BuiltInCategory>();

			foreach (Category category in doc.Settings.Categories)
			{
				// Only categories of model type are kept; their ids are cast directly to
				// BuiltInCategory.
				if (CategoryType.Model == category.CategoryType)
				{
					model_cate_list.Add((BuiltInCategory)category.Id.IntegerValue);
				}
			}

			// The filter passes elements in any of the collected categories.
			return new ElementMulticategoryFilter(model_cate_list);
		}
	}
}
