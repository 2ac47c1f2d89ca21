/*
 * Removes framing beams from a list of beams under a part when those beams come from different
 * rows of the frame's top or bottom profile. The constructor reads the top and bottom beam rows
 * from the frame once. FilterBeamsUnderPart then runs the same row filter on the caller's list,
 * first against the top rows and then against the bottom rows, and changes that list in place.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.PartAndFrame
{
    public class NailingFilterForFraming
    {
        Classes.DataClasses.TotalFrame _closestFrameToSplitBy;
        Document _doc;
        /// <summary>
        /// Each tuple pairs a row index (Item1) with that row's groups of beams (Item2); the filter
        /// matches beams to rows by element Id.
        /// </summary>
        List<Tuple<int, List<List<FamilyInstance>>>> _topBeamsInRows;
        List<Tuple<int, List<List<FamilyInstance>>>> _botomBeamsInRows;

        public NailingFilterForFraming(Classes.DataClasses.TotalFrame closestFrameToSplitBy, Document doc)
        {
            this._closestFrameToSplitBy = closestFrameToSplitBy;
            this._doc = doc;

            // The rows are fetched here once, so later calls filter against the frame's rows as
            // they were at construction.
            this._topBeamsInRows = _closestFrameToSplitBy.GetTopProfileBeamsInRows(_doc);
            this._botomBeamsInRows = _closestFrameToSplitBy.GetBottomProfileBeamsInRows(_doc);
        }

        /// <summary>
        /// The caller's list is changed in place and the same instance is returned; the bottom
        /// filter sees the list as the top filter left it.
        /// </summary>
        public List<FamilyInstance> FilterBeamsUnderPart(List<FamilyInstance> beamsUnderPart)
        {
            this.FilterBeamsInRowsMostOutside(beamsUnderPart, this._topBeamsInRows);
            this.FilterBeamsInRowsMostOutside(beamsUnderPart, this._botomBeamsInRows);

            return beamsUnderPart;
        }

        /// <summary>
        /// Any exception ends the filtering silently, leaving beamsUnderPart with whatever removals
        /// had already run.
        /// </summary>
        private void FilterBeamsInRowsMostOutside(List<FamilyInstance> beamsUnderPart, List<Tuple<int, List<List<FamilyInstance>>>> beamsInRows)
        {
            try {
                // A deferred query that maps each beam to the first row tuple holding a beam with
                // the same Id, dropping beams found in no row; a row repeats once per matched
                // beam, and the query is re-run each time it is enumerated below.
                var beamsUnderPartWithTheirOwnerRow = beamsUnderPart.Select(beam => new { 
                    beam=beam, 
                    belongsToRow=beamsInRows.Find(x => x.Item2.Any(y => y.Any(z => z.Id == beam.Id)))
                }).Where(a=>a.belongsToRow != null).Select(a => new { 
                    cwg=a, 
                    belongsToRow=a.belongsToRow.Item1
                }).Select(a => a.cwg.belongsToRow);
                
                /*
                 * when there are splitted sides then propoerty of Multilayer are getting 'true', 
                 * to prevent such a case most outside rows are extracting and all otherone are getting removed from a beamsUnderPart
                 */
                bool isSplitCaseHappening = beamsUnderPartWithTheirOwnerRow.DistinctByExt(x=>x.Item1).Count() > 1;
                // When the matched beams span more than one row index, one index is kept and every
                // beam of the other matched rows is taken out of beamsUnderPart; with one row or
                // none, nothing changes.
                if (isSplitCaseHappening) {
                    int highestIndex = beamsUnderPartWithTheirOwnerRow.OrderByDescending(x => x.Item1).LastOrDefault().Item1;

                    // ToList materializes the groups before RemoveAll edits beamsUnderPart, which
                    // the deferred query itself reads.
                    var itemsWithLowerIndexs = beamsUnderPartWithTheirOwnerRow.Where(y => y.Item1 != highestIndex)
                        .SelectMany(x => x.Item2)
                        .ToList();

                    itemsWithLowerIndexs
                        .ForEach(x => {
                            beamsUnderPart
                                .RemoveAll(y => x.Any(z => y.Id == z.Id));
                        });
                }
            } catch {}
        }
    }
}
