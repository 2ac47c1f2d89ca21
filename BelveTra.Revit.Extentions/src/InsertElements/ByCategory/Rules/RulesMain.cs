/*
 * Chooses and runs an insertion rule for a family symbol, and places that symbol under windows in
 * walls, using the rooms or spaces found on either side of the wall. The constructor reads the
 * selected rule configuration from the element's additional properties. GetRuleObject maps the
 * rule type to an IRule, and InsertElements runs it, turning any failure into false. The static
 * InsetUnderWindow2SpatialElement finds the window's host wall. It uses
 * HaveSingleSpatialElementOnLocationPoint to decide whether to insert and whether to flip
 * outright, and NeedFlip4SpatialElement to turn the new instance toward the adjoining spatial
 * element.
 */
using BelveTra.Revit.Extentions.InsertElements.InsertElements;
using System.Collections.Generic;
using BelveTra.ElementExtentions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.Interfaces;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.Rules;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.Geometry;

namespace BelveTra.Revit.Extentions.InsertElements.ByCategory.Rules
{
    public class RulesMain
    {
        private readonly ElementInfoCS _elementInfo4Symbol;                    // по данном из этих объектов вновь вставляемый элемент
        private readonly RulesConfigurationItem _rulesConfigurationItem;        // объект правил - берем из _elementInfo
        /// <summary>
        /// Passed unchanged to the rule's Init together with _elementInfo4Symbol.
        /// </summary>
        private readonly List<ElementInfoCS> _relatedElements;
        private readonly FamilySymbol _familySymbol;                            // The instantiated familySymbol contain the same object as _elementInfo.Element 

        public RulesMain(ElementInfoCS elementInfo, List<ElementInfoCS> relatedElements)
        {
            _elementInfo4Symbol = elementInfo;
            object obj = elementInfo.AdditionalProperties.GetValue(FamilySymbolController.SelectedConfigurationRule_ParameterName);

            // as gives null when the property holds another type; GetRuleObject then throws on the
            // null, and InsertElements catches it and reports false.
            _rulesConfigurationItem = obj as RulesConfigurationItem;
            _familySymbol = elementInfo.Element as FamilySymbol;
            _relatedElements = relatedElements;
        }

        /// <summary>
        /// Create an implementation of IRule for this category
        /// </summary>
        /// <returns></returns>
        public IRule GetRuleObject()
        {
            // Only UnderWindowsPower has an implementation; every other rule type yields null.
            switch (_rulesConfigurationItem.Rule)
            {
                case ElementInserRulesType.UnderWindowsPower:
                    return (new UnderWindowsPower()).Init(_elementInfo4Symbol, _relatedElements);
                default:
                    return null;
            }
            
        }

        public bool InsertElements()
        {
            try
            {
                IRule obj = GetRuleObject();
                // A null rule from GetRuleObject makes this call throw, so unsupported rule types
                // also end up as false through the catch.
                return obj.Execute();
            }
            catch
            {
                return false;
            }
        }

