/*
 * Places Revit family instances next to related model elements according to per-component
 * insertion rules, then hands each related and inserted pair to a ParameterChanger.
 * InsetElements_new is the entry point. It builds the related-element table from a grid, walks the
 * selected component rows, resolves each row's rule configuration and dispatches to a
 * rule-specific placement method. Each placement method appends related and inserted pairs to one
 * shared InsertedElementData. InsetElementsLineFace_new spaces instances along each related
 * element's straight location line, and InsetElementPoint2SpatialElement places a single instance
 * beside a wall inside a given room within a sub-transaction. The field _relatedElements1 is
 * filled by InsetElements_new and read by the placement methods, and most steps swallow their
 * exceptions so that one failing element or row does not stop the rest.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;
using BelveTra.Revit.Extentions.InsertElements.InsertElements;
using BelveTra.Revit.Extentions.MEP.Common;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using static BelveTra.Revit.UnitUtilities.UnitsToApiConversionExtensionMethods;
using BelveTra.Revit.Extentions.VB;
namespace BelveTra.Revit.Extentions.VB
{
    public partial class ElementInserRules : BelveTra.Revit.Extentions.InsertElements.InsertElements.ElementInserRules
    {

        /// <summary>
        /// Places one instance of oFamilySymbol at distance offset from the wall, on whichever side
        /// of the wall lies inside room. It then turns the instance to face like
        /// relatedFamilyInstance and sets its elevation. The result comes back through
        /// oFamilyInstance. The open sub-transaction is handed by reference to CheckIfInBoundery
        /// together with the instance rather than being committed here.
        /// </summary>
        private void InsetElementPoint2SpatialElement(UIApplication uiApp, FamilySymbol oFamilySymbol, XYZ insertionPoint, FamilyInstance relatedFamilyInstance, Wall wall, SpatialElement room, Line line, double offset, double elevation, ref FamilyInstance oFamilyInstance)
        {
            // insertionPoint is projected onto line first; when GetPointProjected returns null the
            // method ends with oFamilyInstance untouched.
            XYZ projectionPoint = ProjectionUtils.GetPointProjected(line, insertionPoint);
            if (projectionPoint is null)
                return;

            SpatialElement roomSearch = default;
            // The first candidate point is the projected point moved by offset along the wall's
            // normalized orientation. Example: an orientation of (0,2,0) normalizes to (0,1,0), so
            // an offset of 0.5 gives projected point + (0,0.5,0).
            XYZ pointToSearch = wall.Orientation.Normalize();
            pointToSearch = projectionPoint + pointToSearch * offset;
            // The phase of relatedFamilyInstance is passed to both room lookups, so both sides are
            // searched in the same phase.
            var phase = PhaseUtils.GetPhase(relatedFamilyInstance);
            var se = SpatialElementUtils.GetSpatialElementAtPoint(uiApp.ActiveUIDocument.Document, phase, pointToSearch, false);
            // Rooms are matched by UniqueId with a binary, case-sensitive comparison (the false
            // argument), not by object reference.
            if (se is object && Operators.CompareString(se.UniqueId, room.UniqueId, false) == 0)
            {
                roomSearch = se;
            }
            else
            {
                // The second candidate mirrors the first to the other side of the wall.
                // pointToSearch keeps this point even when it does not match, but a mismatch
                // leaves roomSearch null and the method returns below.
                pointToSearch = wall.Orientation.Normalize() * -1d;
                pointToSearch = projectionPoint + pointToSearch * offset;
                se = SpatialElementUtils.GetSpatialElementAtPoint(uiApp.ActiveUIDocument.Document, phase, pointToSearch, false);
                if (se is object)
                {
                    if (Operators.CompareString(se.UniqueId, room.UniqueId, false) == 0)
                        roomSearch = se;
                }
            }

            // Past this check, pointToSearch is the side point that lies in room, and it becomes
            // the placement point of the new instance.
            if (roomSearch is null)
                return;
            // Placement, rotation and elevation all run inside this sub-transaction; if Start does
            // not report Started, nothing is placed.
            var subTransaction = new SubTransaction(uiApp.ActiveUIDocument.Document);

            if (subTransaction.Start() == TransactionStatus.Started)
            {

                // Set insert component
                oFamilyInstance = CreateFamilyInstanceUtils.NewFamilyInstance(uiApp.ActiveUIDocument.Document, pointToSearch, oFamilySymbol, LevelUtils.Level(room), Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                // Regenerating lets the Location and FacingOrientation read next reflect the new
                // instance; a failed regeneration is ignored and the steps go on.
                try
                {
                    uiApp.ActiveUIDocument.Document.Regenerate();
                }
                catch (Exception ex)
                {
                }

                // Rotate component
                var insertPoint = ((LocationPoint)oFamilyInstance.Location).Point;
                // Despite its name, refDown points up (+Z). It serves both as the test direction
                // for vertical facings and as the normal of the plane on which the turning angle
                // is measured.
                var refDown = new XYZ(0d, 0d, 1d);
                // The rotation axis is a vertical line through the instance's insertion point, 10
                // internal units long; only its position and direction matter for the rotation.
                var refVector = LineUtils.NewLineBound(insertPoint, new XYZ(insertPoint.X, insertPoint.Y, insertPoint.Z + 10d));
                var faceVector = oFamilyInstance.FacingOrientation.Normalize();
                var targetVector = relatedFamilyInstance.FacingOrientation.Normalize();
                double angle;
                // A target facing within 0.001 rad of straight up or straight down has no usable
                // horizontal direction, so the wall's orientation is used instead. Example: a
                // facing of (0,0,-1) gives AngleTo of π, and π - π = 0 < 0.001.
                if (Math.Abs(targetVector.AngleTo(refDown)) < 0.001 | Math.Abs(Math.PI - targetVector.AngleTo(refDown)) < 0.001)
                    targetVector = wall.Orientation.Normalize();
                // AngleOnPlaneTo returns the counterclockwise angle about +Z from the new facing
                // to the target, in the range 0 to 2π. Example: facing (1,0,0) and target (0,1,0)
                // give π/2.
                angle = faceVector.AngleOnPlaneTo(targetVector, refDown);

                TransformationUtils.RotateElement(oFamilyInstance, refVector, angle, true);

                // Set level offset
                ParameterUtilsAc.SetParameterValue(oFamilyInstance, BuiltInParameter.INSTANCE_ELEVATION_PARAM, elevation);
                // A second regeneration applies the elevation change before CheckIfInBoundery
                // runs; errors here are ignored too.
                try
                {
                    uiApp.ActiveUIDocument.Document.Regenerate();
                }
                catch (Exception ex)
                {
                }

                // Check if in boundery
                CheckIfInBoundery(uiApp, ref subTransaction, ref oFamilyInstance, line);
            }
        }


        /// <summary>
        /// Places elements for every row of selectedComponets whose Id is positive, using that
        /// component's rule against the related elements. All placed pairs are gathered in one
        /// InsertedElementData and returned. relatedElements is passed by ref, but only its
        /// DataSource is read here.
        /// </summary>
        internal InsertedElementData InsetElements_new(DataGridView selectedComponets, ref DataGridView relatedElements, UIApplication uiApp)
        {
            // When the grid view has a row filter, only the filtered rows are copied into
            // _relatedElements1 through DefaultView.ToTable; otherwise the bound table itself is
            // used. The placement methods below read _relatedElements1.
            var relatedElementsTable = (DataTable)relatedElements.DataSource;
            if (!string.IsNullOrEmpty(relatedElementsTable.DefaultView.RowFilter))
                _relatedElements1 = relatedElementsTable.DefaultView.ToTable();
            else
                _relatedElements1 = relatedElementsTable;

            // REVIT ADDIN

            if (GlobalConstantsIE.IsSmartHangers)
            {
                // In this mode the related elements are rebuilt from the active document's
                // selection, filtered by the controller's element filter and category, and they
                // replace whatever the grid supplied.
                _controler.LeaveSelectedComponents = true;
                _relatedElements1 = GetSelectedElementsDataTable(uiApp.ActiveUIDocument, _controler.AllowElementFilter, _controler.Category);
            }
            // REVIT ADDIN


            _uiApp = uiApp; // used for Debug purpose

            // Store data
            var insertElementData = new InsertedElementData();
            var familySymbols = new HashSet<FamilySymbol>();

            // Get Family Symbol
            {
                // First pass over the component rows: only rows whose rule is
                // FaceLocationPointIBySelection reach the element lookup, and any FamilySymbol
                // found is put into familySymbols.
                var componentRows = selectedComponets.Rows;
                int i;
                var lastRowIndex = componentRows.Count - 1;
                for (i = 0; i <= lastRowIndex; i++)
                {
                    var drComponent = selectedComponets.Rows[i];
                    int idSymbol = Conversions.ToInteger(drComponent.Cells["Id"].Value);
                    var rci = _controler.GetRulesConfigurationItem(idSymbol);
                    var rule = rci.Rule;
                    if (rule != ElementInserRulesType.FaceLocationPointIBySelection)
                        continue;
                    if (Conversions.ToInteger(drComponent.Cells["Id"].Value) > 0)
                    {

                        // Set found SymboldFamily
                        object[] argArgs1 = new object[] { uiApp.ActiveUIDocument.Document, drComponent.Cells["Id"].Value };
                        bool[] argCopyBack1 = new bool[] { false, true };
                        // CollectorUtils.GetElement is reached by late binding. argCopyBack1 marks
                        // the Id argument as by-reference, so if the call changes it, the new
                        // value is written back into the row's Id cell.
                        object lrElement = NewLateBinding.LateGet(null, typeof(BelveTra.ElementUtils.CollectorUtils), "GetElement", argArgs1, null, null, argCopyBack1);
                        if (argCopyBack1[1])
                            drComponent.Cells["Id"].Value = RuntimeHelpers.GetObjectValue(argArgs1[1]);
                        var element = (Element)lrElement;
                        if (element is FamilySymbol)
                        {
                            var familySymbol = (FamilySymbol)element;
                            familySymbols.Add(familySymbol);
                        }
                    }
                }
            }

            // Take each compoent
            int j = 0;
            {
                var componentRows = selectedComponets.Rows;
                int i;
                var lastRowIndex = componentRows.Count - 1;
                // Second pass places elements. Each row has its own try, so a failure in one
                // component leaves the following rows to run. Rows with an Id that is not positive
                // place nothing but still get the regenerate and refresh at the end.
                for (i = 0; i <= lastRowIndex; i++)
                {
                    var drComponent = selectedComponets.Rows[i];
                    try
                    {

                        // If Family Symbol is Chosen
                        if (Conversions.ToInteger(drComponent.Cells["Id"].Value) > 0)
                        {
                            int idSymbol = Conversions.ToInteger(drComponent.Cells["Id"].Value);
                            // A positive Id may resolve to a FamilySymbol, placed by rule, or a
                            // GroupType, placed by location point. Any other element places
                            // nothing but still reaches the parameter step below.
                            var element = CollectorUtils.GetElement(uiApp.ActiveUIDocument.Document, idSymbol);
                            if (element is FamilySymbol)
                            {
                                var familySymbol = (FamilySymbol)element;
                                var rci = _controler.GetRulesConfigurationItem(idSymbol);
                                // _ruleParameterSet is a field set per row, so it also supplies
                                // the Group flag read after the switch.
                                _ruleParameterSet = _controler.GetParameterSetFromRulesConfiguration(rci);

                                // REVIT ADDIN
                                if (familySymbol is null) // Sometimes it is null
                                    continue;
                                // REVIT ADDIN



                                int itemsBefore = insertElementData.Items?.Count ?? 0;

                                // Insert
                                switch (rci.Rule)
                                {
                                    // Dispatch on the row's rule. A rule without a case here, such
                                    // as FaceLocationPointIBySelection, places nothing for this
                                    // row.
                                    case ElementInserRulesType.ElementsInWall:
                                        {
                                                InsetElementsElementsInWall(uiApp, _ruleParameterSet, familySymbol, insertElementData, rci);
                                            break;
                                        }

                                    case ElementInserRulesType.ElementsUnderWindow:
                                        {
                                        // The HostType cell is passed as text only to the
                                        // under-window and room-boundary rules.
                                        InsetElementsUnderWindowsPower_new(uiApp, insertElementData, familySymbol, _ruleParameterSet, Conversions.ToString(drComponent.Cells["HostType"].Value));
                                        break;
                                    }

                                    // RoomBoundary and RoomBoundaryCustom share one placement
                                    // method; any difference between them is left to the parameter
                                    // set.
                                    case ElementInserRulesType.RoomBoundary:
                                    case ElementInserRulesType.RoomBoundaryCustom:
                                        {
                                        InsetElementsRoomBoundary_new(uiApp, insertElementData, familySymbol, _ruleParameterSet, Conversions.ToString(drComponent.Cells["HostType"].Value));
                                        break;
                                    }

                                    case ElementInserRulesType.LightSwitch:
                                        {
                                        InsetElementsNearDoors_new(uiApp, insertElementData, familySymbol, _ruleParameterSet);
                                        break;
                                    }

                                    case ElementInserRulesType.Plintus:
                                        {
                                        InsetElementsPlintus_new(uiApp, insertElementData, familySymbol, _ruleParameterSet);
                                        break;
                                    }

                                    case ElementInserRulesType.FaceLocationPoint:
                                        {
                                        InsetElementsRoomLocationPoint_new(uiApp, familySymbol, insertElementData, "", _ruleParameterSet);
                                        break;
                                    }

                                    case ElementInserRulesType.LineFaceIntersection:
                                        {
                                        InsetElementsFaceLocationCurveIntersection_new(uiApp, familySymbol, insertElementData, _ruleParameterSet);
                                        break;
                                    }
                                    case ElementInserRulesType.Hosted:
                                        {
                                            InsetElementsCeiling(uiApp, familySymbol, insertElementData, rci);
                                        break;
                                    }

                                    case ElementInserRulesType.ColumnConnection:
                                        {
                                        InsetElementsColumnConnection_new(uiApp, familySymbol, insertElementData, _ruleParameterSet);
                                        break;
                                    }

                                    // FaceLocationPointFace and FaceLocationPointTopFace call the
                                    // same method and differ only in the first flag, false versus
                                    // true.
                                    case ElementInserRulesType.FaceLocationPointFace:
                                        {
                                        InsetElementsPointFace(uiApp, familySymbol, insertElementData, false, true, true);
                                        break;
                                    }

                                    case ElementInserRulesType.FaceLocationPointTopFace:
                                        {
                                        InsetElementsPointFace(uiApp, familySymbol, insertElementData, true, true, true);
                                        break;
                                    }

                                    // Plus50mm passes top = false and Minus50mm passes top = true.
                                    // Inside InsetElementsLineFace_new the rule also selects which
                                    // recalculated location curve is used.
                                    case ElementInserRulesType.FaceLocationPointPlus50mm:
                                        {
                                        InsetElementsLineFace_new(uiApp, _ruleParameterSet, familySymbol, insertElementData, false, true, rci);
                                        break;
                                    }

                                    case ElementInserRulesType.FaceLocationPointMinus50mm:
                                        {
                                        InsetElementsLineFace_new(uiApp, _ruleParameterSet, familySymbol, insertElementData, true, true, rci);
                                        break;
                                    }

                                    case ElementInserRulesType.FaceLocationPointHorizontalMinus50mm:
                                        {
                                        InsetElementsVerticalLineFace_new(uiApp, _ruleParameterSet, familySymbol, insertElementData, false, true, rci);
                                        break;
                                    }

                                    case ElementInserRulesType.FaceLocationCurve:
                                        {
                                        InsetElementsLine_new(uiApp, _ruleParameterSet, familySymbol, insertElementData);
                                        break;
                                    }

                                    case ElementInserRulesType.FaceLocationCurveSplit:
                                        {
                                        InsetElementsLineWithSplit(uiApp, _ruleParameterSet, familySymbol, insertElementData);
                                        break;
                                    }
                                }

                                // Grouping takes only the items placed by this row, although
                                // insertElementData is shared across the loop.
                                bool isToGroup = _ruleParameterSet.GetValueBoolean("Group");
                                // Skip(itemsBefore) keeps only the items this row added. Example:
                                // with 4 items before the switch and 7 after, the group gets the
                                // last 3. A failing NewGroup is ignored.
                                if (isToGroup == true)
                                {
                                    try
                                    {
                                        var elementIds = new List<ElementId>();
                                        foreach (var oElementData in insertElementData.Items.Skip(itemsBefore))
                                            elementIds.Add(oElementData.InsertedElement.Id);
                                        var group = uiApp.ActiveUIDocument.Document.Create.NewGroup(elementIds);
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            }
                            else if (element is GroupType)
                            {
                                var groupType = (GroupType)element;
                                try
                                {
                                    InsetElementsLocationPoint(uiApp, groupType, insertElementData);
                                }
                                catch (Exception ex)
                                {
                                }
                            }

                            // Modify related element's parameter accoring to rule parameter
                            try
                            {
                                // Items accumulates across rows, so on each row this block passes
                                // every pair collected so far, earlier rows' pairs included, to
                                // the changer.
                                if (insertElementData is object)
                                {
                                    if (insertElementData.Items is object)
                                    {
                                        if (insertElementData.Items.Count > 0)
                                        {
                                            DocumentRefreshUtils.RegenerateWithRefreshActiveView(uiApp); // Need Regenerate before ParameterChange.Change
                                            // The changer is built from _relatedElements1. When it
                                            // reports no parameter names, each pair is changed
                                            // under the AdskModelProperties group with the flag
                                            // true; otherwise the flag is false.
                                            var parameterChanger = new ParameterChanger(_relatedElements1, true);
                                            var paramNames = parameterChanger.GetParametersNames();
                                            if (paramNames is null || paramNames.Count == 0)
                                            {
                                                foreach (var iedi in insertElementData.Items)
                                                    parameterChanger.Change(iedi.RelatedElement, iedi.InsertedElement, GroupTypeId.AdskModelProperties, true);
                                            }
                                            else // Insert as Shared Parameters
                                            {
                                                foreach (var iedi in insertElementData.Items)
                                                    parameterChanger.Change(iedi.RelatedElement, iedi.InsertedElement, false);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                        try
                        {
                            uiApp.ActiveUIDocument.Document.Regenerate();
                        }
                        catch (Exception ex)
                        {
                        }
                        // The active view is refreshed after every row, so that row's placements
                        // show before the next row starts.
                        uiApp.ActiveUIDocument.RefreshActiveView();
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            // The shared data is returned even when rows failed; it holds the pairs that were
            // added before each failure.
            return insertElementData;
        }

        /// <summary>
        /// Finds the rules configuration item for a grid row. The Rule cell's combo box data source
        /// is searched for the row whose RuleGuid equals the cell's value.
        /// </summary>
        private RulesConfigurationItem GetRulesConfigurationItem(DataGridViewRow drComponent)
        {
            try
            {
                DataGridViewComboBoxCell cbcRule = (DataGridViewComboBoxCell)drComponent.Cells["Rule"];
                DataTable dtRules = (DataTable)cbcRule.DataSource;
                object ruleValue = drComponent.Cells["Rule"].Value;
                // A null cell value is looked up as Guid.Empty. A value of another type throws in
                // the cast, and the catch below turns that into null.
                Guid g = ruleValue == null ? Guid.Empty : (Guid)ruleValue;
                var rows = from y in dtRules.AsEnumerable()
                           where y.Field<Guid>("RuleGuid") == g
                           select (nx: y, RulesConfigurationItem: y.Field<RulesConfigurationItem>("RulesConfigurationItem"));

                // Exactly one match is required. Zero or several matches fall through to null; for
                // example, two table rows sharing the guid give a Count() of 2.
                if (rows.Count() == 1)
                {
                    foreach (var x in rows)
                        return x.RulesConfigurationItem;
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }


        /// <summary>
        /// Places instances of oFamilySymbol at points laid out along the straight location line of
        /// each related element and records each pair in oElementSet. Layout, justification, end
        /// extension and offset come from oRuleParameterSet. top is passed on to CorrectPoint and
        /// InsetElementPointFace, and rci is attached to every instance through HangersManager.
        /// </summary>
        public void InsetElementsLineFace_new(UIApplication uiApp, RuleParameterSet oRuleParameterSet, FamilySymbol oFamilySymbol, InsertedElementData oElementSet, bool top, bool rewriteParameters, RulesConfigurationItem rci)
        {
            var parameterChanger = new ParameterChanger(_relatedElements1, true);
            // SEExtension is used as the same distance from the start and from the end of the
            // line. It and Offset are in document units until they are converted.
            double seOffset = oRuleParameterSet.GetValueDouble("SEExtension", 0d);
            string layoutStr = oRuleParameterSet.GetValueString("LayoutRule");
            string layoutValueStr = oRuleParameterSet.GetValueString("LayoutRuleValue");
            string justificationStr = oRuleParameterSet.GetValueString("Justification");
            double offset = oRuleParameterSet.GetValueDouble("Offset", 0d);
            double offsetInternal = offset.Document_Length_DUT_ToApi(uiApp.ActiveUIDocument.Document);
            // LayoutRule and Justification are stored as integer strings and cast directly to the
            // enums; non-numeric text throws here, before any element is processed.
            var layoutRule = (LayoutRule)Conversions.ToInteger(layoutStr);
            var justification = (Justification)Conversions.ToInteger(justificationStr);
            double layoutValue = 0d;
            int layoutNumber = 0;
            bool isSpacing = false;
            // FixedSpacing supplies a spacing and leaves layoutNumber at 0. FixedNumber supplies a
            // count and sets isSpacing. Any other layout rule leaves spacing 0, count 0 and
            // isSpacing false. Example: FixedNumber with "3" gives layoutNumber 3 and isSpacing
            // true.
            switch (layoutRule)
            {
                case LayoutRule.FixedSpacing:
                    {
                        layoutValue = Conversions.ToDouble(layoutValueStr);
                        break;
                    }
                case LayoutRule.FixedNumber:
                    {
                        layoutNumber = Conversions.ToInteger(layoutValueStr);
                        isSpacing = true;
                        break;
                    }
            }
            double fromStart = seOffset;
            double fromEnd = seOffset;
            // The end distances and spacing are converted to internal units once here and reused
            // for every element.
            double fromStartInternal = fromStart.Document_Length_DUT_ToApi(uiApp.ActiveUIDocument.Document);
            double fromEndInternal = fromEnd.Document_Length_DUT_ToApi(uiApp.ActiveUIDocument.Document);
            double layoutSpacingInternal = layoutValue.Document_Length_DUT_ToApi(uiApp.ActiveUIDocument.Document);

            // Take each element
            foreach (DataRow dr in _relatedElements1.Rows)
            {
                // Each related element has its own try, so a failure skips only the rest of that
                // element.
                try
                {

                    // Take Curve
                    var oElement = (Element)dr["ElementObject"];

                    // REVIT ADDIN
                    if (canTakeControl)
                    {
                        // When canTakeControl is set, the first row goes to the debug routine and
                        // the whole method returns without placing anything.
                        CreateFunctionForDebug(oElement, oFamilySymbol);
                        return;
                    }

                    // Elements not in the active UI document, and elements without a location, are
                    // skipped.
                    if (!DocumentUtils.IsActiveUIDocument(uiApp, oElement.Document))
                        continue;

                    if (oElement.Location is null)
                        continue;

                    Curve oLocationCurve = null;
                    // Plus50mm takes the curve recalculated to the bottom; Minus50mm and every
                    // other rule take the plain recalculated curve.
                    if (rci.Rule == ElementInserRulesType.FaceLocationPointMinus50mm)
                        oLocationCurve = BelveTra.ElementUtils.GeometryUtils.LocationExtensionUtils.GetLocationCurveCurveRecalculated(oElement);
                    else if (rci.Rule == ElementInserRulesType.FaceLocationPointPlus50mm)
                        oLocationCurve = BelveTra.ElementUtils.GeometryUtils.LocationExtensionUtils.GetLocationCurveCurveRecalculatedToBottom(oElement);
                    else
                    {
                        oLocationCurve = BelveTra.ElementUtils.GeometryUtils.LocationExtensionUtils.GetLocationCurveCurveRecalculated(oElement);
                        
                    }
                    if (oLocationCurve is null)
                        continue;
                    // Only straight lines go on; arcs and other curve types are skipped.
                    if (oLocationCurve is Line == false)
                        continue;

                    // Calculate vectors
                    var vectorOfCurve = VectorUtils.GetVectorOfCurveByXY(oLocationCurve); // vector of curve by x y
                    // Crossing the line's XY direction with +Z gives a horizontal vector at right
                    // angles to the line. Example: direction (1,0,0) gives (1,0,0) × (0,0,1) =
                    // (0,-1,0).
                    var refVector = vectorOfCurve.CrossProduct(new XYZ(0d, 0d, 1d)).Normalize(); // face direction vector

                    // Calculate points
                    double startDistance = 0d;
                    double endDistance = 0d;
                    // The points come from the end distances, layout count or spacing and
                    // justification; a null list skips the element.
                    var points = GetPointsOnLineByRuleParameters(oElement, oLocationCurve, fromStartInternal, fromEndInternal, isSpacing, layoutNumber, layoutSpacingInternal, justification, ref startDistance, ref endDistance);
                    if (points is null)
                        continue;
                    var wh = GetWHFromConnectors(oElement);
                    // One guid per related element is shared by all instances placed on it and is
                    // handed to HangersManager.AddRule.
                    string guid = Guid.NewGuid().ToString();
                    foreach (var pointOnLine in points)
                    {
                        var pt = pointOnLine;
                        var lineVector = GetLineVector(oLocationCurve, pt);
                        // refVector is declared outside the point loop, so a correction made here
                        // carries into later points of the same element, while lineVector is
                        // recomputed for each point.
                        if ((wh is object))
                            wh.CorrectHeightAndOffsetVectors(ref lineVector, ref refVector);

                        // Correct point
                        pt = CorrectPoint(pt, oElement, refVector, offsetInternal, lineVector, top);

                        // Place family instance
                        Face topFace = default;
                        // The point has already been shifted by CorrectPoint using the offset and
                        // face vector; the instance is placed at it with the line's direction at
                        // that point.
                        var familyInstance = InsetElementPointFace(uiApp, oElement, oFamilySymbol, pt, top, ref topFace, lineVector);
                        try
                        {
                            uiApp.ActiveUIDocument.Document.Regenerate();
                        }
                        catch (Exception ex)
                        {
                        }

                        // Azimuth
                        RotateFamilyInstance(oElement, familyInstance, true);

                        // REVIT ADDIN
                        rci.RuleParameters = oRuleParameterSet;
                        // rci.RuleParameters is overwritten with this call's parameter set before
                        // the rule is attached, so the record carries the settings used for this
                        // placement.
                        HangersManager.AddRule(familyInstance, oElement, rci, guid);


                        // If connector exists
                        var setPoint = ProceedConnect2Category(ref familyInstance, oRuleParameterSet, oLocationCurve);

                        // Reverse if needed
                        FlipFamilyInstanceWorkPlane(oElement, familyInstance);

                        // The pair is recorded only after rotation, connection and flipping. An
                        // exception in an earlier step leaves the instance placed but unrecorded
                        // and skips the element's remaining points.
                        oElementSet.AddItem(oElement, familyInstance);
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

    }
}
