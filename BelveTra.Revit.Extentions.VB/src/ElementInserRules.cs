/*
 * Places connection family instances on host elements wherever a curve crosses the host's faces,
 * and comes in two variants. The first takes each host row in _relatedElements1 whose location is
 * a straight line. It intersects the unbounded line with the host's own geometry, inserts one
 * instance per hit, copies parameters through a ParameterChanger and rotates the instance.
 * Placements that fail Check4RotateZ1 are deleted and their hosts retried in later passes. The
 * second intersects the top bound line of every structural framing instance that BeamUtils.isBeam
 * accepts with each point-located related element whose category id equals
 * structuralColumnsCategoryId, inserting one instance per single crossing. Both record placements
 * in the InsertedElementData set and absorb exceptions per element, so one bad element does not
 * stop the others.
 */
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Data;
using Ac.ProgressBar;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.ElementUtils;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Linq;
using Ac.Mui;
using System.Runtime.CompilerServices;

namespace BelveTra.Revit.Extentions.VB
{
    public partial class ElementInserRules : BelveTra.Revit.Extentions.InsertElements.InsertElements.ElementInserRules
    {

		/// <summary>
		/// Inserts connection instances where each host's straight location line, extended without
		/// bounds, meets the host's faces, then repeats up to six passes for hosts whose placements
		/// Check4RotateZ1 rejects.
		/// </summary>
		public void InsetElementsFaceLocationCurveIntersection_new(UIApplication uiApp, FamilySymbol oFamilySymbol, InsertedElementData oElementSet, RuleParameterSet oRuleParameterSet)
		{
			int passCount = 0;
			bool ignoreDetailType = false;
			Family family = oFamilySymbol.Family;
			ParameterChanger paraChanger = new ParameterChanger(this._relatedElements1, true);
			Progress.ProgressInit(this._relatedElements1.Rows.Count);
			int elementCounter = 0;
			string elementLabel = Localization.GetString("lbElement");
			// The HashSet collapses rows that point at the same element, so each host is handled
			// once per pass; a row whose ElementObject cell cannot be cast to Element is skipped
			// by the catch.
			HashSet<Element> hostElements = new HashSet<Element>();
			foreach (DataRow row in this._relatedElements1.Rows)
			{
				try
				{
					Element dataRowElement = (Element)row["ElementObject"];
					hostElements.Add(dataRowElement);
				}
				catch (Exception ex)
				{
					// SetProjectError followed by ClearProjectError records and then clears the
					// Visual Basic error state, so the exception is effectively ignored; the same
					// pattern recurs below.
					ProjectData.SetProjectError(ex);
					ProjectData.ClearProjectError();
				}
			}

			while (true)
			{
				// Collects every instance placed in this pass, so the checks after the loop can
				// judge them grouped by host.
				List<InsertedElementInfo> insertedInfos = new List<InsertedElementInfo>();
				foreach (Element hostElement in hostElements)
				{

					try
					{
						// The counter is never reset between passes, so the progress comment
						// numbers elements cumulatively across retries.
						elementCounter = checked(elementCounter + 1);
						Progress.ProgressNext();
						Progress.SetComment(elementLabel + " " + elementCounter);
						FamilySymbol symbol = oFamilySymbol;
						// A non-empty "Beam Detail Type" on the host selects the family type of
						// that name; if no such type exists the host is skipped rather than
						// falling back to oFamilySymbol.
						if (!ignoreDetailType)
						{
							string detailType = ParameterUtilsAc.GetParameterValueString(hostElement, "Beam Detail Type");
							if (Operators.CompareString(detailType, "", false) != 0)
							{
								FamilySymbol detailSymbol = ElementInfoUtils.GetSymbol(family, detailType);
								if (detailSymbol != null)
								{
									symbol = detailSymbol;
								}
								else
								{
									continue;
								}
							}
						}
						// Only hosts in the active document with a curve location whose curve is a
						// Line go on; later code casts the recalculated curve to Line and calls
						// MakeUnbound on it.
						if (!DocumentUtils.IsActiveUIDocument(uiApp, hostElement.Document))
							continue;

						if (hostElement.Location == null)
							continue;

						Location location = hostElement.Location;
						if (!(location is LocationCurve))
							continue;

						LocationCurve locationCurve = (LocationCurve)hostElement.Location;
						Curve curve = locationCurve.Curve;
						if (!(curve is Line))
							continue;

						// The recalculated location curve, not the raw curve checked above, is
						// what gets intersected and passed to RotateZ1.
						Curve line = BelveTra.ElementUtils.GeometryUtils.LocationExtensionUtils.GetLocationCurveCurveRecalculated(hostElement);
						ElementGeometryType elementGeometryType = GeometryObjectUtils.GetElementGeometryType(hostElement);
						List<Face> localFaces = null;
						List<Face> faces = null;
						Line localLine = null;
						// For geometryReference hosts, faces are also gathered with a line along
						// local X spanning minus to plus the curve length; a length of 10 gives
						// (-10,0,0) to (10,0,0). These local faces are paired by index with the
						// world intersections.
						if (elementGeometryType == ElementGeometryType.geometryReference)
						{
							localLine = LineUtils.NewLineBound(new XYZ(line.Length * -1.0, 0.0, 0.0), new XYZ(line.Length, 0.0, 0.0));
							IntersectionUtils.GetIntersectionsGeometryInstanceLocal(localLine, hostElement, ref localFaces);
						}
						// Cloning keeps the host's curve unchanged, and the unbounded copy reaches
						// faces at both ends even where the stored line stops short of them.
						Line unboundLine = (Line)line.Clone();
						unboundLine.MakeUnbound();
						List<XYZ> intersections = IntersectionUtils.GetIntersections(unboundLine, hostElement, ref faces);
						// With no intersections, lastIndex is -1 and the loop body never runs.
						int lastIndex = checked(intersections.Count - 1);
						for (int i = 0; i <= lastIndex; i = checked(i + 1))
						{
							try
							{
								// The face given to InsetElementFace depends on the geometry type:
								// local faces for geometryReference, world faces for solid, and
								// null otherwise. The world face is what RotateZ1 and
								// InsertedElementInfo receive.
								PlanarFace planarFace = null;
								if (elementGeometryType == ElementGeometryType.geometryReference)
								{
									planarFace = (PlanarFace)localFaces[i];
								}
								if (elementGeometryType == ElementGeometryType.solid)
								{
									planarFace = (PlanarFace)faces[i];
								}
								PlanarFace item = (PlanarFace)faces[i];
								XYZ origin = new XYZ(0.0, 0.0, 0.0);

								FamilyInstance familyInstance = InsetElementFace(uiApp, intersections[i], origin, planarFace, symbol);
								// Parameters are copied from host to instance twice, the second
								// call limited to the Structural group; the inherited flag then
								// marks that related parameters were changed.
								paraChanger.Change(hostElement, familyInstance, true);
								paraChanger.Change(hostElement, familyInstance, GroupTypeId.Structural, true);
								base._relatedElementsParametersChanged = true;
								RotateZ1(uiApp, ref familyInstance, (Line)line, intersections[i], item, hostElement);

								// The host's reference level, when it comes back as an ElementId,
								// is written to the new instance through the built-in parameter
								// given by its numeric id.
								object parameterValue = RuntimeHelpers.GetObjectValue(ParameterUtilsAc.GetParameterValue(hostElement, BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM));
								if (parameterValue != null && parameterValue is ElementId)
								{
									ElementId levelId = (ElementId)parameterValue;
									ParameterUtilsAc.SetParameterValue(familyInstance, (BuiltInParameter)(-1001365), levelId);
								}
								try
								{
									// Regenerating after each placement brings the document up to
									// date before the next one; a failed regenerate is ignored.
									uiApp.ActiveUIDocument.Document.Regenerate();
								}
								catch (Exception ex)
								{
									ProjectData.SetProjectError(ex);
									ProjectData.ClearProjectError();
								}
								// Each successful placement is recorded both in oElementSet and in
								// insertedInfos; an exception anywhere in this iteration skips
								// only this intersection.
								oElementSet.AddItem(hostElement, familyInstance);
								insertedInfos.Add(new InsertedElementInfo(familyInstance, hostElement, line, intersections[i], item));
							}
							catch (Exception ex)
							{
								ProjectData.SetProjectError(ex);
								ProjectData.ClearProjectError();
							}
						}
					}
					catch (Exception ex)
					{
						ProjectData.SetProjectError(ex);
						ProjectData.ClearProjectError();
					}
				}
				try
				{
					uiApp.ActiveUIDocument.Document.Regenerate();
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					ProjectData.ClearProjectError();
				}
				try
				{
					uiApp.ActiveUIDocument.Document.Regenerate();
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					ProjectData.ClearProjectError();
				}

				// hostElements now becomes the retry set. When any placement on a host fails
				// Check4RotateZ1, every placement on that host is removed from oElementSet and
				// queued for deletion, and the host is retried whole in the next pass.
				hostElements = new HashSet<Element>();
				List<Element> elementsToDelete = new List<Element>();
				foreach (InsertedElementInfo info in insertedInfos)
				{
					if (!Check4RotateZ1((FamilyInstance)info.Inserted, info.Host))
					{
						string hostUniqueId = info.Host.UniqueId;
						IEnumerable<InsertedElementInfo> sameHostInfos = from it in insertedInfos
																		 where it.Host.UniqueId == hostUniqueId
																		 select it;
						using (IEnumerator<InsertedElementInfo> enumerator = sameHostInfos.Select(it => it).GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								InsertedElementInfo current = enumerator.Current;
								oElementSet.Delete(current.Inserted);
								hostElements.Add(current.Host);
								elementsToDelete.Add(current.Inserted);
							}
						}
					}
				}
				// Deletion waits until every placement has been checked, so each check runs
				// against instances still present in the document; each failed deletion is ignored
				// on its own.
				foreach (Element elementToDelete in elementsToDelete)
				{
					try
					{
						DocumentUtils.DeleteElement(uiApp.ActiveUIDocument.Document, elementToDelete);
					}
					catch (Exception ex)
					{
						ProjectData.SetProjectError(ex);
						ProjectData.ClearProjectError();
					}
				}
				try
				{
					uiApp.ActiveUIDocument.Document.Regenerate();
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					ProjectData.ClearProjectError();
				}
				// The limit is tested before the increment, so passCount runs 0 through 5,
				// allowing at most six passes; the loop also ends once a pass leaves no host to
				// retry.
				if (passCount > 4)
				{
					break;
				}
				passCount = checked(passCount + 1);
				if (hostElements.Count <= 0)
				{
					break;
				}
			}
		}

