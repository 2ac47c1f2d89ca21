/*
 * Stores left and right pitch-angle lists for one frame, along with point and distance values, and
 * derives halved pitch differences from them each time those getters are read. The HalfPitch
 * getters rebuild their backing lists from PitchL/PitchR or from the on-Z-plane lists on every
 * read. Callers must therefore fill those lists before reading. A list returned earlier is the
 * same instance that the next read clears and refills. Angles are compared in radians against
 * multiples of π, and the ridge flag is fixed when the object is constructed.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing
{
    public class FrameInfo
    {
        public BelveTra.GeometryAnalyzer.ValueObjects.FrameVectorBase Fv;
        /// <summary>
        /// Set only by the constructor; while it is false, the private perpendicular check always
        /// returns false.
        /// </summary>
        private bool isRidgeOn = false;
        private XYZ center = XYZ.Zero;
        public XYZ Left = XYZ.Zero;
        public XYZ Right = XYZ.Zero;
        private List<double> l_L = new List<double>();
        private List<double> l_R = new List<double>();
        private List<double> l_L_Drop = new List<double>();
        private List<double> l_R_Drop = new List<double>();
        /// <summary>
        /// SPLM, DGL1 and DGR1 all start at 2 until a caller assigns them through their properties.
        /// </summary>
        private double _sPLM = 2;
        private double dGL1 = 2;
        private double dGR1 = 2;
        public bool DisableDLRCalculation = false;

        private double l_ML = 0;
        private double l_MR = 0;
        private double l_ML_Drop = 0;
        private double l_MR_Drop = 0;


        private List<double> dL = new List<double>();
        private List<double> dR = new List<double>();


        /// <summary>
        /// Reused result buffers for HalfPitchForVerticalL and HalfPitchForVerticalR; each getter
        /// clears and refills whichever list instance is currently held here.
        /// </summary>
        private List<double> halfPitchForVerticalL = new List<double>();
        private List<double> halfPitchForVerticalR = new List<double>();

        private List<double> pitchL = new List<double>();

        private List<double> pitchR = new List<double>();
        /// <summary>
        /// Pitches on the Z plane, read by HalfPitch, which walks the right-side list in reverse
        /// order.
        /// </summary>
        private List<double> pitchLonZplane = new List<double>();

        private List<double> _pitchRonZplane = new List<double>();

        /// <summary>
        /// Reused buffer that HalfPitch clears and refills on every read.
        /// </summary>
        private List<double> _halfPitch = new List<double>();

        public FrameInfo(bool isRidgeOn)
        {
            this.isRidgeOn = isRidgeOn;
        }

        public double SPLM { get => _sPLM; set => _sPLM = value; }
        public List<double> PitchL { get => pitchL; set => pitchL = value; }
        public List<double> PitchR { get => pitchR; set => pitchR = value; }


        /// <summary>
        /// Returns PitchL[i] while index i has a following element, otherwise the last PitchL
        /// entry. Example: PitchL [0.3, 0.5, 0.7] gives 0.5 for i=1, and 0.7 for both i=2 and i=5.
        /// An empty PitchL or a negative i throws inside the try and yields 0.
        /// </summary>
        private double GetAlfa(List<double> PitchL, List<double> PitchR, int i)
        {
            double Alfa_sign_to_LorR;
            try
            {
                if (i + 1 <= PitchL.Count - 1) Alfa_sign_to_LorR = PitchL[i]; else Alfa_sign_to_LorR = PitchL.Last();
            }
            catch
            {
                Alfa_sign_to_LorR = 0;
            }
            return Alfa_sign_to_LorR;
        }
        /// <summary>
        /// Returns PitchL[i] for any index up to and including the last one, and switches to the
        /// last entry of the second list once i runs past PitchL. Example: PitchL [0.3, 0.5] and
        /// PitchR [1.2] with i=2 give 1.2. An empty second list or a negative i gives 0.
        /// </summary>
        private double GetAlfa2(List<double> PitchL, List<double> PitchR, int i)
        {
            double Alfa_sign_to_LorR2;
            try
            {
                if (i <= PitchL.Count - 1) Alfa_sign_to_LorR2 = PitchL[i]; else Alfa_sign_to_LorR2 = PitchR.Last();
            }
            catch
            {
                Alfa_sign_to_LorR2 = 0;
            }
            return Alfa_sign_to_LorR2;
        }

        /// <summary>
        /// Builds one sequence from the left Z-plane pitches followed by the right ones in reverse,
        /// then halves the difference between each neighbouring pair. Example: left [0.6, 0.4] and
        /// right [0.2, 0.8] give the sequence [0.6, 0.4, 0.8, 0.2], so the result is [0.3−0.2,
        /// 0.2−0.4, 0.4−0.1] = [0.1, −0.2, 0.3].
        /// </summary>
        public List<double> HalfPitch
        {
            get
            {
                try
                {
                    List<double> PitchList = PitchLonZplane;
                    // Copied before reversing so the stored right-side list keeps its order. If
                    // that list is null, this throws before the Clear below, and the previous
                    // result is returned unchanged.
                    List<double> PitchList2 = PitchRonZplane.ToList();
                    PitchList2.Reverse();

                    _halfPitch.Clear();

                    for (int i = 0; i < PitchList.Count; i++)
                    {
                        if (i + 1 <= PitchList.Count - 1)
                        {
                            _halfPitch.Add(PitchList[i] / 2 - PitchList[i + 1] / 2);
                        }
                        else
                        {
                            // The joining entry between the last left pitch and the first reversed
                            // right pitch is added only when right pitches exist. With no right
                            // pitches, the result has one entry fewer than the left list.
                            if (PitchList2.Count > 0)
                            {
                                _halfPitch.Add(PitchList.Last() / 2 - PitchList2.First() / 2);
                            }
                        }
                    }
                    // The last reversed right pitch has no successor and adds nothing. With both
                    // lists non-empty, the result therefore holds left count + right count − 1
                    // values.
                    for (int i = 0; i < PitchList2.Count; i++)
                    {
                        if (i + 1 <= PitchList2.Count - 1)
                        {
                            _halfPitch.Add(PitchList2[i] / 2 - PitchList2[i + 1] / 2);

                        }
                    }
                }
                catch
                {
                }
                return _halfPitch;
            }
        }

        /// <summary>
        /// Each entry is half the difference between a left pitch and the next one. The final left
        /// pitch is paired with the last right pitch, or gives 0 when there are no right pitches,
        /// so the result has as many entries as PitchL. Example: PitchL [1.0, 0.6] and PitchR [0.2]
        /// give [0.2, 0.2]. A list assigned through the setter becomes the buffer that the next
        /// read clears and refills.
        /// </summary>
        public List<double> HalfPitchForVerticalL
        {
            get
            {

                try
                {
                    halfPitchForVerticalL.Clear();
                    for (int i = 0; i < PitchL.Count; i++)
                    {
                        if (i + 1 <= PitchL.Count - 1)
                        {
                            double val = (PitchL[i] - PitchL[i + 1]) / 2;
                            halfPitchForVerticalL.Add(val);
                        }
                        else
                        {
                            // PitchL.Count > 0 always holds inside this loop, so the branch
                            // depends only on PitchR having entries.
                            if (PitchL.Count > 0 && PitchR.Count > 0)
                            {
                                double val = (PitchL.Last() - PitchR.Last()) / 2;
                                halfPitchForVerticalL.Add(val);
                            }
                            else
                            {
                                halfPitchForVerticalL.Add(0);
                            }

                        }
                    }
                }
                catch
                {
                }
                return halfPitchForVerticalL;
            }
            set => halfPitchForVerticalL = value;
        }
        /// <summary>
        /// Mirrors HalfPitchForVerticalL with the sides swapped: neighbouring right pitches are
        /// halved, and the last right pitch is paired with the last left pitch. Example: PitchR
        /// [0.2] and PitchL [1.0, 0.6] give [(0.2 − 0.6)/2] = [−0.2].
        /// </summary>
        public List<double> HalfPitchForVerticalR
        {
            get
            {

                try
                {
                    halfPitchForVerticalR.Clear();
                    for (int i = 0; i < PitchR.Count; i++)
                    {
                        if (i + 1 <= PitchR.Count - 1)
                        {
                            double val = (PitchR[i] - PitchR[i + 1]) / 2;
                            halfPitchForVerticalR.Add(val);
                        }
                        else
                        {
                            if (PitchR.Count > 0 && PitchL.Count > 0)
                            {
                                double val = (PitchR.Last() - PitchL.Last()) / 2;
                                halfPitchForVerticalR.Add(val);
                            }
                            else
                            {
                                halfPitchForVerticalR.Add(0);
                            }
                        }
                    }
                }
                catch
                {
                }
                return halfPitchForVerticalR;
            }
            set => halfPitchForVerticalR = value;
        }


        /// <summary>
        /// With the ridge on, returns true when either pitch, taken as an absolute value, equals
        /// π/2 or 3π/2 within DoubleUtilities tolerance. With the ridge off, or if a comparison
        /// throws, it returns false. Example: current −π/2 and next 0.3 give |−π/2| = π/2, so the
        /// result is true.
        /// </summary>
        private bool CurrentAndNextPithMakesPerpendiculaAngle(double currentPitch, double nextPitch)
        {
            try
            {
                if (isRidgeOn)
                {
                    currentPitch = Math.Abs(currentPitch);
                    nextPitch = Math.Abs(nextPitch);
                    /*Represents radians 180 degrees = 1 PI ~= 3.14...
                     * and 0 degrees = 0 */
                    bool isCurrentPitch180 =
                        BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(currentPitch, Math.PI)
                        || BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(currentPitch, 0);
                    bool isNextPitch180
                        = BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(nextPitch, Math.PI)
                        || BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(nextPitch, 0);

                    /*Represents radians 90 degrees = 0,5 PI ~=1.57... 
                     * and 270 degrees = 1,5 PI ~= 4.71... */
                    bool isCurrentPitch90 = BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(currentPitch, Math.PI / 2)
                        || BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(currentPitch, Math.PI * 1.5);
                    bool isNextPitch90 = BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(nextPitch, Math.PI / 2)
                        || BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(nextPitch, Math.PI * 1.5);
                    bool perpendicularAnglesOn =
                        isCurrentPitch90 || isNextPitch90;
                    return perpendicularAnglesOn;
                }
            }
            catch { }
            return false;
        }

        public double DGL1 { get => dGL1; set => dGL1 = value; }
        public double DGR1 { get => dGR1; set => dGR1 = value; }
        public XYZ Center { get => center; set => center = value; }
        public List<double> L_L { get => l_L; set => l_L = value; }
        public List<double> L_R { get => l_R; set => l_R = value; }
        public List<double> PitchLonZplane { get => pitchLonZplane; set => pitchLonZplane = value; }
        public List<double> PitchRonZplane { get => _pitchRonZplane; set => _pitchRonZplane = value; }


        /// <summary>
        /// Compares the signed value directly, so π/2 and 3π/2 count as perpendicular but −π/2 does
        /// not, unlike the ridge check above, which takes absolute values first.
        /// </summary>
        public bool IsPerpendicular(double d)
        {
            return
                BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(d, /*0,5 PI ~=1.57...*/ Math.PI / 2) ||
                BelveTra.Utilities.DoubleUtilities.IsDoublesEqual(d, /*1,5 PI ~= 4.71...*/ Math.PI * 1.5);
        }
    }
}
