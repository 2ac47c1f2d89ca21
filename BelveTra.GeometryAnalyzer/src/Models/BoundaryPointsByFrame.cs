/*
 * Extends BoundaryPoints with a second set of six points, each exposed twice: as an auto property
 * and as a longer-named property that reads and writes that same auto property, so setting TopLeft
 * is the same as setting TLPbyFrameBP. These points are separate from the inherited BLP, TLP and
 * the rest. The inherited CreateOffseted builds a plain BoundaryPoints, so they are not carried
 * into its result.
 */
namespace BelveTra.GeometryAnalyzer.Models
{
    using Autodesk.Revit.DB;

    public class BoundaryPointsByFrame : BoundaryPoints
    {
        public XYZ BLPbyFrameBP { get; set; }

        public XYZ BottomLeft
        {
            get { return this.BLPbyFrameBP; }
            set { this.BLPbyFrameBP = value; }
        }

        public XYZ BCPbyFrameBP { get; set; }

        public XYZ BottomCenter
        {
            get { return BCPbyFrameBP; }
            set { BCPbyFrameBP = value; }
        }

        public XYZ BRPbyFrameBP { get; set; }

        public XYZ BottomRight
        {
            get { return BRPbyFrameBP; }
            set { BRPbyFrameBP = value; }
        }

        public XYZ TLPbyFrameBP { get; set; }

        public XYZ TopLeft
        {
            get { return TLPbyFrameBP; }
            set { TLPbyFrameBP = value; }
        }

        public XYZ TCPbyFrameBP { get; set; }

        public XYZ TopCenter
        {
            get { return TCPbyFrameBP; }
            set { TCPbyFrameBP = value; }
        }

        public XYZ TRPbyFrameBP { get; set; }

        public XYZ TopRight
        {
            get { return TRPbyFrameBP; }
            set { TRPbyFrameBP = value; }
        }
    }
}
