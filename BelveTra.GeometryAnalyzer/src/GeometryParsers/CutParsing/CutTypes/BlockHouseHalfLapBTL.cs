/*
 * Represents a block house half lap built from a list of SeatCut laps. The shared start distance,
 * end distance and position are kept on the laps themselves when any exist, and in private fields
 * otherwise. Lap1 to Lap4 pick individual laps by relating each lap's position to this cut's
 * position through CutInfo helpers. The P-numbered values, insertion point and shifts are plain
 * storage set by other code, and a static check decides from an element's detail command name
 * whether it carries this kind of cut.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using System;
using System.Collections.Generic;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes {
    public class BlockHouseHalfLapBTL : ICut {

        public List<SeatCut> ShapingLapCuts { get; set; }
        /// <summary>
        /// Find returns the first matching lap, or null when none matches, and throws if
        /// ShapingLapCuts is null; the same holds for Lap2 to Lap4.
        /// </summary>
        public SeatCut Lap1 { get { return ShapingLapCuts.Find(x => x.Position == Position); } }
        public SeatCut Lap2 { get { return ShapingLapCuts.Find(x => CutInfo.GetOpositePosition(x.Position) == Position); } }
        public SeatCut Lap3 { get { return ShapingLapCuts.Find(x => CutInfo.GetLeftCutPosition(x.Position) == Position); } }
        public SeatCut Lap4 { get { return ShapingLapCuts.Find(x => CutInfo.GetOpositePosition(CutInfo.GetLeftCutPosition(x.Position)) == Position); } }

        private double _distanceFromStart = 0;
        /// <summary>
        /// When laps are present, the getter reads only the first lap and the setter writes every
        /// lap, keeping them in step. A value stored while the list is null or empty stays in the
        /// field and is no longer returned once laps are added. Example: set 5 with no laps, then
        /// assign two laps holding 3, and the getter returns 3.
        /// </summary>
        public double DistanceFromStart1 {
            get {
                if (!CollectionUtils.IsNullOrEmptyIList(ShapingLapCuts)) {
                    return ShapingLapCuts[0].DistanceFromStart1;
                }
                return _distanceFromStart;
            }
            set {
                if (!CollectionUtils.IsNullOrEmptyIList(ShapingLapCuts)) {
                    foreach (SeatCut lap in ShapingLapCuts) {
                        lap.DistanceFromStart1 = value;
                    }
                } else {
                    _distanceFromStart = value;
                }
            }
        }
        private double _distanceFromEnd = 0;
        public double DistanceFromEnd1 {
            get {
                if (!CollectionUtils.IsNullOrEmptyIList(ShapingLapCuts)) {
                    return ShapingLapCuts[0].DistanceFromEnd1;
                }
                return _distanceFromEnd;
            }
            set {
                if (!CollectionUtils.IsNullOrEmptyIList(ShapingLapCuts)) {
                    foreach (SeatCut lap in ShapingLapCuts) {
                        lap.DistanceFromEnd1 = value;
                    }
                } else {
                    _distanceFromEnd = value;
                }
            }
        }
        private CutPosition _position = CutPosition.None;
        /// <summary>
        /// Position follows the same read-first, write-all rule as the distances, and the value it
        /// returns is what Lap1 to Lap4 match against.
        /// </summary>
        public CutPosition Position {
            get {
                if (!CollectionUtils.IsNullOrEmptyIList(ShapingLapCuts)) {
                    return ShapingLapCuts[0].Position;
                }
                return _position;
            }
            set {
                if (!CollectionUtils.IsNullOrEmptyIList(ShapingLapCuts)) {
                    foreach (SeatCut lap in ShapingLapCuts) {
                        lap.Position = value;
                    }
                } else {
                    _position = value;
                }
            }
        }
        public string GUID { get; set; } = Guid.NewGuid().ToString();
        /// <summary>
        /// Type defaults to BlockHouseHalfLapBTL and is not tied to CutData, which the constructor
        /// leaves null.
        /// </summary>
        public CutType Type { get; set; } = CutType.BlockHouseHalfLapBTL;
        public CutInfo CutData { get; set; }
        public double P03 { get; set; }
        public int P04 { get; set; }
        public int P05 { get; set; }
        public double P08 { get; set; }
        public double P09 { get; set; }
        public double P10 { get; set; }
        public double P11 { get; set; }
        public double P12 { get; set; }
        public double P13 { get; set; }
        public double P14 { get; set; }
        public double P15 { get; set; }
        public double P16 { get; set; }
        public double P17 { get; set; }
        public double P18 { get; set; }
        public double P19 { get; set; }
        public XYZ InsertionPoint { get; set; }
        public double DistanceFromReferenceSide { get; set; }
        public double Lap3Shift { get; set; }
        public double Lap4Shift { get; set; }
        public BlockHouseHalfLapBTL(List<SeatCut> shapingLapCuts) {
            ShapingLapCuts = shapingLapCuts;
        }
        /// <summary>
        /// This always returns false, so no two block house half laps count as having equal
        /// parameters, not even an instance compared with itself.
        /// </summary>
        public bool AreEqual(ICut other) {
            return false;
        }

        #region [Equals]
        public bool Equals(ICut other) {
            return (GUID == other?.GUID);
        }

        public override int GetHashCode() {
            return GUID.GetHashCode();
        }

        public override bool Equals(object obj) {
            return Equals(obj as ICut);
        }
        #endregion

        #region [Static methods]
        /// <summary>
        /// Returns true only when the detail command name, lowercased, is exactly "block house half
        /// lap". A null element gives false, and any exception from the lookup is swallowed and
        /// also gives false, including the one thrown when a null name reaches ToLower.
        /// </summary>
        public static bool IsBlockHouseHalfLapElement(Element e) {
            try {
                if (e == null) return false;
                if (CutsByDetailsHelperUtils.GetDetailCommandName(e, false, "bririnex").ToLower() == "block house half lap")
                    return true;
            } catch {

            }
            return false;
        }
        #endregion
    }
}
