/*
 * A cutter for custom connections that handles only the separate ends of beams. It reuses the
 * split-beam double-cut base and turns off cutting with the middle. Before it records the CNC
 * inverse flag for a beam end, it flips the cut type when the connection is vertical, then hands
 * the result to the shared inverse-command object.
 */
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut
{
    public class CustomConnectionOnlySeparateEndsCutter : CustomConnectionDoubleCutSettingsCutterWithSplitBeams
    {
        private readonly bool _isVertical;

        public CustomConnectionOnlySeparateEndsCutter(bool isVertical, TotalFrame frame, Document doc, CustomConnectionBase customConnection, List<FramingBeam> framingBeams, List<FamilyInstance> customConnectionBeams, IEnumerable<FamilyInstance> beamsToCut, List <FamilyInstance> elementsCuttingNoggingsWithVoid = null  ) 
            : base(frame, doc, customConnection, framingBeams, customConnectionBeams , beamsToCut, elementsCuttingNoggingsWithVoid, true, true)
        {
            _isVertical = isVertical;
        }

    /// <summary>
    /// Returning false keeps this cutter from cutting with the middle, so only the beam ends are
    /// handled.
    /// </summary>
    protected override bool AllowToCutWithMiddle()
            => false;

        protected override void SetCncInverse(FamilyInstance beam, BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings.BridgingCutType cutType, EndPointType cutEndPoint)
        {
            // For a vertical connection the cut type goes through FlipCutType before it is
            // recorded; a non-vertical one is recorded unchanged.
            if (_isVertical)
            {
                var flippedCutType = BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings.BridgingCutTypeUtils.FlipCutType(cutType);
                cutType = flippedCutType;
            }

            _cncInverseCommands.OnNoggingEndsCut(beam, cutType, cutEndPoint);
        }
    }
}
