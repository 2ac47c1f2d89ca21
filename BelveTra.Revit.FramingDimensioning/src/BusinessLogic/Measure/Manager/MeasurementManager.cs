/*
 * Sorts a view's dimension measurements into horizontal, vertical and diagonal groups by testing
 * each one's order direction against two in-plane axes. It also keeps separate collections of
 * overall (total) measurements along those axes. The first and last points of the totals are the
 * anchors for everything else. The side-provider factories built in InitializeSideProviders read
 * them only when a move runs, JoinAllToTotals appends them to ordinary measurements, and
 * GetBoundOfMesurement turns them into bounding planes, so totals should be added before moving,
 * joining or bounding. When the view's crop box is active, crop bounds captured at construction
 * clamp side providers, centers and bounds. The actual placement is delegated to injected
 * MeasurementSorter instances, which receive a side provider and an offset factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils.DimensionsUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort.SideProviders;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.WorkshopDrawings.TextNote;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Manager
{
    public class MeasurementManager
    {
        /// <summary>
        /// Factories keyed by the requested vertical side, used to place horizontal measurements.
        /// Each call builds a fresh provider from the vertical totals as they stand at that moment
        /// and wraps it with _nestedSideProvider using the flag false.
        /// </summary>
        private IDictionary<VerticalDirection, Func<IMeasurementSideProvider>> _horizontalMeasurementSideProviders;
        /// <summary>
        /// Factories keyed by the requested horizontal side, used to place vertical measurements.
        /// They read the horizontal totals at call time and wrap with the flag true.
        /// </summary>
        private IDictionary<HorizontalDirection, Func<IMeasurementSideProvider>> _verticalMeasurementSideProviders;
        /// <summary>
        /// Maps the requested horizontal side of a vertical measurement to the simplified position
        /// stored on it. Only ByElement actually inspects the measurement; the by-measure variants
        /// all collapse to HorizontalByMeasure.
        /// </summary>
        private IDictionary<HorizontalDirection, Func<Measurement, PositionType>> _verticalMesurementToSimplifiedPositionProvider;
        /// <summary>
        /// Vertical-side counterpart for horizontal measurements; Bottom and Top map directly,
        /// ByElement is resolved per measurement, and every by-measure variant becomes
        /// VerticalByMeasure.
        /// </summary>
        private Dictionary<VerticalDirection, Func<Measurement, PositionType>> _horizontalMesurementToSimplifiedPositionProvider;


        public readonly XYZ _horizontalDirection;
        public readonly XYZ _verticalDirection;
        /// <summary>
        /// Normal of the plane spanned by the two axes; used as the normal of every plane built in
        /// the offset methods.
        /// </summary>
        public readonly XYZ _upDirection;

        /// <summary>
        /// Ordinary measurements whose order direction is parallel to _horizontalDirection, filled
        /// by Add.
        /// </summary>
        private readonly MeasurementCollection _horizontalMeasurements;
        private readonly MeasurementCollection _verticalMeasurements;
        /// <summary>
        /// Totals kept apart from ordinary measurements; their FirstMeasure, LastMeasure and Center
        /// drive side placement, joining and bounds.
        /// </summary>
        private readonly MeasurementCollection _horizontalTotalMeasurements;
        private readonly MeasurementCollection _verticalTotalMeasurements;
        private readonly MeasurementCollection _diagonalTotalMeasurements;
        /// <summary>
        /// Measurements parallel to neither axis; a plain list because they are only handed to the
        /// diagonal sorter.
        /// </summary>
        private readonly List<Measurement> _diagonalMeasurements;
        private readonly MeasurementSorter _horizontalMeasurementSorter;
        private readonly MeasurementSorter _verticalMeasurementSorter;
        private readonly MeasurementSorter _diagonalMeasurementSorter;
        /// <summary>
        /// Wraps a side provider so the point it yields respects _cropBounds; the bool is true for
        /// vertical-measurement providers and false for horizontal ones.
        /// </summary>
        private Func<IMeasurementSideProvider, bool, IMeasurementSideProvider> _nestedSideProvider;
        /// <summary>
        /// Stays null when the view is null or its crop box is inactive.
        /// </summary>
        private HeightAndWidthBoundingPlanes _cropBounds;

        /// <summary>
        /// Uses the same sorter for horizontal, vertical and diagonal placement.
        /// </summary>
        public MeasurementManager(XYZ horizontalDirection, XYZ verticalDirection, MeasurementSorter measurementSorter, View view)
        : this(horizontalDirection, verticalDirection, measurementSorter, measurementSorter, measurementSorter, view) { }

        public MeasurementManager(XYZ horizontalDirection, XYZ verticalDirection,
                                  MeasurementSorter horizontalMeasurementSorter, MeasurementSorter verticalMeasurementSorter, MeasurementSorter diagonalMeasurementSorter, View view)
        {
            // A null view is treated the same as an inactive crop box.
            if (view?.CropBoxActive ?? false)
            {
                _cropBounds = DimensionNotFartherThanCropOfViewFactory.GetCropBounds(view);
            }

            // Created even when _cropBounds is null, so the side-provider factories always have a
            // wrapper to call.
            _nestedSideProvider = DimensionNotFartherThanCropOfViewFactory.Create(_cropBounds);

            _horizontalDirection = horizontalDirection;
            _verticalDirection = verticalDirection;
            // Argument order fixes the sign of the up vector; swapping the axes would flip it and
            // with it the planes used for offsets.
            _upDirection = _horizontalDirection.CrossProduct(_verticalDirection);

            _horizontalMeasurements = new MeasurementCollection();
            _verticalMeasurements = new MeasurementCollection();
            _horizontalTotalMeasurements = new MeasurementCollection();
            _verticalTotalMeasurements = new MeasurementCollection();
            _diagonalTotalMeasurements = new MeasurementCollection();

            _diagonalMeasurements = new List<Measurement>();
            _horizontalMeasurementSorter = horizontalMeasurementSorter;
            _verticalMeasurementSorter = verticalMeasurementSorter;
            _diagonalMeasurementSorter = diagonalMeasurementSorter;

            // Only stores lambdas; nothing reads the totals until a move or side lookup invokes
            // them.
            InitializeSideProviders();
        }


        public IEnumerable<Measurement> HorizontalMeasurements => _horizontalMeasurements;
        public IEnumerable<Measurement> VerticalMeasurements => _verticalMeasurements;
        public IEnumerable<Measurement> HorizontalTotalMeasurements => _horizontalTotalMeasurements;
        public IEnumerable<Measurement> VerticalTotalMeasurements => _verticalTotalMeasurements;
        public IEnumerable<Measurement> DiagonalMeasurements => _diagonalMeasurements;


        /// <summary>
        /// Lazy iterator re-run on every enumeration; it yields ordinary measurements only, never
        /// totals.
        /// </summary>
        public IEnumerable<Measurement> AllMeasurements => GetAllMeasurements();


        /// <summary>
        /// Builds a new set on each access; when MeasurementEqualityComparer reports two
        /// measurements equal, the one met first (horizontal before vertical before diagonal) is
        /// kept.
        /// </summary>
        public ISet<Measurement> UniqueMeasurements => FilterUniqueMeasurements(GetAllMeasurements());


        public void AddRange(IEnumerable<Measurement> measurements)
        {
            foreach (var measurement in measurements)
            {
                Add(measurement);
            }
        }


        /// <summary>
        /// The horizontal test runs first, and anything parallel to neither axis falls through to
        /// the diagonal list. For example, with axes X and Y, a measurement ordered along (1,1,0)
        /// becomes diagonal.
        /// </summary>
        public void Add(Measurement measurement)
        {
            if (IsHorizontal(measurement))
            {
                _horizontalMeasurements.Add(measurement);
            }
            else if (IsVertical(measurement))
            {
                _verticalMeasurements.Add(measurement);
            }
            else
            {
                _diagonalMeasurements.Add(measurement);
            }
        }


        public void AddTotal(Measurement measurement)
        {
            // Null totals and totals with no segments are ignored. A total parallel to neither
            // axis is dropped rather than stored.
            if (measurement == null || measurement.TotalSegements == 0)
                return;

            if (measurement.OrderDirection.IsParallel(_horizontalDirection))
            {
                _horizontalTotalMeasurements.Add(measurement);
            }
            else if (measurement.OrderDirection.IsParallel(_verticalDirection))
            {
                _verticalTotalMeasurements.Add(measurement);
            }
        }


        public void AddTotalRange(IEnumerable<Measurement> measurements)
        {
            foreach (var measurement in measurements)
            {
                AddTotal(measurement);
            }
        }

        public ISet<Measurement> FilterUniqueMeasurements(IEnumerable<Measurement> measurements)
        {
            var uniqueMeasurements = new HashSet<Measurement>(new MeasurementEqualityComparer());
            measurements.ForEachExt(m => uniqueMeasurements.Add(m));
            return uniqueMeasurements;
        }

        /// <summary>
        /// The method group resolves to the two-argument GetOffsetDirectionFromCenter overload to
        /// match the Func parameter.
        /// </summary>
        public void OffsetDiagonal(double snapDist)
        {
            OffsetDiagonal(GetOffsetDirectionFromCenter, snapDist);
        }


        /// <summary>
        /// Moves diagonal measurements away from the horizontal totals' center. It does nothing
        /// when there are no vertical totals, and any exception is swallowed, leaving the
        /// measurements as the sorter left them.
        /// </summary>
        public void OffsetDiagonal(Func<Measurement, XYZ, XYZ> directionProvider, double snapDist)
        {
            try
            {
                if (_verticalTotalMeasurements.Count == 0)
                {
                    return;
                }

                // The center is clamped to the crop region when crop bounds exist, with the same
                // flag used for vertical measurements in MoveVerticals.
                var center = SideNotFartherThanCropProvider.RecalculateCenterIfCropBoxActive(_horizontalTotalMeasurements.Center, _cropBounds, false);
                _diagonalMeasurementSorter.MoveToSide(_diagonalMeasurements, snapDist, new SideProviderByMeasurment(),
                (side, m) => GetOffsetDirectionFromCenter(side, m, center));
            }

            catch // При сдвиге диагонального размера, когда вид по диагонали произойдет ошибка
            {
            }
        }

        /// <summary>
        /// Snaps one measurement to an extreme total point. A horizontal measurement takes the
        /// first vertical total point for Bottom and the last for any other value (Top, ByElement
        /// and so on). A vertical measurement takes the first or last horizontal total point in the
        /// same way.
        /// </summary>
        public void MoveToSide(Measurement measurement, HorizontalDirection horizontalSide, VerticalDirection verticalSide)
        {
            XYZ totalPoint = null;

            if (IsHorizontal(measurement))
            {
                totalPoint = (verticalSide == VerticalDirection.Bottom) ?
                             _verticalTotalMeasurements.FirstMeasure : _verticalTotalMeasurements.LastMeasure;
            }
            else if (IsVertical(measurement))
            {
                totalPoint = (horizontalSide == HorizontalDirection.Left) ?
                             _horizontalTotalMeasurements.FirstMeasure : _horizontalTotalMeasurements.LastMeasure;
            }

            // A diagonal measurement gets no point and is left in place.
            if (totalPoint != null)
            {
                measurement.MoveTo(totalPoint);
            }
        }

        public void MoveToSides(IEnumerable<Measurement> measurements, HorizontalDirection horizontalSide, VerticalDirection verticalSide)
        {
            MoveToSides(measurements, null, horizontalSide, verticalSide);
        }


        /// <summary>
        /// Verticals are moved before horizontals, and diagonal measurements in the input are
        /// ignored. The Where filters are deferred, so the source is re-enumerated inside each move
        /// and should not change meanwhile.
        /// </summary>
        public void MoveToSides(IEnumerable<Measurement> measurements, DimensionType dimensionType, HorizontalDirection horizontalSide, VerticalDirection verticalSide)
        {
            MoveVerticals(measurements.Where(m => IsVertical(m)), dimensionType, horizontalSide);
            MoveHorizontals(measurements.Where(m => IsHorizontal(m)), dimensionType, verticalSide);
        }


        public Measurement GetVerticalTotal()
        {
            return _verticalTotalMeasurements.GetTotalMeasurement();
        }


        public Measurement GetHorizontalTotal()
        {
            return _horizontalTotalMeasurements.GetTotalMeasurement();
        }


        public Measurement GetDiagonalTotal()
        {
            return _horizontalTotalMeasurements.GetTotalMeasurement();
        }

        /// <summary>
        /// Appends the extreme total points to each ordinary measurement on the same axis,
        /// according to its AddTotalMeasurementsMode, so a chain can reach the overall extent. An
        /// axis without totals is skipped.
        /// </summary>
        public void JoinAllToTotals()
        {
            if (_horizontalTotalMeasurements.Count > 0)
            {
                AddSegemntToMeasurements(HorizontalMeasurements,
                                         _horizontalTotalMeasurements.FirstMeasure, _horizontalTotalMeasurements.FirstMeasureReference,
                                         _horizontalTotalMeasurements.LastMeasure, _horizontalTotalMeasurements.LastMeasureReference);
            }

            if (_verticalTotalMeasurements.Count > 0)
            {
                AddSegemntToMeasurements(VerticalMeasurements,
                                         _verticalTotalMeasurements.FirstMeasure, _verticalTotalMeasurements.FirstMeasureReference,
                                         _verticalTotalMeasurements.LastMeasure, _verticalTotalMeasurements.LastMeasureReference);
            }

        }

        /// <summary>
        /// Only a side whose key appears in these dictionaries can be requested; any other enum
        /// value makes the indexer throw KeyNotFoundException.
        /// </summary>
        private void InitializeSideProviders()
        {
            _verticalMeasurementSideProviders = new Dictionary<HorizontalDirection, Func<IMeasurementSideProvider>>()
            {
                { HorizontalDirection.Left, () => _nestedSideProvider (new StandardSideProvider(_horizontalTotalMeasurements .FirstMeasure), true)},
                { HorizontalDirection.Right, () => _nestedSideProvider (new StandardSideProvider(_horizontalTotalMeasurements.LastMeasure), true )},
                { HorizontalDirection.ByElement, () => _nestedSideProvider (new SideProviderByCenter(_horizontalTotalMeasurements.FirstMeasure, _horizontalTotalMeasurements.LastMeasure) ,true)},
                { HorizontalDirection.ByMeasure, () => _nestedSideProvider (new SideProviderByMeasurment(), true)},
                { HorizontalDirection.LeftByMeasure, () => _nestedSideProvider (new SideProviderByMeasurmentLeft(), true)},
                { HorizontalDirection.RightByMeasure, () => _nestedSideProvider (new SideProviderByMeasurmentRight(), true)},
            };

            _horizontalMeasurementSideProviders = new Dictionary<VerticalDirection, Func<IMeasurementSideProvider>>()
            {
                { VerticalDirection.Bottom, () => _nestedSideProvider (new StandardSideProvider(_verticalTotalMeasurements.FirstMeasure), false)},
                { VerticalDirection.Top, () => _nestedSideProvider (new StandardSideProvider(_verticalTotalMeasurements.LastMeasure), false)},
                { VerticalDirection.ByElement, () => _nestedSideProvider (new SideProviderByCenter(_verticalTotalMeasurements.FirstMeasure, _verticalTotalMeasurements.LastMeasure), false)},
                { VerticalDirection.ByMeasure, () => _nestedSideProvider (new SideProviderByMeasurment(), false)},
                { VerticalDirection.BottomByMeasure, () => _nestedSideProvider (new SideProviderByMeasurmentBottom(), false)},
                { VerticalDirection.TopByMeasure, () => _nestedSideProvider (new SideProviderByMeasurmentTop(), false)},
            };

            _verticalMesurementToSimplifiedPositionProvider = new Dictionary<HorizontalDirection, Func<Measurement, PositionType>>()
            {
                { HorizontalDirection.Left, (measurement) => PositionType.Left },
                { HorizontalDirection.Right, (measurement) => PositionType.Rigth },
                { HorizontalDirection.ByElement, (measurement) => {
                    // Builds a ByElement provider and asks it for the measurement's side point.
                    var point = _verticalMeasurementSideProviders[HorizontalDirection.ByElement]().Provide(measurement);
                    // The point counts as Left only if it matches the first horizontal total
                    // point; any other point, including one that matches neither end, yields
                    // Rigth.
                    return point.IsAlmostEqualTo(_horizontalTotalMeasurements.FirstMeasure) ? PositionType.Left : PositionType.Rigth;
                    }
                },
                { HorizontalDirection.ByMeasure, measurements => PositionType.HorizontalByMeasure },
                { HorizontalDirection.LeftByMeasure, measurements => PositionType.HorizontalByMeasure },
                { HorizontalDirection.RightByMeasure, measurements => PositionType.HorizontalByMeasure },
            };

            _horizontalMesurementToSimplifiedPositionProvider = new Dictionary<VerticalDirection, Func<Measurement, PositionType>>()
            {
                { VerticalDirection.Bottom, (measurement) => PositionType.Bottom },
                { VerticalDirection.Top, (measurement) => PositionType.Top },
                { VerticalDirection.ByElement, (measurement) =>
                    {
                        var point = _horizontalMeasurementSideProviders[VerticalDirection.ByElement]().Provide(measurement);
                        // The same rule applies vertically: a point matching the first vertical
                        // total point is Bottom, and anything else is Top.
                        return point.IsAlmostEqualTo(_verticalTotalMeasurements.FirstMeasure) ? PositionType.Bottom : PositionType.Top;
                    }
                },
                { VerticalDirection.ByMeasure, measurements => PositionType.VerticalByMeasure },
                { VerticalDirection.BottomByMeasure, measurements => PositionType.VerticalByMeasure },
                { VerticalDirection.TopByMeasure, measurements => PositionType.VerticalByMeasure }
            };
        }


        /// <summary>
        /// Places vertical measurements beside the horizontal totals. Without totals there is no
        /// anchor, so it keeps only measurements whose config VerticalDirection is
        /// to-side-by-measure. A measurement with no config fails that test and is dropped, and the
        /// method returns if none remain.
        /// </summary>
        private void MoveVerticals(IEnumerable<Measurement> measurements, DimensionType dimensionType, HorizontalDirection horizontalSide)
        {
            if (_horizontalTotalMeasurements.Count == 0)
            {
                measurements = measurements.Where(x => x.MeasurementSettingsFromDimensionConfig?.VerticalDirection.IsToSideByMeasure() == true);
                if (!measurements.Any())
                {
                    return;
                }
            }

            XYZ horizontalCenter = null;
            Plane sidePlane = null;
            // The center is the horizontal totals' center, clamped to the crop. sidePlane passes
            // through it with the vertical axis as normal. If the try fails, either value may stay
            // null.
            if (_horizontalTotalMeasurements.Count != 0)
            {
                try
                {
                    horizontalCenter = SideNotFartherThanCropProvider.RecalculateCenterIfCropBoxActive(_horizontalTotalMeasurements.Center, _cropBounds, false);
                    sidePlane = PlaneUtils.NewPlane(_verticalDirection, horizontalCenter);
                }

                catch // При сдвиге вертикального измерения, когда вид по диагонали произойдет ошибка
                {
                }
            }

            // The offset factory ignores the measurement and depends only on the side point chosen
            // by the provider.
            _verticalMeasurementSorter.MoveToSide(measurements, dimensionType.GetSnapDistance(),
                                                  _verticalMeasurementSideProviders[horizontalSide](),
                                                  (side, m) => CreateVerticalOffset(side, horizontalCenter, horizontalSide, sidePlane));

            // Records the simplified position after the move, over the same filtered sequence.
            measurements.ForEachExt(measurement => measurement.SimplifiedDimensionPositionOnSide =
                                    _verticalMesurementToSimplifiedPositionProvider[horizontalSide](measurement));
        }


        /// <summary>
        /// Mirrors MoveVerticals with the axes swapped. A null dimensionType gives a snap distance
        /// of 0.
        /// </summary>
        private void MoveHorizontals(IEnumerable<Measurement> measurements, DimensionType dimensionType, VerticalDirection verticalSide)
        {
            if (_verticalTotalMeasurements.Count == 0)
            {
                measurements = measurements.Where(x => x.MeasurementSettingsFromDimensionConfig?.HorizontalDirection.IsToSideByMeasure() == true);
                if (!measurements.Any())
                {
                    return;
                }
            }

            XYZ verticalCenter = null;
            Plane sidePlane = null;
            if (_verticalTotalMeasurements.Count != 0)
            {
                try
                {
                    // The flag true marks this as the horizontal-measurement case for the crop
                    // clamp.
                    verticalCenter = SideNotFartherThanCropProvider.RecalculateCenterIfCropBoxActive(_verticalTotalMeasurements.Center, _cropBounds, true);
                    sidePlane = PlaneUtils.NewPlane(_horizontalDirection, verticalCenter);
                }

                catch // При сдвиге горизонтального измерения, когда вид по диагонали произойдет ошибка
                {
                }
            }

            _horizontalMeasurementSorter.MoveToSide(measurements, dimensionType?.GetSnapDistance() ?? 0,
                                                    _horizontalMeasurementSideProviders[verticalSide](),
                                                    (side, m) => CreateHorizontalOffset(side, verticalCenter, verticalSide, sidePlane));


            measurements.ForEachExt(measurement => measurement.SimplifiedDimensionPositionOnSide =
                                    _horizontalMesurementToSimplifiedPositionProvider[verticalSide](measurement));
        }

        /// <summary>
        /// Public lookup of the simplified position without moving anything; unsupported sides
        /// throw KeyNotFoundException.
        /// </summary>
        public PositionType GetVerticalDimensionSide(HorizontalDirection horizontalSide, Measurement measurement)
        {
            return _verticalMesurementToSimplifiedPositionProvider[horizontalSide](measurement);
        }


        public PositionType GetHorizontalDimensionSide(VerticalDirection verticalSide, Measurement measurement)
        {
            return _horizontalMesurementToSimplifiedPositionProvider[verticalSide](measurement);
        }


        /// <summary>
        /// Yields horizontal, then vertical, then diagonal measurements; that order decides which
        /// duplicate UniqueMeasurements keeps.
        /// </summary>
        private IEnumerable<Measurement> GetAllMeasurements()
        {
            foreach (var m in HorizontalMeasurements)
            {
                yield return m;
            }
            foreach (var m in VerticalMeasurements)
            {
                yield return m;
            }
            foreach (var m in DiagonalMeasurements)
            {
                yield return m;
            }
        }

        private void AddSegemntToMeasurements(IEnumerable<Measurement> measurements,
                                              XYZ firstTotalMeasurementPoint, Reference firstTotalMeasurementReference,
                                              XYZ lastTotalMeasurementPoint, Reference lastTotalMeasurementReference)
        {
            foreach (var measurement in measurements)
            {
                // None and Unspecified leave the measurement unchanged, and so does any mode value
                // not listed, since there is no default branch.
                switch (measurement.AddTotalMeasurementsMode)
                {
                    case AddTotalMeasurementMode.FirstAndLast:
                        measurement.Add(firstTotalMeasurementPoint, firstTotalMeasurementReference);
                        measurement.Add(lastTotalMeasurementPoint, lastTotalMeasurementReference);
                        break;
                    case AddTotalMeasurementMode.First:
                        measurement.Add(firstTotalMeasurementPoint, firstTotalMeasurementReference);
                        break;
                    case AddTotalMeasurementMode.Last:
                        measurement.Add(lastTotalMeasurementPoint, lastTotalMeasurementReference);
                        break;
                    case AddTotalMeasurementMode.None:
                        break;
                    case AddTotalMeasurementMode.Unspecified:
                        break;
                }
            }
        }


        /// <summary>
        /// Returns false instead of throwing when the settings are missing or cannot be read.
        /// </summary>
        private bool IsJoinMeasures(Measurement measurement)
        {
            try
            {
                return measurement.MeasurementSettingsFromDimensionConfig.JoinMeasures;
            }
            catch
            {

            }

            return false;
        }

        /// <summary>
        /// A vertical measurement checks its horizontal side setting, and a horizontal one its
        /// vertical side setting. Diagonals and read failures give false.
        /// </summary>
        private bool IsMeasurementByElement(Measurement measurement)
        {
            try
            {
                if (IsVertical(measurement))
                {
                    return measurement.MeasurementSettingsFromDimensionConfig.HorizontalDirection == HorizontalDirection.ByElement;
                }
                else if (IsHorizontal(measurement))
                {
                    return measurement.MeasurementSettingsFromDimensionConfig.VerticalDirection == VerticalDirection.ByElement;
                }
            }
            catch
            {

            }

            return false;
        }

        private bool IsVertical(Measurement measurement)
        {
            return measurement.OrderDirection.IsParallel(_verticalDirection);
        }


        private bool IsHorizontal(Measurement measurement)
        {
            return measurement.OrderDirection.IsParallel(_horizontalDirection);
        }

        /// <summary>
        /// Returns the unit direction from the center to its foot on the measure line. Example:
        /// center (0,0,0) with a line along X at y = 2 gives foot (0,2,0) and direction (0,1,0).
        /// </summary>
        private XYZ GetOffsetDirectionFromCenter(Measurement measurment, XYZ center)
        {
            var projectedCenter = measurment.MeasureLine.GetPointProjected(center);
            return (projectedCenter - center).Normalize();
        }

        private Offset GetOffsetDirectionFromCenter(XYZ side, Measurement measurement, XYZ center)
        {
            // Flattening the center into the measurement's own plane, normal to _upDirection,
            // removes any height difference before the perpendicular is taken.
            var sidePlane = PlaneUtils.NewPlane(_upDirection, measurement.Center);
            var sideCenter = sidePlane.Project(center);
            var normal = measurement.MeasureLine.GetPointProjected(sideCenter);

            // The second Offset argument is true only for measurements tagged DiagonalTotalInTab.
            return new Offset((normal - sideCenter).Normalize(), measurement.Tag == "DiagonalTotalInTab");
        }

        /// <summary>
        /// The side point is moved onto sidePlane, where it shares the center's level along the
        /// vertical axis. The offset is then the unit direction from the projected center to that
        /// point. Example: axes X and Y, up Z, center (5,5,0), side (0,3,0): sideInPlane is
        /// (0,5,0), the projected center is (5,5,0), and the direction is (-1,0,0), pointing left.
        /// </summary>
        private Offset CreateVerticalOffset(XYZ side, XYZ horizontalCenter, HorizontalDirection horizontalSide, Plane sidePlane)
        {
            // With no sidePlane, the side point is used unprojected.
            var sideInPlane = sidePlane?.Project(side) ?? side;
            var plane = PlaneUtils.NewPlane(_upDirection, sideInPlane);

            XYZ offsetDirection;
            bool isByMeasure = horizontalSide.IsByMeasure();
            // By-measure sides ignore the center. LeftByMeasure pushes along the negative
            // horizontal axis, and every other by-measure side along the positive one. The Offset
            // is flagged with isByMeasure.
            if (isByMeasure)
            {
                if (horizontalSide == HorizontalDirection.LeftByMeasure)
                {
                    offsetDirection = _horizontalDirection.Negate();
                }
                else
                {
                    offsetDirection = _horizontalDirection;
                }
            }
            else
            {
                offsetDirection = (sideInPlane - plane.Project(horizontalCenter)).Normalize();
            }

            return new Offset(offsetDirection, isByMeasure);
        }

        /// <summary>
        /// Same construction as CreateVerticalOffset on the other axis. Example: center (5,5,0),
        /// side (2,0,0) gives sideInPlane (5,0,0) and direction (0,-1,0), pointing down.
        /// </summary>
        private Offset CreateHorizontalOffset(XYZ side, XYZ verticalCenter, VerticalDirection verticalSide, Plane sidePlane)
        {
            var sideInPlane = sidePlane?.Project(side) ?? side;
            var plane = PlaneUtils.NewPlane(_upDirection, sideInPlane);

            XYZ offsetDirection;
            bool isByMeasure = verticalSide.IsByMeasure();
            if (isByMeasure)
            {
                // BottomByMeasure pushes along the negative vertical axis, and every other
                // by-measure side along the positive one.
                if (verticalSide == VerticalDirection.BottomByMeasure)
                {
                    offsetDirection = _verticalDirection.Negate();
                }
                else
                {
                    offsetDirection = _verticalDirection;
                }
            }
            else
            {
                offsetDirection = (sideInPlane - plane.Project(verticalCenter)).Normalize();
            }

            return new Offset(offsetDirection, isByMeasure);
        }

        /// <summary>
        /// Builds two planes normal to the vertical axis through the last and first vertical total
        /// points, then two normal to the horizontal axis through the first and last horizontal
        /// total points. It returns null if any step throws.
        /// </summary>
        public FourBoundingPlanes GetBoundOfMesurement()
        {
            FourBoundingPlanes bounds = null;
            try
            {
                bounds = new FourBoundingPlanes(Plane.CreateByNormalAndOrigin(_verticalDirection, _verticalTotalMeasurements.LastMeasure),
                                            Plane.CreateByNormalAndOrigin(_verticalDirection, _verticalTotalMeasurements.FirstMeasure),
                                            Plane.CreateByNormalAndOrigin(_horizontalDirection, _horizontalTotalMeasurements.FirstMeasure),
                                            Plane.CreateByNormalAndOrigin(_horizontalDirection, _horizontalTotalMeasurements.LastMeasure));
                // When crop bounds exist, they trim the planes in place.
                _cropBounds?.Crop(bounds);
            }

            catch
            {
            }

            return bounds;
        }
    }

}
