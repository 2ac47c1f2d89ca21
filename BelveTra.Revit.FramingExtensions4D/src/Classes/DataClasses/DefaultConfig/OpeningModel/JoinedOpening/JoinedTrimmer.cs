/*
 * Stores the trimmer setup for the gap between two joined openings and works out how far framing
 * can pass through that gap at the bottom and at the top. Four serialized side blocks (left,
 * center, right and rotated center) are created on first read with one placeholder item. Each
 * block is then wrapped on first read in a cached CustomTrimmerType, and all measuring code uses
 * these wrappers. GetPassThroughDistanceBottom and GetPassThroughDistanceTop start at the near
 * block, try the center and then the far block. They measure each block through a new
 * CustomTypeLeftRightSideAnalyzer, add up distanceToStop, and choose lengthen and the connection
 * type. Nulify resets the beam counts held by the wrappers.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.JoinedOpening
{
    /// <summary>
    /// Holds both the persisted side blocks and the runtime wrappers built from them, all created
    /// lazily, so a fresh or partly filled instance fills its missing blocks on first read.
    /// </summary>
    public class JoinedTrimmer
    {
        #region Serialized

        /// <summary>
        /// Backing fields for the persisted side blocks; each stays null until its getter runs Init
        /// or a setter assigns it.
        /// </summary>
        private JoinedTrimmerLayeredTypes<SerializedTrimmerItem> _left;
        private JoinedTrimmerLayeredTypes<SerializedTrimmerItem> _center;
        private JoinedTrimmerLayeredTypes<SerializedTrimmerItem> _right;
        private JoinedTrimmerLayeredTypes<SerializedTrimmerItem> _centerRotated;

        public bool IsPreassembled { get; set; }

        /// <summary>
        /// Reading Left with no value yet creates a one-item default block; setting it to null
        /// makes the next read create a fresh default again.
        /// </summary>
        public JoinedTrimmerLayeredTypes<SerializedTrimmerItem> Left
        {
            get
            {
                if (_left == null)
                {
                    Init(ref _left);
                }
                return _left;
            }
            set => _left = value;
        }
        /// <summary>
        /// Center's first item is also the template for CenterRotated, so reading CenterRotated
        /// forces Center to be initialized first.
        /// </summary>
        public JoinedTrimmerLayeredTypes<SerializedTrimmerItem> Center
        {
            get
            {
                if (_center == null)
                {
                    Init(ref _center);
                }
                return _center;
            }
            set => _center = value;
        }
        public JoinedTrimmerLayeredTypes<SerializedTrimmerItem> Right
        {
            get
            {
                if (_right == null)
                {
                    Init(ref _right);
                }
                return _right;
                } set => _right = value;
        }
        /// <summary>
        /// On first read, copies Center.Types[0] and sets Rotate90 to true. If Center has no items,
        /// the index throws inside Init and the exception is swallowed. The field then keeps the
        /// new but unfilled block, so later reads do not retry the copy.
        /// </summary>
        public JoinedTrimmerLayeredTypes<SerializedTrimmerItem> CenterRotated
        {
            get
            {
                if (_centerRotated == null)
                {
                    Init(ref _centerRotated, true);
                }
                return _centerRotated;
            }
            set => _centerRotated = value;
        }

        #endregion

        #region Runtime

        /// <summary>
        /// Runtime wrappers built from the serialized blocks; they are not refreshed when a
        /// serialized block is replaced through its setter.
        /// </summary>
        private CustomTrimmerType _leftCustom;
        private CustomTrimmerType _centerCustom;
        private CustomTrimmerType _rightCustom;
        private CustomTrimmerType _centerCustomRotated;

        /// <summary>
        /// Built once from Left on first read and then cached. Assigning a new Left later leaves
        /// this wrapper as it was until LeftCustom itself is set to null; after that, the next read
        /// wraps the current Left. Reading it also forces Left to initialize.
        /// </summary>
        public CustomTrimmerType LeftCustom
        {
            get
            {
                if (_leftCustom == null)
                {
                    _leftCustom = new CustomTrimmerType(Left);
                }
                return _leftCustom;
            }
            set => _leftCustom = value;
        }
        /// <summary>
        /// Same caching as LeftCustom; this is the block that the center pass checks,
        /// CalculateIfCantPassCenter and GetDistanceFromSideOuterToOuterMiddle treat as the middle
        /// of the gap.
        /// </summary>
        public CustomTrimmerType CenterCustom
        {
            get
            {
                if (_centerCustom == null)
                {
                    _centerCustom = new CustomTrimmerType(Center);
                }
                return _centerCustom;
            }
            set => _centerCustom = value;
        }
        /// <summary>
        /// Same caching as LeftCustom; its width enters CalculateCenterGap and
        /// CalculateWidthOfThisJoinedTrimmer together with LeftCustom.
        /// </summary>
        public CustomTrimmerType RightCustom
        {
            get
            {
                if (_rightCustom == null)
                {
                    _rightCustom = new CustomTrimmerType(Right);
                }
                return _rightCustom;
            }
            set => _rightCustom = value;
        }
        /// <summary>
        /// Wraps CenterRotated; within this class only Nulify reads it, which also forces
        /// CenterRotated and Center to initialize.
        /// </summary>
        public CustomTrimmerType CenterCustomRotated
        {
            get
            {
                if (_centerCustomRotated == null)
                {
                    _centerCustomRotated = new CustomTrimmerType(CenterRotated);
                }
                return _centerCustomRotated;
            }
            set => _centerCustomRotated = value;
        }

        /// <summary>
        /// Cached main trimmer type; stays null until the getter manages to derive it or a value is
        /// set.
        /// </summary>
        private SerizlizedMainTrimmerType _mainTrimmerType;

        public SerizlizedMainTrimmerType MainTrimmerType
        {
            get
            {
                if (_mainTrimmerType == null)
                {
                    try
                    {
                        // First tries the JoinItemDefinition.TypeDefinition of the first item in
                        // LeftCustom.CustomTypeLeft. On any exception it falls back to that item's
                        // own TypeDefinition.
                        _mainTrimmerType = new SerizlizedMainTrimmerType(LeftCustom.CustomTypeLeft.Definition.Items.FirstOrDefault().JoinItemDefinition.TypeDefinition);
                    }
                    catch
                    {
                        try
                        {
                            _mainTrimmerType = new SerizlizedMainTrimmerType(LeftCustom.CustomTypeLeft.Definition.Items.FirstOrDefault().TypeDefinition);
                        }
                        catch
                        {
                            
                        }
                        
                    }
                }
                // When both attempts throw, for instance on a missing item, this returns null and
                // the derivation runs again on the next read.
                return _mainTrimmerType;
            }
            set => _mainTrimmerType = value;
        }

        public bool IncludeOpeningSideOffsets { get; set; } = true;

        /// <summary>
        ///     Init the new instance of JoinedTrimmer class.
        /// </summary>
        public JoinedTrimmer()
        {
        }

        /// <summary>
        ///     Init the trimmer block settings with just default side.
        /// </summary>
        /// <param name="layeredTypes">Side to init.</param>

        private void Init(ref JoinedTrimmerLayeredTypes<SerializedTrimmerItem> layeredTypes, bool initFromCenter = false)
        {
            try
            {
                // The block is assigned before the item is built, so a failure while building the
                // item still leaves the caller's field non-null.
                layeredTypes = new JoinedTrimmerLayeredTypes<SerializedTrimmerItem>();
                // Default item: a blank placeholder with zero width and depth, zero stud and row
                // counts, no rotation and TrimmerType.BottomFrameToHeader.
                SerializedTrimmerItem serializedTrimmerItem = new SerializedTrimmerItem(
                    "", "", "", 0.0d, 0.0d, false, TrimmerType.BottomFrameToHeader, 0, 0, false);

                if (initFromCenter)
                {
                    // For the rotated center, every constructor field of Center's first item is
                    // copied, and then the second-row position is copied as well.
                    serializedTrimmerItem = new SerializedTrimmerItem(
                    Center.Types[0].TypeFamilyName, Center.Types[0].TypeName, Center.Types[0].TypeUID, Center.Types[0].Width, Center.Types[0].Depth, Center.Types[0].Rotate180, Center.Types[0].TrimmerPosition, Center.Types[0].StudCount, Center.Types[0].RowCount, Center.Types[0].IsDepthDefinedByExternalSources);
                    serializedTrimmerItem.InternalSecondRowTrimmerPossition = Center.Types[0].InternalSecondRowTrimmerPossition;
                    // Rotate90 is the only field on which the rotated copy differs from the center
                    // item.
                    serializedTrimmerItem.Rotate90 = true;
                }

                // When no exception occurs, the block ends up with exactly one item.
                layeredTypes.Types = new List<SerializedTrimmerItem>() { serializedTrimmerItem };
            }
            catch
            {
            }
        }

        /// <summary>
        ///     Get width of single trimmer instnace
        /// </summary>
        /// <param name="trimmerBlock">Trimmer layer.</param>
        /// <param name="doc">Document</param>
        /// <param name="coreLayerWidth">Core layer width.</param>
        /// <returns>Full width.</returns>
        public static double GetWidth(JoinedTrimmerLayeredTypes<SerializedTrimmerItem> trimmerBlock, Document doc, double coreLayerWidth)
        {
            // Width is assigned, not added, for each item with trimmers, so the result is
            // StudCount times B of the last such item, or 0 when no item has trimmers. Example:
            // items (2 studs, B 0.15), (no trimmers), (3 studs, B 0.1) give 3 × 0.1 = 0.3.
            var width = 0d;
            foreach (var type in trimmerBlock.Types)
            {
                if (type.HasTrimmers())
                {
                    // B is taken from the symbol that the item resolves for this document and core
                    // layer width.
                    var trimmerLengthenB = FramingBeamUtils.GetB(type.GetSymbol(doc, coreLayerWidth));

                    width = type.StudCount * trimmerLengthenB;
                }
            }
            return width;
        }

        /// <summary>
        /// Measures how far bottom framing can run across the gap from one side. distanceToStop is
        /// the summed distance, lengthen an added length that may be negative, and lastElementsB
        /// the B of the last block measured. connection stays T unless an L end is found. The
        /// return value says whether the last block tried let framing pass. The left argument picks
        /// the starting side and is swapped when IsFromRightReversable is set.
        /// </summary>
        public bool GetPassThroughDistanceBottom(FrameVectorBase fv, InBetweenVerticalOpeningJoin inBetween, Document doc,
            ToolSettings toolSettings, double coreLayerWidth, out double distanceToStop, 
            out double lengthen,
            out double lastElementsB, out TwoElementsConnectionType connection, bool left = true,
            bool reverseFromLineLevel = false)
        {
            // Defaults are a T connection, no pass, and zero distance and lengthen. lastElementsB
            // has no default because the first block measurement sets it on every path.
            connection = TwoElementsConnectionType.T;
            var success = false;
            distanceToStop = 0d;
            lengthen = 0d;

            // zneZrcadlena feeds the center and far pass checks. When reversable, left is flipped,
            // and zneZrcadlena takes the flipped value only with reverseFromLineLevel. Example:
            // left true with reverseFromLineLevel false gives left false and zneZrcadlena true.
            // When not reversable, zneZrcadlena equals left, except that left false with
            // reverseFromLineLevel gives true.
            var zneZrcadlena = left;
            if (inBetween.IsFromRightReversable)
            {
                left = !left;
                if (reverseFromLineLevel)
                {
                    zneZrcadlena = left;
                }
            } else
            {
                if(!left & reverseFromLineLevel)
                {
                    zneZrcadlena = true;
                }
            }

            // Left-start path: LeftCustom is the near block, CenterCustom the middle and
            // RightCustom the far block; the else branch mirrors this.
            if (left)
            {
                var nearPassDistance = 0d;
                // The near block's distance is always counted, whether or not framing passes it.
                success = GetPassThroughDistanceBottom(LeftCustom, doc, coreLayerWidth, out nearPassDistance, out lastElementsB, left,
                    inBetween.IsFromRightReversable, fv);
                distanceToStop += nearPassDistance;
                if (success)
                {
                    // Entering the center needs both the common join check and the center-specific
                    // check, which takes zneZrcadlena rather than left.
                    var allowsToPassCenter =
                        inBetween.IsFromRightReversable
                            ? inBetween.InBetween.Common.AllowsToPass()
                            : inBetween.InBetween.Common.AllowsToPass();

                    if (allowsToPassCenter && (inBetween.InBetween.AllowsToPassCenterOnBottom(CenterCustom, zneZrcadlena)))
                    {
                        var centerPassDistance = 0d;
                        // lastElementsB is overwritten with the center block's value, which the
                        // lengthen fallbacks below use unless the far block is measured.
                        var centerPassThrough = GetPassThroughDistanceBottom(CenterCustom, doc, coreLayerWidth, out centerPassDistance,
                            out lastElementsB, left, inBetween.IsFromRightReversable, fv);
                        success = centerPassThrough;

                        // The far block is tried only when the center passed and either the far
                        // block has trimmers or no block has any, so a configuration without
                        // trimmers still reaches the far-end checks.
                        if (centerPassThrough &&
                            (RightCustom.HasTrimmers() ||
                             (!RightCustom.HasTrimmers() && !CenterCustom.HasTrimmers() && !LeftCustom.HasTrimmers())))
                        {
                            var lastElementsRight = 0d;
                            var farPassDistance = 0d;
                            var rightPassThrough = GetPassThroughDistanceBottom(RightCustom, doc, coreLayerWidth, out farPassDistance,
                                out lastElementsRight, left, inBetween.IsFromRightReversable, fv);
                            // From here on, lastElementsB belongs to the far block.
                            lastElementsB = lastElementsRight;
                            // The center gap (GapWidth minus the left and right block widths) is
                            // added in place of centerPassDistance. Example: a gap of 1.0 with
                            // blocks of 0.1 and 0.15 adds 0.75.
                            distanceToStop += CalculateCenterGap(inBetween, doc, coreLayerWidth, fv);
                            // The result now reflects the far block, overriding the center's
                            // success.
                            success = rightPassThrough;
                            if (rightPassThrough)
                            {
                                // When the right side also lets framing through, the far block's
                                // distance is added and no lengthen is needed. Otherwise framing
                                // stops there and is lengthened by half its last B; for example, a
                                // B of 0.2 gives 0.1.
                                if (inBetween.InBetween.AllowsToPassRighBottom(RightCustom, zneZrcadlena))
                                { distanceToStop += farPassDistance;
                                    lengthen = 0d;
                                }
                                else
                                {
                                    lengthen = lastElementsB / 2d;
                                }

                                //ako su u nivou ivice headera
                                if (DoubleUtilities.IsZero(inBetween.InBetween.Right.GetAdditionalOffset(GLOBAL_SETTINGS.StandartHeaderStudType)))
                                {
                                    // L connection is used when InBetween.Right has no additional
                                    // offset for the standard header stud type.
                                    connection = TwoElementsConnectionType.L;
                                }
                            }
                            else
                            {
                                // The far block does not pass: lengthen is half its last B, and
                                // distanceToStop keeps the near distance plus the center gap.
                                lengthen = lastElementsB / 2d;
                            }
                            

                        }
                        else
                        {
                            // Reached when the center measurement refused passage, or when it
                            // passed but only the far block lacks trimmers. With no center
                            // trimmers nothing changes, so the near distance stays and lengthen
                            // stays 0.
                            if (CenterCustom.HasTrimmers())
                                CalculateIfCantPassCenter(fv, inBetween, LeftCustom, doc, coreLayerWidth, lastElementsB, centerPassThrough, centerPassDistance,
                                        ref distanceToStop, ref lengthen);
                        }
                    }
                    else //ako ne moze da prodje kroz otvor pomera se zavrsni trimer ili plocice levo/gore
                    {
                        // The center cannot be entered, and mustMove is the right side's
                        // additional offset. A zero offset with a positive near distance shortens
                        // by half the near block's last B and marks L. A zero offset with zero
                        // near distance leaves lengthen at 0 and the connection at T. A nonzero
                        // offset becomes lengthen directly.
                        var mustMove = inBetween.InBetween.Right.GetAdditionalOffset(GLOBAL_SETTINGS.StandartHeaderStudType);
                        if (DoubleUtilities.IsDoublesEqual(mustMove, 0))
                        {
                            // The test uses nearPassDistance, the left block's own distance. The mirrored
                            // branch below tests the accumulated distanceToStop, which equals nearPassDistance
                            // at that point.
                            if (nearPassDistance > 0)
                            {
                                lengthen = -lastElementsB / 2d;
                                connection = TwoElementsConnectionType.L;
                            }
                            

                        }
                        else
                        {
                            lengthen = mustMove;
                        }
                        
                    }
                }
                else if (LeftCustom.HasTrimmers())
                {
                    // The near block has trimmers but does not pass, so lengthen is half its B.
                    // Unless headers connect to the internal king, a nonzero right offset replaces
                    // distanceToStop with all three block widths (for example 0.1 + 0.2 + 0.1 =
                    // 0.4) and lengthen with the offset. A near block without trimmers that fails
                    // just returns false with its own distance.
                    lengthen = lastElementsB / 2d;
                    if (!GLOBAL_SETTINGS.IsConnectHeadersToInternalKing(toolSettings, GLOBAL_SETTINGS.StandartHeaderStudType))
                    {
                        var mustMove = inBetween.InBetween.Right.GetAdditionalOffset(GLOBAL_SETTINGS.StandartHeaderStudType);
                        if (!DoubleUtilities.IsZero(mustMove))
                        {
                            distanceToStop = CalculateWidthOfThisJoinedTrimmer(doc, coreLayerWidth, fv);
                            lengthen = mustMove;
                        }
                    }
                }
            }
            else
            {
                // Right-start path: RightCustom is the near block and LeftCustom the far block,
                // and the checks use InBetween.Left offsets.
                var nearPassDistance = 0d;
                var lastElementsRight = 0d;
                success = GetPassThroughDistanceBottom(RightCustom, doc, coreLayerWidth, out nearPassDistance, out lastElementsRight,
                    left, inBetween.IsFromRightReversable, fv);
                distanceToStop += nearPassDistance;
                // In this branch the near block's B arrives through a local and is copied, where
                // the left branch lets the helper write lastElementsB directly.
                lastElementsB = lastElementsRight;
                if (success)
                {
                    var allowsToPassCenter =
                        inBetween.IsFromRightReversable
                            ? inBetween.InBetween.Common.AllowsToPass()
                            : inBetween.InBetween.Common.AllowsToPass();
                    if (allowsToPassCenter && (inBetween.InBetween.AllowsToPassCenterOnBottom(CenterCustom, zneZrcadlena)))
                    {
                        var centerPassDistance = 0d;
                        // As on the left path, lastElementsB now holds the center block's value.
                        var centerPassThrough = GetPassThroughDistanceBottom(CenterCustom, doc, coreLayerWidth, out centerPassDistance,
                            out lastElementsB, left, inBetween.IsFromRightReversable, fv);
                        success = centerPassThrough;

                        if (centerPassThrough &&
                            (LeftCustom.HasTrimmers() ||
                             (!RightCustom.HasTrimmers() && !CenterCustom.HasTrimmers() && !LeftCustom.HasTrimmers())))
                        {
                            
                            var lastElementsLeftSide = 0d;
                            var farPassDistance = 0d;
                            // rightPassThrough here holds the result for the far block, which in
                            // this branch is LeftCustom.
                            var rightPassThrough = GetPassThroughDistanceBottom(LeftCustom, doc, coreLayerWidth, out farPassDistance,
                                out lastElementsLeftSide, left, inBetween.IsFromRightReversable, fv);
                            lastElementsB = lastElementsLeftSide;
                            // Same center gap as the left path, because CalculateCenterGap always
                            // subtracts both outer blocks whatever the start side.
                            distanceToStop += CalculateCenterGap(inBetween, doc, coreLayerWidth, fv);
                            success = rightPassThrough;
                            
                            if (rightPassThrough)
                            {
                                // The final pass check is given the block it just measured, as in
                                // the left branch.
                                if (inBetween.InBetween.AllowsToPassLeftBottom(LeftCustom, zneZrcadlena))
                                {
                                    // Far distance is added only when the left-side check allows
                                    // passing; otherwise lengthen takes half the far block's B.
                                    distanceToStop += farPassDistance;
                                    lengthen = 0d;
                                }
                                else
                                {
                                    lengthen = lastElementsB / 2d;
                                }

                                //ako su u nivou ivice headera
                                if (DoubleUtilities.IsZero(inBetween.InBetween.Left.GetAdditionalOffset(GLOBAL_SETTINGS.StandartHeaderStudType)))
                                {
                                    // L connection is used when InBetween.Left has no additional
                                    // offset for the standard header stud type.
                                    connection = TwoElementsConnectionType.L;
                                }
                            }
                            else
                            {
                                lengthen = lastElementsB / 2d;
                            }
                        }
                        else
                        {
                            // Same center fallback as the left path, with RightCustom passed as
                            // the side block.
                            if (CenterCustom.HasTrimmers())
                                CalculateIfCantPassCenter(fv, inBetween, RightCustom, doc, coreLayerWidth, lastElementsB, centerPassThrough, centerPassDistance,
                                        ref distanceToStop, ref lengthen);
                        }
                    }
                    else
                    {//ako ne moze da prodje kroz otvor pomera se zavrsni trimer ili plocice levo/gore
                        // Mirrors the left path's center refusal, using the left side's additional
                        // offset.
                        var mustMove = inBetween.InBetween.Left.GetAdditionalOffset(GLOBAL_SETTINGS.StandartHeaderStudType);
                        if (DoubleUtilities.IsDoublesEqual(mustMove, 0))
                        {
                            // At this point distanceToStop holds only nearPassDistance, so this matches the
                            // left branch's nearPassDistance > 0 test.
                            if (distanceToStop > 0)
                            {
                                lengthen = -lastElementsB / 2d;
                                connection = TwoElementsConnectionType.L;
                            }
                        }
                        else
                        {
                            lengthen = mustMove;
                        }
                    }
                }
                else if (RightCustom.HasTrimmers())
                {
                    // lengthen is still 0 here, so it becomes half of the right block's last B, as
                    // in the left branch.
                    lengthen = lengthen + (lastElementsB / 2d);
                    if (!GLOBAL_SETTINGS.IsConnectHeadersToInternalKing(toolSettings, GLOBAL_SETTINGS.StandartHeaderStudType))
                    {
                        var mustMove = inBetween.InBetween.Left.GetAdditionalOffset(GLOBAL_SETTINGS.StandartHeaderStudType);
                        if (!DoubleUtilities.IsZero(mustMove))
                        {
                            // Replaces the accumulated distance with the full joined-trimmer
                            // width, as in the left branch.
                            distanceToStop = CalculateWidthOfThisJoinedTrimmer(doc, coreLayerWidth, fv);
                            lengthen = mustMove;
                        }
                    }    
                }
            }
            return success;
        }

        /// <summary>
        /// Space between the outer blocks, whatever the start side; it turns negative when the
        /// blocks are wider than the gap. Example: a gap of 0.2 with blocks of 0.15 each gives
        /// -0.1.
        /// </summary>
        public double CalculateCenterGap(InBetweenVerticalOpeningJoin inBetween, Document doc, double coreLayerWidth,
            FrameVectorBase fv)
        {
            return inBetween.InBetween.GapWidth - LeftCustom.GetWidth(doc, coreLayerWidth, fv) -
                   RightCustom.GetWidth(doc, coreLayerWidth, fv);
        }
        
        /// <summary>
        /// Sum of all three block widths, used when a side offset makes the distance span the whole
        /// joined trimmer.
        /// </summary>
        public double CalculateWidthOfThisJoinedTrimmer(Document doc, double coreLayerWidth,
            FrameVectorBase fv)
        {
            return LeftCustom.GetWidth(doc, coreLayerWidth, fv) + CenterCustom.GetWidth(doc, coreLayerWidth, fv) +
                   RightCustom.GetWidth(doc, coreLayerWidth, fv);
        }
        
        /// <summary>
        ///     Get the mutation distance of this trimmer.
        /// </summary>
        /// <param name="trimmerBlock">Trimmer block.</param>
        /// <param name="distanceToStop">Distance to move.</param>
        /// <param name="isFromRightReversable">If from right that can be reversed</param>
        /// <param name="doc">Document to use.</param>
        /// <param name="lastElementsB">Result.</param>
        /// <param name="coreLayerWidth">Core layer with to use.</param>
        /// <returns>Can we pass throgh.</returns>
        private bool GetPassThroughDistanceBottom(CustomTrimmerType trimmerBlock, Document doc, double coreLayerWidth,
            out double distanceToStop,
            out double lastElementsB, bool left, bool isFromRightReversable, FrameVectorBase fv)
        {
            // Creates a new analyzer on each call and always measures with FrameSide.Left; the
            // caller picks the side by choosing which block to pass.
            var analyzer =
                new CustomTypeLeftRightSideAnalyzer(trimmerBlock, coreLayerWidth, doc, fv, null);
            return analyzer.GetPassThroughDistanceBottom(doc, out distanceToStop, out lastElementsB, FrameSide.Left);
        }

        /// <summary>
        /// Top counterpart of GetPassThroughDistanceBottom. It uses headerStudType for offsets,
        /// pass checks and the internal king test, and it has an early exit for sloped openings.
        /// </summary>
        public bool GetPassThroughDistanceTop(FrameVectorBase fv, InBetweenVerticalOpeningJoin inBetween, Document doc,
            ToolSettings toolSettings, double coreLayerWidth, out double distanceToStop, 
            out double lengthen, out double lastElementsB, StudType headerStudType,
            out TwoElementsConnectionType connection, bool left = true,
            bool reverseFromLineLevel = false)
        {
            connection = TwoElementsConnectionType.T;
            var success = false;
            distanceToStop = 0d;
            lengthen = 0d;

            // When both openings are sloped and headers join in the center, the method returns
            // false, zeroes lengthen and B, and stops at half the gap. For example, a GapWidth of
            // 1.2 gives 0.6, and the connection stays T.
            if (inBetween.InBetween.LeftAndRightOpeningsAreSlopedAndNotOneHeaderJoinHeadersInCenter)
            {
                success = false;
                lengthen = 0;
                lastElementsB = 0;
                distanceToStop = inBetween.InBetween.GapWidth / 2;
                return success;
            }

            // Unlike the bottom method, there is no adjustment when the join is not reversable, so
            // zneZrcadlena stays equal to left there.
            var zneZrcadlena = left;
            if (inBetween.IsFromRightReversable)
            {
                left = !left;
                if (reverseFromLineLevel)
                {
                    zneZrcadlena = left;
                }
            }

            if (left)
            {
                var nearPassDistance = 0d;
                // The near block's top distance is always counted, whether or not framing passes
                // it.
                success = GetPassThroughDistanceTop(fv, LeftCustom, doc, coreLayerWidth, out nearPassDistance, out lastElementsB, left,
                    inBetween.IsFromRightReversable, headerStudType);
                distanceToStop += nearPassDistance;
                if (success)
                {
                    var allowsToPassCenter =
                        inBetween.IsFromRightReversable
                            ? inBetween.InBetween.Common.AllowsToPass()
                            : inBetween.InBetween.Common.AllowsToPass();
                    if (allowsToPassCenter &&
                        (inBetween.InBetween.AllowsToPassCenterOnTop(CenterCustom, zneZrcadlena,
                            headerStudType)))
                    {
                        var centerPassDistance = 0d;
                        // lastElementsB is overwritten with the center block's value, which the
                        // fallbacks use unless the far block is measured.
                        var centerPassThrough = GetPassThroughDistanceTop(fv, CenterCustom, doc, coreLayerWidth, out centerPassDistance,
                            out lastElementsB, left, inBetween.IsFromRightReversable, headerStudType);
                        success = centerPassThrough;

                        // Same gate as the bottom method: the far block is tried only after the
                        // center passes and if the far block has trimmers or no block has any.
                        if (centerPassThrough &&
                            (RightCustom.HasTrimmers() ||
                             (!RightCustom.HasTrimmers() && !CenterCustom.HasTrimmers() && !LeftCustom.HasTrimmers())))
                        {
                            var lastElementsRight = 0d;
                            var farPassDistance = 0d;
                            var rightPassThrough = GetPassThroughDistanceTop(fv, RightCustom, doc, coreLayerWidth, out farPassDistance,
                                out lastElementsRight, left, inBetween.IsFromRightReversable, headerStudType);
                            lastElementsB = lastElementsRight;
                            // The center gap replaces centerPassDistance, as in the bottom method.
                            distanceToStop += CalculateCenterGap(inBetween, doc, coreLayerWidth, fv);
                            success = rightPassThrough;
                            if (rightPassThrough)
                            {
                                // When the right side lets framing pass, the far block's distance
                                // is added and lengthen is 0; otherwise lengthen is half its last
                                // B.
                                if (inBetween.InBetween.AllowsToPassRighTop(RightCustom, zneZrcadlena, headerStudType))
                                { 
                                    distanceToStop += farPassDistance;
                                    lengthen = 0d;
                                }
                                else
                                {
                                    lengthen = lastElementsB / 2d;
                                }
                                    //ako su u nivou ivice headera
                                if (DoubleUtilities.IsZero(inBetween.InBetween.Right.GetAdditionalOffset(headerStudType)))
                                {
                                    // L connection is used when InBetween.Right has no additional
                                    // offset for headerStudType.
                                    connection = TwoElementsConnectionType.L;
                                }
                            }
                            else
                            {
                                lengthen = lastElementsB / 2d;
                            }
                        }
                        else
                        {
                            // Center fallback with LeftCustom as the side block; it runs only when
                            // the center has trimmers.
                            if (CenterCustom.HasTrimmers())
                                CalculateIfCantPassCenter(fv, inBetween, LeftCustom, doc, coreLayerWidth, lastElementsB, centerPassThrough, centerPassDistance,
                                        ref distanceToStop, ref lengthen);
                        }
                    }
                    else //ako ne moze da prodje kroz otvor pomera se zavrsni trimer ili plocice levo/gore
                    {
                        // The center cannot be entered: a zero right offset with a positive near
                        // distance shortens by half B and marks L, while a nonzero offset becomes
                        // lengthen.
                        var mustMove = inBetween.InBetween.Right.GetAdditionalOffset(headerStudType);
                        if (DoubleUtilities.IsDoublesEqual(mustMove, 0))
                        {
                            if (nearPassDistance > 0)
                            {
                                lengthen = -lastElementsB / 2d;
                                connection = TwoElementsConnectionType.L;
                            }

                        }
                        else
                        {
                            lengthen = mustMove;
                        }
                    }
                }
                else if (LeftCustom.HasTrimmers())
                {
                    // The near block does not pass, so lengthen is half its B, unless a nonzero
                    // right offset applies while headers do not connect to the internal king.
                    lengthen = lastElementsB / 2d;
                    if (!GLOBAL_SETTINGS.IsConnectHeadersToInternalKing(toolSettings, headerStudType))
                    {
                        var mustMove = inBetween.InBetween.Right.GetAdditionalOffset(headerStudType);
                        if (!DoubleUtilities.IsZero(mustMove))
                        {
                            // Replaces, not adds to, the accumulated distance with the width of
                            // all three blocks.
                            distanceToStop = CalculateWidthOfThisJoinedTrimmer(doc, coreLayerWidth, fv);
                            lengthen = mustMove;
                        }
                    }
                        
                }
            }
            else
            {
                var nearPassDistance = 0d;
                var lastElementsRight = 0d;
                // Right-start top path: RightCustom is near and LeftCustom far, with
                // InBetween.Left offsets.
                success = GetPassThroughDistanceTop(fv, RightCustom, doc, coreLayerWidth, out nearPassDistance, out lastElementsRight,
                    left, inBetween.IsFromRightReversable, headerStudType);
                distanceToStop += nearPassDistance;
                lastElementsB = lastElementsRight;
                if (success)
                {
                    var allowsToPassCenter =
                        inBetween.IsFromRightReversable
                            ? inBetween.InBetween.Common.AllowsToPass()
                            : inBetween.InBetween.Common.AllowsToPass();
                    if (allowsToPassCenter &&
                        (inBetween.InBetween.AllowsToPassCenterOnTop(CenterCustom, zneZrcadlena,
                            headerStudType)))
                    {
                        var centerPassDistance = 0d;
                        // lastElementsB now holds the center block's value.
                        var centerPassThrough = GetPassThroughDistanceTop(fv, CenterCustom, doc, coreLayerWidth, out centerPassDistance,
                            out lastElementsB, left, inBetween.IsFromRightReversable, headerStudType);
                        success = centerPassThrough;
                        
                        if (centerPassThrough &&
                            (LeftCustom.HasTrimmers() ||
                             (!RightCustom.HasTrimmers() && !CenterCustom.HasTrimmers() && !LeftCustom.HasTrimmers())))
                        {
                            
                            var lastElementsLeftSide = 0d;
                            var farPassDistance = 0d;
                            var rightPassThrough = GetPassThroughDistanceTop(fv, LeftCustom, doc, coreLayerWidth, out farPassDistance,
                                out lastElementsLeftSide, left, inBetween.IsFromRightReversable, headerStudType);

                            lastElementsB = lastElementsLeftSide;
                            // Same center gap as the left path.
                            distanceToStop += CalculateCenterGap(inBetween, doc, coreLayerWidth, fv);
                            success = rightPassThrough;
                            

                            if (rightPassThrough)
                            {
                                // Like the bottom method, this check is given the left block.
                                if (inBetween.InBetween.AllowsToPassLeftTop(LeftCustom, zneZrcadlena, headerStudType))
                                {
                                    // Far distance is added only when the left-side top check
                                    // allows passing.
                                    distanceToStop += farPassDistance;
                                    lengthen = 0d;
                                }
                                else
                                {
                                    lengthen = lastElementsB / 2d;
                                }

                                //ako su u nivou ivice headera
                                if (DoubleUtilities.IsZero(inBetween.InBetween.Left.GetAdditionalOffset(headerStudType)))
                                {
                                    // L connection is used when InBetween.Left has no additional
                                    // offset for headerStudType.
                                    connection = TwoElementsConnectionType.L;
                                }
                            }
                            else
                            {
                                lengthen = lastElementsB / 2d;
                            }

                        }
                        else
                        {
                            // Center fallback with RightCustom as the side block.
                            if (CenterCustom.HasTrimmers())
                                CalculateIfCantPassCenter(fv, inBetween, RightCustom, doc, coreLayerWidth, lastElementsB, centerPassThrough, centerPassDistance,
                                        ref distanceToStop, ref lengthen);
                        }
                    }
                    else
                    {//ako ne moze da prodje kroz otvor pomera se zavrsni trimer ili plocice levo/gore
                        // Mirrors the left path's center refusal, using the left side's offset.
                        var mustMove = inBetween.InBetween.Left.GetAdditionalOffset(headerStudType);
                        if (DoubleUtilities.IsDoublesEqual(mustMove, 0))
                        {
                            // distanceToStop holds only nearPassDistance at this point, so this
                            // matches the left branch's test.
                            if (distanceToStop > 0)
                            {
                                lengthen = -lastElementsB / 2d;
                                connection = TwoElementsConnectionType.L;
                            }

                            
                        }
                        else
                        {
                            lengthen = mustMove;
                        }
                    }
                }
                else if (RightCustom.HasTrimmers())
                {
                    // lengthen is still 0 here, so the result is half of the right block's last B.
                    lengthen = lengthen + lastElementsB / 2d;
                    if (!GLOBAL_SETTINGS.IsConnectHeadersToInternalKing(toolSettings, headerStudType))
                    {
                        var mustMove = inBetween.InBetween.Left.GetAdditionalOffset(headerStudType);
                        if (!DoubleUtilities.IsZero(mustMove))
                        {
                            distanceToStop = CalculateWidthOfThisJoinedTrimmer(doc, coreLayerWidth, fv);
                            lengthen = mustMove;
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Adds GetDistanceFromSideOuterToOuterMiddle to distanceToStop. If the center passed, its
        /// last B is added too and lengthen is minus half B; otherwise lengthen is plus half B.
        /// Example: gap 1.0, side blocks of 0.1 each, center 0.2: center gap 0.8, half 0.4, minus
        /// 0.1 gives 0.3. With B 0.05 and a pass, the distance grows by 0.35 and lengthen is
        /// -0.025.
        /// </summary>
        private void CalculateIfCantPassCenter(FrameVectorBase fv, InBetweenVerticalOpeningJoin inBetween, CustomTrimmerType side, Document doc,
            double coreLayerWidth,
            double lastElementsB, bool centerPassThrough, double centerPassThroughDistance, ref double distanceToStop,
            ref double lengthen)
        {
            var distanceFromSideOuter = GetDistanceFromSideOuterToOuterMiddle(fv, inBetween, doc, coreLayerWidth);
            distanceToStop += distanceFromSideOuter;
            if (centerPassThrough)
            {
                distanceToStop += lastElementsB;
                lengthen = -lastElementsB / 2d;
            }
            else
            {
                lengthen = lastElementsB / 2d;
            }
        }

        /// <summary>
        /// Half the center gap minus half the center block width. Example: a center gap of 0.8 with
        /// a center block of 0.2 gives 0.4 - 0.1 = 0.3.
        /// </summary>
        public double GetDistanceFromSideOuterToOuterMiddle(FrameVectorBase fv, InBetweenVerticalOpeningJoin inBetween, Document doc,
            double coreLayerWidth)
        {
            var fromSideosideToSideOuterSide = GetMiddleOffsetFromSide(fv, inBetween, doc, coreLayerWidth);
            var distanceFromSideOuterToOuterSide = fromSideosideToSideOuterSide - (CenterCustom.GetWidth(doc, coreLayerWidth, fv) / 2d);
            return distanceFromSideOuterToOuterSide;
        }

        /// <summary>
        /// Half of CalculateCenterGap; for example, a center gap of 0.8 gives 0.4.
        /// </summary>
        public double GetMiddleOffsetFromSide(FrameVectorBase fv, InBetweenVerticalOpeningJoin inBetween, Document doc,
            double coreLayerWidth)
        {
            var gapOrGapWidhth = CalculateCenterGap(inBetween, doc, coreLayerWidth, fv);
            var middleOfGapWidth = gapOrGapWidhth / 2d;
            return middleOfGapWidth;
        }

        /// <summary>
        ///     Get the mutation distance of this trimmer.
        /// </summary>
        /// <param name="trimmerBlock">Trimmer block.</param>
        /// <param name="distanceToStop">Distance to move.</param>
        /// <param name="isFromRightReversable">If from right that can be reversed</param>
        /// <param name="doc">Document to use.</param>
        /// <param name="lastElementsB">Result.</param>
        /// <param name="coreLayerWidth">Core layer with to use.</param>
        /// <returns>Can we pass throgh.</returns>
        private bool GetPassThroughDistanceTop(FrameVectorBase fv, CustomTrimmerType trimmerBlock, Document doc,
            double coreLayerWidth,
            out double distanceToStop, out double lastElementsB, bool left, bool isFromRightReversable,
            StudType topStudType)
        {
            // Creates a new analyzer on each call, measured on FrameSide.Left with topStudType
            // passed through; the caller picks the side by choosing the block.
            var analyzer =
                new CustomTypeLeftRightSideAnalyzer(trimmerBlock, coreLayerWidth, doc, fv, null);
            return analyzer.GetPassThroughDistanceTop(doc, out distanceToStop, out lastElementsB, topStudType, FrameSide.Left);
        }
        #endregion

        /// <summary>
        /// Each getter creates any missing wrapper, and the serialized block behind it, so the null
        /// checks never skip one. An exception from any call is swallowed and stops the remaining
        /// resets; for example, a failure on CenterCustom leaves CenterCustomRotated and
        /// RightCustom untouched.
        /// </summary>
        public void Nulify()
        {
            try
            {
                LeftCustom?.NulifyBeamCount();
                CenterCustom?.NulifyBeamCount();
                CenterCustomRotated?.NulifyBeamCount();
                RightCustom?.NulifyBeamCount();
            }
            catch
            {
            }
        }
    }
}
