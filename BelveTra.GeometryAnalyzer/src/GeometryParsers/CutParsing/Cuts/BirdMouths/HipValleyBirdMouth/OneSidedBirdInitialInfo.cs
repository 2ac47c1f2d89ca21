/*
 * Carries geometry filled in by other code for a one-sided bird mouth after the beam has been cut:
 * a connection line, face records, direction vectors, an angle plane, a position plane and a bevel
 * angle, all as plain properties with no logic.
 */
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.Models;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BirdMouths.HipValleyBirdMouth
{
    public class OneSidedBirdInitialInfo
    {
        #region Then Beam was Cutted
        public Line ConnectionLine { get; set; }
        public FaceInfo MainFI { get; set; }
        public FaceInfo FL { get; set; }
        public FaceInfo FR { get; set; }
        public XYZ VonFL { get; set; }
        public XYZ VonFR { get; set; }
        public XYZ VonFLP { get; set; }
        public XYZ VonFRP { get; set; }
        public XYZ VForBevel { get; set; }
        public Plane AnglePlane { get; set; }
        public Plane PositionPlane { get; set; }
        public double BevelAngle { get; set; }
        #endregion
    }

}
