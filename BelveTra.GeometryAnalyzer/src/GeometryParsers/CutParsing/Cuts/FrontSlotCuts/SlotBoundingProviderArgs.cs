/*
 * Carries one slot-bounding request: the beam and cut go in, and SlotBoundingProvider.Provide
 * fills in the planes and end position, then keeps the object inside its result.
 */
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.FrontSlotCuts
{
    public class SlotBoundingProviderArgs
    {
        public IParsedElement BeamM { get; set; }
        public CutInfo Cut { get; set; }
        public Plane CPP { get; set; }
        public Plane OCPP { get; set; }
        public Plane LSP { get; set; }
        public Plane RSP { get; set; }
        public Plane ESP { get; set; }
        public Plane CFP { get; set; }
        public Plane LSFP { get; set; }
        public Plane RSFP { get; set; }
        /// <summary>
        /// Can only be assigned within this assembly.
        /// </summary>
        public CutPosition EndCutPosition { get; internal set; }
    }
}
