/*
 * Sets the SIDING_NUMBER parameter on an opening's beams. The innermost beams get 101: the left
 * and right trimmer or king stud, the top sill beam, the bottom header beam and, for joined
 * openings, the first left and right beam of each in-between trimmer. All other beams of the
 * opening get 0, except top and bottom cripples, which keep their current value.
 */
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Number
{
    public class MostInsideOpeningElementsNumbering
    {
        private readonly FrameOpening _fOpening;
        private readonly Document _doc;

        public MostInsideOpeningElementsNumbering(FrameOpening fOpening, Document doc)
        {
            _fOpening = fOpening;
            _doc = doc;
        }

        /// <summary>
        /// Example: an opening with left and right trimmers, a sill and a header gives four beams
        /// set to 101, and a missing sill simply drops out as null. One try covers both passes, so
        /// an exception after the first pass leaves the 101 values set and the zeros unwritten.
        /// </summary>
        public void Number()
        {
            try
            {
                FamilyInstance mostLeftBeam = _fOpening.GetMostInsideTrimmerOrKingStud(_doc, FrameSide.Left);
                FamilyInstance mostRightBeam = _fOpening.GetMostInsideTrimmerOrKingStud(_doc, FrameSide.Right);
                FamilyInstance mostTopSillBeam = _fOpening.GetMostTopSillBeam(_doc);
                FamilyInstance mostBottomHeaderBeam = _fOpening.GetMostBottomHeaderBeam(_doc);

                List<FamilyInstance> mostLeftRightOpeningBeams = new List<FamilyInstance>()
                {
                    mostLeftBeam,
                    mostRightBeam,
                    mostTopSillBeam,
                    mostBottomHeaderBeam
                };

                if (_fOpening.IsJoinedOpening())
                {
                    _fOpening.JoinedOpening.OtherTrimmerManagers?.ForEach(inBetweenTrimmer =>
                    {
                        mostLeftRightOpeningBeams.Add(inBetweenTrimmer?.Left?.GetAllBeams(_doc)?.FirstOrDefault());
                        mostLeftRightOpeningBeams.Add(inBetweenTrimmer?.Right?.GetAllBeams(_doc)?.FirstOrDefault());
                    });
                }

                // Nulls come from missing sides and from the null-conditional chains above; they
                // are removed before any value is set.
                mostLeftRightOpeningBeams.RemoveAll(x => x == null);

                int value = 101;
                mostLeftRightOpeningBeams.ForEach(beam => FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.SIDING_NUMBER, value));

                var all = _fOpening.GetAllBeams(_doc, false, false);

                List<FamilyInstance> cripples = _fOpening.GetBottomCrippleBeams(_doc);
                cripples.AddRange(_fOpening.GetTopCrippleBeams(_doc));

                // The zero pass excludes the cripples and the 101 beams using ElementComparer, so
                // a beam found in both lists keeps 101.
                all.Except(cripples.Concat(mostLeftRightOpeningBeams), new ElementComparer<FamilyInstance>()).ForEachExt(e => FramingParameterUtils.SetParameterValue(e, GLOBAL_PARAMETERS.SIDING_NUMBER, 0));
            }
            catch { }
        }
    }
}
