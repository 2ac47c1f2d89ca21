/*
 * Reattaches horizontal opening beams on one side of an opening to a remaining vertical beam. For
 * each requested stud type it collects the header, top support header or sill beams of the
 * opening. Each beam's location line is trimmed to a plane through the chosen vertical beam. Only
 * beams whose line actually changed get new start data (left side) or end data (right side).
 * Nothing happens unless there is a type to reconnect and at least one trimmer or king beam on
 * that side.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters.PostUpdate
{
    public class KingDeletedReconnectSillHeaders
    {
        private readonly FrameOpening _fOpening;
        private readonly Document _doc;
        private readonly FrameVectorBase _fv;

        public KingDeletedReconnectSillHeaders(FrameOpening fOpening, Document doc, FrameVectorBase fv)
        {
            _fOpening = fOpening;
            _doc = doc;
            _fv = fv;
        }

        public void Reconnect(FrameSide side, List<StudType> horizontalBeamTypesToReconnect)
        {
            if (horizontalBeamTypesToReconnect?.Any() == true)
            {
                var beamsFromOpeningToOutside = GetBeamsFromOpeningToOutsideOnSide(side);
                if (beamsFromOpeningToOutside.Any())
                {
                    // The document is regenerated once, before any location curve is read, so the
                    // trimming works on current geometry.
                    DocumentRefreshUtils.RegenerateDocument(_doc);
                    foreach (var horizontalBeamTypeToReconnect in horizontalBeamTypesToReconnect)
                    {
                        var beamsToReconnect = GetBeams(horizontalBeamTypeToReconnect);
                        // Every stud type is reconnected to the same vertical beam, because
                        // GetVerticalBeamToReconnectTo ignores its studType argument.
                        var reconnectTo = GetVerticalBeamToReconnectTo(beamsFromOpeningToOutside, horizontalBeamTypeToReconnect);
                        Reconnect(beamsToReconnect, reconnectTo, side);
                    }
                }
            }
        }

        private FamilyInstance GetVerticalBeamToReconnectTo(List<FamilyInstance> beamsFromOpeningToOutside, StudType studType)
        {
            // Takes the last entry of the trimmer/king list returned for this side; the list is
            // never empty here because Reconnect checks it first.
            return beamsFromOpeningToOutside.LastOrDefault();
        }

        protected virtual List<FamilyInstance> GetBeamsFromOpeningToOutsideOnSide(FrameSide side)
        {
            return _fOpening.GetTrimmerAndKingBeamsFromInsideOfOpeningToOutside(_doc, side);
        }
        

        private void Reconnect(List<FamilyInstance> beamsToReconnect, FamilyInstance reconnectTo, FrameSide side)
        {
            try
            {
                // The plane passes through the vertical beam's location start point and faces into
                // the opening, so beams are trimmed or extended to that beam.
                var plane = Plane.CreateByNormalAndOrigin(GetDirectionToInsideOfOpening(side), reconnectTo.GetLocationCurvesStartPoint());
                var reconnected = new List<FamilyInstance>();
                foreach (var item in beamsToReconnect)
                {
                    var originalLine = item.GetLocationCurveLine()!;
                    var reconnectedLine = originalLine.TrimLineToPlane(plane);
                    // Beams whose trimmed line equals their current line are left untouched and
                    // get no new join data.
                    if (!originalLine.IsCurvesEqual(reconnectedLine))
                    {
                        item.SetLocationCurveCurveIfCurvesDiffers(reconnectedLine);
                        reconnected.Add(item);
                    }
                }
                // Any exception while trimming skips the join-data step for the whole batch,
                // because the catch wraps both.
                SetStartEndData(reconnected, side, reconnectTo);
            }
            catch
            {
            }
        }

        private void SetStartEndData(List<FamilyInstance> reconnected, FrameSide side, FamilyInstance reconnectTo)
        {
            foreach (var curBeam in reconnected)
            {
                // GetBeamEnd returns only 0 or 1, so exactly one branch runs: the left side
                // updates the start data and the right side the end data.
                if (GetBeamEnd(side) == 0)
                {
                    BeamCreator.SetStartData(curBeam, reconnectTo, true, true, false, false, false, true);
                }

                if (GetBeamEnd(side) == 1)
                {
                    BeamCreator.SetEndData(curBeam, reconnectTo, true, true, false, false, false);
                }
            }
        }

        private XYZ GetDirectionToInsideOfOpening(FrameSide side)
        {
            if (side == FrameSide.Left)
            {
                // On the left side the inside of the opening lies in the LeftToRight direction,
                // and on the right side it lies in the opposite direction.
                return _fv.LeftToRight;
            }

            return _fv.LeftToRight.Negate();
        }

        protected virtual List<FamilyInstance> GetBeams(StudType studType)
        {
            if (studType == StudType.HeaderStud)
            {
                return _fOpening.GetHeaderAndHeaderFrameBeams(_doc);

            }
            else if (studType == StudType.TopSupportHeaderStud)
            {
                return _fOpening.GetTopSupportHeaderBeams(_doc);
            }
            else if (studType == StudType.SillStud)
            {
                return _fOpening.GetSillAndSillFrameBeams(_doc);
            }
            // Other stud types give no beams, so they are silently skipped.
            return new List<FamilyInstance>(); 
        }

        private int GetBeamEnd(FrameSide side)
        {
            return side == FrameSide.Right ? 1 : 0;
        }
    }
}
