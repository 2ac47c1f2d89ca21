/*
 * Ties a parsed beam to a cut position and an optional centre curve.
 */
namespace BelveTra.GeometryAnalyzer.Models
{
    using BelveTra.GeometryAnalyzer.Enums;
    using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
    using Autodesk.Revit.DB;

    public class ConnectedParsedBeamInfo
    {
        public IParsedBeam Beam { get; set; }

        public Curve CenterCurve { get; set; }

        /// <summary>
        /// Starts as None and stays None when only the one-argument constructor is used.
        /// </summary>
        public CutPosition Position = CutPosition.None;

        public ConnectedParsedBeamInfo(IParsedBeam beam)
        {
            Beam = beam;
        }

        public ConnectedParsedBeamInfo(IParsedBeam beam, CutPosition possition) : this(beam)
        {
            Position = possition;
        }

        /// <summary>
        /// The constructors chain, so every one stores the beam first. CenterCurve stays null
        /// unless this overload or its setter supplies it.
        /// </summary>
        public ConnectedParsedBeamInfo(IParsedBeam beam, CutPosition possition, Curve centerCurve) : this(beam, possition)
        {
            CenterCurve = centerCurve;
        }
    }
}
