/*
 * Builds reference lines for Revit elements that detail rules measure from: location-based lines
 * and short vertical segments standing at one end of an element. GetElementCurve is the entry
 * point. It picks a base line from the rule's X-axis location, the element's category, whether it
 * is a panel and whether its cross-section rotation is ±π/2. It may then turn that line into a
 * vertical segment through GetStartEndCurve, and it always finishes with
 * SetElementCurveByExteriorSide, which reverses wall lines only. The beam helpers move location
 * endpoints across the section using justification and offset parameters, and every member is
 * static and stateless.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Geometry;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using System.Collections.Generic;
using BelveTra.Utilities;
using System;
using Forms = BelveTra.Revit.FramingExtensions4D.Forms;

namespace BelveTra.Revit.InsertExtensions
{
	public class Curves
	{
		/// <summary>
		/// Parameter ids are raw integers cast to BuiltInParameter. What each one holds is fixed
		/// only by how the code reads it: this one is compared with ±π/2, the width and height ones
		/// are used as lengths, and the justification one is read as an integer code.
		/// </summary>
		private const BuiltInParameter CrossSectionRotationParameter = (BuiltInParameter)(-1001586);
		private const BuiltInParameter WallWidthParameter = (BuiltInParameter)(-1001105);
		private const BuiltInParameter WallTopOffsetParameter = (BuiltInParameter)(-1001108);
		private const BuiltInParameter WallCoreParameter = (BuiltInParameter)(-1001109);
		private const BuiltInParameter PanelHeightParameter = (BuiltInParameter)(-1010300);
		private const BuiltInParameter PanelWidthParameter = (BuiltInParameter)(-1010301);
		private const BuiltInParameter PanelOffsetParameter = (BuiltInParameter)(-1010302);
		private const BuiltInParameter DuctWidthParameter = (BuiltInParameter)(-1114102);
		private const BuiltInParameter HostOffsetParameter = (BuiltInParameter)(-1001364);
		private const BuiltInParameter BeamTopOffsetParameter = (BuiltInParameter)(-1152365);
		private const BuiltInParameter BeamJustificationParameter = (BuiltInParameter)(-1152364);
		private const BuiltInParameter BeamBottomOffsetParameter = (BuiltInParameter)(-1152363);

		/// <summary>
		/// The private constructor prevents instances, so callers use only the static members.
		/// </summary>
		private Curves()
		{
		}

		/// <summary>
		/// Returns a line parallel to the element's recalculated location line and of the same
		/// length, shifted by half of BeamUtils.GetH along GetVectorByZ. Example: start (0,0,0),
		/// direction +X, length 10, H 0.6 and GetVectorByZ = +Z give (0,0,0.3)–(10,0,0.3). Any
		/// failure yields null.
		/// </summary>
		public static Curve GetCenterline(Element e)
		{
			try
			{
				XYZ oCenterLineVector = LocationUtils.GetVectorOfElementLocationLine(e);
				Curve oCurve = LocationExtensionUtils.GetLocationCurveCurveRecalculated(e);
				double h = BeamUtils.GetH(e) / 2;
				double l = CurveUtils.GetLength(oCurve);
				// A location curve that is not a Line makes this null, so the next line throws and
				// the catch returns null.
				Line line = oCurve as Line;
				XYZ direction = line.Direction;
				XYZ pt = oCurve.GetEndPoint(0);
				XYZ vz = GetVectorByZ(e);
				XYZ ptMove = pt + vz * h;
				XYZ ptMove2 = ptMove + direction * l;
				return LineUtils.NewLineBound(ptMove, ptMove2);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Only a Panel hosted by a Wall gets a computed line; every other element returns null.
		/// The line runs along the host wall's direction, is centred on the panel's transform
		/// origin, and takes its length from PanelWidthParameter, falling back to the host line's
		/// length.
		/// </summary>
		public static Curve GetPanelLocationCurve(Element element)
		{
			Curve resCurve = null;
			if (element is Panel)
			{
				try
				{
					Panel panel = element as Panel;
					if (panel.Host != null)
					{
						Element host = panel.Host;
						if (host is Wall)
						{
							// From here on, an exception leaves resCurve holding this host line,
							// so the caller gets the wall's line rather than null.
							resCurve = LocationExtensionUtils.GetLocationCurveCurveRecalculated(host);
							double dOffSetFromFaces = 0;
							// A missing or unreadable offset keeps the default of 0, because the
							// empty catch swallows the read failure.
							Parameter dOffSetFromFacesP = ParameterUtilsAc.GetParameter_InstanceOrType(element, PanelOffsetParameter);
							if (dOffSetFromFacesP is object)
							{
								try
								{
									dOffSetFromFaces = dOffSetFromFacesP.GetParameterValueAsDoubleNotNullable();
								}
								catch
								{
								}
							}

							Transform pnTransform = panel.Transform;
							XYZ hostCurveStartPoint = resCurve.GetEndPoint(0);
							XYZ hostCurveEndPoint = resCurve.GetEndPoint(1);
							// The host endpoints are moved to the height of the panel origin and
							// pushed along FacingOrientation by the offset.
							XYZ start = new XYZ(hostCurveStartPoint.X, hostCurveStartPoint.Y, pnTransform.Origin.Z) + panel.FacingOrientation * dOffSetFromFaces;
							XYZ end = new XYZ(hostCurveEndPoint.X, hostCurveEndPoint.Y, pnTransform.Origin.Z) + panel.FacingOrientation * dOffSetFromFaces;
							Line line = LineUtils.NewLineBound(start, end);
							double dLenght = (resCurve as Line).Length;
							Parameter dLenghtP = ParameterUtilsAc.GetParameter_InstanceOrType(element, PanelWidthParameter);
							if (dLenghtP is object)
							{
								try
								{
									dLenght = dLenghtP.GetParameterValueAsDoubleNotNullable();
								}
								catch
								{
								}
							}

							// Starts half the length behind the panel origin and runs the full
							// length forward, so the origin is the midpoint. Example: origin
							// (5,0,3), direction +X and width 2 give (4,0,3)–(6,0,3).
							XYZ l2 = pnTransform.Origin + (resCurve as Line).Direction.Negate() * (dLenght / 2);
							Line line2 = LineUtils.NewLineBound(l2, l2 + (resCurve as Line).Direction * dLenght);
							resCurve = line2;
						}
					}
				}
				catch
				{
				}
			}

			return resCurve;
		}

		/// <summary>
		/// Returns the instance's out-of-plane axis from its facing and hand orientations; any
		/// other element gets +Z. When both flips agree the product is Facing × Hand, and when
		/// exactly one is flipped the order swaps, which reverses the sign. Example: Facing (0,1,0)
		/// and Hand (1,0,0) give (0,0,-1) unflipped and (0,0,1) with one flip.
		/// </summary>
		public static XYZ GetVectorByZ(Element element)
		{
			XYZ vectorByZ = null;
			if (element is FamilyInstance)
			{
				var instance = element as FamilyInstance;
				if (instance.FacingFlipped && instance.HandFlipped)
				{
					vectorByZ = instance.FacingOrientation.CrossProduct(instance.HandOrientation);
				}
				else if (!instance.HandFlipped && !instance.FacingFlipped)
				{
					vectorByZ = instance.FacingOrientation.CrossProduct(instance.HandOrientation);
				}
				else
				{
					vectorByZ = instance.HandOrientation.CrossProduct(instance.FacingOrientation);
				}
			}
			else
			{
				vectorByZ = XYZ.BasisZ;
			}
			return vectorByZ;
		}

		/// <summary>
		/// Chooses the reference line for a rule. top becomes true only for Exterior rules; for
		/// every other location the caller's value is left as it was. Every result passes through
		/// SetElementCurveByExteriorSide at the end, so wall lines come back with a consistent
		/// direction.
		/// </summary>
		public static Curve GetElementCurve(Element e, SDRule rule, ref bool top)
		{
			Curve resCurve = null;
			if (rule.XAxis.Location == Forms.SmartDetails.WorkShop.Location.Exterior)
			{
				top = true;
				// Sections rotated by ±π/2 use the framing centreline or the plain recalculated
				// curve, so panels get their own line here only when they are not rotated.
				if (IsEquals90Degrees(e))
				{
					if (e.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_StructuralFraming))
					{
						resCurve = GetCenterline(e);
					}
					else
					{
						resCurve = LocationExtensionUtils.GetLocationCurveCurveRecalculated(e);
					}
				}
				else
				{
					if (e.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_StructuralFraming))
					{
						resCurve = GetCenterline(e);
					}
					else if (e is Panel)
					{
						resCurve = GetPanelLocationCurve(e);
					}
					else
					{
						resCurve = LocationExtensionUtils.GetLocationCurveCurveRecalculated(e);
					}
				}
			}
			else if (rule.XAxis.Location == Forms.SmartDetails.WorkShop.Location.Finish)
			{
				if (IsEquals90Degrees(e))
				{
					// Finish rules take the line recalculated to the bottom.
					resCurve = LocationExtensionUtils.GetLocationCurveCurveRecalculatedToBottom(e);
				}
				else
				{
					if (e is Panel)
					{
						resCurve = GetPanelLocationCurve(e);
					}
					else
					{
						resCurve = LocationExtensionUtils.GetLocationCurveCurveRecalculatedToBottom(e);
					}
				}

				// This runs after the rotation check, so structural framing always ends up with
				// its centreline for Finish.
				if (e.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_StructuralFraming))
				{
					resCurve = GetCenterline(e);
				}
			}
			else if (rule.XAxis.Location == Forms.SmartDetails.WorkShop.Location.Top | rule.XAxis.Location == Forms.SmartDetails.WorkShop.Location.Bottom)
			{
				// Top and Bottom rules other than LineVerticalSideFaces keep a horizontal line.
				// Both rotation branches make the same choice: framing centreline first, then
				// panel line, otherwise the recalculated location curve.
				if (rule.RuleName != "LineVerticalSideFaces")
				{
					if (IsEquals90Degrees(e))
					{
						if (e.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_StructuralFraming))
						{
							resCurve = GetCenterline(e);
						}
						else if (e is Panel)
						{
							resCurve = GetPanelLocationCurve(e);
						}
						else
						{
							resCurve = LocationExtensionUtils.GetLocationCurveCurveRecalculated(e);
						}
					}
					else
					{
						if (e.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_StructuralFraming))
						{
							resCurve = GetCenterline(e);
						}
						else if (e is Panel)
						{
							resCurve = GetPanelLocationCurve(e);
						}
						else
						{
							resCurve = LocationExtensionUtils.GetLocationCurveCurveRecalculated(e);
						}
					}
				}
				else
				{
					// For LineVerticalSideFaces the line is collapsed to a vertical segment at
					// endpoint 0. Framing starts from its centreline; other elements start from
					// their location line or panel line.
					if (!(e.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_StructuralFraming)))
					{
						if (IsEquals90Degrees(e))
						{
							resCurve = LocationExtensionUtils.GetLocationCurveCurveRecalculated(e);
						}
						else
						{
							if (e is Panel)
							{
								resCurve = GetPanelLocationCurve(e);
								if (rule.RuleName == "LineVerticalSideFaces")
								{
									Panel panel = e as Panel;
									Element host = panel.Host;
									if (host != null && host is Wall)
									{
										Wall wall = host as Wall;
										// On an unflipped host wall the panel line is reversed, so
										// the endpoint 0 used below is the panel line's former
										// end.
										if (!wall.Flipped)
										{
											Line line = LineUtils.NewLineBound(resCurve.GetEndPoint(1), resCurve.GetEndPoint(0));
											resCurve = line;
										}
									}
								}
							}
							else
							{
								resCurve = LocationExtensionUtils.GetLocationCurveCurveRecalculated(e);
							}
						}

						resCurve = GetStartEndCurve(e, resCurve, 0, rule);
					}
					else
					{
						resCurve = GetCenterline(e);
						resCurve = GetStartEndCurve(e, resCurve, 0, rule);
					}
				}
			}
			else
			{
				// The remaining locations (Start and any other value) begin from the bottom line.
				// Framing and then panels override it in that order, so a Panel always uses its
				// panel line.
				resCurve = LocationExtensionUtils.GetLocationCurveCurveRecalculatedToBottom(e);
				if (e.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_StructuralFraming))
				{
					resCurve = GetCenterline(e);
				}

				if (e is Panel)
				{
					resCurve = GetPanelLocationCurve(e);
				}

				// Start uses endpoint 0; every other location reaching here uses endpoint 1.
				if (rule.XAxis.Location == Forms.SmartDetails.WorkShop.Location.Start)
				{
					resCurve = GetStartEndCurve(e, resCurve, 0, rule);
				}
				else
				{
					resCurve = GetStartEndCurve(e, resCurve, 1, rule);
				}
			}

			resCurve = SetElementCurveByExteriorSide(e, resCurve);
			return resCurve;
		}

		/// <summary>
		/// Turns a line into a short segment standing at one of its endpoints (0 = start, 1 = end),
		/// sized by the element's depth or height. In every branch except Part, oCurve must be
		/// non-null, because its endpoint is read without a check.
		/// </summary>
		public static Curve GetStartEndCurve(Element e, Curve oCurve, int endpoint, SDRule rule = null)
		{
			if (e is Wall)
			{
				// The explicit double cast throws if the value is not a boxed double, and nothing
				// in this method catches it.
				double dHeight2 = (double)ParameterUtilsAc.GetParameterValue(e, WallTopOffsetParameter);
				// Reversing first makes endpoint refer to the same exterior-side direction that
				// GetElementCurve returns.
				oCurve = SetElementCurveByExteriorSide(e, oCurve);

				var pt = oCurve.GetEndPoint(endpoint);
				double dHeight = GetElementBAndH(e);
				XYZ vz = XYZ.BasisZ;
				// Subtracting the negated Z vector raises the point by this offset. Example:
				// endpoint (0,0,0), offset 1 and width 0.8 give (0,0,1)–(0,0,1.8).
				pt = pt - vz.Negate() * dHeight2;
				XYZ ptMove2 = pt + vz * dHeight;
				Line newLine = LineUtils.NewLine(pt, ptMove2, true);
				oCurve = newLine;
			}
			else if (e is Part)
			{
				Part part = e as Part;
				Element host = BelveTra.ElementUtils.PartUtilities.PartUtilities.GetPartsHost(part);
				// Parts work from their host. For Start and Topping rules, oCurve is replaced by
				// the host's own vertical segment, taken at endpoint 0 for Start and endpoint 1
				// for Topping.
				if (rule is object)
				{
					if (rule.XAxis.Location == Forms.SmartDetails.WorkShop.Location.Start | rule.XAxis.Location == Forms.SmartDetails.WorkShop.Location.Topping)
					{
						oCurve = LocationExtensionUtils.GetLocationCurveCurveRecalculatedToBottom(host);
						if (rule.XAxis.Location == Forms.SmartDetails.WorkShop.Location.Start)
						{
							oCurve = GetStartEndCurve(host, oCurve, 0, rule);
						}
						else
						{
							oCurve = GetStartEndCurve(host, oCurve, 1, rule);
						}
					}
				}

				if (host is HostObject)
				{
					HostObject hostobj = host as HostObject;
					var parts = new List<Part>();
					parts.Add(part);
					var resLayers = HostObjectProfileUtilities.GetAllLayers(hostobj);
					// Pairs the host's layers with the part; the first layer with any bound part
					// gives the position. If no layer is bound, oCurve is returned as it stands.
					var resBind = HostObjectProfileUtilities.BindLayersWithParts(resLayers, parts, XYZ.BasisZ);
					var finded = resBind.Find(x => x.Item2.Count > 0);
					if (finded is object)
					{
						var lineCenterLi = finded.Item1.CenterCurve as Line;
						XYZ pt;
						// When a line was passed in, its Origin supplies the height and the layer
						// centre line supplies X and Y. Without one, the layer centre line's
						// endpoint is used directly.
						if (oCurve != null)
						{
							var lineHostLocation = oCurve as Line;
							pt = new XYZ(lineCenterLi.Origin.X, lineCenterLi.Origin.Y, lineHostLocation.Origin.Z);
						}
						else
						{
							pt = finded.Item1.CenterCurve.GetEndPoint(endpoint);
						}

						// The segment rises from that point along +Z by the part height.
						double height = BelveTra.ElementUtils.PartUtilities.PartUtilities.GetPartHeight(part);
						XYZ vector = LocationUtils.GetVectorOfElementLocationLine(host);
						XYZ vectorX = VectorUtils.GetVectorOfCurveByToPositiveDirection(finded.Item1.CenterCurve);
						XYZ vz = XYZ.BasisZ;
						XYZ moveV = pt + vz * height;
						Line newLine = LineUtils.NewLine(pt, moveV, true);
						oCurve = newLine;
					}
				}
			}
			else if (e.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_CurtainWallPanels))
			{
				// Curtain wall panels get an upward segment from the chosen endpoint, with its
				// length from GetElementBAndH.
				XYZ pt = oCurve.GetEndPoint(endpoint);
				double h = GetElementBAndH(e);
				XYZ vector = LocationUtils.GetVectorOfElementLocationLine(e);
				XYZ vectorX = VectorUtils.GetVectorOfCurveByToPositiveDirection(oCurve);
				XYZ vz = XYZ.BasisZ;
				XYZ moveV = pt + vz * h;
				Line newLine = LineUtils.NewLine(pt, moveV, true);
				oCurve = newLine;
			}
			else if (e.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_StructuralFraming))
			{
				XYZ pt = oCurve.GetEndPoint(endpoint);
				// beam's h
				double h = BeamUtils.GetH(e);
				XYZ vector = LocationUtils.GetVectorOfElementLocationLine(e);
				XYZ vectorX = VectorUtils.GetVectorOfCurveByToPositiveDirection(oCurve);
				XYZ vz = XYZ.BasisZ;
				if (e is FamilyInstance)
				{
					FamilyInstance familyInst = e as FamilyInstance;
					// The cross-product order here is the reverse of GetVectorByZ, so for the same
					// instance vz points the opposite way.
					if (familyInst.FacingFlipped & familyInst.HandFlipped)
					{
						vz = familyInst.HandOrientation.CrossProduct(familyInst.FacingOrientation);
					}
					else if (!familyInst.HandFlipped & !familyInst.FacingFlipped)
					{
						vz = familyInst.HandOrientation.CrossProduct(familyInst.FacingOrientation);
					}
					else
					{
						vz = familyInst.FacingOrientation.CrossProduct(familyInst.HandOrientation);
					}
				}

				// Centres the segment on the endpoint, running from h/2 below to h/2 above along
				// vz. Example: endpoint (0,0,3), vz = +Z and h 0.6 give (0,0,2.7)–(0,0,3.3). If e
				// is not a FamilyInstance, vz stays +Z.
				pt = pt + vz.Negate() * h / 2;
				Line newLine = LineUtils.NewLine(pt, pt + vz * h, true);
				oCurve = newLine;
			}
			else if (e.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_DuctCurves))
			{
				XYZ pt = oCurve.GetEndPoint(endpoint);
				double h = GetElementBAndH(e);
				XYZ vector = LocationUtils.GetVectorOfElementLocationLine(e);
				XYZ vectorX = VectorUtils.GetVectorOfCurveByToPositiveDirection(oCurve);
				// Ducts use the height direction derived from their connectors and are centred on
				// the endpoint in the same way as framing. Line.CreateBound throws when the two
				// points are too close, for example when h is 0.
				XYZ vector2 = Points.GetWHFromConnectors(e).HeigthVector;
				pt += vector2.Negate() * h / 2;
				XYZ ptMove2 = pt + vector2 * h;
				oCurve = Line.CreateBound(pt, ptMove2);
			}
			else
			{
				// Any other element gets an upward segment whose length comes from
				// GetElementBAndH.
				XYZ pt = oCurve.GetEndPoint(endpoint);
				double h = GetElementBAndH(e);
				XYZ vector = LocationUtils.GetVectorOfElementLocationLine(e);
				XYZ vectorX = VectorUtils.GetVectorOfCurveByToPositiveDirection(oCurve);
				XYZ vz = XYZ.BasisZ;
				XYZ moveV = pt + vz * h;
				Line newLine = LineUtils.NewLine(pt, moveV, true);
				oCurve = newLine;
			}

			return oCurve;
		}

		/// <summary>
		/// Reverses a wall's line when its direction equals Orientation × Z, so a wall line is
		/// never left running along that vector. Example: Orientation (0,-1,0) gives (-1,0,0), so a
		/// line running along -X is flipped to +X. Non-walls, non-Line curves and any exception
		/// return the input unchanged.
		/// </summary>
		public static Curve SetElementCurveByExteriorSide(Element e, Curve oCurve)
		{
			try
			{
				if (e is Wall)
				{
					var line = oCurve as Line;
					Wall wall = e as Wall;
					XYZ o = wall.Orientation;
					XYZ up = o.CrossProduct(XYZ.BasisZ);
					if (up.IsAlmostEqualTo(line.Direction))
					{
						Line newLine = LineUtils.NewLineBound(oCurve.GetEndPoint(1), oCurve.GetEndPoint(0));
						oCurve = newLine;
					}
					else
					{
						return oCurve;
					}
				}
				else
				{
					return oCurve;
				}
			}
			catch
			{
				return oCurve;
			}

			return oCurve;
		}

		/// <summary>
		/// Returns the centre line of the first host layer the part is bound to, or null when no
		/// layer is bound. The line is reversed whenever its direction is not almost equal to the
		/// host's GetElementCurve result. Any difference triggers this, not only an opposite
		/// direction, so a vertical host segment from a Start rule also causes reversal.
		/// </summary>
		public static Curve GetPartCurve(Document doc, Part part, HostObject hostobj, SDRule rule)
		{
			var parts = new List<Part>();
			parts.Add(part);
			var resLayers = HostObjectProfileUtilities.GetAllLayers(hostobj);
			var resBind = HostObjectProfileUtilities.BindLayersWithParts(resLayers, parts, XYZ.BasisZ);
			var finded = resBind.Find(x => x.Item2.Count > 0);
			Curve res = null;
			if (finded is object)
			{
				var lineCenterLi = finded.Item1.CenterCurve as Line;
				res = finded.Item1.CenterCurve;
				bool top = false;
				Element testEl = BelveTra.ElementUtils.PartUtilities.PartUtilities.GetPartsHost(part);
				// top is a local flag whose value is not used afterwards; only the host line's
				// direction matters here.
				Curve elCurve = GetElementCurve(testEl, rule, ref top);
				if (elCurve is object)
				{
					var lineEl = elCurve as Line;
					if (!lineEl.Direction.IsAlmostEqualTo((lineCenterLi.Direction)))
					{
						return LineUtils.NewLineBound(lineCenterLi.GetEndPoint(1), lineCenterLi.GetEndPoint(0));
					}
				}
			}

			return res;
		}

		/// <summary>
		/// Returns the element's recalculated location line raised along +Z. Walls are raised by
		/// half the width plus the top-offset value, ducts by half the duct width, and other
		/// elements not at all. The incoming hostCurve is replaced, so only e determines the
		/// result. Example: a wall with width 0.5 and offset 0.2 has both endpoints raised by 0.45.
		/// </summary>
		public static Curve SetLeftOrRightCurve(Element e, Curve hostCurve)
		{
			HostObject hostObject = e as HostObject;
			double widthOffset = 0.0;
			if (e is Wall)
			{
				double wallWidth = (double)ParameterUtilsAc.GetParameterValue(hostObject, WallWidthParameter);
				double wallTopOffset = (double)ParameterUtilsAc.GetParameterValue(hostObject, WallTopOffsetParameter);
				double wallCore = (double)ParameterUtilsAc.GetParameterValue(hostObject, WallCoreParameter);
				widthOffset = wallWidth / 2 + wallTopOffset;
			}
			else if (e is Duct)
			{
				double wallWidth = (double)ParameterUtilsAc.GetParameterValue(hostObject, DuctWidthParameter);
				widthOffset = wallWidth / 2;
			}

			XYZ locVector = LocationUtils.GetVectorOfElementLocationLine(e);
			hostCurve = LocationExtensionUtils.GetLocationCurveCurveRecalculated(e);
			XYZ vector = new XYZ(0, 0, 1);
			XYZ end1 = hostCurve.GetEndPoint(0);
			end1 = end1 + vector * widthOffset;
			XYZ end2 = hostCurve.GetEndPoint(1);
			end2 = end2 + vector * widthOffset;
			Line newLine = LineUtils.NewLine(end1, end2, true);
			hostCurve = newLine;
			// The wall reversal comes last, so the returned line follows the same direction rule
			// as GetElementCurve.
			hostCurve = SetElementCurveByExteriorSide(e, hostCurve);
			return hostCurve;
		}

		/// <summary>
		/// Returns true only when the rotation parameter exists and matches π/2 or -π/2 within the
		/// tolerance of IsDoublesEqual. A missing parameter or any exception gives false.
		/// </summary>
		public static bool IsEquals90Degrees(Element e)
		{
			try
			{
				Parameter parameter = ParameterUtilsAc.GetParameter_InstanceOrType(e, CrossSectionRotationParameter);
				if (parameter is object)
				{
					double angle = parameter.GetParameterValueAsDoubleNotNullable();
					if ((angle).IsDoublesEqual(Math.PI / 2) | (angle).IsDoublesEqual(-Math.PI / 2))
					{
						return true;
					}
				}
			}
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// The returned segment is built from the oCurve argument, at endpoint 0 for Start rules
		/// and endpoint 1 for every other location.
		/// </summary>
		public static Curve GetCurveToFindMinMaxFaces(Element e, SDRule rule, Curve oCurve)
		{
			Curve resCurve = null;
			resCurve = LocationExtensionUtils.GetLocationCurveCurveRecalculatedToBottom(e);
			if (rule.XAxis.Location == Forms.SmartDetails.WorkShop.Location.Start)
			{
				resCurve = GetStartEndCurve(e, oCurve, 0, rule);
			}
			else
			{
				resCurve = GetStartEndCurve(e, oCurve, 1, rule);
			}

			return resCurve;
		}

		/// <summary>
		/// Returns one section size to use as a length: wall width, panel height or duct width,
		/// chosen by type. Other elements get B when their rotation rounds to ±90 degrees and H
		/// otherwise. A missing rotation parameter leaves 0, an exception falls back to H, and a
		/// zero result on a FamilyInstance is replaced by H read from its symbol.
		/// </summary>
		public static double GetElementBAndH(Element e)
		{
			double height = 0;
			if (e is Wall)
			{
				Element hostObject = e as HostObject;
				Wall asWall = hostObject as Wall;
				height = (double)ParameterUtilsAc.GetParameterValue(asWall, WallWidthParameter);
				double wallCore = (double)ParameterUtilsAc.GetParameterValue(asWall, WallCoreParameter);
			}
			else if (e is Panel)
			{
				height = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(e, PanelHeightParameter);
			}
			else if (e is Duct)
			{
				height = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(e, DuctWidthParameter);
			}
			else
			{
				try
				{
					Parameter parameter = ParameterUtilsAc.GetParameter_InstanceOrType(e, CrossSectionRotationParameter);
					if (parameter is object)
					{
						double angle = parameter.GetParameterValueAsDoubleNotNullable();
						// Scales radians by 180/π and rounds to two decimals, so 1.5708 becomes
						// 90.00 and selects B.
						double value = angle * 57.29577951308232;
						decimal a = Math.Round(Convert.ToDecimal(value), 2);
						if (a == 90 || a == -90)
						{
							height = BeamUtils.GetB(e);
						}
						else
						{
							height = BeamUtils.GetH(e);
						}
					}
				}
				catch
				{
					height = BeamUtils.GetH(e);
				}
			}

			if (height == 0)
			{
				if (e is FamilyInstance)
				{
					FamilyInstance FireAlarmDevice = e as FamilyInstance;
					height = BeamUtils.GetH(FireAlarmDevice.Symbol);
				}
			}

			return height;
		}

		/// <summary>
		/// Moves a location point onto the beam's top reference using the cross-section vectors and
		/// the top coefficient. No section vectors, or B or H below 0.001, return the point
		/// unchanged, while an exception returns null.
		/// </summary>
		public static XYZ RecalculateBeamPoint(Element element, XYZ point)
		{
			try
			{
				XYZ vX = null;
				XYZ vY = null;
				VectorUtils.GetVectorsOfElementCrossSection(element, ref vX, ref vY);
				if (vX == null || vY == null)
					return point;
				double dH = BeamUtils.GetH(element);
				double dB = BeamUtils.GetB(element);
				if (dB < 0.001 || dH < 0.001)
					return point;
				double zVector = GetBeamTopZDirectionMoveCoef(element);
				double sideVector = BeamUtils.GetBeamSideMoveCoef(element);

				return RecalculatePointForBeamLocation(element, point, vX, vY, dH, dB, zVector, sideVector);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Maps the justification code to a fraction of H: 1 or 2 give 0.5, 0 gives 0, and any
		/// other value gives 1.
		/// </summary>
		private static double GetBeamTopZDirectionMoveCoef(Element e)
		{
			double result = 0;
			int bYZ = ParameterUtilsAc.GetParameterValueAsInteger(e, BeamJustificationParameter, 0);
			if (bYZ == 1 || bYZ == 2)
			{
				result = 0.5;
			}
			else if (bYZ == 0)
			{
				result = 0;
			}
			else
			{
				result = 1;
			}

			return result;
		}

		/// <summary>
		/// Follows the same steps as RecalculateBeamPoint but uses the bottom coefficient, which is
		/// 1 less for every justification code.
		/// </summary>
		public static XYZ RecalculateBeamPointToBottomFace(Element element, XYZ point)
		{
			try
			{
				XYZ vX = null;
				XYZ vY = null;
				VectorUtils.GetVectorsOfElementCrossSection(element, ref vX, ref vY);
				if (vX == null || vY == null)
					return point;
				double dH = BeamUtils.GetH(element);
				double dB = BeamUtils.GetB(element);
				if (dB < 0.001 || dH < 0.001)
					return point;
				double zVector = GetBeamBottomZDirectionMoveCoef(element);
				double sideVector = BeamUtils.GetBeamSideMoveCoef(element);

				return RecalculatePointForBeamLocation(element, point, vX, vY, dH, dB, zVector, sideVector);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Returns -0.5, -1 and 0, which pair with the top coefficients 0.5, 0 and 1.
		/// </summary>
		private static double GetBeamBottomZDirectionMoveCoef(Element e)
		{
			double result = 0;
			int bYZ = ParameterUtilsAc.GetParameterValueAsInteger(e, BeamJustificationParameter, 0);
			if (bYZ == 1 || bYZ == 2)
			{
				result = -0.5;
			}
			else if (bYZ == 0)
			{
				result = -1;
			}
			else
			{
				result = 0;
			}

			return result;
		}

		/// <summary>
		/// Offsets a point in the section plane. The pair (b·coeffb − bottom offset, h·coeffh) is
		/// rotated by the negated rotation parameter and then added along vectorX and vectorY.
		/// Example with no rotation or offsets, b 0.3, coeffb 0.5, h 0.6 and coeffh 1: xl is 0.15
		/// and yl is 0.6.
		/// </summary>
		private static XYZ RecalculatePointForBeamLocation(Element element, XYZ point, XYZ vectorX, XYZ vectorY, double h, double b, double coeffh, double coeffb)
		{
			double angle = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(element, CrossSectionRotationParameter) * -1;
			try
			{
				double value = angle * 57.29577951308232;
				decimal a = Math.Round(Convert.ToDecimal(value), 2);
				// A rotation of ±90 degrees is reset to 0, so the formula below does not rotate
				// those sections.
				if (a == 90 || a == -90)
				{
					angle = 0;
				}
			}
			catch
			{
			}

			double zOffSet = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(element, BeamTopOffsetParameter);
			double zOffSetBottom = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(element, BeamBottomOffsetParameter);
			int bYZ = ParameterUtilsAc.GetParameterValueAsInteger(element, BeamJustificationParameter, 0);
			var xl = (b * coeffb - zOffSetBottom) * Math.Cos(angle) + h * coeffh * Math.Sin(angle);
			var yl = h * coeffh * Math.Cos(angle) - (b * coeffb - zOffSetBottom) * Math.Sin(angle);

			XYZ normal = element.GetVectorOfElementLocationLine();
			// For a vertical location line both branches give xl = h·coeffh and yl = b·coeffb,
			// since sin 0 = 0 and cos 0 = 1.
			if (normal.IsVertical())
			{
				if (angle == 0)
				{
					xl = h * coeffh * Math.Cos(angle) + b * coeffb * Math.Sin(angle);
					yl = b * coeffb * Math.Cos(angle) - (h * coeffh + zOffSetBottom) * Math.Sin(angle);
				}
				else
				{
					if (!(angle == 0))
					{
						xl = h * coeffh;
						yl = b * coeffb;
					}
				}
			}

			// The top offset applies only when it is non-zero. Vertical members add it straight to
			// X and take the bottom offset off Y; other members split it between X and Y by the
			// rotation angle.
			if (!(zOffSet).IsDoublesEqual(0))
			{
				if (normal.IsVertical())
				{
					xl += zOffSet;
					yl -= zOffSetBottom;
				}
				else
				{
					xl += zOffSet * Math.Sin(angle);
					yl += zOffSet * Math.Cos(angle);
				}
			}

			XYZ pointX = point + vectorX * xl;
			return pointX + vectorY * yl;
		}

		/// <summary>
		/// Works like GetLocationCurveCurveRecalculated, except that framing endpoints go through
		/// this class's RecalculateBeamPoint. A null category or any exception gives null.
		/// </summary>
		public static Curve GetLocationCurve90DegreesRecalculated(Element element)
		{
			try
			{
				if (element.Category is null)
					return null;
				var oCurve = element.GetLocationCurveCurve();
				if (element.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_GenericModel))
				{
					try
					{
						// Generic models are raised by the host-offset value; if that fails, the
						// code falls through to the category check below.
						double offset = element.GetParameterValueAsDoubleNotNullable(HostOffsetParameter);
						XYZ p1 = CurveUtils.GetEndPoint(oCurve, 0);
						XYZ p2 = CurveUtils.GetEndPoint(oCurve, 1);
						return LineUtils.NewLineBound(p1.GetXYZWithZ(p1.Z + offset), p2.GetXYZWithZ(p2.Z + offset));
					}
					catch
					{
					}
				}

				if (element.Category.Id.IntegerValue != BelveTra.ElementUtils.GlobalConstantsCategories.StructuralFraming)
					return oCurve;
				XYZ closeXyz = RecalculateBeamPoint(element, CurveUtils.GetEndPoint(oCurve, 0));
				XYZ closeXyz2 = RecalculateBeamPoint(element, CurveUtils.GetEndPoint(oCurve, 1));
				return LineUtils.NewLineBound(closeXyz, closeXyz2);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Returns the element's location curve, adjusted in two cases. Generic models are raised
		/// by the host-offset value, and structural framing is rebuilt from endpoints moved by
		/// BeamUtils.RecalculateBeamPoint. Other categories get the raw curve, and null input, a
		/// null category or any exception give null.
		/// </summary>
		public static Curve GetLocationCurveCurveRecalculated(Element element)
		{
			try
			{
				if (element is null)
					return null;
				if (element.Category is null)
					return null;
				var oCurve = element.GetLocationCurveCurve();
				if (element.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_GenericModel))
				{
					try
					{
						double offset = element.GetParameterValueAsDoubleNotNullable(HostOffsetParameter);
						XYZ p1 = CurveUtils.GetEndPoint(oCurve, 0);
						XYZ p2 = CurveUtils.GetEndPoint(oCurve, 1);
						return LineUtils.NewLineBound(p1.GetXYZWithZ(p1.Z + offset), p2.GetXYZWithZ(p2.Z + offset));
					}
					catch
					{
					}
				}

				if (element.Category.Id.IntegerValue != BelveTra.ElementUtils.GlobalConstantsCategories.StructuralFraming)
					return oCurve;
				XYZ closeXyz = BeamUtils.RecalculateBeamPoint(element, CurveUtils.GetEndPoint(oCurve, 0));
				XYZ closeXyz2 = BeamUtils.RecalculateBeamPoint(element, CurveUtils.GetEndPoint(oCurve, 1));
				return LineUtils.NewLineBound(closeXyz, closeXyz2);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Works like RecalculateBeamPoint but uses this class's GetVectorsOfElementCrossSection.
		/// When that yields null vectors, Y falls back to +Z and X to the zero vector, so only the
		/// part of the offset along Z is applied.
		/// </summary>
		public static XYZ RecalculatePoint(Element element, XYZ point)
		{
			try
			{
				XYZ vectorX = null;
				XYZ vectorY = null;
				GetVectorsOfElementCrossSection(element, out vectorX, out vectorY);
				if (vectorX is null || vectorY is null)
				{
					vectorY = XYZ.BasisZ;
					vectorX = new XYZ();
				}

				if (vectorX == null || vectorY == null)
					return point;
				double dH = BelveTra.ElementUtils.BeamUtils.GetH(element);
				double dB = BelveTra.ElementUtils.BeamUtils.GetB(element);
				if (dH < 0.001 || dB < 0.001)
					return point;
				double zVector = BelveTra.ElementUtils.BeamUtils.GetBeamTopZDirectionMoveCoef(element);
				double sideVector = BelveTra.ElementUtils.BeamUtils.GetBeamSideMoveCoef(element);
				return RecalculatePointForBeamLocation(element, point, vectorX, vectorY, dH, dB, zVector, sideVector);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Builds the section axes around the location direction. For non-vertical lines, X =
		/// direction × Z and Y = X × direction; direction (1,0,0) gives X (0,-1,0) and Y (0,0,1).
		/// Outputs not yet assigned when an exception occurs stay null.
		/// </summary>
		public static void GetVectorsOfElementCrossSection(Element element, out XYZ vectorX, out XYZ vectorY)
		{
			vectorX = vectorY = null;
			try
			{
				XYZ normal = element.GetVectorOfElementLocationLine();
				XYZ vectorZ = XYZ.BasisZ;
				if (normal.IsVertical())
				{
					// Vertical members take a horizontal reference from GetVectorByZ × Z. For an
					// element that is not a FamilyInstance this is Z × Z, the zero vector, so
					// every axis below becomes zero rather than null.
					vectorZ = GetVectorByZ(element);
					vectorZ = vectorZ.CrossProduct(XYZ.BasisZ);
				}

				if (normal.IsVertical())
				{
					// The product normal × (normal × reference) is the reference's part
					// perpendicular to the direction, negated, and then the pair is swapped with
					// negation. Example: direction (0,0,1) and reference (1,0,0) give X (-1,0,0)
					// and Y (0,1,0), which become X (0,-1,0) and Y (1,0,0).
					vectorX = normal.CrossProduct(vectorZ);
					vectorX = normal.CrossProduct(vectorX);
					vectorY = vectorX.CrossProduct(normal);
					XYZ temp = vectorX;
					vectorX = vectorY.Negate();
					vectorY = temp.Negate();
				}
				else
				{
					vectorX = normal.CrossProduct(XYZ.BasisZ);
					vectorY = vectorX.CrossProduct(normal);
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
