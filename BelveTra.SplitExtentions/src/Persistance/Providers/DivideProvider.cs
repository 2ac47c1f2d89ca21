/*
 * Takes a selected part, finds its host wall, floor or footprint roof, works out split positions
 * along the host's profile from a spacing rule or from grids, and draws the profile and split
 * markers with DrawUtils. Divide opens a transaction unless a global one is already started, then
 * hands off to PartDivision. PartDivision builds an ElementInfo through ElementSplitPointsProvider
 * and passes it to CreateDividePartsBySpacingType. That method gets vertical lines from
 * GetSplitCurves, which turns the positions chosen by GetSplitPoints into lines.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.SplitExtentions.Enums;
using BelveTra.SplitExtentions.SplitBusinessLogic;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.ElementUtils;
using Autodesk.Revit.UI;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Selection;
using BelveTra.Revit.Extentions.InsertElements;
using Ac.Mui;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Geometry;
using ElementCategoryFilter = BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter;

namespace BelveTra.SplitExtentions.Persistance.Providers
{
    public class DivideProvider
    {
        /// <summary>
        /// Only PartDivision reads this document, to build its ElementSplitPointsProvider; Divide
        /// and the other methods use the UIDocument passed to them.
        /// </summary>
        UIDocument _uidoc;
        
        public DivideProvider(UIDocument uidoc)
        {
            _uidoc = uidoc;
        }
        
        /// <summary>
        /// Only the first selected part is used; allGrids is handed on to PartDivision.
        /// </summary>
        public void Divide(UIDocument uidoc, SpacingType? spaceType, bool? allGrids = null, SplitSettings splitSettings = null)
        {
            Autodesk.Revit.UI.Selection.Selection selection = uidoc.Selection;

            Document doc = uidoc.Document;

            ElementCategoryFilter categoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_Parts);

            // The query casts every returned element to Part, so the category filter must keep the
            // result to parts or the cast throws.
            List<Part> selectedElements = (from Part e in SelectionUtils.GetSelectedElementsOrPrompt(uidoc, categoryFilter, Localization.GetString("globalMessageSelectPartToSplit")) select e).ToList<Part>();

            if (selectedElements is null || selectedElements.Count == 0)
            {
                return;
            }

            // Any further selected parts are ignored; the split is worked out for the host of this
            // one part.
            Part selectedPart = selectedElements[0];
            Element parentElement = PartUtilities.GetPartParent(selectedPart);

            Transaction transaction = null;

            // A transaction is created only when no global transaction is started, so this command
            // can join an outer operation without nesting; its name is the host's type name
            // followed by its id.
            if (GlobalTransaction.Transaction?.GetStatus() != TransactionStatus.Started)
            {
                transaction = new Transaction(
                parentElement.Document,
                parentElement.GetType().Name + parentElement.Id.ToString());
            }

            transaction?.Start();

            // The exact runtime type is compared, so subclasses of these types do not match; for
            // any other host the transaction is still started and committed with no changes.
            if (parentElement.GetType() == typeof(Wall)
                || parentElement.GetType() == typeof(Floor)
                || parentElement.GetType() == typeof(FootPrintRoof))
            {
                PartDivision(parentElement, selectedPart, uidoc, spaceType, allGrids, splitSettings);
            }

            transaction?.Commit();
        }
        /// <summary>
        /// The split points provider is built with the spacing type when there is one; with no
        /// spacing type it uses its other constructor, which suits the grid path.
        /// </summary>
        public void PartDivision(Element parentElement, Part selectedPart, UIDocument uiDocument, SpacingType? spaceType, bool? allGrids, SplitSettings splitSettings)
        {
            HostObject parentObj = parentElement as HostObject;
            ElementSplitPointsProvider boundProvider = null;

            ElementInfo elementInfo = null;

            if (spaceType.HasValue)
            {
                boundProvider = new ElementSplitPointsProvider(this._uidoc.Document, spaceType.Value);
            }
            else
            {
                boundProvider = new ElementSplitPointsProvider(this._uidoc.Document);
            }

            elementInfo = boundProvider.GetElementInfo(parentObj, spaceType, selectedPart, splitSettings);

            CreateDividePartsBySpacingType(elementInfo, uiDocument, spaceType, allGrids, splitSettings);
        }
        /// <summary>
        /// Each split point becomes one line built from the point and the host's BottomToTop
        /// vector, so the result has as many curves as there are points, and none when the points
        /// are null.
        /// </summary>
        public List<Curve> GetSplitCurves(ElementInfo elementInfo, UIDocument uidoc, SpacingType? spaceType, bool? allGrids, SplitSettings splitSettings = null)
        {
            FrameVectorBase planesCalc = new FrameVectorBase(elementInfo.Parent);

            List<XYZ> splitPoints = new List<XYZ>();
            List<Curve> splitCurves = new List<Curve>();
            splitPoints = GetSplitPoints(elementInfo, uidoc, spaceType, allGrids, splitSettings);

            if (splitPoints == null)
            {
                return new List<Curve>();
            }

            foreach (XYZ point in splitPoints)
            {
                splitCurves.Add(LineUtils.NewLineBound(point, planesCalc.BottomToTop));
            }

            return splitCurves;
        }
        /// <summary>
        /// With no spacing type, the grid flag picks the source: true takes every grid in the
        /// document, false takes selected grids or prompts. With neither value set, no branch
        /// matches and an empty list comes back.
        /// </summary>
        public List<XYZ> GetSplitPoints(ElementInfo elementInfo, UIDocument uidoc, SpacingType? spaceType, bool? allGrids, SplitSettings splitSettings = null)
        {
            Document doc = uidoc.Document;
            FrameVectorBase planesCalc = new FrameVectorBase(elementInfo.Parent);
            ElementSplitPointsProvider boundProvider = new ElementSplitPointsProvider(doc);
             // Settings passed in win; otherwise the stored settings for the document's display
             // unit system are opened.
             SplitSettings currentSplitSettings = splitSettings ?? SplitSettings.Open(doc.DisplayUnitSystem);

            List<XYZ> splitPoints = new List<XYZ>();

            if (!spaceType.HasValue && allGrids.HasValue)
            {
                List<Grid> grids = null;
                if (allGrids.Value)
                {
                    grids = GridSelectionManager.GetAllGrids(doc);
                }
                else
                {
                    grids = GridSelectionManager.GetSelectedGridsOrPrompt(uidoc);
                }

                splitPoints = new SplitPointsByGridsProvider(grids).Provide(elementInfo);
            }
            else
            {
                // These spacing rules share one path: curves from SplitByType are reduced to
                // points by projecting each line's origin onto the profile curve.
                if (spaceType == SpacingType.Start || 
                    spaceType == SpacingType.End || 
                    spaceType == SpacingType.Both || 
                    spaceType == SpacingType.ByMiddle ||
                    spaceType == SpacingType.InMiddle ||
                    spaceType == SpacingType.InHalf ||
                    spaceType == SpacingType.MaximalSpacing)
                {
                    SplitSegmentsByMinimalLengthFixer splitSegmentsFixer = new SplitSegmentsByMinimalLengthFixer(
                        spaceType.Value, currentSplitSettings.MinWallLength, elementInfo.SplitGap);

                    // Only MaximalSpacing uses the maximum stud spacing; every other rule in this
                    // group uses the regular stud spacing.
                    double spacingValue = spaceType == SpacingType.MaximalSpacing ? currentSplitSettings.MaxStudSpacing : currentSplitSettings.StudSpacing;

                    List<Curve> splitCurves = boundProvider.SplitByType(
                        spaceType.Value,
                        spacingValue, 
                        elementInfo.SplitGap, 
                        elementInfo.ProfileCurveByLocationLineParam,
                        splitSegmentsFixer,
                        elementInfo);

                    // Each returned curve must be a Line, because a cast that fails gives null and
                    // reading its Origin then throws.
                    foreach (Curve curve in splitCurves)
                    {
                        splitPoints.Add(
                            ProjectionUtils.GetPointProjected(
                                elementInfo.ProfileCurve,
                                (curve as Line).Origin));
                    }
                }
                else if (spaceType == SpacingType.AroundInserts)
                {
                    splitPoints = boundProvider.ProvideAroundInserts(elementInfo);
                }
                else if (spaceType == SpacingType.MiddleOfInserts)
                {
                    splitPoints = boundProvider.ProvideInMiddleOfInserts(elementInfo);
                }
                else if (spaceType == SpacingType.MiddleBetweenInserts)
                {
                    splitPoints = boundProvider.ProvideInMiddleBetweenInserts(elementInfo);
                }
                else if (spaceType == SpacingType.MiddleOfInsertsAndMiddleBetweenInserts)
                {
                    splitPoints = boundProvider.ProvideMiddleOfInsertsAndInMiddleBetweenInserts(elementInfo);
                }
            }

            return splitPoints;
        }

        /// <summary>
        /// Creates no parts: it draws the location-line profile, optional offset copies of it, and
        /// a marker line at each split curve's origin, so it needs an open transaction.
        /// </summary>
        void CreateDividePartsBySpacingType(ElementInfo elementInfo, UIDocument uidoc, SpacingType? spaceType, bool? allGrids, SplitSettings splitSettings)
        {
            Document doc = uidoc.Document;
            FrameVectorBase dirObj = new FrameVectorBase(elementInfo.Parent);
            List<Curve> divisionCurves = new List<Curve>();

            divisionCurves = GetSplitCurves(elementInfo, uidoc, spaceType, allGrids, splitSettings);
            Curve profile = elementInfo.ProfileCurveByLocationLineParam;
            DrawUtils.DrawLine(doc, profile);

            // With a panel or sheathing length, two copies of the profile are drawn that distance
            // above and below it along the frame's BottomToTop; for a length of 2 they sit 2 units
            // up and 2 units down.
            if (elementInfo.PanelOrSheatLength.HasValue)
            {
                Transform move1 = Transform.CreateTranslation(elementInfo.Planes.BottomToTop * elementInfo.PanelOrSheatLength.Value);
                Transform move2 = Transform.CreateTranslation(elementInfo.Planes.BottomToTop.Negate() * elementInfo.PanelOrSheatLength.Value);

                Line line1 = profile.CreateTransformed(move1) as Line;
                Line line2 = profile.CreateTransformed(move2) as Line;

                DrawUtils.DrawLine(doc, line1);
                DrawUtils.DrawLine(doc, line2);
            }

            // Markers start at each split line's origin and run along the BottomToTop of a frame
            // built from the host, not from elementInfo.Planes.
            foreach (Curve divideCurve in divisionCurves)
            {
                DrawUtils.DrawLine(
                    doc,
                    (divideCurve as Line).Origin,
                    dirObj.BottomToTop,
                    plus: 15);
            }
        }

        /// <summary>
        /// Projects the point onto the first plane, then projects that result onto the second; if
        /// either projection throws, null is returned instead of a point.
        /// </summary>
        private XYZ MovePointToPlane(Plane planeOne, Plane planeTwo, XYZ point)
        {
            XYZ result = null;
            try
            {
                point = ProjectionUtils.PointProjectionOnPlane(planeOne, point);
                point = ProjectionUtils.PointProjectionOnPlane(planeTwo, point);

                return point;
            }
            catch { }

            return result;
        }

    }
}
