/*
 * Groups framing beams for later analysis. BottomSegmentMostTopAndMostBottom pairs each top beam
 * with the bottom beam at the same list index. VirtualBeam wraps one beam with its own copy of the
 * location curve. Start point and direction come from that copy, while width, height and facing
 * orientation are read from the live beam.
 */
using System;
using System.Collections.Generic;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Details;
using BelveTra.Revit.FramingExtensions4D.Classes.Split;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Details
{
    /// <summary>
    /// Holds one top beam and the bottom beams paired with it; both fields start null until set.
    /// </summary>
    public class MostTopBeamAnndMostBottomUnderIt
    {
        public FamilyInstance MostTopBeam;
        /// <summary>
        /// The pairing constructor puts at most one beam in this list, although the list type
        /// allows more.
        /// </summary>
        public List<FamilyInstance> MostBottomBeamsUnder;

        public MostTopBeamAnndMostBottomUnderIt()
        {

        }
    }

    public class BottomSegmentMostTopAndMostBottom
    {
        public List<Tuple<XYZ, CurveAndVerticalSegment>> BottomSegmentsAndVerticalIntersections;
        public List<MostTopBeamAnndMostBottomUnderIt> MostTopBeamsWithMostBottomUnder;

        //Pair the most important Top beams with mostbottom beams under them
        public BottomSegmentMostTopAndMostBottom(List<FamilyInstance> mostTopBeams, List<FamilyInstance> mostBottomBeams, List<Tuple<XYZ, CurveAndVerticalSegment>> segmentsAndVerticalIntersections)
        {
            MostTopBeamsWithMostBottomUnder = new List<MostTopBeamAnndMostBottomUnderIt>();
            // Pairing is by position. With 3 top beams and 2 bottom beams, pairs 0 and 1 each get
            // one bottom beam and pair 2 gets an empty list. Bottom beams past the top beam count
            // are dropped.
            for (var i = 0; i < mostTopBeams.Count; i++)
            {
                var pair = new MostTopBeamAnndMostBottomUnderIt();
                pair.MostTopBeam = mostTopBeams[i];
                // The list is created even when no bottom beam matches, so readers get an empty
                // list rather than null.
                pair.MostBottomBeamsUnder = new List<FamilyInstance>();

                if (i < mostBottomBeams.Count)
                    pair.MostBottomBeamsUnder.Add(mostBottomBeams[i]);

                MostTopBeamsWithMostBottomUnder.Add(pair);
            }
        }

    }
    public class VirtualBeam
    {
        public FamilyInstance Beam { get; set; }
        public Curve LocationCurve { get; set; }
        /// <summary>
        /// Copies the location curve once here, so later edits to the beam's location do not reach
        /// LocationCurve.
        /// </summary>
        public VirtualBeam(FamilyInstance beam)
        {
                Beam = beam;
                LocationCurve = beam.GetLocationCurveCurveAsCopy();
        }
        public XYZ GetStartPoint()
        {
                // End index 0 is the start of the copied curve.
                return CurveUtils.GetEndPoint(LocationCurve, 0);
        }
        /// <summary>
        /// The direction comes from the copied curve, not from the beam's current location.
        /// </summary>
        public XYZ GetVectorOfLocationCurve()
        {
                return LocationCurve.GetVectorOfCurve();
        }
        /// <summary>
        /// Unlike the curve methods, size and orientation query the live beam, so they reflect
        /// changes made after construction.
        /// </summary>
        public double GetB()
        {
               return Beam.GetB();
        }
        public double GetH()
        {
                return Beam.GetH();
        }          
        public XYZ GetFacingOrientation()
        {
                return Beam.GetFacingOrientation();
        }
    }
}
