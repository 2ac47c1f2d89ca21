/*
 * Fits dimensions from a smart-dimensions manager into the dimension lists that a Smart Assemblies
 * section has already built for the top, bottom, left and right sides of a view. Each enabled pass
 * (general, then rebar) has the manager create dimensions. Those the settings mark as by-measure
 * are set aside for GetByMeasureDimensions. The rest are sorted to their nearest side, moved onto
 * that side's line together with their tags, and spliced into the side lists where a placeholder
 * entry stands. After the passes, a replacer built in the constructor handles the total
 * dimensions.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.ElementMeasurers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Classes.Dimensions.SmartDimensionsIntegration;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.Priority;
using BelveTra.Revit.SmartAssemblies.TMP.Annotate;
using BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.WorkshopDrawings.TextNote;
using BelveTra.WorkshopDrawings.TextNote.TextNotePossition;

namespace BelveTra.Revit.SmartAssemblies.SmartDimensions
{
    /// <summary>
    /// The total-dimension replacer keeps the view direction of the constructor's view, while the
    /// placement methods read their directions from the view passed to each call.
    /// </summary>
    public class SmartAssembliesToSmartDimensionsHellper
    {
        /// <summary>
        /// Queried once per created dimension to decide whether it is a by-measure dimension, and
        /// so whether it is set aside instead of placed.
        /// </summary>
        private readonly IValueProvider<Element, MeasurementSettingsFromDimensionConfig> _smartDimensionsSettingProvider;
        private ReplaceSmartAssembliesTotalDimensionsWithSmartDimensions _totalDimensionReplacer;
        private ISmartDimensionsAvailableParameterFilters _documentParameterProvider;
        /// <summary>
        /// Grows with every pass on this instance and is never cleared here, so it gathers
        /// by-measure dimensions from both passes and from repeated calls.
        /// </summary>
        private readonly List<DimensionInfo> _byMeasureDimensions = new List<DimensionInfo>();

        public SmartAssembliesToSmartDimensionsHellper(
            IValueProvider<Element, MeasurementSettingsFromDimensionConfig> smartDimensionsSettingProvider,
            View v,
            ISmartDimensionsAvailableParameterFilters documentParameterProvider)
        {
            _smartDimensionsSettingProvider = smartDimensionsSettingProvider;

            _totalDimensionReplacer = new ReplaceSmartAssembliesTotalDimensionsWithSmartDimensions(
                smartDimensionsSettingProvider,
                v.ViewDirection);

            _documentParameterProvider = documentParameterProvider;
        }

        public void PlaceSmartDimensionsInPlaceholders(
            ViewSection view,
            List<DimensionInfo> createdTopDimensions,
            List<DimensionInfo> createdBottomDimensions,
            DimensionsPair dimsLeft,
            DimensionsPair dimsRight,
            Line topLine,
            Line bottomLine,
            Line leftLine,
            Line rightLine,
            Element mainElement,
            SmartAssembliesSettingsVM smartAssembliesDimensionSettings,
            out DimensionPersister persister)
        {
            // When both the smart and the rebar passes run, the persister returned is the one from
            // the rebar pass, unless that pass produced none.
            persister = null;

            // Any exception here, including one from null settings, is discarded. Changes already
            // made to the side lists stay in place.
            try
            {
                // The general pass matches only placeholders typed
                // DimensioningType.SmartDimensions, so it leaves rebar placeholders for the second
                // pass.
                if (smartAssembliesDimensionSettings.SmartDimensionSettings.UseSmartDimensionCofiguration)
                {
                    CreateSmartDimensionsPlaceInExistingSmartAssembliesPlaceholders(view,
                        createdTopDimensions,
                        createdBottomDimensions,
                        dimsLeft,
                        dimsRight,
                        topLine,
                        bottomLine,
                        leftLine,
                        rightLine,
                        mainElement,
                        smartAssembliesDimensionSettings.SmartDimensionSettings,
                        DimensioningType.SmartDimensions,
                        smartAssembliesDimensionSettings,
                        out persister);
                }

                // Runs against the same lists after the general pass. Dimensions inserted by the
                // first pass carry a Dimension, so they never look like placeholders here.
                if (smartAssembliesDimensionSettings.RebarSettings.UseSmartDimensionCofiguration)
                {
                    CreateSmartDimensionsPlaceInExistingSmartAssembliesPlaceholders(view,
                        createdTopDimensions,
                        createdBottomDimensions,
                        dimsLeft,
                        dimsRight,
                        topLine,
                        bottomLine,
                        leftLine,
                        rightLine,
                        mainElement,
                        smartAssembliesDimensionSettings.RebarSettings,
                        DimensioningType.Rebar,
                        smartAssembliesDimensionSettings,
                        out DimensionPersister rebarPersister);

                    if (rebarPersister != null)
                    {
                        persister = rebarPersister;
                    }
                }

                // Runs after the passes whether or not either of them was enabled.
                _totalDimensionReplacer.ReplaceSmartAssembliesTotalDimensionsWithSmartDetailsTotalIfAvailble(
                    view,
                    createdTopDimensions,
                    createdBottomDimensions,
                    dimsLeft,
                    dimsRight,
                    topLine,
                    bottomLine,
                    leftLine,
                    rightLine);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Creates one pass of dimensions and splices them into the first matching placeholder of
        /// each side. Top and bottom append when no placeholder exists; the left and right sides
        /// try a chain of lists first. The persister stays null when no side has a placeholder.
        /// Exceptions are discarded.
        /// </summary>
        public void CreateSmartDimensionsPlaceInExistingSmartAssembliesPlaceholders(
            ViewSection view,
            List<DimensionInfo> createdTopDimensions,
            List<DimensionInfo> createdBottomDimensions,
            DimensionsPair dimsLeft,
            DimensionsPair dimsRight,
            Line topLine,
            Line bottomLine,
            Line leftLine,
            Line rightLine,
            Element mainElement,
            BelveTra.Revit.FramingExtensions4D.Classes.Dimensions.SmartDimensionsIntegration.IUseSmartDimensionsSettings steelConcreteOrRebarDimensionSettings,
            DimensioningType steelConcreteOrRebarDimensionType,
            SmartAssembliesSettingsVM smartAssembliesDimensionSettings,
            out DimensionPersister persister)
        {
            persister = null;

            try
            {
                // A placeholder is an entry of this pass's type that has no Revit dimension and no
                // position. Entries inserted below always have a dimension, so they never match
                // again.
                Predicate<DimensionInfo> isSmartDimensionPlaceHolder = x =>
                        x.DimensionType == steelConcreteOrRebarDimensionType
                        && x.Dimension == null
                        && x.Position == WorkshopDrawings.TextNote.PositionType.None;

                // The null-conditional calls let absent sides or lists count as having no
                // placeholder. If every side lacks one, nothing is created and the persister stays
                // null.
                var hasSomeSideSmartDimensionsGapFill =
                       createdTopDimensions?.Find(isSmartDimensionPlaceHolder) != null
                       || createdBottomDimensions?.Find(isSmartDimensionPlaceHolder) != null
                       || dimsLeft?.TopOrLeftDimensions?.Find(isSmartDimensionPlaceHolder) != null
                       || dimsLeft?.BottomOrRightDimensions?.Find(isSmartDimensionPlaceHolder) != null
                       || dimsRight?.TopOrLeftDimensions?.Find(isSmartDimensionPlaceHolder) != null
                       || dimsRight?.BottomOrRightDimensions?.Find(isSmartDimensionPlaceHolder) != null;

                if (hasSomeSideSmartDimensionsGapFill)
                {

                    // Builds the text-note placement strategy the manager asks for. A placement
                    // mode other than the Smart Assemblies default picks a strategy from the
                    // settings; otherwise the counterclockwise strategy is used.
                    Func<Autodesk.Revit.DB.View, FourBoundingPlanes, FourBoundingPlanes, ITextNotePossitionStrategy> strategyGenerator =
                        (v, b, b1) =>
                        {
                            if (smartAssembliesDimensionSettings.DimesnionPrioritys.NotePositioningSettings.TextNotePositionSetings.TextNotePlacementMode
                                .IsDefaultSmartAssemblies() == false)
                            {

                                return new TexNotePositionStrategyPicker(v,
                                    smartAssembliesDimensionSettings,
                                    b,
                                    b1).GetStrategy();
                            }

                            return new CounterclockwiseStrategy(v, b, b1);
                        };

                    // The manager is given a fresh UIDocument that wraps the section view's
                    // document, along with this pass's settings and the parameter filters from the
                    // constructor.
                    var smartDimensionsDocumentManager = new SmartAssemblySmartDimensionsManager<View>(
                        new Autodesk.Revit.UI.UIDocument(view.Document),
                        steelConcreteOrRebarDimensionSettings,
                        _documentParameterProvider);

                    var dimsWithTags = smartDimensionsDocumentManager.CreateDimensions(view, out IList<DimensionAndTag> tags, out persister, strategyGenerator).ToList();

                    // Reversing sets the order of classification and insertion, so within each
                    // side list the inserted dimensions appear in the reverse of the manager's
                    // order.
                    dimsWithTags.Reverse();

                    // ToList forces the lazy filter at once, so by-measure dimensions are added to
                    // the stored list here with PositionType.Any. Enumerating the lazy sequence
                    // again would add them a second time.
                    dimsWithTags = FilterOutByMeasureDimensions(dimsWithTags, view, steelConcreteOrRebarDimensionType, WorkshopDrawings.TextNote.PositionType.Any, mainElement, tags).ToList();

                    List<Tuple<Dimension, DimensionMeasure>> smartDetailsDimensionsTopSide = new List<Tuple<Dimension, DimensionMeasure>>();
                    List<Tuple<Dimension, DimensionMeasure>> smartDetailsDimensionsBottomSide = new List<Tuple<Dimension, DimensionMeasure>>();
                    List<Tuple<Dimension, DimensionMeasure>> smartDetailsDimensionsLeftSide = new List<Tuple<Dimension, DimensionMeasure>>();
                    List<Tuple<Dimension, DimensionMeasure>> smartDetailsDimensionsRightSide = new List<Tuple<Dimension, DimensionMeasure>>();

                    // Unbound copies let distances be measured to the infinite lines rather than
                    // to segment ends. This matters for dimensions lying beyond a side line's
                    // extent.
                    var topLineUnBound = LineUtils.MakeLineUnbound(topLine);
                    var bottomLineUnBound = LineUtils.MakeLineUnbound(bottomLine);
                    var leftLineUnBound = LineUtils.MakeLineUnbound(leftLine);
                    var rightLineUnBound = LineUtils.MakeLineUnbound(rightLine);

                    DimensionSettingsPersister dimensionSettingsPersister = new DimensionSettingsPersister();

                    foreach (var dim in dimsWithTags)
                    {
                        dimensionSettingsPersister.Provide(dim.Item1);

                        // Only dimensions parallel to the top line go to top or bottom. Every
                        // other direction, diagonal included, is sent to left or right.
                        bool collinearToTop = VectorUtils.IsCollinearVectors(VectorUtils.GetVectorOfCurve(dim.Item1.Curve), topLine.Direction);

                        if (collinearToTop)
                        {
                            var topDistance = PointUtils.GetDistance(
                                CurveUtils.GetAnyPointOfUnboundCurve(topLineUnBound),
                                CurveUtils.GetAnyPointOfUnboundCurve(dim.Item1.Curve),
                                view.UpDirection);

                            var bottomDistance = PointUtils.GetDistance(
                                CurveUtils.GetAnyPointOfUnboundCurve(bottomLineUnBound),
                                CurveUtils.GetAnyPointOfUnboundCurve(dim.Item1.Curve),
                                view.UpDirection);

                            // The strict comparison sends ties to the bottom. For example, equal
                            // distances of 2 and 2 put the dimension in the bottom list.
                            if (topDistance < bottomDistance)
                            {
                                smartDetailsDimensionsTopSide.Add(dim);
                            }
                            else
                            {
                                smartDetailsDimensionsBottomSide.Add(dim);
                            }
                        }
                        else
                        {
                            // Left and right nearness is measured along the view's right
                            // direction, just as top and bottom use its up direction.
                            var leftDistance = PointUtils.GetDistance(
                                CurveUtils.GetAnyPointOfUnboundCurve(leftLineUnBound),
                                CurveUtils.GetAnyPointOfUnboundCurve(dim.Item1.Curve),
                                view.RightDirection);

                            var rigthDistance = PointUtils.GetDistance(
                                CurveUtils.GetAnyPointOfUnboundCurve(rightLineUnBound),
                                CurveUtils.GetAnyPointOfUnboundCurve(dim.Item1.Curve),
                                view.RightDirection);

                            // Ties go to the right side, in the same way that ties go to the
                            // bottom.
                            if (leftDistance < rigthDistance)
                            {
                                smartDetailsDimensionsLeftSide.Add(dim);
                            }
                            else
                            {
                                smartDetailsDimensionsRightSide.Add(dim);
                            }
                        }

                    }


                    XYZ viewPlaneNormal = view.ViewDirection;

                    // Dimensions and their tags are moved onto the side lines before they are
                    // wrapped into DimensionInfo entries. Each side's moves are independent of the
                    // others.
                    smartDetailsDimensionsTopSide.ForEach(dim => MoveDimensionToPosition(dim.Item1, topLine, viewPlaneNormal, tags));
                    smartDetailsDimensionsBottomSide.ForEach(dim => MoveDimensionToPosition(dim.Item1, bottomLine, viewPlaneNormal, tags));
                    smartDetailsDimensionsLeftSide.ForEach(dim => MoveDimensionToPosition(dim.Item1, leftLine, viewPlaneNormal, tags));
                    smartDetailsDimensionsRightSide.ForEach(dim => MoveDimensionToPosition(dim.Item1, rightLine, viewPlaneNormal, tags));

                    // Top and bottom use the default, so when a list has no placeholder their
                    // dimensions are appended at its end.
                    ReplacePlaceHolderWithDimensions(
                        createdTopDimensions,
                        isSmartDimensionPlaceHolder,
                        smartDetailsDimensionsTopSide,
                        steelConcreteOrRebarDimensionType,
                        WorkshopDrawings.TextNote.PositionType.Top,
                        mainElement,
                        tags);

                    ReplacePlaceHolderWithDimensions(
                        createdBottomDimensions,
                        isSmartDimensionPlaceHolder,
                        smartDetailsDimensionsBottomSide,
                        steelConcreteOrRebarDimensionType,
                        WorkshopDrawings.TextNote.PositionType.Bottom,
                        mainElement,
                        tags);

                    // The returned flag is true when the dimensions were inserted, despite its
                    // name. A false result, from no placeholder or a null list, moves the
                    // left-side dimensions on to the next candidate list.
                    var isLeftEmpty = ReplacePlaceHolderWithDimensions(
                        dimsLeft?.TopOrLeftDimensions,
                        isSmartDimensionPlaceHolder,
                        smartDetailsDimensionsLeftSide,
                        steelConcreteOrRebarDimensionType,
                        WorkshopDrawings.TextNote.PositionType.Left,
                        mainElement,
                        tags,
                        replaceEvenIfNoPlaceholder: false);

                    if (!isLeftEmpty)
                    {
                        // As a fallback, the left-side dimensions go into the right pair's
                        // top-or-left list if that list holds a placeholder. They are still marked
                        // Left.
                        var isRightEmpty = ReplacePlaceHolderWithDimensions(
                            dimsRight?.TopOrLeftDimensions,
                            isSmartDimensionPlaceHolder,
                            smartDetailsDimensionsLeftSide,
                            steelConcreteOrRebarDimensionType,
                            PositionType.Left,
                            mainElement,
                            tags,
                            replaceEvenIfNoPlaceholder: false);

                        if (!isRightEmpty)
                        {
                            // When neither list had a placeholder, the left-side dimensions are
                            // appended to the left pair's top-or-left list.
                            ReplacePlaceHolderWithDimensions(
                                dimsLeft?.TopOrLeftDimensions,
                                isSmartDimensionPlaceHolder,
                                smartDetailsDimensionsLeftSide,
                                steelConcreteOrRebarDimensionType,
                                WorkshopDrawings.TextNote.PositionType.Left,
                                mainElement,
                                tags);
                        }
                    }

                    // This mirrors the left chain for right-side dimensions. It tries the right
                    // pair's bottom-or-right list, then the left pair's, and finally appends to
                    // the right pair's.
                    var isRightBottomEmpty = ReplacePlaceHolderWithDimensions(
                        dimsRight?.BottomOrRightDimensions,
                        isSmartDimensionPlaceHolder,
                        smartDetailsDimensionsRightSide,
                        steelConcreteOrRebarDimensionType,
                        WorkshopDrawings.TextNote.PositionType.Right,
                        mainElement,
                        tags,
                        replaceEvenIfNoPlaceholder: false);

                    if (!isRightBottomEmpty)
                    {
                        var isLeftBottomEmpty = ReplacePlaceHolderWithDimensions(
                            dimsLeft?.BottomOrRightDimensions,
                            isSmartDimensionPlaceHolder,
                            smartDetailsDimensionsRightSide,
                            steelConcreteOrRebarDimensionType,
                            WorkshopDrawings.TextNote.PositionType.Right,
                            mainElement,
                            tags,
                            replaceEvenIfNoPlaceholder: false);

                        if (!isLeftBottomEmpty)
                        {
                            ReplacePlaceHolderWithDimensions(
                                dimsRight?.BottomOrRightDimensions,
                                isSmartDimensionPlaceHolder,
                                smartDetailsDimensionsRightSide,
                                steelConcreteOrRebarDimensionType,
                                WorkshopDrawings.TextNote.PositionType.Right,
                                mainElement,
                                tags);
                        }
                    }


                }


            }
            catch
            {

            }
        }

        /// <summary>
        /// This is a lazy iterator, so nothing is filtered or stored until it is enumerated. Every
        /// by-measure dimension it meets is recorded in the shared list with the position given.
        /// </summary>
        private IEnumerable<Tuple<Dimension, DimensionMeasure>> FilterOutByMeasureDimensions(
            IEnumerable<Tuple<Dimension, DimensionMeasure>> smartDimensions,
            View view,
            DimensioningType dimensionType,
            PositionType position,
            Element mainElement,
            IList<DimensionAndTag> tags)
        {
            foreach (var dim in smartDimensions)
            {
                var settings = _smartDimensionsSettingProvider.Provide(dim.Item1);
                // A null settings object or a false answer both keep the dimension for placement.
                // Only an explicit true diverts it.
                if (settings?.IsDimensionByMeasure(dim.Item1, view) != true)
                {
                    yield return dim;
                }
                else
                {
                    _byMeasureDimensions.Add(GetDimensionInfo(dim, dimensionType, position, mainElement, tags));
                }
            }
        }

        /// <summary>
        /// Only the first placeholder in the list is used. The method returns true when the entries
        /// were spliced in, even if there were no dimensions, in which case the placeholder is
        /// simply removed. A null list throws inside the try, and the method returns false.
        /// </summary>
        public static bool ReplacePlaceHolderWithDimensions(
            List<DimensionInfo> smartAssembliesDimensionsOnSomeSide,
            Predicate<DimensionInfo> isSmartDimensionsPlaceHolder,
            List<Tuple<Dimension, DimensionMeasure>> smartDetailsDimensionsOnSameSide,
            DimensioningType dimensionType,
            PositionType position,
            Element mainElement,
            IList<DimensionAndTag> tags,
            bool replaceEvenIfNoPlaceholder = true)
        {
            try
            {
                var index = smartAssembliesDimensionsOnSomeSide.FindIndex(isSmartDimensionsPlaceHolder);

                // With no placeholder, appending is allowed only when requested. Otherwise the
                // index stays at -1 and the method reports false.
                if (index == -1 && replaceEvenIfNoPlaceholder)
                {
                    index = smartAssembliesDimensionsOnSomeSide.Count;
                }


                if (index != -1)
                {
                    List<DimensionInfo> smartDetailsDimensions = new List<DimensionInfo>();
                    for (int i = 0; i < smartDetailsDimensionsOnSameSide.Count; i++)
                    {
                        var tuple = smartDetailsDimensionsOnSameSide[i];
                        var dimInfo = GetDimensionInfo(tuple, dimensionType, position, mainElement, tags);

                        smartDetailsDimensions.Add(dimInfo);
                    }

                    // The placeholder entry is replaced by the dimensions. For [A, P, B] with P at
                    // index 1, the result is [A, d1, d2, B], and for [P, B] it is [d1, d2, B].
                    // When the index is Count, the dimensions are appended.
                    if (index != smartAssembliesDimensionsOnSomeSide.Count)
                    {
                        smartAssembliesDimensionsOnSomeSide.RemoveAt(index);
                    }

                    smartAssembliesDimensionsOnSomeSide.InsertRange(index, smartDetailsDimensions);

                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Wraps a created dimension as a Smart Assemblies entry that is flagged as
        /// smart-dimensions. It carries the family instances it references besides the main
        /// element, and the tag whose dimension has the same Id. The tag is null when tags is null
        /// or nothing matches.
        /// </summary>
        private static DimensionInfo GetDimensionInfo(
            Tuple<Dimension, DimensionMeasure> dimension,
            DimensioningType dimensionType,
            PositionType position,
            Element mainElement,
            IList<DimensionAndTag> tags)
        {
            var dimInfo = new DimensionInfo(dimension.Item1, dimensionType, GetElementsInSmartDimension(dimension.Item1, mainElement), position)
            {
                IsSmartDimensionsDimension = true,
                SmartDimensionsTag = tags?.FirstOrDefault(x => x.Dimension?.Id == dimension.Item1.Id)?.Tag
            };

            // Rule category and group are copied only when the pair carries a measurement.
            // Otherwise they keep their defaults.
            if (dimension.Item2?.Measurement != null)
            {
                dimInfo.SmartDimensionsRuleCategoryId = dimension.Item2.Measurement.RuleCategory;
                dimInfo.SmartDimensionsRuleGroupId = dimension.Item2.Measurement.RuleGroupId;
            }

            return dimInfo;
        }

        /// <summary>
        /// Removes duplicate elements by Id before filtering, so an element referenced several
        /// times by the dimension is listed once.
        /// </summary>
        public static List<Element> GetElementsInSmartDimension(Dimension dimension, Element mainElement)
        {
            return AdditionalElementsInDimensionFilter(DimensionUtils.GetElements(dimension).DistinctByExt(x => x.Id), mainElement);
        }


        public static List<Element> AdditionalElementsInDimensionFilter(IEnumerable<Element> elements, Element mainElement)
        {
            // Example: the elements [main beam, column A, grid] give [column A]. The main element
            // is dropped by Id, and the grid is not a FamilyInstance.
            return elements.Where(x => x is FamilyInstance && x.Id != mainElement.Id).ToList();
        }


        /// <summary>
        /// Moves the tag by the same translation as its dimension, so the tag keeps its offset from
        /// the dimension. Exceptions are discarded.
        /// </summary>
        public static void MoveDimensionToPosition(Dimension dim, Line positionLine, XYZ viewPlaneNormal, IList<DimensionAndTag> tags)
        {
            try
            {
                var translation = MoveDimensionToPosition(dim, positionLine, viewPlaneNormal);

                var tag = tags?.FirstOrDefault(x => x.Dimension.Id == dim.Id);

                if (tag != null)
                {
                    ElementTransformUtils.MoveElement(dim.Document, tag.Tag.Id, translation);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Moves the dimension perpendicular to the side line and returns the translation it used.
        /// The result is XYZ.Zero when a step before the translation is computed fails.
        /// </summary>
        public static XYZ MoveDimensionToPosition(Dimension dim, Line positionLine, XYZ viewPlaneNormal)
        {
            XYZ translation = XYZ.Zero;

            try
            {
                var positionLineUnBound = LineUtils.MakeLineUnbound(positionLine);
                var dimstPoint = CurveUtils.GetAnyPointOfUnboundCurve(dim.Curve);
                // A point of the dimension line is projected onto the plane that holds the side
                // line and is normal to the view. The measured distance then ignores any offset
                // along the view direction.
                dimstPoint = ProjectionUtils.PointProjectionOnPlane(viewPlaneNormal, CurveUtils.GetAnyPointOfUnboundCurve(positionLineUnBound), dimstPoint);

                var distance = positionLineUnBound.Distance(dimstPoint);

                // The direction runs from the projected point toward its perpendicular foot on the
                // unbound side line. The translation scales it by the point-to-line distance.
                var direction = VectorUtils.GetVector(dimstPoint, ProjectionUtils.GetPointProjectedPerpendicular(positionLineUnBound, dimstPoint));

                translation = direction * distance;

                ElementTransformUtils.MoveElement(dim.Document, dim.Id, translation);
            }
            catch { }

            return translation;
        }

        /// <summary>
        /// Returns the stored list itself, so it reflects every pass run so far on this instance,
        /// including later ones.
        /// </summary>
        public IEnumerable<DimensionInfo> GetByMeasureDimensions()
        {
            return _byMeasureDimensions;
        }
    }
}
