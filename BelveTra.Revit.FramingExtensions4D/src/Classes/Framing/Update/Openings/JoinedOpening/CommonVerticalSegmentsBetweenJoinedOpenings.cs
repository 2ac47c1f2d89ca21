/*
 * Describes one vertical position inside a joined opening through three curve slots (left edge,
 * shared center, right edge) and answers whether framing may pass there at the top or bottom.
 * OpeningJoinAnalyzer builds these objects, including boundary ones whose outer slots hold
 * sentinel strings and no curve. Each check first needs a curve in its slot, then asks
 * OpeningOpeningJoinController about the trimmer type, and only then compares endpoints of the
 * side curve and the Common curve along the direction from GetLinesVector. Exceptions inside a
 * check are swallowed, and the value reached so far is returned.
 */
#region Namespaces

using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

#endregion Namespaces

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening
{
    public class CommonVerticalSegmentsBetweenJoinedOpenings
    {
        #region Public Properties

        /// <summary>
        /// In a center segment, Left is the right edge of the left opening and Right is the left
        /// edge of the right opening, each keyed by its opening UID. Boundary segments put the side
        /// sentinel with a null curve into the outer slots.
        /// </summary>
        public ItemAndSerializedCurve<string> Left { get; set; }
        /// <summary>
        /// Common holds the overlap of Left and Right under the -CommonCENTER- item. Boundary
        /// segments give it a sentinel and no curve, which makes both center checks return false.
        /// </summary>
        public ItemAndSerializedCurve<string> Common { get; set; }
        public ItemAndSerializedCurve<string> Right { get; set; }
        /// <summary>
        /// Distance between the start points of Left and Right along the frame's left-to-right
        /// vector; boundary segments store 0.
        /// </summary>
        public double GapWidth { get; set; }

        /// <summary>
        /// Set by OpeningJoinAnalyzer for center segments only. It is true when both openings have
        /// sloped tops and the join config lets the trimmer pass through the top with
        /// StudType.HeaderStud.
        /// </summary>
        public bool LeftAndRightOpeningsAreSlopedAndNotOneHeaderJoinHeadersInCenter = false;

        #endregion Public Properties

        #region Public Constructors

        public CommonVerticalSegmentsBetweenJoinedOpenings()
        {
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Takes the direction of Left's curve, or of Right's when Left has none, so boundary
        /// segments still get a vector. Returns null when neither slot has a curve.
        /// </summary>
        private XYZ GetLinesVector()
        {
            XYZ vectorBetweenLines = null;

            if (Left != null && Left.Line != null)
            {
                vectorBetweenLines = VectorUtils.GetVectorOfCurve(Left.Line.GetLine());
            }
            else  if (Right != null && Right.Line != null)
            {
                vectorBetweenLines = VectorUtils.GetVectorOfCurve(Right.Line.GetLine());
            }

            return vectorBetweenLines;
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Starts as true exactly when Common has a curve. Only if the controller accepts the
        /// trimmer type does it compare the bottom endpoints (index 0). The side picked by fromLeft
        /// is blocked when the comparer returns -1 for its bottom against Common's bottom. If the
        /// controller rejects the type, the result stays at the Common-curve check.
        /// </summary>
        public bool AllowsToPassCenterOnBottom(CustomTrimmerType tryToPassThroughThis, bool fromLeft)
        {
            bool allowsToPass = Common?.Line != null;
            try
            {
                if (allowsToPass == true)
                {
                    if (OpeningOpeningJoinController.CanPassOnBottom(tryToPassThroughThis))
                    {
                        var vectorBetweenLines = GetLinesVector();
                        //left to right
                        XYZ_ByDirectionComparer comparer = new XYZ_ByDirectionComparer(vectorBetweenLines);

                        if (fromLeft)
                        {
                            //left to right - начало должно лежать за концом для прохода
                            if (comparer.Compare(CurveUtils.GetEndPoint(Left.Line.GetLine(), 0), CurveUtils.GetEndPoint(Common.Line.GetLine(), 0)) == -1)
                            {
                                allowsToPass = false;
                            }
                        }
                        else
                        {
                            if (comparer.Compare(CurveUtils.GetEndPoint(Right.Line.GetLine(), 0), CurveUtils.GetEndPoint(Common.Line.GetLine(), 0)) == -1)
                            {
                                allowsToPass = false;
                            }
                        }
                    }
                }
            }
            catch { }
            
            return allowsToPass;
        }

        /// <summary>
        /// Passes only when the top endpoint (index 1) of Left (fromLeft) or Right has a zero
        /// signed distance to Common's top, measured along the side-curve direction with
        /// DoubleUtilities tolerance. Example: tops at the same position give 0 and pass; a top 0.2
        /// further along gives 0.2 and blocks.
        /// </summary>
        public bool AllowsToPassCenterOnTop(CustomTrimmerType center, bool fromLeft, StudType headerStudType)
        {
            bool allowsToPass = Common?.Line != null;
            try
            {
                if (allowsToPass == true)
                {
                    if (OpeningOpeningJoinController.CanPassOnTop(center, headerStudType))
                    {
                        var vectorBetweenLines = GetLinesVector();

                        XYZ endTopPoint = null;
                        if (fromLeft)
                        {
                            endTopPoint = CurveUtils.GetEndPoint(Left.Line.GetLine(), 1);
                        }
                        else
                        {
                            endTopPoint = CurveUtils.GetEndPoint(Right.Line.GetLine(), 1);
                        }

                        var withDirection = PointUtils.GetDistanceInVerctorWithSign(endTopPoint, CurveUtils.GetEndPoint(Common.Line.GetLine(), 1), vectorBetweenLines);

                        bool areEqual = DoubleUtilities.IsDoublesEqual(withDirection, 0);
                        allowsToPass = areEqual;
                    }
                }
            }
            catch { }

            return allowsToPass;
        }

        /// <summary>
        /// Once Left has a curve and the controller allows bottom passing, a pass coming from the
        /// left returns false at once. A pass from the right is blocked when Left's bottom compares
        /// as -1 against Common's bottom.
        /// </summary>
        public bool AllowsToPassLeftBottom(CustomTrimmerType center, bool fromLeft)
        {
            bool allowsToPass = Left?.Line != null;
            try
            {
                if (allowsToPass == true)
                {
                    var vectorBetweenLines = GetLinesVector();

                    if (OpeningOpeningJoinController.CanPassOnBottom(center))
                    {
                        if (fromLeft)
                        {
                            return false;
                        }
                        else
                        {
                            //left to right
                            XYZ_ByDirectionComparer comparer = new XYZ_ByDirectionComparer(vectorBetweenLines);

                            //left to right - начало должно лежать за концом для прохода
                            if (comparer.Compare(CurveUtils.GetEndPoint(Left.Line.GetLine(), 0), CurveUtils.GetEndPoint(Common.Line.GetLine(), 0)) == -1)
                            {
                                allowsToPass = false;
                            }
                        }
                    }
                }
            }
            catch { }

            return allowsToPass;
        }

        /// <summary>
        /// Mirrors the left-bottom check at the top endpoints, but here a comparer result of 1
        /// blocks the pass, i.e. Left's top lies beyond Common's top along the curve direction.
        /// </summary>
        public bool AllowsToPassLeftTop(CustomTrimmerType center, bool fromLeft, StudType headerStudType)
        {
            bool allowsToPass = Left?.Line != null;
            try
            {
                if (allowsToPass == true)
                {
                    var vectorBetweenLines = GetLinesVector();

                    if (OpeningOpeningJoinController.CanPassOnTop(center, headerStudType))
                    {
                        if (fromLeft)
                        {
                            return false;
                        }
                        else
                        {
                            //left to right
                            XYZ_ByDirectionComparer comparer = new XYZ_ByDirectionComparer(vectorBetweenLines);

                            //left to right - начало должно лежать за концом для прохода
                            if (comparer.Compare(CurveUtils.GetEndPoint(Left.Line.GetLine(), 1), CurveUtils.GetEndPoint(Common.Line.GetLine(), 1)) == 1)
                            {
                                allowsToPass = false;
                            }
                        }
                    }
                }
            }
            catch { }

            return allowsToPass;
        }

        /// <summary>
        /// The right-side checks accept passes coming from the left only. Here Right's top must
        /// coincide with Common's top within tolerance, and fromLeft false returns false once the
        /// controller allows top passing.
        /// </summary>
        public bool AllowsToPassRighTop(CustomTrimmerType right, bool fromLeft, StudType headerStudType)
        {
            bool allowsToPass = Right?.Line != null;
            try
            {
                if (allowsToPass == true)
                {
                    if (OpeningOpeningJoinController.CanPassOnTop(right, headerStudType))
                    {
                        if (fromLeft == true)
                        {
                            var vectorBetweenLines = GetLinesVector();

                            XYZ endTopPoint = null;

                            endTopPoint = CurveUtils.GetEndPoint(Right.Line.GetLine(), 1);

                            var withDirection = PointUtils.GetDistanceInVerctorWithSign(endTopPoint, CurveUtils.GetEndPoint(Common.Line.GetLine(), 1), vectorBetweenLines);

                            bool areEqual = DoubleUtilities.IsDoublesEqual(withDirection, 0);
                            allowsToPass = areEqual;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch { }

            return allowsToPass;
        }

        /// <summary>
        /// Same test as the right-top check, applied to the bottom endpoints (index 0).
        /// </summary>
        public bool AllowsToPassRighBottom(CustomTrimmerType right, bool fromLeft)
        {
            bool allowsToPass = Right != null && Right.Line != null;
            try
            {
                if (allowsToPass == true)
                {
                    if (OpeningOpeningJoinController.CanPassOnBottom(right))
                    {
                        if (fromLeft == true)
                        {
                            var vectorBetweenLines = GetLinesVector();

                            XYZ endTopPoint = null;

                            endTopPoint = CurveUtils.GetEndPoint(Right.Line.GetLine(), 0);

                            var withDirection = PointUtils.GetDistanceInVerctorWithSign(endTopPoint, CurveUtils.GetEndPoint(Common.Line.GetLine(), 0), vectorBetweenLines);

                            bool areEqual = DoubleUtilities.IsDoublesEqual(withDirection, 0);
                            allowsToPass = areEqual;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch { }

            return allowsToPass;
        }

        #endregion Public Methods
    }
}
