using BelveTra.Geometry;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.Analyzers
{
    /// <summary>
    /// Collects the cut-out loops touching the left and right side curves so that top or bottom
    /// plate changes can leave their curves alone.
    /// </summary>
    public class SideCutOutProfileProtectorFromTopBottomPlateChanges
    {
        private readonly List<Curve> _allCurves;
        private readonly Curve _leftSideCurve;
        private readonly Curve _rightSideCurve;
        private readonly XYZ _bottomToTopDirection;

        /// <summary>
        /// Filled once in the constructor; lookups later only read it.
        /// </summary>
        private readonly List<List<Curve>> _protectedSideCutOutCurves = new List<List<Curve>>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="allCurves">All curves in a loop.</param>
        /// <param name="leftSideCurve">Left most wall curve in the floor.</param>
        /// <param name="rightSideCurve">Right most wall curve in the floor.</param>
        /// <param name="bottomToTopDirection">Floor bottom-top direction vector.</param>
        public SideCutOutProfileProtectorFromTopBottomPlateChanges(List<Curve> allCurves, Curve leftSideCurve, Curve rightSideCurve, XYZ bottomToTopDirection)
        {
            _allCurves = allCurves;
            _leftSideCurve = leftSideCurve;
            _rightSideCurve = rightSideCurve;
            _bottomToTopDirection = bottomToTopDirection;

            // Analysis runs at construction, so the given curves must already be complete.
            Analyze();
        }

        private void Analyze()
        {
            AddProtectedCutOuts(_leftSideCurve);
            AddProtectedCutOuts(_rightSideCurve);
        }

        private void AddProtectedCutOuts(Curve sideCurve)
        {
            // A missing side curve just contributes no protected loops.
            if (sideCurve != null)
            {
                SideCutOutAnalyzer sideCutOutAnalyzer = new SideCutOutAnalyzer();                
                _protectedSideCutOutCurves.AddRange(sideCutOutAnalyzer.CalculateSideCutOutLoops(_allCurves, sideCurve, _bottomToTopDirection));
            }
        }

        /// <summary>
        ///  Check if a curve is a part of any protected side cut out curve loops.
        /// </summary>
        public bool IsCurveProtectedSideCutOutCurve(Curve c)
        {
            // Matching ignores direction, so a reversed copy of a loop curve still counts as
            // protected.
            return _protectedSideCutOutCurves.Any(loop => loop.Any(loopCurve => CurveUtils.IsCurvesEqualAnyDirection(loopCurve, c)));
        }
    }
}
