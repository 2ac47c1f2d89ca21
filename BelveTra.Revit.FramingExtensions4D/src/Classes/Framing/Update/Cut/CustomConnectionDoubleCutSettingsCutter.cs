/*
 * Cuts each member of a custom connection by the cut settings of the joint item it is bound to.
 * Cut pairs each member with its item; CutBeam splits the members that member meets into those at
 * its ends and those along its length, and cuts each group by its own setting through CutBy.
 * Elements given as void cutters then cut the member if their bounding boxes meet its outline.
 * Subclasses can turn off the cut along the length or change how the ends are cut.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut.Cutters;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut
{
    /// <summary>
    /// Cuts the members of a custom joint by each item's two cut settings: one for the members met
    /// along the length, one for the members met at the ends. Elements that cut with voids (such
    /// as openings) cut every member they meet.
    /// </summary>
    public class CustomConnectionDoubleCutSettingsCutter : CustomConnectionCutter
    {
        protected readonly List<FamilyInstance> _elementsCuttingWithVoid;

        public CustomConnectionDoubleCutSettingsCutter(CustomConnectionBase customConnection, List<FamilyInstance> customConnectionBeams,
            IEnumerable<FamilyInstance> beamsToCut, List<FamilyInstance> elementsCuttingWithVoid = null, bool useUnCut = false)
            : base(customConnection, customConnectionBeams, beamsToCut, useUnCut)
        {
            _elementsCuttingWithVoid = elementsCuttingWithVoid;
        }

        public override void Cut()
        {
            try
            {
                // The key of each binding is an index into _customConnectionBeams and the value is
                // the item bound to that member. An exception ends the loop, so the members after
                // it are not cut.
                foreach (var entry in CustomJoinToBeamsBinder.BindBeamsToCustomJoinItems(_customConnectionBeams, _customConnection))
                {
                    CutBeam(_customConnectionBeams[entry.Key], entry.Value);
                }
            }
            catch
            {
            }
        }

        protected void CutBeam(FamilyInstance beam, ItemInJoinVm item)
        {
            // A member without a bound item uses default cut settings.
            var settings = item?.CutSettings ?? new CustomCutSettings();
            var near = GetBeamsToCut(_beamsToCut, beam).ToList();
            var atEnds = CustomConnectionCutWithEndsCutter.GetBeamsIntersectingBeamsEnds(beam.Document, beam, near,
                FramingBeamUtils.GetB(beam), FramingBeamUtils.GetH(beam)).ToList();
            // The ends group is matched by element Id. Each nearby member falls into exactly one
            // group, so no member is cut by both settings.
            var along = near.Where(x => atEnds.All(e => e.Id != x.Id)).ToList();

            bool needToRegen = false;
            if (AllowToCutWithMiddle())
            {
                needToRegen |= CutBy(settings.CutType, beam, along);
            }
            // Unlike the cut along the length, the ends are cut even when AllowToCutWithMiddle is
            // false.
            needToRegen |= CutEnds(beam, settings.CutEndsType, atEnds);

            if (_elementsCuttingWithVoid != null)
            {
                var outline = new BoundingBoxIntersectsFilter(beam.GetOutline());
                // The void cutters are tested against this member's outline only, not against its
                // neighbours.
                foreach (var voidElement in _elementsCuttingWithVoid.Where(outline.PassesFilter))
                {
                    needToRegen |= MultiHostCutBeamsService.CutOnlyWithVoid(voidElement, new[] { beam });
                }
            }

            // The document is regenerated once per member, and only when some cut or uncut
            // reported a change, so the next member sees the new geometry.
            if (needToRegen)
            {
                beam.Document.RegenerateDocument();
            }
        }

        /// <summary>
        /// Whether the members met along the length are cut; the ends are cut either way.
        /// </summary>
        protected virtual bool AllowToCutWithMiddle() => true;

        protected virtual bool CutEnds(FamilyInstance beam, BridgingCutType cutType, List<FamilyInstance> atEnds)
        {
            return CutBy(cutType, beam, atEnds);
        }

        /// <summary>
        /// The member cuts the others, the others cut the member, or (none) they are uncut when
        /// uncutting is asked for.
        /// </summary>
        protected bool CutBy(BridgingCutType cutType, FamilyInstance beam, List<FamilyInstance> others)
        {
            // Nothing is called for an empty group, and it reports no change.
            if (!others.Any())
            {
                return false;
            }
            switch (cutType)
            {
                case BridgingCutType.BridgingElementCutsOtherElements:
                    return _cut(beam, others);
                case BridgingCutType.OtherElementsCutsBridgingElement:
                    bool cut = false;
                    foreach (var other in others)
                    {
                        // Each other member cuts the member on its own, and the result is true if
                        // any of these cuts reported a change.
                        cut |= _cut(other, new[] { beam });
                    }
                    return cut;
                default:
                    // When uncutting is off, _unCut is never called and false is returned.
                    return _useUnCut && _unCut(beam, others);
            }
        }
    }
}
