/*
 * Splits a joined opening, several openings framed together, into one element list per opening, in
 * the same order as OpeningsInJoin. For each opening it gathers kings and trimmers, top supports,
 * headers, sills, top and bottom cripples, and top and bottom trimmers. A header, sill, support or
 * cripple is given to an opening only when its shared segment is shared by exactly one opening.
 * Members that span several openings therefore appear in no list. Every getter except the
 * king/trimmer one catches exceptions and returns an empty list, so a bad index or missing manager
 * drops only that category.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using System.Linq;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark
{
    public class JoinedOpeningToSeparateOpeningsWithElementsMapper
    {
        Document _doc;
        TotalFrame _frame;

        public JoinedOpeningToSeparateOpeningsWithElementsMapper(Document doc, TotalFrame frame)
        {
            _doc = doc;
            _frame = frame;
        }

        public List<SeparateOpeningElementsInJoinedOpening> Map(JoinedFrameOpening jOpening, JoinedOpeningUpdater jUpdater)
        {
            List<SeparateOpeningElementsInJoinedOpening> separateOpeningElements = new List<SeparateOpeningElementsInJoinedOpening>();

            // The loop index is both the position in the result and the index that each getter
            // uses to pick this opening's managers.
            for (int i = 0; i < jOpening.OpeningsInJoin.Count; i++)
            {
                SeparateOpeningElementsInJoinedOpening separateOpeningElement = new SeparateOpeningElementsInJoinedOpening
                {
                    SeparateOpening = jOpening.OpeningsInJoin[i]
                };

                separateOpeningElement.Elements.AddRange(GetKingsAndTrimmers(jOpening, i));
                separateOpeningElement.Elements.AddRange(GetTopSupports(jOpening, i));
                separateOpeningElement.Elements.AddRange(GetHeaders(jOpening, i));
                separateOpeningElement.Elements.AddRange(GetSills(jOpening, i));
                separateOpeningElement.Elements.AddRange(GetTopCripples(jOpening, jUpdater, i));
                separateOpeningElement.Elements.AddRange(GetBottomCripples(jOpening, i));
                separateOpeningElement.Elements.AddRange(GetTopTrimmers(jOpening, i));
                separateOpeningElement.Elements.AddRange(GetBottomTrimmers(jOpening, i));

                separateOpeningElements.Add(separateOpeningElement);
            }

            return separateOpeningElements;
        }

        List<FamilyInstance> GetTopTrimmers(JoinedFrameOpening jOpening, int i)
        {
            try
            {
                // Top trimmer managers come two per opening: opening i uses indices 2i and 2i+1,
                // so i = 1 reads 2 and 3. If the second index is out of range, the catch discards
                // the first manager's beams too.
                List<FamilyInstance> trimmers = jOpening.TopTrimmerManagers[i * 2].GetAllBeams(_doc);
                trimmers.AddRange(jOpening.TopTrimmerManagers[i * 2 + 1].GetAllBeams(_doc));

                return trimmers;
            }
            catch (Exception ex)
            {
                return new List<FamilyInstance>();
            }
        }

        List<FamilyInstance> GetBottomTrimmers(JoinedFrameOpening jOpening, int i)
        {
            try
            {
                SharedSegmentAndSill sill = jOpening.SillPool.FindSegmentByOpeningUid(jOpening.OpeningsInJoin[i].OpeningInfo.OpeningUID);

                // Bottom trimmers are returned only when this opening's sill segment belongs to it
                // alone.
                if (sill?.SharedSegment?.SharedSegment?.SharedBetween?.Count == 1)
                {
                    // The first and last openings each take a single manager from the matching end
                    // of the list. An empty list makes the default null throw, and the catch
                    // returns an empty list.
                    if (i == 0)
                    {
                        return jOpening.BottomTrimmerManagers.FirstOrDefault().GetAllBeams(_doc);
                    }

                    if (i == jOpening.OpeningsInJoin.Count - 1)
                    {
                        return jOpening.BottomTrimmerManagers.LastOrDefault().GetAllBeams(_doc);
                    }

                    // A middle opening reads managers from 1 + 4i to 5 + 4i inclusive, five in
                    // all; for i = 1 that is 5 to 9. The inner catch keeps the beams read before
                    // an index runs past the end.
                    int startIndex = 1 + i * 4;
                    int endIndex = startIndex + 4;

                    List<FamilyInstance> trimmers = new List<FamilyInstance>();


                    try
                    {
                        for (int j = startIndex; j <= endIndex; j++)
                        {
                            trimmers.AddRange(jOpening.BottomTrimmerManagers[j].GetAllBeams(_doc));
                        }
                    }
                    catch { }

                    return trimmers;
                }
            }
            catch
            {

            }

            return new List<FamilyInstance>();
        }

        List<FamilyInstance> GetTopSupports(JoinedFrameOpening jOpening, int i)
        {
            try
            {
                // The support is found by the opening's UID. The opening gets the support header's
                // beams only when the support is not shared with another opening.
                SharedSegmentAndHeaderSimple supportSimple = jOpening.TopSupportPool.FindSegmentByOpeningUid(jOpening.OpeningsInJoin[i].OpeningInfo.OpeningUID);

                if (supportSimple?.SharedSegment?.SharedSegment?.SharedBetween?.Count == 1)
                {
                    return supportSimple.Header.GetAllBeams(_doc, true);
                }
            }
            catch
            {

            }

            return new List<FamilyInstance>();
        }

        List<FamilyInstance> GetHeaders(JoinedFrameOpening jOpening, int i)
        {
            try
            {
                // Headers follow the same rule as top supports: looked up by UID and kept only
                // when the header's shared segment has exactly one owner.
                SharedSegmentAndHeader header = jOpening.HeaderPool.FindSegmentByOpeningUid(jOpening.OpeningsInJoin[i].OpeningInfo.OpeningUID);

                if (header?.SharedSegment?.SharedSegment?.SharedBetween?.Count == 1)
                {
                    return header.Header.GetAllBeams(_doc, true);
                }
            }
            catch
            {

            }

            return new List<FamilyInstance>();
        }

        List<FamilyInstance> GetTopCripples(JoinedFrameOpening jOpening, JoinedOpeningUpdater jUpdater, int i)
        {
            try
            {
                // Pairs each creation-data entry with TopCrippleManagers at the same index, so
                // both lists must be in the same order. If there are fewer managers, indexing
                // throws while ToList enumerates, and the method returns an empty list.
                List<TopCripleCreationData> data = jUpdater.GetTopCrippleCreationData(jOpening);

                var topCrippleManagers = data.Select((x, index) => new { CrippleData = x, CrippleManager = jOpening.TopCrippleManagers[index] });

                // Keeps cripples whose header is exclusive to one opening and contains this
                // opening's UID, then flattens their managers' beams.
                List<FamilyInstance> crippleBeams = topCrippleManagers.Where(x => x.CrippleData.Header.SharedSegment?.SharedSegment?.SharedBetween?.Count == 1 && x.CrippleData.Header.ContainsSegmentByOpeningUid(jOpening.OpeningsInJoin[i].OpeningInfo.OpeningUID)).SelectMany(x => x.CrippleManager.GetAllBeams(_doc)).ToList();

                return crippleBeams;
            }
            catch
            {

            }

            return new List<FamilyInstance>();
        }

        List<FamilyInstance> GetBottomCripples(JoinedFrameOpening jOpening, int i)
        {
            try
            {
                // Same pairing as for top cripples, with sill shared segments matched by index to
                // BottomCrippleManagers.
                var crippleManagers = jOpening.SillPool.SharedSegments.Select((x, index) => new { CrippleData = x, CrippleManager = jOpening.BottomCrippleManagers[index] });

                List<FamilyInstance> crippleBeams = crippleManagers.Where(x => x.CrippleData.SharedSegment?.SharedSegment?.SharedBetween?.Count == 1 && x.CrippleData.ContainsSegmentByOpeningUid(jOpening.OpeningsInJoin[i].OpeningInfo.OpeningUID)).SelectMany(x => x.CrippleManager.GetAllBeams(_doc)).ToList();

                return crippleBeams;
            }
            catch
            {

            }

            return new List<FamilyInstance>();
        }

        List<FamilyInstance> GetSills(JoinedFrameOpening jOpening, int i)
        {
            try
            {
                // Sills are kept only when the sill segment found for this opening's UID is not
                // shared with another opening.
                SharedSegmentAndSill sill = jOpening.SillPool.FindSegmentByOpeningUid(jOpening.OpeningsInJoin[i].OpeningInfo.OpeningUID);

                if (sill?.SharedSegment?.SharedSegment?.SharedBetween?.Count == 1)
                {
                    return sill.Sill.GetAllBeams(_doc, true);
                }
            }
            catch
            {

            }

            return new List<FamilyInstance>();
        }

        List<FamilyInstance> GetKingsAndTrimmers(JoinedFrameOpening jOpening, int i)
        {
            // No try/catch here, so a failure while reading kings and trimmers propagates out of
            // Map.
            OpeningInJoinSideTrimmersKings kt = jOpening.GetLeftRightTrimmersOrKingsOfSingleOpening(i,null, _doc, _frame);
            List<FamilyInstance> ktBeams = kt.GetAll(_doc);
            return ktBeams;
        }
    }
}
