using BelveTra.Geometry;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.ElementUtils
{
	public static class CeilingUtils
	{
		private static PlanarFace GetTopFace(Ceiling ceiling)
		{
			try
			{
				IList<Reference> topFaces = HostObjectUtils.GetTopFaces(ceiling);
				if (topFaces != null && topFaces.Count > 0)
				{
					PlanarFace planarFace = null;
					double biggestArea = double.MinValue;
					// Of several top faces, the largest planar one is kept; non-planar faces are
					// skipped.
					foreach (Reference item in topFaces)
					{
						GeometryObject geometryObjectFromReference = ceiling.GetGeometryObjectFromReference(item);
						if (geometryObjectFromReference is PlanarFace && (geometryObjectFromReference as PlanarFace).Area > biggestArea)
						{
							planarFace = geometryObjectFromReference as PlanarFace;
							biggestArea = planarFace.Area;
						}
					}
					if (planarFace != null)
					{
						return planarFace;
					}
				}
			}
			catch { }

			return null;
		}

		public static XYZ GetNormal(this Ceiling ceiling)
		{
			try
			{
				PlanarFace topFace = GetTopFace(ceiling);
				if (topFace != null)
				{
					return FaceUtils.GetNormal(topFace);
				}
			}
			catch { }

			return null;
		}

		public static XYZ GetOrigin(this Ceiling ceiling)
		{
			try
			{
				PlanarFace topFace = GetTopFace(ceiling);
				if (topFace != null)
				{
					return topFace.Origin;
				}
			}
			catch { }

			return null;
		}

		/// <summary>
		/// Returns the spanning direction vector from a Ceiling.
		/// It looks for the first ModelLine member on the ceiling that has no SKETCH_PLANE_PARAM parameter.
		/// The vector returned is the direction of this model line.
		/// The ceiling deletion used to find the model line is rolled back.
		/// If for any reason it is not possible to retrieve such value it will return a rotation at X with zero.
		/// </summary>
		/// <param name="ceiling"></param>
		/// <returns></returns>
		public static XYZ GetSpanDirection(Ceiling ceiling)
		{
			try
			{
				ModelLine element = null;

				List<ElementId> ceilingControlElementIds = new List<ElementId>();

				bool transRolledBack = false;

				try
				{
					// Deleting the ceiling inside a transaction reveals its dependent sketch
					// elements; every path below rolls back, so the document is left unchanged.
					SubTransaction subTrans = new SubTransaction(ceiling.Document);
					Transaction trans = new Transaction(ceiling.Document, "Ceiling");
					try
					{
						subTrans.Start();
					}
					catch
					{
						transRolledBack = true;
						trans.Start();
						subTrans.Start();
					}

					try
					{
						ceilingControlElementIds = DocumentUtils.DeleteElement(ceiling.Document, ceiling.Id).ToList();
					}
					catch { }
					finally
					{
						// The rollback must run even if the delete throws, otherwise the ceiling
						// would stay deleted.
						subTrans.RollBack();
						if (transRolledBack)
						{
							trans.RollBack();
						}
					}

					List<Element> ceilingElements = new List<Element>();
					ceilingControlElementIds.ForEach(x => ceilingElements.Add(CollectorUtils.GetElement(ceiling.Document, x)));

					// Sketch lines without a sketch plane parameter are taken as the span
					// direction line; the first match wins.
					element = ceilingElements.Where(x => x is ModelLine)
										.Where(x => ParameterUtilsAc.GetParameter(x, BuiltInParameter.SKETCH_PLANE_PARAM) == null)
										.FirstOrDefault() as ModelLine;

					if (element != null)
						return (element.GeometryCurve as Line).Direction;
				}
				catch { }

				// If we are here none of the above worked, so we are going to try returning an arbitrary rotation at X with zero degrees:
				double rot = 0;
				// With a zero angle this rotation leaves BasisX unchanged, so the fallback is
				// always (1, 0, 0).
				Transform trans2 = Transform.CreateRotationAtPoint(XYZ.BasisZ, rot, XYZ.Zero);

				return trans2.OfVector(XYZ.BasisX).Normalize();
			}
			catch { }

			// Return an invalid value if all of the above failed.
			return XYZ.Zero;
		}

		/// <summary>
		/// Returns the start-to-end direction.
		/// </summary>
		/// <param name="ceiling"></param>
		/// <returns></returns>
		public static XYZ GetStartToEndDirection(this Ceiling ceiling)
		{
			try
			{
				// GetNormal returns null when no top face is found; the exception lands in the
				// catch and XYZ.Zero is returned.
				XYZ startToEnd = GetSpanDirection(ceiling).CrossProduct(GetNormal(ceiling));

				return startToEnd.Normalize();
			}
			catch { }

			return XYZ.Zero;
		}

		/// <summary>
		/// Returns the ceiling thickness value
		/// </summary>
		/// <param name="element"></param>
		/// <returns></returns>
		public static double GetCeilingThickness(Element element)
		{
			double sum = 0;

			// Non-ceiling elements and types without a compound structure give a thickness of 0.
			if (element != null && element.Category != null && element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Ceilings)
			{
				if (element != null)
				{
					ElementId typeId = element.GetTypeId();

					if (typeId != null)
					{
						ElementType type = (CollectorUtils.GetElement(element.Document, typeId)) as ElementType;

						if (type != null)
						{
							HostObjAttributes hostObjAttributes = type as HostObjAttributes;

							if (hostObjAttributes != null)
							{
								if (hostObjAttributes.GetCompoundStructure() != null)
								{
									if (hostObjAttributes.GetCompoundStructure().GetLayers() != null)
									{
										foreach (CompoundStructureLayer subElement in hostObjAttributes.GetCompoundStructure().GetLayers())
										{
											if (subElement != null)
											{
												// Thickness is the sum of all layer widths in
												// internal units, e.g. layers of 0.05 and 0.1 give
												// 0.15.
												sum += subElement.Width;
											}
										}
									}
								}
							}
						}
					}
				}
			}

			return sum;
		}
	}
}
