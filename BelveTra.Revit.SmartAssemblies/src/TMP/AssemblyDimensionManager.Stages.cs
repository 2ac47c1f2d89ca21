using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.ElementUtils;
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using BelveTra.Revit.FramingDimensioning.DataAccess.DimensionRepositories;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.SmartAssemblies.TMP.Annotate;
using BelveTra.Revit.SmartAssemblies.TMP.Cache;
using BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem;
using BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem.Config;
using BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem.GeometryParsing;
using BelveTra.WorkshopDrawings.TextNote;

namespace BelveTra.Revit.SmartAssemblies.TMP
{
    /// <summary>
    /// The stages of CreateDetailSectionDimension. Width dimensions stand in rows above (the main
    /// element's total width) and below the elements (the hosted elements, one row per kind,
    /// chained between the main element's outer faces); height dimensions in columns on the left
    /// (the main element's total height) and on the right (the hosted elements). A placeholder
    /// (no dimension, position None) is left in a row for the smart dimensions and rebar stages
    /// when the configuration hands those to a smart dimensions configuration.
    /// </summary>
    public partial class AssemblyDimensionManager
    {
        public AssemblyDimensionManager(MainConfig config, ISmartDimensionsAvailableParameterFilters documentParameterProvider, DetailLineStyleSetter detailLineStyleSetter = null)
        {
            _config = config;
            _settings = config.Settings;
            _cp = new ElementCutsParser();
            _documentParameterProvider = documentParameterProvider;
            _detailLineStyleSetter = detailLineStyleSetter;
        }

        private List<DimensionInfo> CreateDetailSectionDimensionsWidth(AssemblyViewConfigItem c, ViewSection view, List<Element> elements, Element mainElement, double distanceFromElementFactor,
            out List<DimensionInfo> bottomDimensions, PositionVectors pv, out List<FaceAndReference> mainElementFaces, out Line topLine, out Line bottomLine, SmartAssmebliesMostDistantPointsInViewCache cache, bool topview)
        {
            _ec = _cp.Parse(mainElement, view);
            mainElementFaces = _ec.LeftRightFaces;
            var dimensionType = _settings.CommonDimensionType.GetDimensionType(view.Document);
            var step = GetDistanceFromElement(view, dimensionType, distanceFromElementFactor);

            topLine = GetRowLine(cache, view.UpDirection, view.RightDirection, step);
            bottomLine = GetRowLine(cache, view.UpDirection.Negate(), view.RightDirection, step);

            var top = new List<DimensionInfo>();
            bottomDimensions = new List<DimensionInfo>();
            if (mainElementFaces.Count > 1)
            {
                AddDimension(top, view, new List<FaceAndReference> { mainElementFaces.First(), mainElementFaces.Last() }, topLine, dimensionType, DimensioningType.MainElement, new List<Element>(), PositionType.Top);
            }

            AddHostedElementChains(bottomDimensions, view, elements, mainElement, cuts => cuts.LeftRightFaces, mainElementFaces, bottomLine, dimensionType, PositionType.Bottom);

            if (_settings.SmartDimensionSettings.UseSmartDimensionCofiguration)
            {
                top.Add(new DimensionInfo(null, DimensioningType.SmartDimensions, new List<Element>(), PositionType.None));
            }

            if (_settings.RebarSettings.UseSmartDimensionCofiguration)
            {
                bottomDimensions.Add(new DimensionInfo(null, DimensioningType.Rebar, new List<Element>(), PositionType.None));
            }

            return top;
        }

