/*
 * Places or updates radiator family instances under windows and sets their hydraulic parameters,
 * and provides helpers that read this rule's parameter set. InsetElementsUnderWindowsPower_new
 * checks the document, gathers window hosts from GetRows, and asks RadiatorParameters for one data
 * item per radiator to place or reuse. For each item it either places a new instance through the
 * host-type-specific insert methods or retypes an existing one found by its unique id. It then
 * writes the TC factor, flow and pressure drops, and records the pair in persistence data that is
 * serialized once at the end. GetIntersectionCurves and GetDistanceToParameter read the shared
 * _ruleParameterSet and the active document from _uiApp.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.VisualBasic.CompilerServices;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Calculate.Heating;
using BelveTra.Revit.Extentions.Common.Persistence;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;
using BelveTra.Revit.Extentions.InsertElements.InsertElements;
using BelveTra.Revit.Extentions.MEP.Common;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.UnitUtilities;
using Element = Autodesk.Revit.DB.Element;
using Transaction = Autodesk.Revit.DB.Transaction;
using Line = Autodesk.Revit.DB.Line;
using Justification = BelveTra.Revit.Extentions.InsertElements.InsertElements.Justification;
using LayoutDirection = BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.LayoutDirection;
using HostType = BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration.HostType;
using static BelveTra.Revit.UnitUtilities.UnitsToApiConversionExtensionMethods;

namespace BelveTra.Revit.Extentions.VB
{
    public partial class ElementInserRules : BelveTra.Revit.Extentions.InsertElements.InsertElements.ElementInserRules
    {
        /// <summary>
        /// Collects the location curves that may intersect relatedElement, using the rule's
        /// IntersectionFamilyType id in one of three ways. If no element has that id, it searches
        /// by IntersectionCategory. If the id belongs to a GraphicsStyle, it takes model lines
        /// drawn in that style. Otherwise it takes instances of that type. It returns null, not an
        /// empty list, when nothing is found or anything throws, so callers must test for null.
        /// </summary>
        private List<Curve> GetIntersectionCurves(Element relatedElement)
        {
            try
            {
                var intersectionCurves = new List<Curve>();

                var ruleParameterSet = _ruleParameterSet;
                // The stored value is an element id as text; if it cannot be converted to an
                // integer, ToInteger throws and the outer catch turns that into a null result.
                var relatedElementId = ruleParameterSet.GetValueString("IntersectionFamilyType");
                var relatedElementId1 = Conversions.ToInteger(relatedElementId);

                var relatedElement2 = CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document, relatedElementId1);

                // No element has the configured id, so the search falls back to a whole category
                // named in the rule parameters.
                if (relatedElement2 == null)
                {
                    var builtInCategory = default(BuiltInCategory);

                    // Enum.TryParse accepts either a member name or a numeric string; INVALID is
                    // rejected explicitly because it parses successfully but matches nothing.
                    if (Enum.TryParse(ruleParameterSet.GetValueString("IntersectionCategory"),
                        out builtInCategory)
                        && builtInCategory != BuiltInCategory.INVALID)
                    {
                        var boundingBoxXyz = relatedElement.get_BoundingBox(null);

                        if (boundingBoxXyz != null)
                        {
                            var maxDistance =
                                ruleParameterSet.GetValueDouble("IntersectionMaxDistance", 0);

                            // The distance is stored in the document's display length units and is
                            // converted to internal API units before it widens the box.
                            var maxDistance2 = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(maxDistance, _uiApp.ActiveUIDocument.Document);

                            // Only Z is widened, and in both directions. For example, with Min.Z =
                            // 10, Max.Z = 12 and a converted distance of 1, the search runs from Z
                            // 9 to 13, while X and Y stay at the element's own extents.
                            var boundingBoxXyzMin =
                                new XYZ(boundingBoxXyz.Min.X, boundingBoxXyz.Min.Y, boundingBoxXyz.Min.Z - maxDistance2);

                            var boundingBoxXyzMax =
                                new XYZ(boundingBoxXyz.Max.X, boundingBoxXyz.Max.Y, boundingBoxXyz.Max.Z + maxDistance2);

                            var filteredElementCollector =
                                FilteredElementCollectorUtils.GetFilteredElementCollectorByBoundingBoxXYZ(
                                    _uiApp.ActiveUIDocument.Document, boundingBoxXyzMin,
                                    boundingBoxXyzMax, true);

                            filteredElementCollector.OfCategoryId(new ElementId(builtInCategory));
                            // Each element has its own try, so an element whose location curve
                            // cannot be read is skipped without ending the search.
                            foreach (Element element in filteredElementCollector)
                                try
                                {
                                    var curve = LocationUtils.GetLocationCurveCurve(element);

                                    if (curve != null)
                                        intersectionCurves.Add(curve);
                                }
                                catch (Exception projectError)
                                {
                                    ProjectData.SetProjectError(projectError);
                                    ProjectData.ClearProjectError();
                                }
                        }

                        // A valid category that yields no curves still ends in null below.
                        if (intersectionCurves.Count > 0)
                            return intersectionCurves;
                    }

                    return null;
                }

                // The configured id names a line style, so the curves come from model lines drawn
                // with that style, not from a spatial search.
                if (relatedElement2 is GraphicsStyle)
                {
                    var intersectionModelLines = default(List<ModelLine>);
                    if (!string.IsNullOrEmpty(Conversions.ToString(relatedElementId1)))

                        try
                        {
                            GraphicsStyle graphicsStyle = null;

                            var styleId = default(int);
                            styleId = relatedElementId1;
                            var graphicsStyleId = styleId;

                            // An id of -1 is treated as having no style, and the list stays empty.
                            if (graphicsStyleId != -1)
                            {
                                graphicsStyle = (GraphicsStyle) CollectorUtils.GetElement(_uiApp.ActiveUIDocument.Document,
                                    graphicsStyleId);

                                if (graphicsStyle != null)
                                {
                                    intersectionModelLines = GetModelLines(graphicsStyle);

                                    foreach (var intersectionModelLine in intersectionModelLines)
                                    {
                                        var locationCurve = LocationUtils.GetLocationCurveCurve(intersectionModelLine);

                                        if (locationCurve != null)
                                            intersectionCurves.Add(locationCurve);
                                    }
                                }
                            }
                        }
                        catch (Exception projectError)
                        {
                            ProjectData.SetProjectError(projectError);
                            ProjectData.ClearProjectError();
                        }
                }
                else
                {
                    // The configured id names an element type. Elements of its category near
                    // relatedElement are scanned, and only instances of exactly that type are
                    // kept.
                    var boundingBoxXyz = relatedElement.get_BoundingBox(null);

                    if (boundingBoxXyz != null)
                    {
                        var maxDistance =
                            ruleParameterSet.GetValueDouble("IntersectionMaxDistance", 0);

                        var maxDistance2 = UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(maxDistance, _uiApp.ActiveUIDocument.Document);

                        var boundingBoxXyzMin =
                            new XYZ(boundingBoxXyz.Min.X, boundingBoxXyz.Min.Y, boundingBoxXyz.Min.Z - maxDistance2);

                        var boundingBoxXyzMax =
                            new XYZ(boundingBoxXyz.Max.X, boundingBoxXyz.Max.Y, boundingBoxXyz.Max.Z + maxDistance2);

                        var filteredElementCollector =
                            FilteredElementCollectorUtils.GetFilteredElementCollectorByBoundingBoxXYZ(
                                _uiApp.ActiveUIDocument.Document, boundingBoxXyzMin,
                                boundingBoxXyzMax, true);

                        filteredElementCollector.OfCategoryId(relatedElement2.Category.Id);
                        foreach (Element element in filteredElementCollector)
                            try
                            {
                                // GetObjectTypeAsElement resolves the element's type, and its
                                // integer id is compared with the configured id. An element whose
                                // type cannot be resolved throws and is skipped by the inner
                                // catch.
                                var elementTypeId = ElementInfoUtils.GetObjectTypeAsElement(element, (Document) null).Id.IntegerValue;

                                if (elementTypeId == relatedElementId1)
                                {
                                    var curve = LocationUtils.GetLocationCurveCurve(element);

                                    if (curve != null)
                                        intersectionCurves.Add(curve);
                                }
                            }
                            catch (Exception projectError)
                            {
                                ProjectData.SetProjectError(projectError);
                                ProjectData.ClearProjectError();
                            }
                    }
                }

                // Both the style branch and the type branch end here. An empty list becomes null
                // below.
                if (intersectionCurves.Count > 0)
                    return intersectionCurves;
            }
            catch (Exception projectError)
            {
                ProjectData.SetProjectError(projectError);
                ProjectData.ClearProjectError();
            }

            return null;
        }


        /// <summary>
        /// Picks which distance parameter of the instance applies, based on the ConnectionType rule
        /// value. It returns null for any other value, for a missing rule parameter, or for any
        /// exception.
        /// </summary>
        private Parameter GetDistanceToParameter(FamilyInstance oFamilyInstance)
        {
            try
            {
                var ruleParameter = _ruleParameterSet.GetRuleParameter("ConnectionType");

                var valueString = ruleParameter.ValueString;

                // The match is exact and case-sensitive, so "h" or " H" fall through to null.
                switch (valueString)
                {
                    case "H":
                        return ParameterUtilsAc.GetParameter(oFamilyInstance,
                            HangersManager.DistanceToWall_ParameterName);
                    case "V":
                        return ParameterUtilsAc.GetParameter(oFamilyInstance,
                            HangersManager.DistanceToDeck_ParameterName);
                }
            }
            catch (Exception projectError)
            {
                ProjectData.SetProjectError(projectError);
                ProjectData.ClearProjectError();
            }

            return null;
        }

        /// <summary>
        /// Main radiator insertion run for the under-windows rule. The order is fixed: validate,
        /// collect hosts, compute radiator data, then per item place or reuse an instance, set its
        /// parameters, and finally serialize the persistence data. Any early return happens before
        /// anything is placed.
        /// </summary>
        private void InsetElementsUnderWindowsPower_new(UIApplication uiApp, InsertedElementData oElementSet,
            FamilySymbol oFamilySymbol,
            RuleParameterSet oRuleParameterSet, string oHostType)
        {
            // Stops silently when project information cannot be accessed, because the persistence
            // data used later is read from and written to it.
            if (
                !GlobalErrorHandler.IsProjectInformationAccesibile(oFamilySymbol.Document, true))
                return;

            // With an empty host type name this keeps the enum's default value, which selects no
            // placement branch in the switch below.
            var hostType = default(HostType);

            if (!string.IsNullOrEmpty(oHostType))
                hostType = TranslateHostTypeName(oHostType);

            // Only the active UI document can be edited here; any other document shows message100
            // and stops.
            if (!DocumentUtils.IsActiveUIDocument(uiApp, oFamilySymbol.Document))
            {
                UtilitiesVB.ShowMessage("message100");
                return;
            }

            // The run continues only for imperial display units; any other unit system returns
            // without a message.
            if (oFamilySymbol.Document.DisplayUnitSystem != DisplayUnit.IMPERIAL)
                return;

            var rows = GetRows();

            var hosts = new List<Element>();
            foreach (var row in rows)
            {
                // Each row's ElementObject must be a FamilyInstance; any other object makes this
                // cast throw, and nothing in this method catches it.
                var relatedElement = (FamilyInstance) row["ElementObject"];
                // Except for OneSide placement, every host must pass IsActiveUIDocument against
                // the symbol's document. The first failure shows message001 and stops, before any
                // radiator is placed.
                if (hostType != HostType.OneSide
                    && !DocumentUtils.IsActiveUIDocument(oFamilySymbol.Document,
                        relatedElement.Document))
                {
                    UtilitiesVB.ShowMessage("message001");
                    return;
                }

                // AddWindow takes the list by ref and decides itself how the window is added.
                RadiatorParameters.AddWindow(ref hosts, relatedElement);
            }


            var radiatorParameters = new RadiatorParameters(uiApp.ActiveUIDocument.Document);

            var linkedDocumentInformationData =
                ElementExtentions.DocumentInfo.GetLinkedDocumentsInformation(oFamilySymbol.Document);

            radiatorParameters.LinkedDocumentInformationData = linkedDocumentInformationData;

            // The persistence data is initialised with the linked documents information before
            // GetData runs, and it collects every inserted radiator until it is serialized after
            // the loop.
            radiatorParameters.InsertedRadiatorDataPersistenceData =
                InsertedRadiatorDataPersistence.Init(uiApp.ActiveUIDocument.Document,
                    linkedDocumentInformationData, true);


            var lstInserRadiatorData = default(List<RadiatorParameters.InserRadiatorData>);

            var layoutRuleValue = oRuleParameterSet.GetValueString("LayoutRuleValue");

            // Values "2" and "3" set a minimal width of 0.75, while "5" and "4" set 0.65. "2" and
            // "5" pass true and false to GetData, while "3" and "4" pass true and true.
            switch (layoutRuleValue)
            {
                case "2":
                    radiatorParameters.MinimalRadiatorWidthPercent = 0.75;

                    lstInserRadiatorData = radiatorParameters.GetData(oFamilySymbol, hosts, true, false);

                    break;

                case "5":
                    radiatorParameters.MinimalRadiatorWidthPercent = 0.65;

                    lstInserRadiatorData = radiatorParameters.GetData(oFamilySymbol, hosts, true, false);

                    break;

                case "3":
                    radiatorParameters.MinimalRadiatorWidthPercent = 0.75;

                    lstInserRadiatorData = radiatorParameters.GetData(oFamilySymbol, hosts, true, true);

                    break;

                case "4":
                    radiatorParameters.MinimalRadiatorWidthPercent = 0.65;

                    lstInserRadiatorData = radiatorParameters.GetData(oFamilySymbol, hosts, true, true);

                    break;

                default:
                    // Any other value, including null, leaves MinimalRadiatorWidthPercent at
                    // whatever the constructor set and passes false and false.
                    lstInserRadiatorData = radiatorParameters.GetData(oFamilySymbol, hosts, false, false);
                    break;
            }

            // One changer is shared by all items, built over the related-elements collection held
            // by the class.
            var parameterChanger = new ParameterChanger(_relatedElements1, true);

            foreach (var inserRadiatorData in lstInserRadiatorData)
            {
                FamilyInstance radiatorInstance = null;

                // An empty FoundRadiatorUid means no existing radiator was matched, so a new one
                // is placed. Otherwise the existing instance is reused and retyped.
                if (string.IsNullOrEmpty(inserRadiatorData.FoundRadiatorUid))
                {
                    // Only WindowsOpenings and OneSide place anything. For any other host type
                    // radiatorInstance stays null, and the parameter block below runs with null
                    // inside its try, where failures are swallowed.
                    switch (hostType)
                    {
                        case HostType.WindowsOpenings:
                            InsetUnderWindow2SpatialElement(uiApp,
                                (FamilyInstance) inserRadiatorData.RelatedElement,
                                inserRadiatorData.FamilySymbol, oElementSet,
                                oRuleParameterSet, ref radiatorInstance);
                            break;
                        case HostType.OneSide:
                            // The three lengths are read in display units and converted to
                            // internal units below; a missing value defaults to 0.
                            var extension = oRuleParameterSet.GetValueDouble("SEExtension", 0);
                            var elevation = oRuleParameterSet.GetValueDouble("Elevation", 0);
                            var offset = oRuleParameterSet.GetValueDouble("Offset", 0);
                            var justification = oRuleParameterSet.GetValueString("Justification");
                            var layoutDirection =
                                oRuleParameterSet.GetValueString("LayoutDirection");

                            var extension2 =
                                UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(extension, uiApp.ActiveUIDocument.Document);

                            var elevation2 =
                                UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(elevation, uiApp.ActiveUIDocument.Document);

                            var offset2 =
                                UnitsToApiConversionExtensionMethods.Document_Length_DUT_ToApi(offset, uiApp.ActiveUIDocument.Document);

                            // Justification and LayoutDirection are stored as integer text and
                            // cast straight to the enums, so a non-numeric value throws out of
                            // this method.
                            var just = (Justification) Conversions.ToInteger(justification);

                            var layout = (LayoutDirection) Conversions.ToInteger(layoutDirection);

                            Line line = null;
                            // The insert method returns the placed instance and the line it was
                            // laid along through its ref arguments; both are needed for the
                            // rotation below.
                            InsetElements2Wall4SpatialElement(uiApp, oElementSet,
                                inserRadiatorData.FamilySymbol,
                                extension2, elevation2, offset2, just, HostType.OneSide, layout,
                                inserRadiatorData, ref radiatorInstance, ref line, linkedDocumentInformationData);

                            // The model is regenerated after placement and again after rotation,
                            // so later steps see updated geometry.
                            DocumentRefreshUtils.RegenerateDocument(uiApp);

                            // Rotates the new instance by minus pi about the placement line, which
                            // flips its orientation for OneSide placement.
                            TransformationUtils.RotateFamilyInstanceAlongLocationLineAndHandOrientation(
                                _uiApp, line,
                                radiatorInstance, -Math.PI);

                            DocumentRefreshUtils.RegenerateDocument(uiApp);

                            break;
                    }
                }
                else
                {
                    radiatorInstance = (FamilyInstance) CollectorUtils.GetElement(
                        uiApp.ActiveUIDocument.Document,
                        inserRadiatorData.FoundRadiatorUid);

                    // Only a radiator that was found is switched to the symbol chosen by GetData.
                    // A missing one stays null and is handled by the try below.
                    if (radiatorInstance != null)
                        ElementInfoUtils.ChangeTypeId(ref radiatorInstance,
                            inserRadiatorData.FamilySymbol.Id);

                    DocumentRefreshUtils.RegenerateDocument(uiApp.ActiveUIDocument.Document);
                }

                try
                {
                    // Parameter calculations use a RadiatorParameters built on this instance,
                    // separate from the document-level radiatorParameters that gathers persistence
                    // data.
                    var radiatorParams = new RadiatorParameters(radiatorInstance, true);

                    if (parameterChanger != null)
                    {
                        parameterChanger.Change(inserRadiatorData.RelatedElement, radiatorInstance,
                            true);

                        // The flag records that the related elements' parameters were changed
                        // during this run.
                        _relatedElementsParametersChanged = true;
                    }


                    // Records the radiator and its host so that the serialization after the loop
                    // stores the pairing.
                    radiatorParameters.AddInsertedRadiatorData(radiatorInstance,
                        inserRadiatorData.RelatedElement, null);


                    // Flow is derived from the recalculated power and then feeds both
                    // pressure-drop calculations. It is computed once, so the pressure drops still
                    // use it even if writing the Flow parameter fails.
                    var flow = radiatorParams.GetFlow(inserRadiatorData.RecalculatedPower);

                    try
                    {
                        // Each parameter write has its own try, so a family missing one parameter
                        // still receives the others.
                        ParameterUtilsAc.SetParameterValue(radiatorInstance,
                            RadiatorParameters.FactorTC_ParameterName,
                            inserRadiatorData.FactorTC);
                    }
                    catch (Exception projectError)
                    {
                        ProjectData.SetProjectError(projectError);
                        ProjectData.ClearProjectError();
                    }

                    try
                    {
                        ParameterUtilsAc.SetParameterValue(radiatorInstance,
                            RadiatorParameters.Flow_ParameterName, flow);
                        try
                        {
                            // The model is regenerated right after Flow is written, before the
                            // pressure drops are set.
                            uiApp.ActiveUIDocument.Document.Regenerate();
                        }
                        catch (Exception projectError)
                        {
                            ProjectData.SetProjectError(projectError);
                            ProjectData.ClearProjectError();
                        }
                    }
                    catch (Exception projectError)
                    {
                        ProjectData.SetProjectError(projectError);
                        ProjectData.ClearProjectError();
                    }

                    try
                    {
                        // Pressure drop R is computed from the in-memory flow value, not read back
                        // from the parameter.
                        var pressureDropR = radiatorParams.GetPressureDropR(flow);
                        ParameterUtilsAc.SetParameterValue(radiatorInstance,
                            RadiatorParameters.PressureDropR_ParameterName, pressureDropR);
                    }
                    catch (Exception projectError)
                    {
                        ProjectData.SetProjectError(projectError);
                        ProjectData.ClearProjectError();
                    }

                    try
                    {
                        var pressureDropV = radiatorParams.GetPressureDropV(flow);
                        ParameterUtilsAc.SetParameterValue(radiatorInstance,
                            RadiatorParameters.PressureDropV_ParameterName, pressureDropV);
                    }
                    catch (Exception projectError)
                    {
                        ProjectData.SetProjectError(projectError);
                        ProjectData.ClearProjectError();
                    }

                    try
                    {
                        // A final regenerate per radiator applies all parameter writes before the
                        // next item. After the loop the persistence data is serialized once for
                        // the whole run.
                        uiApp.ActiveUIDocument.Document.Regenerate();
                    }
                    catch (Exception projectError)
                    {
                        ProjectData.SetProjectError(projectError);
                        ProjectData.ClearProjectError();
                    }
                }
                catch (Exception projectError)
                {
                    ProjectData.SetProjectError(projectError);
                    ProjectData.ClearProjectError();
                }
            }

            ((ProjectInfoPersistence) radiatorParameters
                .InsertedRadiatorDataPersistenceData).Serialize(false);
        }
    }
}
