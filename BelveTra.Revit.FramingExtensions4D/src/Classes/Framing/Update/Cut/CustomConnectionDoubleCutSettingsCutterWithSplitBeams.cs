/*
 * Cuts the beams bound to a custom joint's items when those beams may be split into several
 * pieces. Cut binds every framing beam, split pieces included, to its joint item and cuts each
 * piece with that item's settings. When neither end allows separate cuts, ends are cut as in the
 * base class. Otherwise each end is handled on its own using the beams meeting that end. A
 * separate end records its CNC inverse state first, and is skipped if an inverse command already
 * covers it.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut
{
    /// <summary>
    /// The double cut of a joint whose members may be split into several beams. Where separate
    /// cuts are allowed at the start or the end, that end is cut on its own and its CNC inverse
    /// flag is recorded; an end the CNC inverse command has already reversed is left alone.
    /// </summary>
    public class CustomConnectionDoubleCutSettingsCutterWithSplitBeams : CustomConnectionDoubleCutSettingsCutter
    {
        protected readonly TotalFrame _frame;
        protected readonly Document _doc;
        protected readonly List<FramingBeam> _framingBeams;
        protected readonly bool _separateCutsOnStart;
        protected readonly bool _separateCutsOnEnd;
        protected readonly FramingCutsCncInverseCommands _cncInverseCommands;

        public CustomConnectionDoubleCutSettingsCutterWithSplitBeams(TotalFrame frame, Document doc, CustomConnectionBase customConnection,
            List<FramingBeam> framingBeams, List<FamilyInstance> customConnectionBeams, IEnumerable<FamilyInstance> beamsToCut,
            List<FamilyInstance> elementsCuttingWithVoid, bool separateCutsOnStart, bool separateCutsOnEnd)
            : base(customConnection, customConnectionBeams, beamsToCut, elementsCuttingWithVoid)
        {
            _frame = frame;
            _doc = doc;
            _framingBeams = framingBeams;
            _separateCutsOnStart = separateCutsOnStart;
            _separateCutsOnEnd = separateCutsOnEnd;
            // One set of inverse commands per cutter, built from the frame, is shared by every
            // beam this cutter handles.
            _cncInverseCommands = new FramingCutsCncInverseCommands(frame);
        }

        public override void Cut()
        {
            // Any exception stops the remaining cuts silently.
            try
            {
                foreach (var entry in CustomJoinToBeamsBinder.BindBeamsToCustomJoinItemsWithSplit(_framingBeams, _customConnection, _doc))
                {
                    // All pieces bound to one item get the same item settings.
                    foreach (var beam in entry.Key)
                    {
                        CutBeam(beam, entry.Value);
                    }
                }
            }
            catch
            {
            }
        }

        protected override bool CutEnds(FamilyInstance beam, BridgingCutType cutType, List<FamilyInstance> atEnds)
        {
            if (!_separateCutsOnStart && !_separateCutsOnEnd)
            {
                return base.CutEnds(beam, cutType, atEnds);
            }

            bool cut = false;
            // End point 0 is the start and 1 is the end, matching the separate-cut flags picked
            // below.
            for (int endPoint = 0; endPoint < 2; endPoint++)
            {
                var endPointType = FramingCutsCncInverseCommands.GetEntPointType(endPoint);
                bool separate = endPoint == 0 ? _separateCutsOnStart : _separateCutsOnEnd;
                // Only beams meeting this end, found using the beam's B and H sizes, are cut here.
                var onEnd = CustomConnectionCutWithEndsCutter.GetBeamsIntersectingBeamsOnEnd(_doc, beam, atEnds,
                    FramingBeamUtils.GetB(beam), FramingBeamUtils.GetH(beam), endPoint).ToList();
                if (separate)
                {
                    // The inverse state is recorded before the skip check, so an end that is
                    // skipped still has its flag set.
                    SetCncInverse(beam, cutType, endPointType);
                    if (_cncInverseCommands.ElementIsInversedWithSeparateCommandDoNotAllowToCut(beam, endPointType))
                    {
                        continue;
                    }
                }
                // Returns true when either end was cut. For example, with the start separate and
                // already inverted and the end not separate, only the end is cut, and the result
                // is that end's result.
                cut |= CutBy(cutType, beam, onEnd);
            }
            return cut;
        }

        /// <summary>
        /// Subclasses can record the inverse state differently or not at all.
        /// </summary>
        protected virtual void SetCncInverse(FamilyInstance beam, BridgingCutType cutType, EndPointType cutEndPoint)
        {
            _cncInverseCommands.OnNoggingEndsCut(beam, cutType, cutEndPoint);
        }
    }
}