        /// <summary>
        /// Side 0 is the left column (the main element's total height), side 1 the right one (the
        /// hosted elements' heights, chained between the main element's outer faces).
        /// </summary>
        private DimensionsPair CreateSIDEDimensions(AssemblyViewConfigItem c, ViewSection view, List<Element> elements, Element mainElement, double distanceFromElementFactor,
            List<DimensionInfo> widthDimensions, PositionVectors pv, int side, out Line placeholderLine, out List<FaceAndReference> mainElementTopBottomFaces, List<FaceAndReference> mainElementFaces,
            SmartAssmebliesMostDistantPointsInViewCache cache)
        {
            var pair = new DimensionsPair();
            mainElementTopBottomFaces = _ec.TopBottomFaces;
            var dimensionType = _settings.CommonDimensionType.GetDimensionType(view.Document);
            var step = GetDistanceFromElement(view, dimensionType, distanceFromElementFactor);
            var outward = side == 0 ? view.RightDirection.Negate() : view.RightDirection;
            placeholderLine = GetRowLine(cache, outward, view.UpDirection, step);

            if (side == 0)
            {
                if (mainElementTopBottomFaces.Count > 1)
                {
                    AddDimension(pair.TopOrLeftDimensions, view, new List<FaceAndReference> { mainElementTopBottomFaces.First(), mainElementTopBottomFaces.Last() }, placeholderLine, dimensionType, DimensioningType.MainElement, new List<Element>(), PositionType.Left);
                }

                if (_settings.SmartDimensionSettings.UseSmartDimensionCofiguration)
                {
                    pair.TopOrLeftDimensions.Add(new DimensionInfo(null, DimensioningType.SmartDimensions, new List<Element>(), PositionType.None));
                }
            }
            else
            {
                AddHostedElementChains(pair.BottomOrRightDimensions, view, elements, mainElement, cuts => cuts.TopBottomFaces, mainElementTopBottomFaces, placeholderLine, dimensionType, PositionType.Right);

                if (_settings.RebarSettings.UseSmartDimensionCofiguration)
                {
                    pair.BottomOrRightDimensions.Add(new DimensionInfo(null, DimensioningType.Rebar, new List<Element>(), PositionType.None));
                }
            }

            return pair;
        }

        /// <summary>
        /// One dimension per hosted kind (concrete, then steel): the hosted elements' faces on the
        /// given sides, chained between the main element's outer faces.
        /// </summary>
        private void AddHostedElementChains(List<DimensionInfo> target, ViewSection view, List<Element> elements, Element mainElement, Func<ElementCuts, List<FaceAndReference>> sideFaces,
            List<FaceAndReference> mainFaces, Line line, DimensionType dimensionType, PositionType position)
        {
            foreach (var kind in new[] { DimensioningType.HostedMassesConrete, DimensioningType.HostedDetailsSteel })
            {
                var hosted = GetHostedElements(elements, mainElement, kind);
                var faces = hosted.SelectMany(x => sideFaces(_cp.Parse(x, view))).ToList();
                if (faces.Count > 0 && mainFaces.Count > 1)
                {
                    faces.Insert(0, mainFaces.First());
                    faces.Add(mainFaces.Last());
                    AddDimension(target, view, faces, line, dimensionType, kind, hosted, position);
                }
            }
        }

        // The rebar stage (AssemblyDimensionManager.Rebars.cs).
        partial void PlaceRebarDimensionsInPlaceholders(ViewSection view, List<DimensionInfo> top, List<DimensionInfo> bottom, DimensionsPair left, DimensionsPair right, Line topLine, Line bottomLine,
            Line leftLine, Line rightLine, List<FaceAndReference> priorityLeftRight, List<FaceAndReference> priorityTopBottom, DimensionType dimensionType, List<Element> createdTags, List<Dimension> created);

        /// <summary>
        /// Stacks the dimensions of one side outwards in their order: each one stands at least the
        /// distance from the element beyond the one before it.
        /// </summary>
        private void ShiftDimensionsInPlace(List<DimensionInfo> dimensions, XYZ direction, ViewSection view)
        {
            double? last = null;
            foreach (var info in dimensions.Where(x => x.Dimension?.Curve is Line))
            {
                var step = GetDistanceFromElement(view, info.Dimension.DimensionType, _settings.DistanceFromElementFactor);
                var position = ((Line)info.Dimension.Curve).Origin.DotProduct(direction);
                if (last.HasValue && position < last.Value + step)
                {
                    ElementTransformUtils.MoveElement(view.Document, info.Dimension.Id, direction * (last.Value + step - position));
                    position = last.Value + step;
                }
                last = position;
            }
        }