        public static void InsetUnderWindow2SpatialElement(
            FamilySymbol symbol,
            FamilyInstance oWindows, 
            RuleParameterSet oRuleParameterSet, 
            ref FamilyInstance familyInstance)
        {
            try
            {
                Document document = symbol.Document;
                Wall wall = null;

                // For a generic model nested in another family, the wall is the host of its parent
                // instance; for a window it is the window's own host.
                if (oWindows.Category.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel)
                {
                    if (oWindows.SuperComponent != null)
                    {
                        if (oWindows.SuperComponent is FamilyInstance fi) wall = fi.Host as Wall;
                    }
                }
                if (oWindows.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                {
                    wall = oWindows.Host as Wall;
                }

                // Neither case found a wall, so nothing is inserted and familyInstance keeps
                // whatever the caller passed in.
                if (wall == null) return;

                bool blFlip = false;
                List<SpatialElement> spatialElements = null;
                // The probe returns true only when a spatial element lies behind the window
                // (against the wall orientation) and none lies in front. If both sides are
                // occupied, the instance is placed and then flipped. If only the front side or
                // neither side is occupied, the method returns without inserting.
                if (!HaveSingleSpatialElementOnLocationPoint(oWindows, wall.Orientation.Normalize(), wall.Width, ref spatialElements))
                {
                    if (spatialElements.Count == 2) blFlip = true;
                    else return;
                }

                XYZ point = LocationUtils.GetLocationPointPoint(oWindows);
                // The new instance lands in the ref argument at once, so a later failure swallowed
                // by the outer catch still leaves the caller holding it.
                familyInstance = CreateFamilyInstanceUtils.NewFamilyInstance(
                    document,
                    point,
                    symbol,
                    wall,
                    LevelUtils.Level(oWindows),
                    StructuralType.NonStructural);
                // Regenerating brings the new instance up to date before its parameters are read
                // and set below.
                DocumentRefreshUtils.RegenerateDocument(document);
                // set phase
                try
                {
                    // The new instance takes the window's phase as its created phase; a missing
                    // parameter or a failed Set is ignored.
                    ParameterUtilsAc.GetParameter(familyInstance, BuiltInParameter.PHASE_CREATED).Set(PhaseUtils.GetPhase(oWindows).Id);
                }
                catch
                {
                    // Used try-catch because any problem with PHASE_Created is not critical. The elements will be inserted
                }
                DocumentRefreshUtils.RegenerateDocument(document);
                // set elevation
                Parameter parameter = ParameterUtilsAc.GetParameter(familyInstance, BuiltInParameter.INSTANCE_ELEVATION_PARAM);
                if (parameter != null)
                {
                    if (parameter.StorageType == StorageType.Double)
                    {
                        // Elevation comes from the rule parameter set, 0 when absent, and is
                        // written only when the parameter stores a double.
                        double dElevation = oRuleParameterSet.GetValueDouble("Elevation", 0);
                        parameter.Set(dElevation);
                    }
                }
                // set flip 
                if (blFlip)
                {
                    // Both sides have a spatial element here, so the instance is turned around
                    // without testing its facing.
                    familyInstance.flipFacing();
                    familyInstance.flipHand();
                }
                else
                {
                    // Here the instance is flipped only when nothing lies in front of its facing
                    // direction and a spatial element lies behind it.
                    if (NeedFlip4SpatialElement(familyInstance, familyInstance.FacingOrientation.Normalize(), wall.Width))
                    {
                        familyInstance.flipFacing();
                        familyInstance.flipHand();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Probes one point delta along vector and one delta against it, in the instance's document
        /// and phase. Example: location (10,0,0), vector (0,1,0) and delta 0.5 probe (10,0.5,0)
        /// first, then (10,-0.5,0). Returns true only when the front probe misses and the back
        /// probe hits; exceptions give false.
        /// </summary>
        public static bool NeedFlip4SpatialElement(FamilyInstance familyInstance, XYZ vector, double delta)
        {
            try
            {
                SpatialElement spatialElement = null;
                XYZ point = LocationUtils.GetLocationPointPoint(familyInstance);
                Document document = familyInstance.Document;
                XYZ point1 = point + (vector * delta);
                Phase phase = PhaseUtils.GetPhase(familyInstance);

                spatialElement = SpatialElementUtils.GetSpatialElementAtPoint(document, phase, point1, true);
                if (spatialElement != null) return false;
                point1 = point - (vector * delta);
                spatialElement = SpatialElementUtils.GetSpatialElementAtPoint(document, phase, point1, true);
                if (spatialElement != null) return true;
            }
            catch {}
            return false;
        }


        /// <summary>
        /// Uses the same two probes as NeedFlip4SpatialElement, but also collects each hit in
        /// foundSE, front first. The result is true only for a back hit with no front hit. Both
        /// hits, a lone front hit, no hits and exceptions all give false, and the caller tells
        /// these cases apart by foundSE.Count.
        /// </summary>
        public static bool HaveSingleSpatialElementOnLocationPoint(Element element, XYZ vector, double delta, ref List<SpatialElement> foundSE)
        {
            try
            {
                SpatialElement spatialElement = null;
                // The list is created before any lookup, so the caller's Count check finds a list
                // even when a later lookup throws.
                foundSE = new List<SpatialElement>();
                bool bResult = false;

                XYZ point = LocationUtils.GetLocationPointPoint(element);
                Document document = element.Document;
                XYZ point1 = point + (vector * delta);
                Phase phase = PhaseUtils.GetPhase(element);

                spatialElement = SpatialElementUtils.GetSpatialElementAtPoint(document, phase, point1, true);
                if (spatialElement != null)
                {
                    bResult = true;
                    SpatialElement foundSpatialElement = SpatialElementUtils.GetSpatialElementAtPoint(document, phase, point1, true);
                    foundSE.Add(foundSpatialElement);
                }
                point1 = point - (vector * delta);
                spatialElement = SpatialElementUtils.GetSpatialElementAtPoint(document, phase, point1, true);
                if (spatialElement != null)
                {
                    SpatialElement foundSpatialElement = SpatialElementUtils.GetSpatialElementAtPoint(document, phase, point1, true);
                    foundSE.Add(foundSpatialElement);
                    // Reached with bResult false only when the front probe missed, which makes
                    // this the single true outcome.
                    if (!bResult) return true;
                }
            }
            catch {}
            return false;
        }

    }
}
