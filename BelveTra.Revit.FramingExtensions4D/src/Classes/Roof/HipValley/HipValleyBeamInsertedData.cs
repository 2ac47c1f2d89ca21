/*
 * Records one placed hip or valley beam: its element id string, roof beam type, insert position
 * and the stable reference strings of the faces on either side. The constructor copies these from
 * a beam model, and the parameterless constructor lets the XML serializer build instances.
 */
using BelveTra.ElementUtils;
using BelveTra.GeometryAnalyzer.Models;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley
{
    public class HipValleyBeamInsertedData
    {
        public string BeamUid { get; set; }
        public RoofBeamType BeamType { get; set; }
        public HipValleyBeamInsertedData() { }
        public string LeftFaceGuid { get; set; }
        public string RightFaceGuid { get; set; }
        public HipValleyBeamInsertedPossition InsertPossition { get; set; }

        public HipValleyBeamInsertedData(string beamUid, RoofBeamM beam, HipValleyBeamInsertedPossition insertPossition)
        {
            BeamUid = beamUid;
            BeamType = beam.RoofbeamType;
            InsertPossition = insertPossition;

            // A side without a face keeps a null guid. IsFaceInfoValid later parses these strings
            // back into references to check that the faces still exist.
            if (beam.LeftFace != null)
            {
                LeftFaceGuid = beam.LeftFace.Guid;
            }
            if (beam.RightFace != null)
            {
                RightFaceGuid = beam.RightFace.Guid;
            }
        }
    }
}