		/// <summary>
		/// For each related element of the category in structuralColumnsCategoryId that has a point
		/// location, intersects every collected beam's top line with the element and inserts one
		/// connection per beam crossing it exactly once.
		/// </summary>
		public void InsetElementsColumnConnection_new(UIApplication uiApp, FamilySymbol oFamilySymbol, InsertedElementData oElementSet, RuleParameterSet oRuleParameterSet)
		{
			bool ignoreDetailType = false;
			Family family = oFamilySymbol.Family;
			ParameterChanger paraChanger = new ParameterChanger(this._relatedElements1, true);
			// Beams are gathered once from all structural framing in the active document, each
			// paired with its top bound line, and reused for every related element.
			HashSet<Element> framingElements = CollectorUtils.GetElementsByTypeAndCategory(uiApp.ActiveUIDocument.Document, typeof(FamilyInstance), BuiltInCategory.OST_StructuralFraming);
			List<BeamData> beams = new List<BeamData>();
			foreach (Element framingElement in framingElements)
			{
				if (BeamUtils.isBeam((FamilyInstance)framingElement))
				{
					Curve curve = BeamUtils.GetTopBoundLine(uiApp.Application, (FamilyInstance)framingElement);

					beams.Add(new BeamData((FamilyInstance)framingElement, curve));
				}
			}

			int structuralColumnsCategoryId = -2001330;

			Progress.ProgressInit(this._relatedElements1.Rows.Count);
			BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.CalculateCoordinates coordinates = new BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.CalculateCoordinates(this._uiApp, false);
			foreach (DataRow row in this._relatedElements1.Rows)
			{
				try
				{
					Progress.ProgressNext();
					Element element = (Element)row["ElementObject"];
					// The top elevation is computed before the category check, so it runs for
					// every row; it is the threshold that decides whether the UP type is used.
					double dblZzero = coordinates.CalculateProjectElevation(element, null, BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.CalculateCoordinates.ElevationPositionType.Top);
					if (!(element.Category.Id.IntegerValue == structuralColumnsCategoryId))
						continue;

					if (!DocumentUtils.IsActiveUIDocument(this._uiApp, element.Document))
						continue;

					if (element.Location == null)
						continue;

					Location location = element.Location;
					if (!(location is LocationPoint))
						continue;

					// For geometryReference elements, the transform and all instance faces are
					// fetched once per element, so that intersected faces can be matched back to
					// them in local coordinates.
					ElementGeometryType elmType = GeometryObjectUtils.GetElementGeometryType(element);
					Transform tr = null;
					List<Face> hostElementFaces = null;
					if (elmType == ElementGeometryType.geometryReference)
					{
						tr = TransformUtils.GetInstanceTransform(element);
						hostElementFaces = FaceUtils.GetFacesInstanceAll(element);
					}

					foreach (BeamData beamData in beams)
					{
						Face intersectionFace = null;
						List<Face> intersectionFaces = null;
						List<XYZ> intersections = IntersectionUtils.GetIntersections(beamData.Curve, element, ref intersectionFaces);
						FamilyInstance familyInstance = null;
						// Only a single crossing places a connection; zero or several
						// intersections with this beam add nothing for it.
						if (intersections.Count == 1)
						{
							XYZ normal = null;
							XYZ origin = new XYZ(0.0, 0.0, 0.0);
							PlanarFace planarFace = (PlanarFace)intersectionFaces[0];
							XYZ faceOrigin = planarFace.Origin;
							FamilySymbol symbol = oFamilySymbol;
							// The type comes from the beam's "Column Detail Type" when that is
							// set; a value naming no existing family type skips this beam.
							if (!ignoreDetailType)
							{
								string detailType = ParameterUtilsAc.GetParameterValueString(beamData.Beam, "Column Detail Type");
								if (Operators.CompareString(detailType, "", false) != 0)
								{
									FamilySymbol detailSymbol = ElementInfoUtils.GetSymbol(family, detailType);
									if (detailSymbol != null)
									{
										symbol = detailSymbol;
									}
									else
									{
										continue;
									}
								}
							}

							// A missing H3 counts as 0. For example, intersection Z 3.0 with H3
							// 0.5 gives 3.5; against a top elevation of 3.2 the type "<name> UP"
							// is required, and the beam is skipped if that type does not exist.
							double? h3 = ParameterUtilsAc.GetParameterValueAsDoubleNullable(symbol, "H3");
							if (!h3.HasValue)
							{
								h3 = 0.0;
							}
							double connectionTop = intersections[0].Z + h3.Value;
							if (connectionTop > dblZzero)
							{
								string upSymbolName = symbol.Name + " UP";
								FamilySymbol upSymbol = ElementInfoUtils.GetSymbol(family, upSymbolName);
								if (upSymbol != null)
								{
									symbol = upSymbol;
								}
								else
								{
									continue;
								}
							}
							
							if (elmType == ElementGeometryType.geometryReference)
							{
								// The intersected face's origin and edge points are moved into the
								// element's local coordinates with the inverse transform, for
								// comparison with the instance faces.
								XYZ localOrigin = TransformUtils.GetBasis(faceOrigin, tr.Inverse);
								List<Face> matchingFaces = new List<Face>();//inset into this face
								List<XYZ> pointsOfFaceEadges = FaceUtils.GetPointsOfFaceEadges(planarFace);
								List<XYZ> localPoints = new List<XYZ>();
								foreach (XYZ point in pointsOfFaceEadges)
								{
									XYZ localPoint = TransformUtils.GetBasis(point, tr.Inverse);
									localPoints.Add(localPoint);
								}

								foreach (Face hostFace in hostElementFaces)
								{
									if (hostFace is PlanarFace)
									{
										PlanarFace hostPlanarFace = (PlanarFace)hostFace;
										XYZ hostFaceOrigin = hostPlanarFace.Origin;
										double distance = localOrigin.DistanceTo(hostFaceOrigin);
										// A candidate face must share the origin within 0.001.
										// Each of its edge points must then match exactly one
										// local edge point within the same tolerance; any point
										// with zero or several matches rejects the face.
										if (distance < 1.0E-03)
										{
											List<XYZ> hostPoints = FaceUtils.GetPointsOfFaceEadges((Face)hostPlanarFace);
											bool allPointsMatch = true;

											for (int j = 0; j <= checked(hostPoints.Count - 1); j++)
											{
												XYZ hostPoint = hostPoints[j];
												var matches = from c in localPoints.Select(xyz => new
												{
													item = xyz,
													dist = hostPoint.DistanceTo(xyz)
												})
															  where c.dist < 1.0E-03
															  select c;
												if (matches.Count() == 1)
												{
													continue;
												}
												allPointsMatch = false;
												break;
											}
											if (allPointsMatch)
											{
												intersectionFace = hostFace;
												matchingFaces.Add(hostFace);
											}
										}
									}
								}
								// When several faces matched, the last one with a near-zero normal
								// Z (a vertical face) is preferred, and the last match stays if
								// none is vertical; with zero matches intersectionFace stays null.
								if (matchingFaces.Count != 1)
								{
									foreach (PlanarFace matchingFace in matchingFaces)
									{

										if (Math.Abs(matchingFace.FaceNormal.Z) < 1.0E-03)
										{
											intersectionFace = matchingFace;
										}
									}
								}
								familyInstance = InsetElementFace(uiApp, intersections[0], origin, intersectionFace, symbol);
								if (intersectionFace is PlanarFace)
								{
									PlanarFace insertFace = (PlanarFace)intersectionFace;
									normal = insertFace.FaceNormal;
								}
							}
							else
							{
								// Solid elements use the world face from the intersection
								// directly.
								familyInstance = InsetElementFace(uiApp, intersections[0], origin, planarFace, symbol);
								normal = planarFace.FaceNormal;
							}

							// Parameters are copied from the element, then from the beam twice,
							// with and without the extra flag; ConnectionHostID then receives the
							// beam's integer id.
							if (familyInstance != null)
							{
								paraChanger.Change(element, familyInstance, true);
								paraChanger.Change(beamData.Beam, familyInstance, GroupTypeId.Structural, true);
								paraChanger.Change(beamData.Beam, familyInstance, GroupTypeId.Structural);
								base._relatedElementsParametersChanged = true;
								ParameterUtilsAc.SetParameterValue(familyInstance, "ConnectionHostID", beamData.Beam.Id.IntegerValue);
								LocationPoint locationPoint = (LocationPoint)familyInstance.Location;
								double z = locationPoint.Point.Z;
								Line line = (Line)beamData.Curve;
								XYZ beamDirection = (CurveUtils.GetEndPoint(line, 1) - CurveUtils.GetEndPoint(line, 0)).Normalize();
								// When a face normal was found, the instance turns a quarter turn
								// (pi/2) about an unbounded line through the intersection along
								// the intersected face's normal.
								if (normal != null)
								{
									Line strtLn = LineUtils.NewLineUnbound(intersections[0], planarFace.FaceNormal);
									Rotate(uiApp, familyInstance, intersections[0], Math.PI / 2.0, strtLn);
								}
								try
								{
									// The element's level goes through a built-in parameter given
									// by its numeric id; a failure here still lets the placement
									// be recorded.
									ParameterUtilsAc.SetParameterValue(familyInstance, (BuiltInParameter)(-1001365), element.LevelId);
								}
								catch (Exception ex)
								{
									ProjectData.SetProjectError(ex);
									ProjectData.ClearProjectError();
								}
								try
								{
									uiApp.ActiveUIDocument.Document.Regenerate();
								}
								catch (Exception ex)
								{
									ProjectData.SetProjectError(ex);
									ProjectData.ClearProjectError();
								}
								// The placement is recorded against the related element, not
								// against the beam.
								oElementSet.AddItem(element, familyInstance);
							}
						}
					}
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					ProjectData.ClearProjectError();
				}
			}
		}
    }
}
