/*
 * Holds the inputs that part parsers and profile providers read: the Revit part, its host element,
 * position vectors, datum plane and several flags. `P`, `PV`, `DatumPlane` and `TrimPanelContour`
 * can be set only through the constructor; the other properties stay writable afterwards.
 */
using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.PartParsers
{
    public class PartParserArgs 
    {
        public Part P { get; private set; } = null;
        public Element PartHost { get; set; }
        public ValueObjects.PositionVectors PV { get; private set; } = null;
        public Plane DatumPlane { get; private set; } = null;
        public bool TrimPanelContour { get; private set; } = false;
        public bool AnalyzePanelContourForCuts { get; set; } = false;
        /// <summary>
        /// The constructor does not set this, so it stays null until a caller assigns it.
        /// </summary>
        public ValueObjects.BoundingPlanes BP { get; set; }
        public bool FrameVectorsFliped { get; set; } = false;

        public PartParserArgs(Part part, Element partHost, ValueObjects.PositionVectors pv, Plane datumPlane,
            bool trimPanelContour, bool analyzePanelContourForCuts, bool frameVectorsFliped)
        {
            this.P = part;
            this.PartHost = partHost;
            this.PV = pv;
            this.DatumPlane = datumPlane;
            this.TrimPanelContour = trimPanelContour;
            this.AnalyzePanelContourForCuts = analyzePanelContourForCuts;
            this.FrameVectorsFliped = frameVectorsFliped;
        }
    }
}
