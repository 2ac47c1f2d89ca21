/*
 * Adds spot elevations at the lowest and highest faces of an element in each front elevation view.
 * SpotElevationManager picks the views classified as ElevationFront and derives a leader offset
 * per view. It has a SpotElevationPlacer create the two spots, then appends them to the view's
 * persisted ViewDimensions.
 */
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.Dimensions;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.NewFolder;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Views.Annotations
{
    public class SpotElevationManager
    {
        private readonly List<View> _views;
        private readonly Element _mainElement;
        public SpotElevationManager(List<View> views, Element mainElement)
        {
            _mainElement = mainElement;
            _views = views;
        }
        public void Place()
        {
            var elevationFrontViews = _views.FindAll(x => AssemblyViewConfigItem.GetViewType(x) == RevitAssemblyViewType.ElevationFront);
            foreach (var view in elevationFrontViews)
            {
                // A failure in one view is swallowed, so the other views still get their spots.
                try
                {
                    // Snap distance of the default linear dimension type times view scale times
                    // 0.75. For example, a snap distance of 0.01 at scale 50 gives 0.01 × 50 × 1.5
                    // / 2 = 0.375.
                    var leaderOffset = AssemblyDimensionManager.GetDimensionSnapDistance(view.Document.GetDefaultLinearDimensionType()) * view.Scale * 1.5 / 2;
                    var placer = new SpotElevationPlacer(view, _mainElement, leaderOffset);
                    var spots = placer.PlaceSpotElevationOnTopAndBottom();
                    if (spots.Any())
                    {
                        var vd = ViewDimensions.GetViewDimensions(view);
                        spots.ForEach(x => vd.SpotDimensions.SpotDimensions.Add(new SpotDimensionInstance { SpotDimension = new PersistableElement(x) }));
                        vd.Persist(view);
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }
    }
    public class SpotElevationPlacer
    {
        private readonly View _view;
        private readonly Element _mainElement;
        private readonly double _leaderOffset;

        public SpotElevationPlacer(View view, Element mainElement, double leaderOffset)
        {
            _leaderOffset = leaderOffset;
            _view = view;
            _mainElement = mainElement;
        }
        public List<SpotDimension> PlaceSpotElevationOnTopAndBottom()
        {
            var spotElevations = new List<SpotDimension>();
            try
            {
                var options = new Options { ComputeReferences = true, View = _view };
                // Keeps faces whose normal is parallel to the view's up direction in either sense.
                // They are then sorted by origin along that direction, so the first is lowest and
                // the last highest in the view.
                var faceAndTransforms = FaceUtils.GetFacesAll(_mainElement, options, true).FindAll(x => x.GetNormal().IsVectorsEqualAnySide(_view.UpDirection));
                faceAndTransforms = faceAndTransforms.OrderBy(x => x.GetOrigin(), new XYZ_ByDirectionComparer(_view.UpDirection)).ToList();
                var mostBottom = faceAndTransforms.FirstOrDefault();
                var mostTop = faceAndTransforms.LastOrDefault();
                // With a single matching face both spots go on it. With none, Place throws on the
                // null entry, and the catch returns an empty list.
                spotElevations.Add(Place(mostBottom, _view.UpDirection.Negate(), _view.RightDirection));
                spotElevations.Add(Place(mostTop, _view.UpDirection, _view.RightDirection));
                // Drops any entry for which spot creation returned null.
                spotElevations.RemoveAll(x => x == null);
            }
            catch
            {
                // ignored
            }
            return spotElevations;
        }
        /// <summary>
        /// The leader end is pushed from the face's middle point along the given vertical vector,
        /// away from the element, and the origin is pushed sideways by three offsets. With an
        /// offset of 0.375, the leader ends 0.375 beyond the face and the origin sits 1.125 to the
        /// right.
        /// </summary>
        private SpotDimension Place(FaceAndTransfom mostBottom, XYZ leaderMoveUpDownOffsetVector, XYZ leaderMoveLeftRightVector)
        {
            SpotDimension spotElevation;
            var mostBottomFacePoint = mostBottom.Face.GetMiddlePointOfFace();
            var leaderEnd = mostBottomFacePoint + leaderMoveUpDownOffsetVector * _leaderOffset;
            var origin = mostBottomFacePoint + leaderMoveLeftRightVector * 3 * _leaderOffset;
            var bendPoint = mostBottomFacePoint;
            spotElevation = _view.Document.Create.NewSpotElevation(_view, mostBottom.Face.Reference, mostBottomFacePoint, leaderEnd, origin, bendPoint, true);
            return spotElevation;
        }
    }
}
