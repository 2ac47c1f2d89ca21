/*
 * Wraps a beam with cuts together with its point-and-reference records, and forwards Cuts and BP
 * to the wrapped objects.
 */
using System.Collections.Generic;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class ParsedBeamWithCutsAndReferences
    {
        public IParsedBeamWithCuts ParsedBeam { get; set; }
        public IEnumerable<PointAndReferenceEdgeFaceInfo> AllReferences { get; set; }
        /// <summary>
        /// Reads never give null: a null or empty wrapped list yields a fresh empty list, so adding
        /// to that list does not reach ParsedBeam. Writes need ParsedBeam to be non-null.
        /// </summary>
        public List<ICut> Cuts
        {
            get
            {
                if (!CollectionUtils.IsNullOrEmptyIList(ParsedBeam?.Cuts)) return ParsedBeam?.Cuts;
                else return new List<ICut>();
            }
            set
            {
                ParsedBeam.Cuts = value;
            }
        }
        /// <summary>
        /// Writes go to the inner beam's BP setter, so they show only as that getter's priority
        /// allows.
        /// </summary>
        public BoundingPlanes BP
        {
            get
            {
                return ParsedBeam?.ParsedBeam?.BP;
            }
            set
            {
                ParsedBeam.ParsedBeam.BP = value;
            }
        }
    }
}
