/*
 * Chooses the cutter used when plate beams are cut against the members they meet. Create returns a
 * plain CutBeamsWithBeam or CutBeamWithBeams with no callback or filter. In the steel tool with
 * separate end cuts allowed, a top or bottom plate instead gets a nested cutter that also records
 * CNC inverse commands for the plate and stud ends. That nested cutter rebuilds its inner cutter
 * on every Cut call, so the callback can refer to the plate being cut.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using System;
using System.Linq;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut
{
    public static class PlateCutterFactory
    {
        /// <summary>
        /// Returns null for BridgingCutType.None and for any value outside the switch, so callers
        /// have to handle a null cutter. Example: a top plate with cut type None in the steel tool
        /// with AllowSeparateCutsOnEnd still gets the nested cutter, whose Cut then returns false.
        /// </summary>
        public static ICutBeamsWithBeamEndCutter Create(
            BridgingCutType cutType, StudType plateType,
            TotalFrame frame)
        {
            ICutBeamsWithBeamEndCutter cutter = null;

            // These stay null here, so the plain cutters get no in-box callback and no filter.
            Action<Element> onElementInBBoxAction = null;
            Predicate<Element> toCutPredicate = null;
            Predicate<Element> toCutInBoxPredicate = null;

            // All three conditions must hold. Otherwise the cut type alone picks a plain cutter,
            // even for top and bottom plates.
            if (GLOBAL_STATE.IsSteelTool() && plateType.IsTopOrBottomPlate() && GLOBAL_SETTINGS.AllowSeparateCutsOnEnd)
            {
                return new NestedPlateCutterSupportsInverseOnEnds(cutType, plateType, frame);
            }

            switch (cutType)
            {
                case BridgingCutType.BridgingElementCutsOtherElements:
                    cutter = new CutBeamsWithBeam(onElementInBBoxAction, toCutPredicate);
                    break;

                case BridgingCutType.OtherElementsCutsBridgingElement:
                    cutter = new CutBeamWithBeams(onElementInBBoxAction, toCutInBoxPredicate);
                    break;

                case BridgingCutType.None:
                    break;
            }

            return cutter;
        }

        public class NestedPlateCutterSupportsInverseOnEnds : ICutBeamsWithBeamEndCutter
        {
            private ICutBeamsWithBeamEndCutter _nestedCutter;

            private readonly Action<Element> _onBeamInBBoxCut = null;
            private readonly Predicate<Element> _allowBeamToCut = null;
            /// <summary>
            /// Stays null, so the BridgingElementCutsOtherElements branch of Init gets no filter.
            /// </summary>
            private readonly Predicate<Element> _allowBeamInBoxToCut = null;
            private readonly FramingCutsCncInverseCommands _framingCutsCncInverseCommands;
            private readonly BridgingCutType _cutType;

            private Autodesk.Revit.DB.Document _doc;

            /// <summary>
            /// Reassigned on every Cut call with a closure over that call's plate. Init reads it
            /// when building the inner cutter.
            /// </summary>
            private Action<Element> _onBeamInBBoxCutNested;

            public NestedPlateCutterSupportsInverseOnEnds(BridgingCutType cutType, StudType plateType, TotalFrame frame)
            {
                _cutType = cutType;

                _framingCutsCncInverseCommands = new FramingCutsCncInverseCommands(frame, false);

                // BottomStud maps to Start, and every other plate type maps to End. That end is
                // passed both to the stud-side callback and to the cut filter.
                EndPointType cutEndPoint = plateType == StudType.BottomStud
                    ? EndPointType.Start
                    : EndPointType.End;

                _onBeamInBBoxCut = studCut => _framingCutsCncInverseCommands.OnStudEndsCut(studCut, cutType, cutEndPoint);

                // Lets a stud cut the plate only when the inverse commands do not report that stud
                // end as inversed with a separate command.
                _allowBeamToCut = studCuttingPlate => !_framingCutsCncInverseCommands.ElementIsInversedWithSeparateCommandDoNotAllowToCut(studCuttingPlate, cutEndPoint);
            }

            /// <summary>
            /// With None the inner cutter is never set, because _cutType is fixed at construction,
            /// so every Cut call returns false.
            /// </summary>
            public void Init()
            {
                switch (_cutType)
                {
                    case BridgingCutType.BridgingElementCutsOtherElements:
                        _nestedCutter = new CutBeamsWithBeam(_onBeamInBBoxCutNested, _allowBeamInBoxToCut);
                        break;

                    case BridgingCutType.OtherElementsCutsBridgingElement:
                        _nestedCutter = new CutBeamWithBeams(_onBeamInBBoxCutNested, _allowBeamToCut);
                        break;

                    case BridgingCutType.None:
                        break;
                }
            }

            public bool Cut<T>(T beam, System.Collections.Generic.IEnumerable<T> allVertical) where T : Element
            {
                // Only elements whose bounding box meets the plate's outline are handed to the
                // inner cutter.
                var intersectionFilter = new BoundingBoxIntersectsFilter(beam.GetOutline());
                var allVerticalWhichIntersectBBox =
                    allVertical.Where(x => intersectionFilter.PassesFilter(x));

                _onBeamInBBoxCutNested = studCut =>
                {
                    // For one stud, a hit at index 0 records a Start inverse command on the plate
                    // and a hit at index 1 an End command. Both are checked with beam.GetB() and
                    // beam.GetH(). The stud-side callback then runs in every case.
                    bool inverseBottom = CustomConnectionCutWithEndsCutter.GetBeamsIntersectingBeamsOnEnd<Element>(_doc, beam, new[] { studCut }, beam.GetB(), beam.GetH(), 0).Any();

                    bool inverseTop = CustomConnectionCutWithEndsCutter.GetBeamsIntersectingBeamsOnEnd<Element>(_doc, beam, new[] { studCut }, beam.GetB(), beam.GetH(), 1).Any();

                    if (inverseBottom)
                    {
                        _framingCutsCncInverseCommands.OnOtherTypeOfElementCut(beam, _cutType, EndPointType.Start);
                    }

                    if (inverseTop)
                    {
                        _framingCutsCncInverseCommands.OnOtherTypeOfElementCut(beam, _cutType, EndPointType.End);
                    }

                    _onBeamInBBoxCut.Invoke(studCut);
                };
                // Init must follow the assignment above: the inner cutter receives the delegate as
                // it is at this moment, which ties the callback to this call's plate.
                Init();

                if (_nestedCutter == null)
                {
                    return false;
                }

                return _nestedCutter.Cut(beam, allVerticalWhichIntersectBBox);
            }
        }
    }
}
