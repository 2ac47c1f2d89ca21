/*
 * Places family instances into or along host elements according to a rule parameter set, and
 * supplies the geometry that placement needs. The lintel path turns the rows of the inherited
 * _relatedElements1 table into elements and hands them, with family, type and top-elevation
 * settings, to BeamUtils.Insert. The in-wall path reads elevation, offset, extension and layout
 * settings, converts the lengths for the active document, and dispatches on the configured host
 * type to an InsetElements2Wall variant. Two helpers compute geometry: one spreads points along a
 * curve by a fixed count or a fixed spacing under a justification, resolving the start/end
 * extension option from the inherited _ruleParameterSet once per caller-held variable; the other
 * derives start and end points around a family instance along a line's direction.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Data;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using static BelveTra.Revit.Extentions.Calculate.Heating.RadiatorParameters;
using BelveTra.Revit.Extentions.Common.Controls.RoomData.HellperClasses;
using BelveTra.MepUtils;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.InsertElements.InsertElements;
using BelveTra.ElementExtentions;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;

namespace BelveTra.Revit.Extentions.VB
{
    public partial class ElementInserRules : BelveTra.Revit.Extentions.InsertElements.InsertElements.ElementInserRules
    {
        /// <summary>
        /// Gathers the target elements and inserts lintel beams for all of them in one
        /// BeamUtils.Insert call; rule values are looked up with the integer value of each
        /// RuleParameterName as the key, unlike the name keys used by InsetElementsElementsInWall.
        /// </summary>
        public void InsetElementsLintel(UIApplication uiApp, HashSet<FamilySymbol> oFamilySymbolSet, ElementSet oElementSet, RuleParameterSet oRuleParameterSet)
        {
            // Duplicate entries, as the HashSet judges equality, are added once.
            HashSet<Element> elements = new HashSet<Element>();
            foreach (DataRow oRow in _relatedElements1.Rows)
            {
                // A row whose ElementObject column is missing or holds something other than an
                // Element, such as DBNull, throws on the cast and is skipped silently, so the
                // insert goes on with the rows that did convert.
                try
                {
                    Element e = (Element)oRow["ElementObject"];
                    elements.Add(e);
                }
                catch (Exception ex)
                {
                }
            }
            // The key is the enum's numeric value written as a string, not its member name; a rule
            // set stored under names would not match here.
            string beamFamilyName = oRuleParameterSet.GetValueString(((int)RuleParameterName.FamilyName).ToString());
            string symbolName = oRuleParameterSet.GetValueString(((int)RuleParameterName.LintelTypeName).ToString());
            bool fixTopHostElevation = oRuleParameterSet.GetValueBoolean(((int)RuleParameterName.FixTopHostElevation).ToString());
            BeamUtils.Insert(uiApp, elements, oFamilySymbolSet, beamFamilyName, symbolName, fixTopHostElevation);
        }

        #region new

        /// <summary>
        /// Returns points along oCurve by raw (non-normalized) curve parameter, between the start
        /// parameter less startExtention and the end parameter plus endExtention. With fixNumber it
        /// spreads number points evenly; otherwise it steps by distance from the side the
        /// justification picks and writes the leftover length to rest. segmentLength receives the
        /// step used. The extensions are applied as parameter values, so they act as lengths only
        /// where the curve's raw parameter measures length. Any exception yields null.
        /// </summary>
        private List<XYZ> GetPointsOnLine_new(Curve oCurve, double startExtention, double endExtention, bool fixNumber, int number, double distance, Justification _justification, ref double rest, ref double segmentLength, ref SEExtensionOption optSE)
        {
            try
            {
                // optSE is ref, so the rule parameter lookup runs only while the caller's variable
                // is still Unknown; the recursive call below reuses the resolved value.
                if (optSE == SEExtensionOption.Unknown) optSE = GetSEExtensionOption();
                double startParameter = oCurve.GetEndParameter(0);
                double endParameter = oCurve.GetEndParameter(1);
                // startPoint and endPoint are taken at the extended parameters before any
                // single-point narrowing below, so CorrectEndPoints always receives the fully
                // extended ends.
                double startP = startParameter - startExtention;
                double endP = endParameter + endExtention;
                XYZ startPoint = oCurve.Evaluate(startP, false);
                XYZ endPoint = oCurve.Evaluate(endP, false);
                // For a single fixed point, Left drops the end extension and Right drops the start
                // extension, so only the extension on the justified side counts in the span.
                if (fixNumber && number == 1)
                {
                    if (_justification == Justification.Left) endP = endParameter;
                    else if (_justification == Justification.Right) startP = startParameter;
                }
                // Span in parameter units; half of it gives the midpoint used by Center and
                // CenterInside.
                double parametersDif = Math.Abs(endP - startP);
                List<XYZ> pointsOnCurve = new List<XYZ>();
                //калі праганяем праз колькасць>
                if (fixNumber)
                {
                    // Example: startP 0, endP 8, number 5 gives a step of 2 and points at 0, 2, 4,
                    // 6, 8. With number 1 the double division by zero gives an infinite step (no
                    // exception when the span is nonzero), so the loop below adds one point and
                    // stops.
                    segmentLength = parametersDif / (number - 1);
                    double point = startP;
                    // Picks where the single point sits: the middle of the span for Center and
                    // CenterInside, the start for Left.
                    if (number == 1)
                    {
                        if (_justification == Justification.Center || _justification == Justification.CenterInside)
                        {
                            point = startP + parametersDif / 2;
                        }
                        else if (_justification == Justification.Left)
                        {
                            point = startP;
                            endP = endParameter;
                        }
                        else if (_justification == Justification.Right)
                        {
                            // For Right the single point sits on the extended end, and endP is
                            // kept at that point so the loop adds it on the first pass.
                            point = endP;
                            endP = point;
                        }
                    }
                    // The 1000 cap bounds the loop if the step is tiny or zero; the 0.001
                    // tolerance keeps a last point landing on endP from being dropped when the
                    // summed steps overshoot it by rounding.
                    for (int i = 0; i < 1000; i++)
                    {
                        if (point > endP + 0.001) break;
                        XYZ p = oCurve.Evaluate(point, false);
                        pointsOnCurve.Add(p);
                        point += segmentLength;
                    }
                    // Hands the points, the fully extended ends and the extension option to
                    // CorrectEndPoints, which may alter the list through the ref.
                    CorrectEndPoints(ref pointsOnCurve, startPoint, endPoint, optSE);
                    return pointsOnCurve;
                }
                else
                {
                    // Spacing mode: segmentLength is the given distance, and CorrectJustification
                    // may change both the justification and optSE before the points are laid out.
                    segmentLength = distance;
                    XYZ startCenteredPoint = null;
                    XYZ endCenteredPoint = null;

                    CorrectJustification(oCurve, ref _justification, ref optSE);

                    switch (_justification)
                    {
                        // Steps forward from the extended start; the last point lands at or before
                        // endP and rest is the straight-line distance from it to the curve point
                        // at endP. Example: span 0 to 10 with distance 3 gives 0, 3, 6, 9 and rest
                        // 1. rest keeps its prior value if the 1000 cap ends the loop first.
                        case Justification.Left:
                            {
                                double p = startP;
                                for (int i = 0; i < 1000; i++)
                                {
                                    if (p > endP + 0.001)
                                    {
                                        rest = (pointsOnCurve[pointsOnCurve.Count - 1]).DistanceTo(oCurve.Evaluate(endP, false));
                                        break;
                                    }
                                    XYZ point = oCurve.Evaluate(p, false);
                                    pointsOnCurve.Add(point);
                                    p += segmentLength;
                                }
                                break;
                            }
                        // Mirror of Left: steps backward from the extended end, so the list runs
                        // from end toward start, and rest is measured from the last point to the
                        // curve point at startP.
                        case Justification.Right:
                            {
                                double p = endP;
                                for (int i = 0; i < 1000; i++)
                                {
                                    if (p < startP - 0.001)
                                    {
                                        rest = (pointsOnCurve[pointsOnCurve.Count - 1]).DistanceTo(oCurve.Evaluate(startP, false));
                                        break;
                                    }
                                    XYZ point = oCurve.Evaluate(p, false);
                                    pointsOnCurve.Add(point);
                                    p -= segmentLength;
                                }
                                break;
                            }
                        // Fills from both ends toward the midpoint m, from the start up to just
                        // below m and from the end down to just above m, remembering the innermost
                        // point of each half. In this case these points serve only to count; the
                        // final layout comes from the recursive call below.
                        case Justification.CenterInside:
                            {
                                double m = startP + parametersDif / 2;
                                double p = startP;
                                XYZ point;
                                for (int i = 0; i < 1000; i++)
                                {
                                    // The 0.001 margin keeps a point that falls on m out of both
                                    // halves.
                                    if (p > m - 0.001) break;
                                    point = oCurve.Evaluate(p, false);
                                    pointsOnCurve.Add(point);
                                    startCenteredPoint = point;
                                    p += segmentLength;
                                }
                                p = endP;
                                for (int i = 0; i < 1000; i++)
                                {
                                    if (p < m + 0.001) break;
                                    point = oCurve.Evaluate(p, false);
                                    pointsOnCurve.Add(point);
                                    endCenteredPoint = point;
                                    p -= segmentLength;
                                }
                                break;
                            }
                        // Lays points from the midpoint toward the end, then from one step before
                        // the midpoint toward the start, so the list is not in curve order: m,
                        // m+d, m+2d, then m−d, m−2d. Example: span 0 to 10, distance 3 gives 5, 8,
                        // then 2.
                        case Justification.Center:
                            {
                                double m = startP + parametersDif / 2;
                                double p = m;
                                for (int i = 0; i < 1000; i++)
                                {
                                    if (p > endP + 0.001) break;
                                    XYZ point = oCurve.Evaluate(p, false);
                                    pointsOnCurve.Add(point);
                                    p += segmentLength;
                                }
                                p = m - segmentLength;
                                for (int i = 0; i < 1000; i++)
                                {
                                    if (p < startP - 0.001) break;
                                    XYZ point = oCurve.Evaluate(p, false);
                                    pointsOnCurve.Add(point);
                                    p -= segmentLength;
                                }
                                break;
                            }
                    }
                    // Turns the CenterInside count into an evenly spread fixed-number layout over
                    // the full span, adding one point when the gap left between the two halves is
                    // wider than the spacing. Example: span 0 to 10, distance 3: the halves give
                    // 0, 3 and 10, 7, four points; the inner gap 7−3 = 4 exceeds 3, so five points
                    // are respaced at 2.5: 0, 2.5, 5, 7.5, 10.
                    if (_justification == Justification.CenterInside && !fixNumber)
                    {
                        int newCount = pointsOnCurve.Count;
                        if (startCenteredPoint.DistanceTo(endCenteredPoint) > distance) newCount = pointsOnCurve.Count + 1;
                        // restFlag is a local, so the recursive call cannot change the caller's
                        // rest; the fixed-number branch does not write its rest argument.
                        double restFlag = rest == 0 ? -1 : 0;
                        // With fixNumber true the call takes the fixed-count branch, which does
                        // not recurse again, and it overwrites segmentLength with the evenly
                        // spread step.
                        return GetPointsOnLine_new(oCurve, startExtention, endExtention, true, newCount, distance, Justification.Left, ref restFlag, ref segmentLength, ref optSE);
                    }
                    CorrectEndPoints(ref pointsOnCurve, startPoint, endPoint, optSE);
                    return pointsOnCurve;
                }
            }
            catch (Exception ex)
            {
            }
            // Reached only after an exception; callers get null rather than a partial list.
            return null;
        }
        /// <summary>
        /// Reads the start/end extension option from the inherited _ruleParameterSet, not from a
        /// set passed to the caller. A missing parameter or a value Convert.ToInt32 rejects falls
        /// back to AtFirst; any integer that parses is cast to the enum without a range check.
        /// </summary>
        private SEExtensionOption GetSEExtensionOption()
        {
            try
            {
                RuleParameter ruleSEParameter = _ruleParameterSet.GetRuleParameter("SEExtensionOption");
                if (ruleSEParameter != null)
                {
                    return (SEExtensionOption)Convert.ToInt32(ruleSEParameter.ValueString);
                }
            }
            catch (Exception ex) { }
            return SEExtensionOption.AtFirst;
        }
        /// <summary>
        /// Reads the placement settings from oRuleParameterSet, converts them, and dispatches by
        /// the configured host type and the distribution combination to a placement routine; a host
        /// type or combination that matches no branch inserts nothing.
        /// </summary>
        private void InsetElementsElementsInWall(UIApplication uiApp, RuleParameterSet oRuleParameterSet, FamilySymbol oFamilySymbol, InsertedElementData oElementSet, RulesConfigurationItem oRulesConfigurationItem)
        {
            // Keys here are the enum member names from Enum.ToString, such as "Elevation", not the
            // numeric keys the lintel method uses.
            double valH = oRuleParameterSet.GetValueDouble(RuleParameterName.Elevation.ToString());
            double valHOffset = oRuleParameterSet.GetValueDouble(RuleParameterName.Offset.ToString());
            double valSEextentions = oRuleParameterSet.GetValueDouble(RuleParameterName.SEExtension.ToString());
            string strDistributionBy = oRuleParameterSet.GetValueString(RuleParameterName.DistributionBy.ToString());
            string strDistributionOn = oRuleParameterSet.GetValueString(RuleParameterName.DistributionOn.ToString());
            string strLayoutDirection = oRuleParameterSet.GetValueString(RuleParameterName.LayoutDirection.ToString());
            string strLayoutRule = oRuleParameterSet.GetValueString(RuleParameterName.LayoutRule.ToString());
            string strLayoutRuleValue = oRuleParameterSet.GetValueString(RuleParameterName.LayoutRuleValue.ToString());
            string strJustification = oRuleParameterSet.GetValueString(RuleParameterName.Justification.ToString());
            string strGroup = oRuleParameterSet.GetValueBoolean(RuleParameterName.Group.ToString()).ToString();
            // Elevation, offset and start/end extension pass through Document_Length_DUT_ToApi for
            // the active document before use; the layout value gets the same conversion below only
            // when it is a distance.
            double stepH = valH.Document_Length_DUT_ToApi(uiApp.ActiveUIDocument.Document);
            double stepHOffset = valHOffset.Document_Length_DUT_ToApi(uiApp.ActiveUIDocument.Document);
            double stepSeExtention = valSEextentions.Document_Length_DUT_ToApi(uiApp.ActiveUIDocument.Document);
            // Stored values are integer strings; a non-numeric value throws FormatException out of
            // this method, since nothing here catches it.
            DistributionBy distributionBy = (DistributionBy)Convert.ToInt32(strDistributionBy);
            DistributionOn distributionOn = (DistributionOn)Convert.ToInt32(strDistributionOn);
            LayoutRule layoutRule = (LayoutRule)Convert.ToInt32(strLayoutRule);
            LayoutDirection layoutDirection = (LayoutDirection)Convert.ToInt32(strLayoutDirection);
            Justification justification = (Justification)Convert.ToInt32(strJustification);
            // rest carries the converted spacing for FixedDistance and oneNumber the count for
            // FixedNumber; the one the rule does not set stays 0, and both stay 0 for any other
            // rule.
            double rest = 0;
            int oneNumber = 0;
            switch (layoutRule)
            {
                case LayoutRule.FixedDistance:
                    double dist = Convert.ToDouble(strLayoutRuleValue);
                    rest = dist.Document_Length_DUT_ToApi(uiApp.ActiveUIDocument.Document);
                    break;
                case LayoutRule.FixedNumber:
                    oneNumber = Convert.ToInt32(strLayoutRuleValue);
                    break;
            }
            // Each host type maps the same settings combinations to the same calls, except that
            // the single-instance curve case needs HostAxisLine for child walls and floors but
            // AxisLine for framing, columns and railings.
            switch (oRulesConfigurationItem.InsertFamilyType)
            {
                case HostType.ChildWall_3:
                    // The single-instance overload is chosen only for a fixed count of exactly 1;
                    // its ref outputs go into fresh locals and are dropped after the call.
                    if (distributionBy == DistributionBy.Curve && distributionOn == DistributionOn.HostAxisLine && layoutRule == LayoutRule.FixedNumber && oneNumber == 1)
                    {
                        FamilyInstance fi = null; Line l = null; List<DocumentInfo> DIL = null;
                        InsetElements2Wall(uiApp, oElementSet, oFamilySymbol, stepSeExtention, stepH, stepHOffset, justification, oRulesConfigurationItem.InsertFamilyType, layoutDirection, null, ref fi, ref l, ref DIL);
                    }
                    else if (distributionBy == DistributionBy.Room && distributionOn == DistributionOn.CenterLine) InsetElements2Wall(uiApp, ref oElementSet, oFamilySymbol, stepSeExtention, stepH, stepHOffset, justification, oRulesConfigurationItem.InsertFamilyType, layoutRule, oneNumber, rest, layoutDirection);
                    else if (distributionBy == DistributionBy.RoomPerimeter && distributionOn == DistributionOn.AxisLine && layoutRule == LayoutRule.FixedDistance) InsetElements2WallByRoomPerimeter(uiApp, oElementSet, oFamilySymbol, stepSeExtention, stepH, stepHOffset, justification, oRulesConfigurationItem.InsertFamilyType, layoutRule, oneNumber, rest, layoutDirection);
                    break;
                case HostType.ChildFloor_2:
                    if (distributionBy == DistributionBy.Curve && distributionOn == DistributionOn.HostAxisLine && layoutRule == LayoutRule.FixedNumber && oneNumber == 1)
                    {
                        FamilyInstance fi = null; Line l = null; List<DocumentInfo> DIL = null;
                        InsetElements2Wall(uiApp, oElementSet, oFamilySymbol, stepSeExtention, stepH, stepHOffset, justification, oRulesConfigurationItem.InsertFamilyType, layoutDirection, null, ref fi, ref l, ref DIL);
                    }
                    else if (distributionBy == DistributionBy.Room && distributionOn == DistributionOn.CenterLine) InsetElements2Wall(uiApp, ref oElementSet, oFamilySymbol, stepSeExtention, stepH, stepHOffset, justification, oRulesConfigurationItem.InsertFamilyType, layoutRule, oneNumber, rest, layoutDirection);
                    else if (distributionBy == DistributionBy.RoomPerimeter && distributionOn == DistributionOn.AxisLine && layoutRule == LayoutRule.FixedDistance) InsetElements2WallByRoomPerimeter(uiApp, oElementSet, oFamilySymbol, stepSeExtention, stepH, stepHOffset, justification, oRulesConfigurationItem.InsertFamilyType, layoutRule, oneNumber, rest, layoutDirection);
                    break;
                // From here on the single-instance curve case matches on AxisLine rather than
                // HostAxisLine.
                case HostType.StructuralFraming_0:
                    if (distributionBy == DistributionBy.Curve && distributionOn == DistributionOn.AxisLine && layoutRule == LayoutRule.FixedNumber && oneNumber == 1)
                    {
                        FamilyInstance fi = null; Line l = null; List<DocumentInfo> DIL = null;
                        InsetElements2Wall(uiApp, oElementSet, oFamilySymbol, stepSeExtention, stepH, stepHOffset, justification, oRulesConfigurationItem.InsertFamilyType, layoutDirection, null, ref fi, ref l, ref DIL);
                    }
                    else if (distributionBy == DistributionBy.Room && distributionOn == DistributionOn.CenterLine) InsetElements2Wall(uiApp, ref oElementSet, oFamilySymbol, stepSeExtention, stepH, stepHOffset, justification, oRulesConfigurationItem.InsertFamilyType, layoutRule, oneNumber, rest, layoutDirection);
                    else if (distributionBy == DistributionBy.RoomPerimeter && distributionOn == DistributionOn.AxisLine && layoutRule == LayoutRule.FixedDistance) InsetElements2WallByRoomPerimeter(uiApp, oElementSet, oFamilySymbol, stepSeExtention, stepH, stepHOffset, justification, oRulesConfigurationItem.InsertFamilyType, layoutRule, oneNumber, rest, layoutDirection);
                    break;
                case HostType.StructuralColumn_1:
                    if (distributionBy == DistributionBy.Curve && distributionOn == DistributionOn.AxisLine && layoutRule == LayoutRule.FixedNumber && oneNumber == 1)
                    {
                        FamilyInstance fi = null; Line l = null; List<DocumentInfo> DIL = null;
                        InsetElements2Wall(uiApp, oElementSet, oFamilySymbol, stepSeExtention, stepH, stepHOffset, justification, oRulesConfigurationItem.InsertFamilyType, layoutDirection, null, ref fi, ref l, ref DIL);
                    }
                    else if (distributionBy == DistributionBy.Room && distributionOn == DistributionOn.CenterLine) InsetElements2Wall(uiApp, ref oElementSet, oFamilySymbol, stepSeExtention, stepH, stepHOffset, justification, oRulesConfigurationItem.InsertFamilyType, layoutRule, oneNumber, rest, layoutDirection);
                    else if (distributionBy == DistributionBy.RoomPerimeter && distributionOn == DistributionOn.AxisLine && layoutRule == LayoutRule.FixedDistance) InsetElements2WallByRoomPerimeter(uiApp, oElementSet, oFamilySymbol, stepSeExtention, stepH, stepHOffset, justification, oRulesConfigurationItem.InsertFamilyType, layoutRule, oneNumber, rest, layoutDirection);
                    break;
                // Railings have no room-perimeter branch, so RoomPerimeter settings insert nothing
                // for them.
                case HostType.Railing_5:
                    if (distributionBy == DistributionBy.Curve && distributionOn == DistributionOn.AxisLine && layoutRule == LayoutRule.FixedNumber && oneNumber == 1)
                    {
                        FamilyInstance fi = null; Line l = null; List<DocumentInfo> DIL = null;
                        InsetElements2Wall(uiApp, oElementSet, oFamilySymbol, stepSeExtention, stepH, stepHOffset, justification, oRulesConfigurationItem.InsertFamilyType, layoutDirection, null, ref fi, ref l, ref DIL);
                    }
                    else if (distributionBy == DistributionBy.Room && distributionOn == DistributionOn.CenterLine) InsetElements2Wall(uiApp, ref oElementSet, oFamilySymbol, stepSeExtention, stepH, stepHOffset, justification, oRulesConfigurationItem.InsertFamilyType, layoutRule, oneNumber, rest, layoutDirection);
                    break;
            }
        }
        /// <summary>
        /// Computes a start point and an end point along line's direction around
        /// relatedFamilyInstance's location point, spanning the instance's insHeight plus
        /// horizontalOffset on each side; the justification picks the start and the layout
        /// direction the way to the end. On any exception both outputs are set to null.
        /// </summary>
        private void GetStartEndPoints(UIApplication uiApp, Justification _justification, BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutDirection _layoutDirection, FamilyInstance relatedFamilyInstance, Line line, double horizontalOffset, ref XYZ pointStart, ref XYZ pointEnd)
        {
            try
            {
                XYZ wallDirectionVector;
                XYZ wallCenter = relatedFamilyInstance.GetLocationPointPoint();
                Justification justinfication = _justification;
                double insWidth = 0; double insHeight = 0;
                // The helper fills height before width; insHeight is the extent laid along the
                // line.
                RoomWalls.GetWidthAndHeight(relatedFamilyInstance, ref insHeight, ref insWidth);
                XYZ direct1;
                XYZ direct2;
                XYZ vLeft = null;
                XYZ vRight = null;
                XYZ lineEndSp = null;
                XYZ lineEndEp = null;
                lineEndSp = new XYZ(line.GetEndPoint(0).X, line.GetEndPoint(0).Y, line.GetEndPoint(0).Z);
                lineEndEp = new XYZ(line.GetEndPoint(1).X, line.GetEndPoint(1).Y, line.GetEndPoint(1).Z);
                // Only the line's direction is used; its position and length do not affect the
                // result.
                wallDirectionVector = (lineEndEp - lineEndSp).Normalize(); //chyrapidad sceny
                direct1 = wallDirectionVector;
                direct2 = wallDirectionVector * -1; //pravaja scena
                // vLeft sits half the extent plus the offset ahead of the centre along the line,
                // vRight the same distance behind. Example: insHeight 0.8 and offset 0.1 put them
                // 0.5 either side of the centre, 1.0 apart.
                XYZ vCenter3Left = wallCenter + direct1 * (insHeight / 2 + horizontalOffset);
                XYZ vCenter3Rught = wallCenter + direct2 * (insHeight / 2 + horizontalOffset);
                // The two coincide only when half the height plus the offset is zero, such as
                // offset −0.4 with height 0.8; Center is then forced and the start is the centre
                // itself.
                if (Math.Abs(vCenter3Left.DistanceTo(vCenter3Rught)) < 0.001) justinfication = Justification.Center;
                vLeft = new XYZ(vCenter3Left.X, vCenter3Left.Y, vCenter3Left.Z);
                vRight = new XYZ(vCenter3Rught.X, vCenter3Rught.Y, vCenter3Rught.Z);
                double distanceLeftRight = vLeft.DistanceTo(vRight);

                // Continuing the example with centre c and direction d: Left and CenterInside
                // start at c+0.5d, Right at c−0.5d, Center at c. A justification outside these
                // cases leaves pointStart as the caller passed it.
                switch (justinfication)
                {
                    case Justification.Left:
                    case Justification.CenterInside:
                        pointStart = vLeft; break;
                    case Justification.Right:
                        pointStart = vRight; break;
                    case Justification.Center:
                        // The midpoint of vLeft and vRight is the centre, as they are symmetric
                        // about it; the check avoids building a line between two coinciding
                        // points.
                        if (Math.Abs(vLeft.DistanceTo(vRight)) < 0.001)
                            pointStart = vLeft;
                        else
                        {
                            Line lineL = LineUtils.NewLineBound(vLeft, vRight);
                            pointStart = lineL.GetMiddlePointOfCurve();
                        }
                        break;
                }
                // Reverse flips only the direction toward the end point; the start point does not
                // move.
                if (_layoutDirection == LayoutDirection.Reverse) wallDirectionVector = wallDirectionVector * -1;
                // The end is the full left-to-right length from the start. In the example, Left
                // gives c+0.5d to c+1.5d, Right gives c−0.5d to c+0.5d, and Left with Reverse
                // gives c+0.5d to c−0.5d.
                pointEnd = pointStart + wallDirectionVector * distanceLeftRight;
            }
            catch (Exception ex)
            {
                // Both outputs are null after a failure, even if pointStart had already been set.
                pointStart = null; pointEnd = null;
            }
        }
        #endregion
    }
}