        /// <summary>
        /// Splits the dimensions by equal segments; the split ones are deleted and their entries
        /// left without a dimension. Returns the new dimensions.
        /// </summary>
        private List<Dimension> SplitByEquality(List<DimensionInfo> dimensions, ViewSection view, SplitDimensionOnEqualitySettings settings, DimensionType dimensionType, DimensionPersister persister)
        {
            var split = SplitDimensionOnEqualitySettings.SplitByEquality(dimensions.Where(x => x.Dimension != null).Select(x => x.Dimension).ToList(), view, settings);
            foreach (var info in dimensions.Where(x => x.Dimension != null && view.Document.GetElement(x.Dimension.Id) == null))
            {
                info.Dimension = null;
            }
            persister?.SaveDimensions(split);
            return split;
        }

        /// <summary>The planes the notes stand on: the innermost dimension line of each side, else the element's own plane.</summary>
        private ElementPlanes GetElementPlanes(ElementPlanes elementPlanes, List<DimensionInfo> top, List<DimensionInfo> bottom, DimensionsPair sides, ViewSection view)
        {
            return new ElementPlanes(
                GetDimensionPlane(top, view.UpDirection, false) ?? elementPlanes.Top?.Plane,
                GetDimensionPlane(bottom, view.UpDirection.Negate(), false) ?? elementPlanes.Bottom?.Plane,
                GetDimensionPlane(sides.TopOrLeftDimensions, view.RightDirection.Negate(), false) ?? elementPlanes.Left?.Plane,
                GetDimensionPlane(sides.BottomOrRightDimensions, view.RightDirection, false) ?? elementPlanes.Right?.Plane);
        }

        /// <summary>The planes of the outermost dimension line of each side, else the element's own plane.</summary>
        private ElementPlanes GetlastDimensionPlanes(ElementPlanes elementPlanes, List<DimensionInfo> top, List<DimensionInfo> bottom, DimensionsPair sides)
        {
            var up = elementPlanes.Top?.Plane?.Normal;
            var right = elementPlanes.Right?.Plane?.Normal;
            return new ElementPlanes(
                up == null ? null : GetDimensionPlane(top, up, true) ?? elementPlanes.Top.Plane,
                up == null ? null : GetDimensionPlane(bottom, up.Negate(), true) ?? elementPlanes.Bottom?.Plane,
                right == null ? null : GetDimensionPlane(sides.TopOrLeftDimensions, right.Negate(), true) ?? elementPlanes.Left?.Plane,
                right == null ? null : GetDimensionPlane(sides.BottomOrRightDimensions, right, true) ?? elementPlanes.Right?.Plane);
        }

        private static Plane GetDimensionPlane(List<DimensionInfo> dimensions, XYZ outward, bool outermost)
        {
            var lines = dimensions.Where(x => x.Dimension?.Curve is Line).Select(x => (Line)x.Dimension.Curve).OrderBy(x => x.Origin.DotProduct(outward)).ToList();
            if (lines.Count == 0)
            {
                return null;
            }
            return Plane.CreateByNormalAndOrigin(outward, (outermost ? lines.Last() : lines.First()).Origin);
        }

        private static void AddSmartDimensionTagsToCreatedCollection(List<Element> createdTags, List<DimensionInfo> bottom, List<DimensionInfo> top, DimensionsPair left, DimensionsPair right)
        {
            var sides = new DimensionsPair(left, right);
            createdTags.AddRange(top.Concat(bottom).Concat(sides.TopOrLeftDimensions).Concat(sides.BottomOrRightDimensions)
                .Where(x => x.SmartDimensionsTag != null).Select(x => (Element)x.SmartDimensionsTag));
        }

