using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Geometry.Extensions
{
    public static class ModelCurveExtensions
    {
        #region CURVE CONNECTION
        /// <summary>
        /// Gets last curve on supplied End of the curve and all curves connected to it, curve's end(0/1) does not matter
        /// </summary>
        /// <param name="mc">The Curve to start traversing from</param>
        /// <param name="end">End to traverse</param>
        public static List<ModelCurve> FindMostDistantCurveAndAllConnectedInNotClosedContinuosLoop(this ModelCurve mc, int end)
        {
            // Walks to the far end of the chain, then collects back from that curve's opposite
            // end.
            var connectedToEnd = mc.FindMostDistantConnectedCurveInNotClosedContinuosLoop(end);

            if (connectedToEnd == null)
            {
                connectedToEnd = mc;
            }

            var oppositeEnd = connectedToEnd;

            // Flips 0 to 1 and any non-zero end to 0.
            int connectToEnd = end != 0 ? 0 : 1;

            // The far curve may be drawn reversed, so start from whichever of its ends is joined.
            if (oppositeEnd.UniqueId != mc.UniqueId && oppositeEnd.GetConnectedModelCurveOnEndIfSingle(connectToEnd) == null)
            {
                connectToEnd = connectToEnd != 0 ? 0 : 1;
            }

            return oppositeEnd.CollectAllConnectedCurvesByEndInNotClosedContinuosLoop(connectToEnd);
        }

        public static ModelCurve FindMostDistantConnectedCurveInNotClosedContinuosLoop(this ModelCurve mc, int end)
        {
            List<ModelCurve> curves = mc.CollectAllConnectedCurvesByEndInNotClosedContinuosLoop(end);

            return curves?.LastOrDefault();
        }

        public static List<ModelCurve> CollectAllConnectedCurvesByEndInNotClosedContinuosLoop(this ModelCurve mc, int end)
        {
            var list = new List<ModelCurve>() { mc };

            while (true)
            {
                // Only a single curve at the join continues the chain, so a branch ends traversal.
                var nextConnectedCurve = list.LastOrDefault().GetConnectedModelCurveOnEndIfSingle(end);

                // if curve's end(0/1) is incorrect we will change it
                if (nextConnectedCurve != null && list.Count > 1 && nextConnectedCurve.UniqueId == list[list.Count - 2].UniqueId)
                {
                    int connectToEnd = end != 0 ? 0 : 1;
                    nextConnectedCurve = list.LastOrDefault().GetConnectedModelCurveOnEndIfSingle(connectToEnd);
                }

                if (nextConnectedCurve == null)
                {
                    break;
                }

                // Revisiting a curve means the chain is closed, and traversal stops to avoid
                // looping forever.
                if (list.Any(x => x.UniqueId == nextConnectedCurve.UniqueId))
                {
                    break;
                }

                list.Add(nextConnectedCurve);
            }

            return list;
        }

        /// <summary>
        /// Gets curve connected to End of the Curve IF ONLY ONE, else - returns null
        /// </summary>
        /// <param name="end">End to check: 0 == first, 1 = end</param>
        public static ModelCurve GetConnectedModelCurveOnEndIfSingle(this ModelCurve mc, int end)
        {
            ModelCurve connectedModelCurve = null;

            var modelCurves = mc.GetConnectedModelCurvesOnEnd(end);

            if (!modelCurves.IsNullOrEmptyIList() && modelCurves.Count == 1)
            {
                connectedModelCurve = modelCurves[0];
            }

            return connectedModelCurve;
        }

        /// <summary>
        /// Gets all curves connected to curve end(0/1), curve's end(0/1) matters
        /// </summary>
        /// <param name="end">End 0/1</param>
        public static List<ModelCurve> GetConnectedModelCurvesOnEnd(this ModelCurve mc, int end)
        {
            var modelCurves = new List<ModelCurve>();

            var connElems = (mc.Location as LocationCurve).get_ElementsAtJoin(end);

            // The join set includes this curve itself, so a size of 1 means nothing else is
            // joined.
            if (!(connElems is null) && connElems.Size > 1)
            {
                foreach (Element el in connElems)
                {
                    if (el.UniqueId != mc.UniqueId)
                    {
                        // Non-ModelCurve elements at the join are added as null entries.
                        modelCurves.Add(el as ModelCurve);
                    }
                }
            }

            return modelCurves;
        }
        #endregion

        /// <summary>
        /// The geometry curves of the model curves, in the same order.
        /// </summary>
        public static List<Curve> Convert(this List<ModelCurve> modelCurves)
        {
            return modelCurves.Select(x => x.GeometryCurve).ToList();
        }
    }
}
