/*
 * Works out how far a split nogging's start and end are extended, using a formula source chosen by
 * the active tool and the beam's role. Under the steel tool the values come from
 * SplitPlateStartEndLengthener. Otherwise, beams that count as plates or studs for formulas use
 * the wood formula managers or AutoFormulaManager. Both values are computed once in the
 * constructor and only read back through the getters. Any exception is swallowed, leaving whatever
 * was set so far, which is zero by default.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FormulaManager;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.PlateSplit;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.NoggingSplit
{
    public class SplitNoggingStartEndLengthener
    {
        /// <summary>
        /// Both extensions stay zero when the beam is null, matches no branch, or the calculation
        /// throws.
        /// </summary>
        private readonly double _startLengthen = 0;
        private readonly double _endLengthen = 0;

        public SplitNoggingStartEndLengthener(Element beam, TotalFrame frame = null)
        {
            try
            {
                if (beam != null)
                {
                    if (GLOBAL_STATE.IsSteelTool())
                    {
                        // The frame is not forwarded here; null is passed in its place.
                        SplitPlateStartEndLengthener splitPlateStartEndLengthener = new SplitPlateStartEndLengthener(beam, null);
                        this._startLengthen = splitPlateStartEndLengthener.GetStartLengthen();
                        this._endLengthen = splitPlateStartEndLengthener.GetEndLengthen();
                    }
                    else
                    {
                        // The plate check and the stud check below are independent. A beam that
                        // passes both gets the stud values, which overwrite the plate values.
                        if (BeamCreator.IsPlateForFormulas(beam))
                        {
                            if (GLOBAL_STATE.IsWoodTool())
                            {
                                bool flag = true;
                                if (frame != null)
                                {
                                    // Without a frame, V-connection recalculation defaults to
                                    // true.
                                    flag = frame.CommonWallFrameInfo.ToolsSettings.RecalculateVConnections;
                                }
                                // A null frame passes a null layer width along with the null
                                // frame.
                                WoodPlateAutoFormulaManager plateAutoFormulaManager = new WoodPlateAutoFormulaManager(frame?.GetCurrentLayerWidth(), flag, frame);
                                plateAutoFormulaManager.FillParameters(beam);
                                this._startLengthen = plateAutoFormulaManager.Caclulated_Start_Extension();
                                this._endLengthen = plateAutoFormulaManager.Caclulated_End_Extension();
                            }
                            else
                            {
                                AutoFormulaManager autoFormulaManager = new AutoFormulaManager();
                                autoFormulaManager.FillPlate(beam);
                                // The generic formula value is used only when the beam lacks an
                                // LB_Start parameter; otherwise the start extension stays zero.
                                if (!beam.HasParameter("LB_Start"))
                                {
                                    this._startLengthen = autoFormulaManager.LB_Start();
                                }
                                if (!beam.HasParameter("LB_End"))
                                {
                                    this._endLengthen = autoFormulaManager.LB_End();
                                }
                            }
                        }
                        if (BeamCreator.IsStudForFormulas(beam))
                        {
                            if (GLOBAL_STATE.IsWoodTool())
                            {
                                // Unlike the plate branch, the stud manager takes the frame first
                                // and the layer width second, with no V-connection flag.
                                WoodStudAutoFormulaManager studAutoFormulaManager = new WoodStudAutoFormulaManager(frame, frame?.GetCurrentLayerWidth());
                                studAutoFormulaManager.FillParameters(beam);
                                this._startLengthen = studAutoFormulaManager.Caclulated_Start_Extension();
                                this._endLengthen = studAutoFormulaManager.Caclulated_End_Extension();
                            }
                            else
                            {
                                AutoFormulaManager autoFormulaManager = new AutoFormulaManager();
                                autoFormulaManager.FillPlate(beam);
                                // If the beam has LB_Start or LB_End, that side keeps its earlier
                                // value: zero, or the plate value when both checks passed.
                                if (!beam.HasParameter("LB_Start"))
                                {
                                    this._startLengthen = autoFormulaManager.Stud_LB_Start();
                                }
                                if (!beam.HasParameter("LB_End"))
                                {
                                    this._endLengthen = autoFormulaManager.Stud_LB_End();
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The getters return the values fixed at construction; they never re-read the beam.
        /// </summary>
        public double GetEndLengthen() => this._endLengthen;
        public double GetStartLengthen() => this._startLengthen;
    }
}
