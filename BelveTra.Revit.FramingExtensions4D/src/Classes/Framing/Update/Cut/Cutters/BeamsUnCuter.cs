/*
 * Removes existing cuts between one beam and a set of vertical members, and regenerates the
 * document only when something was actually uncut, so later geometry reads see the new state.
 * BeamsUnCuter does a plain uncut. BeamsUnCuterWithCNCInverse builds callbacks and predicates in
 * its constructor, but only when the steel tool is active and separate end cuts are allowed, and
 * hands them to UnCutBeamsWithEachOther. Plate types attach the delegates to elements found in the
 * bounding box. Start or End nogging ends attach them to the beam itself. In every other case all
 * four delegates stay null.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.CutUtils;
using BelveTra.ElementUtils;
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using System;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut.Cutters
{
    public class BeamsUnCuter : ICutBeamsWithBeamEndCutter
    {
        public bool Cut<T>(T beam, IEnumerable<T> allVertical) where T : Element
        {
            // The result is true only when UnCutBeamsWithEachOther reports a change, so an
            // unchanged beam costs no regeneration.
            if (beam.UnCutBeamsWithEachOther(allVertical))
            {
                beam.Document.RegenerateDocument();
                return true;
            }
            return false;
        }
    }

    public class BeamsUnCuterWithCNCInverse : ICutBeamsWithBeamEndCutterCncInverse, ICutBeamsWithBeamEndCutter
    {
        private readonly Action<Element> _onBeamInBBoxUnCut;
        private readonly Predicate<Element> _allowBeamInBBoxToCut;

        private readonly Action<Element> _onBeamUnCut;
        private readonly Predicate<Element> _allowBeamToCut;

        private readonly FramingCutsCncInverseCommands _cncInverser;

        /// <summary>
        /// The cutEndPoint argument is not kept as given. For plate types it is replaced by
        /// GetCutEndPoint, so the Both passed by PlateCutter becomes End for a top plate. For other
        /// types only Start or End set delegates, and Both leaves every delegate null.
        /// </summary>
        public BeamsUnCuterWithCNCInverse(StudType plateType, TotalFrame frame, EndPointType cutEndPoint)
        {
            if (GLOBAL_STATE.IsSteelTool() && GLOBAL_SETTINGS.AllowSeparateCutsOnEnd)
            {
                _cncInverser = new FramingCutsCncInverseCommands(frame, false);

                if (plateType.IsTopOrBottomPlate())
                {
                    cutEndPoint = GetCutEndPoint(plateType);
                    // The bounding-box delegates report each stud cut to the inverser and skip
                    // studs that already carry a separate inversed command at this end.
                    _onBeamInBBoxUnCut = studCut => _cncInverser.OnStudEndsCut(studCut, BridgingCutType.None, cutEndPoint);
                    _allowBeamInBBoxToCut = studInCut => !_cncInverser.ElementIsInversedWithSeparateCommandDoNotAllowToCut(studInCut, cutEndPoint);
                } else if (cutEndPoint == EndPointType.Start || cutEndPoint == EndPointType.End)
                {
                    _onBeamUnCut = noggingEndInCut => _cncInverser.OnNoggingEndsCut(noggingEndInCut, BridgingCutType.None, cutEndPoint);
                    _allowBeamToCut = noggingEndInCut => !_cncInverser.ElementIsInversedWithSeparateCommandDoNotAllowToCut(noggingEndInCut, cutEndPoint);
                }
            }
        }

        public static EndPointType GetCutEndPoint (StudType plateType)
        {
            // Bottom plates give Start, where they meet the studs, as in PlateCutterFactory, and every
            // other type, including top plates, gives End.
            return plateType == StudType.BottomStud ? EndPointType.Start : EndPointType.End;
        }

        public bool Cut<T>(T beam, IEnumerable<T> allVertical) where T : Element
        {
            // Null delegates come from the constructor conditions being false, and the same uncut
            // is then run without CNC hooks.
            if (beam.UnCutBeamsWithEachOther(allVertical, _onBeamInBBoxUnCut, _allowBeamInBBoxToCut, _onBeamUnCut, _allowBeamToCut))
            {
                beam.Document.RegenerateDocument();
                return true;
            }
            return false;
        }

        public bool ElementIsInversedWithSeparateCommandDoNotAllowToCut(FamilyInstance beam, EndPointType cutEndPoint)
        {
            // When the constructor did not create _cncInverser, the call throws and the catch
            // turns that into false, as it does for any other exception.
            bool isInversed;
            try
            {
                isInversed = _cncInverser.ElementIsInversedWithSeparateCommandDoNotAllowToCut(beam, cutEndPoint);
            }
            catch { isInversed = false; }

            return isInversed;
        }
    }
}
