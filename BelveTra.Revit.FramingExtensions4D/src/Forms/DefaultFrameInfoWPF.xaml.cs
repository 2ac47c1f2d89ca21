/*
 * Part of a WPF window class that holds default framing configuration and recomputes the rule
 * parameters named DGL1 and DGR1 from the frame's width, its side offsets and the stud spacing
 * settings. Properties expose view models, the frame and additional element data through private
 * backing fields. Start reads SPLM and SPACING from the default vertical stud rule parameters, has
 * RecalculateDGR1 derive new DGL1 and DGR1 lengths from the frame geometry, and writes them back.
 * Start2 and Both copy the stored values into a VerticalSpacingVM. Most failures in these steps
 * are swallowed, so callers see either updated values or the previous ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using DataTable = System.Data.DataTable;
using BelveTra.Revit.WPFStyles.WPFStyleInvalidator;
using BelveTra.Revit.WPFStyles.Forms.BasicWindowControl;

using System.Windows.Controls;
using Prism.Events;
using BelveTra.Revit.WPFStyles.Forms;

namespace BelveTra.Revit.FramingExtensions4D.Forms
{
    /// <summary>
    ///     Interaction logic for DefaultFrameInfoWPF.xaml
    /// </summary>
    public partial class DefaultFrameInfoWPF
    {
        
        /// <summary>
        /// Each window instance creates its own Prism event aggregator, so events published on it
        /// reach only subscribers that hold this instance.
        /// </summary>
        private readonly IEventAggregator _eventAggregator = new EventAggregator();
        #region props
        public TreeNodesInfoVM TreeInfo
        {
            get { return treeInfo; }
            set { treeInfo = value; }
        }
        /// <summary>
        /// Starts as a wall frame; the private constructor replaces it with the host type passed
        /// in.
        /// </summary>
        private BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FrameHostType _frameType = BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FrameHostType.WallFrame;
        public ObservableCollectionEx<NameIRuleParameterProviderExtended> TreeTabs
        {
            get { return treeTabs; }
            set { treeTabs = value; }
        }

        public IMultiConfigController FormMultiConfigController
        {
            get { return _formMultiConfigController; }
            set
            {
                _formMultiConfigController = value;
            }
        }

        public CommonFramingSettingsVM CommonSettingsVm
        {
            get { return commonSettingsVM; }
            set { commonSettingsVM = value; }
        }

       
       

        /// <summary>
        /// Initial tree view model for a wooden wall frame, built by the field initializer
        /// regardless of the host type later passed to the constructor.
        /// </summary>
        private TreeNodesInfoVM treeInfo = new TreeNodesInfoVM(BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FrameHostType.WallFrame, StructuralMaterialType.Wood);
       
        public NoggingBlockVm HorAdditionalElementInfoVm
        {
            get => _horAdditionalElementInfoVM;
            set => _horAdditionalElementInfoVM = value;
        }

        


        public TotalFrame Frame
        {
            get { return _frame; }
            set { _frame = value; }
        }


        public AdditionalElementCreateData AdditionlElementInfo
        {
            get { return _additionlElementInfo; }
            set { _additionlElementInfo = value; }
        }

        public int Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public VerAdditionalElementVM VerAdditionalElementInfoVm
        {
            get => _verAdditionalElementInfoVM;
            set => _verAdditionalElementInfoVM = value;
        }


        public AdditionalVerticalInfo AdditionlVertElementInfo
        {
            get { return _additionlVertElementInfo; }
            set { _additionlVertElementInfo = value; }
        }

        /// <summary>
        /// Both refresh callbacks default to empty lambdas so they can be invoked without a null
        /// check until a caller assigns real handlers.
        /// </summary>
        public Action RefreshStandardNoggingManagers = () => { };
        public Action RefreshVerticalNoggingManagers = () => { };

        private IMultiConfigController _formMultiConfigController = null;
        
        private readonly MainWindow _formWindow = null;
        #endregion

        /// <summary>
        /// Private, so instances can be created only from code inside this class; it only stores
        /// the types filter and host type, and the other backing fields keep their initializer
        /// values.
        /// </summary>
        private DefaultFrameInfoWPF(BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FrameHostType ft, TypesFilter typesFilter)
        {
            _typesFilter = typesFilter;
            _frameType = ft;
        }

        /// <summary>
        /// Copies the stored DGL1 value into both calculated fields of the view model, matching the
        /// Both spacing case in RecalculateDGR1, where the two values are equal. A missing DGL1
        /// parameter makes First throw, and the catch leaves the view model unchanged.
        /// </summary>
        void Both(VerticalSpacingVM vm)
        {
            try
            {
                if (vm != null)
                {
                    vm.RuleCalculatedDGL1.ValueString = _defaultsFrameInfo.DefaultVerticalStudsInfo.RuleParameters.First(x => x.Name == "DGL1").ValueString;
                    vm.RuleCalculatedDGR1.ValueString = _defaultsFrameInfo.DefaultVerticalStudsInfo.RuleParameters.First(x => x.Name == "DGL1").ValueString;
                }
            }
            catch
            {
            }
        }

        void Start(VerticalSpacingVM vm = null)
        {
            try
            {
                // If either the SPLM or the SPACING rule parameter is missing, First throws and
                // the catch below leaves DGL1 and DGR1 untouched.
                var newSPLM = _defaultsFrameInfo.DefaultVerticalStudsInfo.RuleParameters.First(x => x.Name == "SPLM").GetLenghtValueDoubleFromDoubleOfFractional(this._doc, _defaultsFrameInfo.DefaultVerticalStudsInfo.SPLM);
                var Spacing = _defaultsFrameInfo.DefaultVerticalStudsInfo.RuleParameters.First(x => x.Name == "SPACING").GetLenghtValueDoubleFromDoubleOfFractional(this._doc, _defaultsFrameInfo.DefaultVerticalStudsInfo.Spacing);

                double newDGL1 = 0;
                double newDGR1 = 0;

                // Without a frame there is no geometry to measure, so DGL1 and DGR1 are written as
                // zero below.
                if (this._frame != null)
                {
                    this.RecalculateDGR1(this._doc, this._frame.SideSegments, _defaultsFrameInfo.DefaultVerticalStudsInfo.Width, newSPLM, Spacing, out newDGL1, out newDGR1);
                }

                // Re-entry guard: a nested call made while the two values are being set skips the
                // write, and finally clears the flag even when a setter throws.
                if (!_valueChanging)
                {
                    _valueChanging = true;
                    try
                    {
                        _defaultsFrameInfo.DefaultVerticalStudsInfo.RuleParameters.First(x => x.Name == "DGL1").SetValueDoubleLength(this._doc, newDGL1, true);
                        _defaultsFrameInfo.DefaultVerticalStudsInfo.RuleParameters.First(x => x.Name == "DGR1").SetValueDoubleLength(this._doc, newDGR1, true);
                    }
                    finally
                    {
                        _valueChanging = false;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// In form default config mode only DGL1 is copied and DGR1 is shown blank; otherwise both
        /// stored values are copied. A missing parameter throws here because, unlike Start and
        /// Both, nothing catches it.
        /// </summary>
        void Start2(VerticalSpacingVM vm = null)
        {
            if (vm != null)
            {
                if (vm.FormDefaultConfig)
                {
                    vm.RuleCalculatedDGL1.ValueString = _defaultsFrameInfo.DefaultVerticalStudsInfo.RuleParameters.First(x => x.Name == "DGL1").ValueString;
                    vm.RuleCalculatedDGR1.ValueString = "";
                }
                else
                {
                    vm.RuleCalculatedDGL1.ValueString = _defaultsFrameInfo.DefaultVerticalStudsInfo.RuleParameters.First(x => x.Name == "DGL1").ValueString;
                    vm.RuleCalculatedDGR1.ValueString = _defaultsFrameInfo.DefaultVerticalStudsInfo.RuleParameters.First(x => x.Name == "DGR1").ValueString;
                }
            }
        }

        /// <summary>
        /// Derives both values from the usable frame length, which is the width minus the left and
        /// right offsets, split according to the stud spacing type. Both outputs start at zero and
        /// any exception ends the calculation, leaving each at its last assigned value. A failure
        /// after DGL1 is set can therefore return a new DGL1 with a zero DGR1.
        /// </summary>
        public void RecalculateDGR1(Document doc, List<EndFrameSegment> sideSegments, double verticalSegmentB, double newSPLM, double Spacing, out double newDGL1, out double newDGR1)
        {
            newDGL1 = 0;
            newDGR1 = 0;

            try
            {
                double l = 0;
                try
                {
                    // A failed width lookup is treated like a zero width and falls through to the
                    // fallback below.
                    l = TotalFrameUtils.GetFrameWidth(doc, sideSegments, null, _frame);
                }
                catch { };
                if (DoubleUtilities.IsDoublesEqual(l, 0))
                {
                    // Fallback width is the distance between the profile lines of the first two
                    // side segments plus the vertical segment width. With fewer than two segments
                    // this throws, and the outer catch returns zeros.
                    l = IntersectUtil.GetDistanceBetweenParallelLines(
                        doc,
                        sideSegments[0].ProfileCurve.GetLine(),
                        sideSegments[1].ProfileCurve.GetLine()) + verticalSegmentB;
                }

                // A null _frame throws here, before either output is set. This tool setting goes
                // to every RecalculateDglrFromSpacing call except the two centered cases, which
                // pass false.
                var allowFirstLastSpacingBigerThenStudSpacing = _frame.CommonWallFrameInfo.ToolsSettings.AllowFirstLastSpacingBiggerThenStudSpacing;

                newDGL1 = CommonFrameInfo.RecalculateDglrFromSpacing(
                    Spacing,
                    newSPLM,
                    true,
                    allowFirstLastSpacingBigerThenStudSpacing);

                
                // Offsets come from the frame first and are replaced by LeftOffset or RightOffset
                // from the default common wall rule parameters when those exist and convert
                // without error; a conversion failure keeps the frame's offset.
                var leftOffset = _frame.GetSideOffset(FrameSide.Left);
                var rightOffset = _frame.GetSideOffset(FrameSide.Right);
                try
                {
                    var lOffset = _defaultsFrameInfo.DefaultWallCommonInfo.RuleParameters.FirstOrDefault(x => x.Name == "LeftOffset");
                    if (lOffset != null)
                    {
                        leftOffset = lOffset.GetLenghtValueDoubleFromDoubleOfFractional(this._doc, 0);
                    }
                }
                catch { }
                try
                {
                    var rOffset = _defaultsFrameInfo.DefaultWallCommonInfo.RuleParameters.FirstOrDefault(x => x.Name == "RightOffset");
                    if (rOffset != null)
                    {
                        rightOffset = rOffset.GetLenghtValueDoubleFromDoubleOfFractional(this._doc, 0);
                    }
                }
                catch { }

                // Default results, kept when no spacing view model is found: DGL1 from the stud
                // spacing, DGR1 from what remains of the usable length. With l 3000, offsets 50
                // and 50 and a computed DGL1 of 600, the argument passed is 2300.
                var remainderSpacing = CommonFrameInfo.RecalculateDglrFromSpacing(
                    l - leftOffset - rightOffset - newDGL1,
                    newSPLM,
                    true,
                    allowFirstLastSpacingBigerThenStudSpacing);

                // A remainder equal to zero within DoubleUtilities' tolerance is replaced by SPLM.
                if (DoubleUtilities.IsDoublesEqual(remainderSpacing, 0))
                {
                    newDGR1 = newSPLM;
                }
                else
                {
                    newDGR1 = remainderSpacing;
                }


                // The spacing type lives in the ValueObject of the ruleStudSpacingVM parameter. If
                // that parameter is missing, First throws and the default results above stand; a
                // value that is not a VerticalSpacingVM also keeps them.
                var ruleParam = _defaultsFrameInfo.DefaultVerticalStudsInfo.RuleParameters.First(x => x.Name == "ruleStudSpacingVM");

                var vm = ruleParam.ValueObject as VerticalSpacingVM;
                if (vm != null)
                {
                    switch (vm.StudSpacingType)
                    {

                        // Spacing is fixed on the DGR1 side and DGL1 takes the remainder: with l
                        // 3000 and offsets 50 and 50, DGL1 receives 2900 minus the computed DGR1,
                        // passed with false as the third argument.
                        case Classes.DataClasses.DefaultConfig.Config.SpacingType.FirstCentered:
                        case Classes.DataClasses.DefaultConfig.Config.SpacingType.End:
                            {
                                newDGR1 = CommonFrameInfo.RecalculateDglrFromSpacing(
                                    Spacing,
                                    newSPLM,
                                    true,
                                    allowFirstLastSpacingBigerThenStudSpacing);
                                newDGL1 = CommonFrameInfo.RecalculateDglrFromSpacing(
                                    l - leftOffset - rightOffset - newDGR1,
                                    newSPLM,
                                    false,
                                    allowFirstLastSpacingBigerThenStudSpacing);
                            }
                            break;
                        // Mirror of the case above, except that DGR1 subtracts Spacing itself
                        // rather than the computed DGL1: with l 3000, offsets 50 and 50 and
                        // Spacing 600, DGR1 receives 2300.
                        case Classes.DataClasses.DefaultConfig.Config.SpacingType.Start:
                        case Classes.DataClasses.DefaultConfig.Config.SpacingType.LastCentered:
                            {
                                newDGR1 = CommonFrameInfo.RecalculateDglrFromSpacing(
                                    l - leftOffset - rightOffset - Spacing,
                                    newSPLM,
                                    false,
                                    allowFirstLastSpacingBigerThenStudSpacing);
                                newDGL1 = CommonFrameInfo.RecalculateDglrFromSpacing(
                                    Spacing,
                                    newSPLM,
                                    true,
                                    allowFirstLastSpacingBigerThenStudSpacing);
                            }
                            break;
                            // Both values come from half the usable length, for example |3000 - 50
                            // - 50| / 2 = 1450. Math.Abs keeps the argument non-negative when the
                            // offsets exceed the width.
                            case Classes.DataClasses.DefaultConfig.Config.SpacingType.ElementInCenter:
                            {
                                newDGR1 = newDGL1 = CommonFrameInfo.RecalculateDglrFromSpacing(
                                    Math.Abs(l - leftOffset - rightOffset) / 2,
                                    newSPLM,
                                    true, false);
                            }
                            break;
                        // Half the usable length less half of SPLM: with a usable length of 2900
                        // and SPLM 600, |1450 - 300| = 1150 is passed for both values.
                        case Classes.DataClasses.DefaultConfig.Config.SpacingType.SpacingInCenter:
                            {
                                newDGR1 = newDGL1 = CommonFrameInfo.RecalculateDglrFromSpacing(
                                    Math.Abs((l - leftOffset - rightOffset) / 2 - newSPLM / 2),
                                    newSPLM,
                                    true, false);
                            }
                            break;

                        // Both values are computed from Spacing alone, independent of the frame
                        // length and offsets.
                        case Classes.DataClasses.DefaultConfig.Config.SpacingType.Both:
                            {
                                newDGR1 = CommonFrameInfo.RecalculateDglrFromSpacing(Spacing, newSPLM,
                                    true, allowFirstLastSpacingBigerThenStudSpacing);
                                newDGL1 = newDGR1;
                            }
                            break;
                    }
                }
            }
            catch { }
        }

    }
}
