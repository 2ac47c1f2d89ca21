/*
 * Cuts or un-cuts the beams of one custom connection against a set of other beams. Cut pairs each
 * connection beam with a custom join item. When the item cuts other elements, the beam is cut into
 * the neighbours chosen by GetBeamsToCut. Otherwise, and only when useUnCut is set, the beam's
 * cuts with all the other beams are removed. The document is regenerated after each operation that
 * reports a change.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.CutUtils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut.Cutters
{
    public class CustomConnectionCutter : ICustomConnectionCutter
    {
        protected readonly CustomConnectionBase _customConnection;
        protected readonly List<FamilyInstance> _customConnectionBeams;
        protected readonly IEnumerable<FamilyInstance> _beamsToCut;

        /// <summary>
        /// Not readonly, unlike _unCut, so a derived class can assign a different cut operation
        /// after this constructor has run.
        /// </summary>
        protected Func<Element, IEnumerable<FamilyInstance>, bool> _cut;
        protected readonly Func<Element, IEnumerable<FamilyInstance>, bool> _unCut;
        /// <summary>
        /// When false, connection beams whose join item does not cut other elements are left as
        /// they are instead of being un-cut.
        /// </summary>
        protected readonly bool _useUnCut;

        public CustomConnectionCutter(
            CustomConnectionBase customConnection,
            List<FamilyInstance> customConnectionBeams,
            IEnumerable<FamilyInstance> beamsToCut,
            bool useUnCut = false)
        {
            _useUnCut = useUnCut;
            _customConnection = customConnection;
            _customConnectionBeams = customConnectionBeams;
            _beamsToCut = beamsToCut;

            _cut = MultiHostCutBeamsService.Cut<FamilyInstance>;
            _unCut = CutUtils.UnCutBeamsWithEachOther<FamilyInstance, Element>;
        }

        public virtual void Cut()
        {
            // A single try wraps the whole loop, so an exception from any beam ends the loop and
            // the entries after it are not processed.
            try
            {
                // Each key of the result is used as an index into _customConnectionBeams, and each
                // value's CutsOtherElements picks the operation for that beam.
                var customConnectionItemsDict =
                    CustomJoinToBeamsBinder.BindBeamsToCustomJoinItems(
                        _customConnectionBeams,
                        _customConnection);

                foreach (var entry in customConnectionItemsDict)
                {
                    // With _useUnCut false the && short-circuits, so _unCut is not called and
                    // nothing is regenerated for that beam. Cuts receive only the filtered
                    // neighbours, while un-cuts receive the whole of _beamsToCut.
                    var needToRegen = entry.Value.CutsOtherElements
                        ? _cut(
                            _customConnectionBeams[entry.Key],
                            GetBeamsToCut(_beamsToCut, _customConnectionBeams[entry.Key]))
                        : _useUnCut && _unCut(_customConnectionBeams[entry.Key], _beamsToCut);

                    // Regeneration follows each operation that returned true, so later beams in
                    // the loop work on regenerated geometry.
                    if (needToRegen)
                    {
                        _customConnectionBeams[entry.Key].Document.RegenerateDocument();
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Keeps the candidates whose bounding box intersects the cutting element's outline, and
        /// drops any candidate that is itself one of the connection beams (compared by Id), so
        /// connection beams are not cut into each other here. The result is a lazy query, evaluated
        /// when the cut delegate enumerates it. Example: with beamsToCut {A, B, C}, where only A
        /// and C touch the outline and C is also a connection beam, only A is returned.
        /// </summary>
        protected virtual IEnumerable<FamilyInstance> GetBeamsToCut(
            IEnumerable<FamilyInstance> beamsToCut, FamilyInstance cuttingElement)
        {
            var intersectionFilter = new BoundingBoxIntersectsFilter(
                cuttingElement.GetOutline());

            var allVerticalWhichIntersectBBox = beamsToCut.Where(intersectionFilter.PassesFilter);

            return allVerticalWhichIntersectBBox.Where(b => _customConnectionBeams.All(ccb => b.Id != ccb.Id));
        }
    }
}