        /// <summary>
        /// Stores the view's dimensions, and the notes made for them, under the dimensioning
        /// configuration, as smart dimensions stores its own; dimensions no longer in the document
        /// are dropped from the list first.
        /// </summary>
        private void PesistDimensionsToView(ViewSection view, List<Dimension> dimensions, List<Element> createdTags)
        {
            dimensions.RemoveAll(x => x == null || view.Document.GetElement(x.Id) == null);
            var distinct = dimensions.GroupBy(x => x.Id.IntegerValue).Select(x => x.First()).ToList();
            dimensions.Clear();
            dimensions.AddRange(distinct);

            Guid.TryParse(_settings.GUID, out var configId);
            var dimensionRepository = new DimensionGroupEntityRepository(new QuickProvider<Element>(view), new DimensionSchemaProvider(new SchemaFactory("DimensionRepository")), (DimensionGroup dg) => dg.ID);
            var groupId = new DimensionPersister(configId, _settings.ConfigurationName, dimensionRepository).SaveDimensions(dimensions);

            var textNotesRepository = new TextNotesGroupEntityRepository(new QuickProvider<Element>(view), new TextNoteSchemaProvider(new SchemaFactory("TextNoteRepository")), (DimensionGroup dg) => dg.ID);
            new TextNotesPersister(configId, _settings.ConfigurationName, textNotesRepository).Save(createdTags.OfType<Autodesk.Revit.DB.TextNote>(), groupId);
        }

        /// <summary>
        /// The elements hosted in the main element of one kind: steel details (steel structural
        /// material), else concrete masses; rebars have their own stage.
        /// </summary>
        private static List<Element> GetHostedElements(List<Element> elements, Element mainElement, DimensioningType kind)
        {
            return elements.Where(x => x != null && x.Id != mainElement.Id && !(x is Rebar) && !(x is RebarInSystem) && !(x is RebarContainer)
                && ((x as FamilyInstance)?.StructuralMaterialType == StructuralMaterialType.Steel) == (kind == DimensioningType.HostedDetailsSteel)).ToList();
        }

        /// <summary>How far dimension lines stand apart: the type's snap distance at the view scale, times the factor; the factor alone without one.</summary>
        private static double GetDistanceFromElement(View view, DimensionType dimensionType, double factor)
        {
            var snap = dimensionType == null ? 0 : DimensionUtils.GetDimensionSnapDistance(dimensionType);
            return snap > 0 ? snap * view.Scale * factor : factor;
        }

        /// <summary>
        /// A line along direction, the distance beyond the elements' farthest point in outward,
        /// spanning the elements.
        /// </summary>
        private static Line GetRowLine(SmartAssmebliesMostDistantPointsInViewCache cache, XYZ outward, XYZ direction, double distance)
        {
            var farthest = cache.GetMostDistantPoint(outward);
            var first = cache.GetMostDistantPoint(direction.Negate());
            var last = cache.GetMostDistantPoint(direction);
            if (farthest == null)
            {
                return null;
            }
            var origin = farthest + outward * distance;
            var start = origin + direction * (first - origin).DotProduct(direction);
            var end = origin + direction * (last - origin).DotProduct(direction);
            return !start.IsAlmostEqualTo(end) ? Line.CreateBound(start, end) : Line.CreateBound(origin, origin + direction);
        }

        /// <summary>One dimension through the faces, each position once, on the line.</summary>
        private static void AddDimension(List<DimensionInfo> dimensions, ViewSection view, List<FaceAndReference> faces, Line line, DimensionType dimensionType, DimensioningType kind, List<Element> elements, PositionType position)
        {
            if (line == null)
            {
                return;
            }
            var references = new ReferenceArray();
            var positions = new List<double>();
            foreach (var face in faces)
            {
                var at = face.GetOrigin().DotProduct(line.Direction);
                if (positions.Any(x => Math.Abs(x - at) < 1e-6))
                {
                    continue;
                }
                positions.Add(at);
                references.Append(face.Reference);
            }
            if (references.Size < 2)
            {
                return;
            }
            var dimension = dimensionType == null ? view.Document.Create.NewDimension(view, line, references) : view.Document.Create.NewDimension(view, line, references, dimensionType);
            dimensions.Add(new DimensionInfo(dimension, kind, elements, position));
        }
    }
}
