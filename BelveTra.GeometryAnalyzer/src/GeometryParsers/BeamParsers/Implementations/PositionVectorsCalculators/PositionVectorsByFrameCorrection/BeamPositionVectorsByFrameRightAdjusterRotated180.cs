/*
 * Produces position vectors for a frame rotated 180 degrees. It first runs the right-frame
 * adjuster, then negates its fence, fence-opposite, table and top vectors; for example, a TopSide
 * of (0,0,1) becomes (0,0,-1). Only these four members are changed here.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.GeometryAnalyzer.ValueObjects;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.PositionVectorsCalculators.PositionVectorsByFrameCorrection
{
    public class BeamPositionVectorsByFrameRightAdjusterRotated180 : IPositionVectorsByFrameAdjuster, IValueProvider<PositionVectorsByFrameAdjusterArgs, PositionVectors>
    {
        /// <summary>
        /// One inner adjuster is created in the constructor and reused for every Provide call.
        /// </summary>
        private BeamPositionVectorsByFrameRightAdjuster _adjuster;

        public BeamPositionVectorsByFrameRightAdjusterRotated180()
        {
            _adjuster = new BeamPositionVectorsByFrameRightAdjuster();
        }

        public PositionVectors Provide(PositionVectorsByFrameAdjusterArgs args)
        {
            // Negation must happen after delegation, because the returned object is edited in
            // place and then handed back.
            PositionVectors pv = _adjuster.Provide(args);

            pv.FenceSide = pv.FenceSide.Negate();
            pv.FenceSideOp = pv.FenceSideOp.Negate();
            pv.TableSide = pv.TableSide.Negate();
            pv.TopSide = pv.TopSide.Negate();

            return pv;
        }
    }
}
