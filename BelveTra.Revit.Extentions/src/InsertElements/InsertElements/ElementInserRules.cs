/*
 * Helpers for inserting family instances such as hangers onto host elements. They cover
 * justification and end-point corrections for runs drawn backwards, rotating and flipping
 * instances from family parameters named in HangersManager, and projecting points onto host faces.
 * Further helpers give width and height vectors for rectangular ducts and cable trays, copy slope,
 * cut the host and list selected elements. Most methods catch every exception and fall back to a
 * default: the input left as it was, null, false, zero, or an empty or partly filled table.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.MepUtils;
using BelveTra.Revit.Extentions.MEP.Common;
using BelveTra.Utilities;

namespace BelveTra.Revit.Extentions.InsertElements.InsertElements {
    public class ElementInserRules {
        public DataTable _relatedElements1;
        public UIApplication _uiApp;

        /// <summary>
        /// Vertical runs, whose endpoints share X and Y within 0.001, return untouched. For
        /// example, from (5,0,0) to (0,0,0) X differs and 5 &gt; 0, so the run counts as reversed:
        /// Start justification becomes End, and optSE Start becomes End.
        /// </summary>
        protected void CorrectJustification(Curve oCurve, ref Justification _justification, ref SEExtensionOption optSE) {
            try {
                XYZ point1 = CurveUtils.GetEndPoint(oCurve, 0);
                XYZ point2 = CurveUtils.GetEndPoint(oCurve, 1);

                if (Math.Abs(point1.X - point2.X) < 0.001 && Math.Abs(point1.Y - point2.Y) < 0.001)
                    return;

                // X within 0.001 means the run lies along Y, so direction is judged by Y;
                // otherwise by X. A run drawn forward is left as is.
                bool reversed = Math.Abs(point1.X - point2.X) < 0.001 ? point1.Y > point2.Y : point1.X > point2.X;
                if (!reversed)
                    return;

                // Only Start and End justification are swapped; other justifications keep their
                // value but still get the extension option swapped.
                if (_justification == Justification.Start) {
                    _justification = Justification.End;
                } else if (_justification == Justification.End) {
                    _justification = Justification.Start;
                }
                ChangeSEExtensionOption(ref optSE);
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Swaps only Start and End; StartEnd, None and any other value are kept.
        /// </summary>
        private void ChangeSEExtensionOption(ref SEExtensionOption optSE) {
            try {
                if (optSE == SEExtensionOption.Start) {
                    optSE = SEExtensionOption.End;
                } else {
                    if (optSE == SEExtensionOption.End) {
                        optSE = SEExtensionOption.Start;
                    }
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Makes the list hold the calculated start point exactly when opt extends the start (Start
        /// or StartEnd), and likewise for the end point (End or StartEnd). Points count as matching
        /// within a distance of 0.001. A missing point is appended at the end of the list, and
        /// points that already match are kept even if there are several. With opt None both points
        /// are stripped.
        /// </summary>
        protected void CorrectEndPoints(ref List<XYZ> points, XYZ startCalculatedPoint, XYZ endCalculatedPoint, SEExtensionOption opt) {
            try {
                while (true) {
                    var startPoints = points.Where(item => item.DistanceTo(startCalculatedPoint) < 0.001).ToList();

                    if (opt == SEExtensionOption.Start || opt == SEExtensionOption.StartEnd) {
                        if (startPoints.Count == 0) {
                            points.Add(startCalculatedPoint);
                        }
                    }

                    if (opt == SEExtensionOption.None || opt == SEExtensionOption.End) {
                        if (startPoints.Count > 0) {
                            // Only the first match is removed before the loop starts again and
                            // searches anew, so every near-duplicate goes one pass at a time. For
                            // example, two copies of the start point with opt End take two passes.
                            foreach (var item in startPoints) {
                                points.Remove(item);

                                break;
                            }

                            continue;
                        }
                    }

                    break;
                }

                while (true) {
                    var endPoints = points.Where(item => item.DistanceTo(endCalculatedPoint) < 0.001).ToList();


                    if (opt == SEExtensionOption.End || opt == SEExtensionOption.StartEnd) {
                        if (endPoints.Count == 0) {
                            points.Add(endCalculatedPoint);
                        }
                    }

                    if (opt == SEExtensionOption.None || opt == SEExtensionOption.Start) {
                        if (endPoints.Count > 0) {
                            foreach (var item in endPoints) {
                                points.Remove(item);

                                break;
                            }

                            continue;
                        }
                    }

                    break;
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Needs a straight location line on the host; any other curve, or none, leaves the
        /// instance as it is. The angle runs from the host's XY direction to the instance's
        /// HandOrientation, measured about the instance's cross-product vector. Rotating by that
        /// angle about the reversed vector turns the hand orientation back onto the host direction.
        /// </summary>
        protected void RotateFamilyInstance(Element relatedElement, FamilyInstance familyInstance, bool proceedFamilyRotated) {
            try {
                if (familyInstance != null) {
                    var localHostCurve = LocationUtils.GetLocationCurveCurve(relatedElement) as Line;

                    if (localHostCurve == null) {
                        return;
                    }

                    var hostLineVector = VectorUtils.GetVectorOfCurveByXY(localHostCurve);
                    var orientationVector = VectorUtils.GetFamilyInstanceCrossProduct(familyInstance);


                    var familyRotateAngle = hostLineVector.AngleOnPlaneTo(familyInstance.HandOrientation, orientationVector);


                    try {
                        if (proceedFamilyRotated) {
                            bool isTypeParameter = false;
                            var parFamilyRotated = ParameterUtilsAc.GetParameter_InstanceOrType(familyInstance, HangersManager.FamilyRotated_ParameterName, ref isTypeParameter);

                            // The FamilyRotated value counts only when it is a double with angle
                            // spec, and so keeps that designed offset from the host direction. A
                            // failure while reading it leaves the raw angle in place.
                            if (parFamilyRotated != null && parFamilyRotated.StorageType == StorageType.Double && parFamilyRotated.Definition.GetDataType() == SpecTypeId.Angle) {
                                familyRotateAngle -= parFamilyRotated.AsDouble();
                            }
                        }
                    } catch (Exception) {
                    }



                    // Angles of 0.001 rad or less are treated as already aligned, so no rotation
                    // is made.
                    if (Math.Abs(familyRotateAngle) > 0.001) {
                        var newCrossVector = orientationVector * (-1);
                        var locationPoint = LocationUtils.GetLocationPointPoint(familyInstance);
                        var localRotateAxis = LineUtils.NewLineUnbound(locationPoint, newCrossVector);

                        TransformationUtils.RotateElement(familyInstance, localRotateAxis, familyRotateAngle, true);
                    }
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// The flip is only ever set to true, never cleared, and only when the instance allows it
        /// and its flip parameter says Yes.
        /// </summary>
        protected void FlipFamilyInstanceWorkPlane(Element relatedElement, FamilyInstance familyInstance) {
            try {
                if (familyInstance != null && familyInstance.CanFlipWorkPlane) {
                    if (IsFlipWorkPlaneNeeded(familyInstance)) {
                        familyInstance.IsWorkPlaneFlipped = true;
                    }
                }
            } catch {
            }
        }

        /// <summary>
        /// True only for a Yes/No parameter whose integer value is 1; a missing parameter, another
        /// type or an error gives false.
        /// </summary>
        private bool IsFlipWorkPlaneNeeded(FamilyInstance familyInstance) {
            try {
                bool isTypeParameter = false;
                var parameter = ParameterUtilsAc.GetParameter_InstanceOrType(familyInstance, HangersManager.FlipWorkPlaneParameterName, ref isTypeParameter);

                if (parameter != null && parameter.StorageType == StorageType.Integer && parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo) {
                    var value = parameter.AsInteger();

                    if (value == 1) {
                        return true;
                    }
                }
            } catch {
            }

            return false;
        }


        /// <summary>
        /// Negates the deck slope, so 0.05 becomes -0.05 and a second call restores it. It reads
        /// the parameter through GetParameter rather than the instance-or-type lookup, and the Set
        /// call needs an open transaction.
        /// </summary>
        public static void AfterFlip(FamilyInstance familyInstance) {
            try {
                if (familyInstance != null) {
                    var deckSlopeParameter = ParameterUtilsAc.GetParameter(familyInstance, HangersManager.DeckSlope_ParameterName);

                    if (deckSlopeParameter != null) {
                        var value = deckSlopeParameter.AsDouble();
                        value = -value;
                        deckSlopeParameter.Set(value);
                    }
                }
            } catch {
            }
        }

        /// <summary>
        /// False only when the angle parameter exists and is negative; zero, a missing parameter or
        /// an error all give true.
        /// </summary>
        private bool isConnectionRotatedPlus(FamilyInstance familyInstance) {
            try {
                bool isTypeParameter = false;
                var parConnectionRotated = ParameterUtilsAc.GetParameter_InstanceOrType(familyInstance, HangersManager.ConnectionRotated_ParameterName, ref isTypeParameter);

                if (parConnectionRotated != null && parConnectionRotated.StorageType == StorageType.Double && parConnectionRotated.Definition.GetDataType() == SpecTypeId.Angle) {
                    var value = parConnectionRotated.AsDouble();

                    if (value < 0) {
                        return false;
                    }
                }
            } catch {
            }

            return true;
        }

        /// <summary>
        /// flipFacing picks the facing axis or the hand axis, and a flip on that axis swaps the
        /// sides. For example, hand axis (1,0,0) with no hand flip gives left (-1,0,0) and right
        /// (1,0,0). If anything fails, both directions stay XYZ.Zero.
        /// </summary>
        private void GetLeftRightDirection(FamilyInstance familyInstance, double angleFound, bool flipFacing, out XYZ leftDirection, out XYZ rightDirection) {
            leftDirection = XYZ.Zero;
            rightDirection = XYZ.Zero;

            try {
                bool flipped = IsFlipped(familyInstance, flipFacing);

                if (flipFacing) {
                    if (flipped) {
                        leftDirection = familyInstance.FacingOrientation.Negate();
                        rightDirection = familyInstance.FacingOrientation;
                    } else {
                        leftDirection = familyInstance.FacingOrientation;
                        rightDirection = familyInstance.FacingOrientation.Negate();
                    }
                } else {
                    if (flipped) {
                        leftDirection = familyInstance.HandOrientation;
                        rightDirection = familyInstance.HandOrientation.Negate();
                    } else {
                        leftDirection = familyInstance.HandOrientation.Negate();
                        rightDirection = familyInstance.HandOrientation;
                    }
                }
            } catch {
            }
        }

        /// <summary>
        /// Reports the flip state of the same axis that GetLeftRightDirection uses; an exception
        /// reads as not flipped.
        /// </summary>
        private bool IsFlipped(FamilyInstance familyInstance, bool flipFacing) {
            bool flipped;

            try {
                if (flipFacing) {
                    flipped = familyInstance.FacingFlipped;
                } else {
                    flipped = familyInstance.HandFlipped;
                }
            } catch {
                flipped = false;
            }

            return flipped;
        }

        /// <summary>
        /// Gives the angle in internal units (radians), or 0 when the parameter is missing or is
        /// not an angle double. This method has no try block, so errors while reading reach the
        /// caller.
        /// </summary>
        public static double GetConectionRotatedAngle(FamilyInstance familyInstance) {
            double angle = 0;
            bool isTypeParameter = false;
            var parConnectionRotated = ParameterUtilsAc.GetParameter_InstanceOrType(familyInstance, HangersManager.ConnectionRotated_ParameterName, ref isTypeParameter);

            if (parConnectionRotated != null && parConnectionRotated.StorageType == StorageType.Double && parConnectionRotated.Definition.GetDataType() == SpecTypeId.Angle) {
                angle = parConnectionRotated.AsDouble();
            }

            return angle;
        }

        /// <summary>
        /// True when FamilyRotated is missing, is not an angle double, or equals 0 within
        /// DoubleUtilities' tolerance; any non-zero rotation gives false.
        /// </summary>
        public static bool FlipFacingOrHand(FamilyInstance familyInstance) {
            bool ifToFlipFacingOrHand = true;
            bool isTypeParameter = false;
            var parFamilyRotated = ParameterUtilsAc.GetParameter_InstanceOrType(familyInstance, HangersManager.FamilyRotated_ParameterName, ref isTypeParameter);

            if (parFamilyRotated != null && parFamilyRotated.StorageType == StorageType.Double && parFamilyRotated.Definition.GetDataType() == SpecTypeId.Angle) {
                double familyRotated = parFamilyRotated.AsDouble();

                if (!DoubleUtilities.IsDoublesEqual(familyRotated, 0)) {
                    ifToFlipFacingOrHand = false;
                }
            }

            return ifToFlipFacingOrHand;
        }

        /// <summary>
        /// For a non-horizontal curve with direction d, cross(d, Z) is horizontal and perpendicular
        /// to d, and crossing d with that vector gives a vector perpendicular to d in the vertical
        /// plane through the curve. For example, d = (1,0,1) gives (0,-1,0) and then (1,0,-1).
        /// Horizontal curves and errors return null, which CorrectPoint reads as straight up.
        /// </summary>
        protected XYZ GetLineVector(Curve curve, XYZ point) {
            try {
                if (!CurveUtils.IsHorizontal(curve)) {
                    var localHostLineVector = VectorUtils.GetVectorOfCurve(curve);
                    var recrossVector = VectorUtils.GetCrossProduct(localHostLineVector, XYZ.BasisZ);
                    return VectorUtils.GetCrossProduct(localHostLineVector, recrossVector);
                }
            } catch (Exception) {
            }

            return null;
        }

        /// <summary>
        /// Shifts the point by vectorOffset * offset, casts an unbound line along lineVector and
        /// intersects it with the element. The lowest hit by Z is used, or the highest when top is
        /// set, and only if that hit lies on a planar face; otherwise the original point is
        /// returned without the shift. For example, point (0,0,10) with offset 0.5 along (1,0,0)
        /// and vertical hits at Z 8 and 12 gives (0.5,0,12) for top and (0.5,0,8) otherwise.
        /// </summary>
        protected XYZ CorrectPoint(XYZ point, Element element, XYZ vectorOffset, double offset, XYZ lineVector, bool top) {
            XYZ result = point;

            try {
                var doc = element.Document;

                if (lineVector == null) {
                    lineVector = new XYZ(0, 0, 1);
                }

                var shiftedPoint = point + vectorOffset * offset;

                Line line = LineUtils.NewLineUnbound(shiftedPoint, lineVector);

                List<PointAndElement> points = null;

                var localPoints = PointAndElement.FindIntersectionsMethod(line, element, ref points, true);

                // A second search with the flag false runs only when the first finds nothing.
                if (points.Count == 0) {
                    PointAndElement.FindIntersectionsMethod(line, element, ref points, false);
                }

                var query = from item in points orderby item.Point.Z select new { z = item.Point.Z, item };

                var edlist = query.Select(a => new { a.z, a.item }).ToList();

                var firstRow = edlist.FirstOrDefault();

                if (firstRow != null) {
                    var row = firstRow.item;

                    if (top) {
                        row = edlist.Last().item;
                    }

                    var face = row.AdditionalData as PlanarFace;

                    if (face != null) {
                        result = row.Point;
                    }
                }
            } catch (Exception) {
            }

            return result;
        }

        /// <summary>
        /// Only rectangular ducts and cable trays overwrite the vectors: height from HeigthVector
        /// and offset from WidthVector. Every other element keeps the vectors passed in.
        /// </summary>
        protected void CorrectHeightAndOffsetVectorsForMEPCurves(Element element, ref XYZ heightVector, ref XYZ offsetVector) {
            try {
                if (element != null && element is MEPCurve) {
                    MEPCurve mepCurve = element as MEPCurve;
                    if (mepCurve != null && IfToGetWHFromConnectors(mepCurve)) {
                        var vectors = MepCurveWidthHeightVectors.GetMepCurveWHVectorsByPositiveDirection(mepCurve);

                        heightVector = vectors.HeigthVector;
                        offsetVector = vectors.WidthVector;
                    }
                }
            } catch {
            }
        }

        /// <summary>
        /// Same test as CorrectHeightAndOffsetVectorsForMEPCurves, but the vectors are returned
        /// instead of written; null when the element does not qualify or an error occurs.
        /// </summary>
        protected MepCurveWHVectors GetWHFromConnectors(Element element) {
            try {
                if (element != null && element is MEPCurve) {
                    MEPCurve mepCurve = element as MEPCurve;
                    if (mepCurve != null && IfToGetWHFromConnectors(mepCurve)) {
                        return MepCurveWidthHeightVectors.GetMepCurveWHVectorsByPositiveDirection(mepCurve);
                    }
                }
            }
            catch {
            }

            return null;
        }

        /// <summary>
        /// True for a Duct whose connector shape is rectangular and for any CableTray; round or
        /// oval ducts and every other MEPCurve give false.
        /// </summary>
        public static bool IfToGetWHFromConnectors(MEPCurve mepCurve) {
            try {
                if (mepCurve != null) {
                    if (mepCurve is Duct) {
                        var shape = ConnectorUtils.GetShape(mepCurve);

                        if (shape == ConnectorProfileType.Rectangular) {
                            return true;
                        }
                    } else if (mepCurve is CableTray) {
                        return true;
                    }
                }
            } catch {
            }

            return false;
        }

        /// <summary>
        /// Writes the same slope to two parameters: one named by the localized label of the
        /// built-in pipe slope, and one named "Slope". relatedElement is only checked for null.
        /// </summary>
        public static void CopySlopeFromHost(FamilyInstance hanger, Autodesk.Revit.DB.Element relatedElement, Curve oCurve) {
            try {
                if (hanger != null && relatedElement != null && oCurve != null) {
                    var slopeBltInParameterName = LabelUtils.GetLabelFor(BuiltInParameter.RBS_PIPE_SLOPE);
                    var slopeParameterName = "Slope";
                    var slope = CalculateSlopeInPercents(oCurve);
                    ParameterUtilsAc.SetParameterValue(hanger, slopeBltInParameterName, slope);
                    ParameterUtilsAc.SetParameterValue(hanger, slopeParameterName, slope);
                }
            } catch {
            }
        }

        /// <summary>
        /// The ratio that counts is rise over horizontal run, because the division by curve length
        /// is overwritten. For example, a rise of 1 over a horizontal distance of 50 gives 0.02.
        /// The result is rounded to three decimals, and errors give 0.
        /// </summary>
        private static double CalculateSlopeInPercents(Curve oCurve) {
            try {
                var localHostLineVector = VectorUtils.GetVectorOfCurveByXY(oCurve);
                var point0 = CurveUtils.GetEndPoint(oCurve, 0);
                var point1 = CurveUtils.GetEndPoint(oCurve, 1);
                var height = Math.Abs(point1.Z - point0.Z);
                double ratio = height / oCurve.Length;
                ratio = height / PointUtils.GetXYZWithZ(point0, 0).DistanceTo(PointUtils.GetXYZWithZ(point1, 0));

                // When the curve's own direction differs from its XY-based vector, the endpoints
                // are swapped so that the sign refers to the XY-based direction. The value is
                // positive when the far end is higher.
                if (!VectorUtils.GetVectorOfCurve(oCurve).IsAlmostEqualTo(localHostLineVector)) {
                    var temp = point0;
                    point0 = point1;
                    point1 = temp;
                }

                if (point1.Z > point0.Z) {
                    ratio = 1 * ratio;
                } else {
                    ratio = -1 * ratio;
                }

                return Math.Round(ratio, 3);

            } catch {
            }

            return 0;
        }

        /// <summary>
        /// First tries to have insertedElement cut connectTo as a void. If connectTo cannot take a
        /// void cut, or the call throws, it falls back to a solid-solid cut when
        /// CanElementCutElement allows one. Failures in the fallback are ignored.
        /// </summary>
        public static void CutConnected(Element connectTo, Element insertedElement) {
            bool unsuccessfull = false;

            try {
                if (InstanceVoidCutUtils.CanBeCutWithVoid(connectTo)) {
                    InstanceVoidCutUtils.AddInstanceVoidCut(insertedElement.Document, connectTo, insertedElement);
                } else {
                    unsuccessfull = true;
                }
            } catch {
                unsuccessfull = true;
            }

            if (unsuccessfull) {
                try {
                    CutFailureReason reason = CutFailureReason.None;

                    if (SolidSolidCutUtils.CanElementCutElement(connectTo, insertedElement, out reason)) {
                        SolidSolidCutUtils.AddCutBetweenSolids(insertedElement.Document, connectTo, insertedElement, false);
                    }
                } catch {
                }
            }
        }

        public bool Modless = false;
        protected bool _relatedElementsParametersChanged = false;

        /// <summary>
        /// Returns a table with a single Element-typed column, "ElementObject", holding the
        /// selected elements whose category matches cat and that pass elementFilter when one is
        /// given. A null cat gives an empty table, and an error keeps only the rows added so far.
        /// </summary>
        public static DataTable GetSelectedElementsDataTable(UIDocument uiDoc, Predicate<Element> elementFilter, Category cat) {
            DataTable table = new DataTable();
            table.Columns.Add("ElementObject", typeof(Element));

            try {
                List<Element> elements = SelectionUtils.GetSelectionElements(uiDoc);

                foreach (Element el in elements) {
                    if (cat != null && el.Category != null && el.Category.Id == cat.Id) {
                        if (elementFilter != null) {
                            if (elementFilter(el)) {
                                table.Rows.Add(new object[]{el});
                            }
                        } else {
                            table.Rows.Add(new object[]{el});
                        }
                    }
                }
            } catch {
            }

            return table;
        }
    }
}
