/*
 * Records per-end CNC cut-inverse flags on framing elements, but only when the steel tool is
 * active and separate end cuts are allowed. The three public On...Cut methods map a cut type to a
 * bool and pass it to SetCncInverseParameters. That method writes the element parameter for the
 * start, the end or both ends. For an inverse-cut command it also copies the same value into the
 * matching FramingBeam settings, found through the frame.
 * ElementIsInversedWithSeparateCommandDoNotAllowToCut reads those settings back so callers can
 * skip an end. Two static helpers turn an end index or a bool into the enum values these methods
 * take.
 */
using BelveTra.ElementExtentions.StorageClasses.CNC;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut
{
    public class FramingCutsCncInverseCommands
    {
        /// <summary>
        /// Frame searched by element UniqueId to reach the FramingBeam that holds the inner
        /// settings.
        /// </summary>
        private readonly TotalFrame _frame;
        /// <summary>
        /// When false (the default), only the element parameters are written and the FramingBeam
        /// settings are left untouched.
        /// </summary>
        private readonly bool _isInverseCutCommand;

        public FramingCutsCncInverseCommands(TotalFrame frame, bool isInverseCutCommand = false)
        {
            _isInverseCutCommand = isInverseCutCommand;
            _frame = frame;
        }

        public void OnNoggingEndsCut(Element nogging,
            BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings.BridgingCutType cutTypeOnNoggingEnd, EndPointType cutEndPoint)
        {
            // Nothing is written unless both conditions hold; the cut-type mapping is the same in
            // all three On...Cut methods.
            if (GLOBAL_STATE.IsSteelTool() && GLOBAL_SETTINGS.AllowSeparateCutsOnEnd)
            {
                //sets nogging CNC cut inverse  once (separate cut)
                switch (cutTypeOnNoggingEnd)
                {
                   // Only BridgingElementCutsOtherElements gives true; None and
                   // OtherElementsCutsBridgingElement give false, and any other value writes
                   // nothing.
                   case BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings.BridgingCutType.BridgingElementCutsOtherElements:
                        SetCncInverseParameters(nogging, cutEndPoint, true);
                        break;
                    case BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings.BridgingCutType.None:
                    case BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings.BridgingCutType.OtherElementsCutsBridgingElement:
                        SetCncInverseParameters(nogging, cutEndPoint, false);
                        break;
                }
            }
        }

        public void OnStudEndsCut(Element stud, BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings.BridgingCutType cutTypeOnStudEnd, EndPointType cutEndPoint)
        {
            if (GLOBAL_STATE.IsSteelTool() && GLOBAL_SETTINGS.AllowSeparateCutsOnEnd)
            {
                //sets stud CNC cut inverse  once (separate cut)
                switch (cutTypeOnStudEnd)
                {
                    case BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings.BridgingCutType.BridgingElementCutsOtherElements:
                        SetCncInverseParameters(stud, cutEndPoint, true);
                        break;
                    case BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings.BridgingCutType.None:
                    case BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings.BridgingCutType.OtherElementsCutsBridgingElement:
                        SetCncInverseParameters(stud, cutEndPoint, false);
                        break;
                }
            }
        }

        public void OnOtherTypeOfElementCut(Element stud, BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings.BridgingCutType cutTypeOnStudEnd, EndPointType cutEndPoint)
        {
            if (GLOBAL_STATE.IsSteelTool() && GLOBAL_SETTINGS.AllowSeparateCutsOnEnd)
            {
                //sets element CNC cut inverse  once (separate cut)
                //for other element types
                //for example y flange cutting web
                //this type of element is also used to cut 
                //other studs, noggings so it should be cutted 
                //only ones before running other commands
                switch (cutTypeOnStudEnd)
                {
                    case BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings.BridgingCutType.BridgingElementCutsOtherElements:
                        SetCncInverseParameters(stud, cutEndPoint, true);
                        break;
                    case BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings.BridgingCutType.None:
                    case BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings.BridgingCutType.OtherElementsCutsBridgingElement:
                        SetCncInverseParameters(stud, cutEndPoint, false);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the element parameter first and then, when enabled, the FramingBeam setting, so
        /// both carry the same flag for the same end.
        /// </summary>
        private void SetCncInverseParameters(Element nogging, EndPointType cutEndPoint, bool isInversed)
        {
            SetInversedParameters(nogging, cutEndPoint, isInversed);
            SetInnerInversedParameter(nogging, cutEndPoint, isInversed);
        }

        /// <summary>
        /// Static so it can be called without an instance; Both writes start and end with the same
        /// value, and an EndPointType not listed leaves the element unchanged.
        /// </summary>
        public static void  SetInversedParameters(Element element, EndPointType cutEndPoint, bool isInversed)
        {
            switch (cutEndPoint)
            {
                case EndPointType.Start:
                    FramingParameterUtils.SetParameterValue(element, CncConnectionInverse.InverseStartConnection, isInversed);
                    break;
                case EndPointType.End:
                    FramingParameterUtils.SetParameterValue(element, CncConnectionInverse.InverseEndConnection, isInversed);
                    break;
                case EndPointType.Both:
                    FramingParameterUtils.SetParameterValue(element, CncConnectionInverse.InverseStartConnection, isInversed);
                    FramingParameterUtils.SetParameterValue(element, CncConnectionInverse.InverseEndConnection, isInversed);
                    break;
            }
        }

        /// <summary>
        /// Does nothing when the element has no FramingBeam in the frame; any exception while
        /// setting is swallowed, so the element parameter already written stays as it is.
        /// </summary>
        private void SetInnerInversedParameter(Element element, EndPointType cutEndPoint, bool isInversed)
        {
            try
            {
                //in some cases we need to have 
                //inner parameter as well
                if (_isInverseCutCommand)
                {
                    var framingBeam = GetFramingBeam(element);
                    if (framingBeam != null)
                    {
                        switch (cutEndPoint)
                        {
                            case EndPointType.Start:
                                framingBeam.SetSetting(CncConnectionInverse.InverseStartConnection, isInversed);
                                break;
                            case EndPointType.End:
                                framingBeam.SetSetting(CncConnectionInverse.InverseEndConnection, isInversed);
                                break;
                            case EndPointType.Both:
                                framingBeam.SetSetting(CncConnectionInverse.InverseStartConnection, isInversed);
                                framingBeam.SetSetting(CncConnectionInverse.InverseEndConnection, isInversed);
                                break;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Index 0 means Start and every other value, for example 1 or -1, means End; Both is never
        /// returned.
        /// </summary>
        public static EndPointType GetEntPointType(int endPoint)
        {
            if (endPoint == 0)
                return EndPointType.Start;

            return EndPointType.End;
        }

        /// <summary>
        /// true maps to BridgingElementCutsOtherElements and false to
        /// OtherElementsCutsBridgingElement; None is never returned.
        /// </summary>
        public static DataClasses.DefaultConfig.ViewModel.Noggings.BridgingCutType GetCutType(bool elementEndPointCutsOtherElement)
        {
            if (elementEndPointCutsOtherElement)
                return BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings.BridgingCutType.BridgingElementCutsOtherElements;

            return BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings.BridgingCutType.OtherElementsCutsBridgingElement;
        }

        /// <summary>
        /// For nogging and studs element when using CNC Cut inverse separate commands allows to cut element 
        /// only appliead once 
        /// </summary>
        /// <param name="beam"></param>
        /// <param name="cutEndPoint"></param>
        /// <returns></returns>
        public bool ElementIsInversedWithSeparateCommandDoNotAllowToCut(Element beam, EndPointType cutEndPoint)
        {
            // The result depends on GetSetting's return value for the requested end; the out
            // values themselves are not read. For Both, true from either end is enough. A missing
            // FramingBeam or any exception gives false, which lets the caller cut.
            try
            {
                var framingBeam = GetFramingBeam(beam);
                if (framingBeam != null)
                {
                    switch (cutEndPoint)
                    {
                        case EndPointType.Start:
                            if (framingBeam.GetSetting(CncConnectionInverse.InverseStartConnection, out bool isInversedStart))
                                return true;
                            break;
                        case EndPointType.End:
                            if (framingBeam.GetSetting(CncConnectionInverse.InverseEndConnection, out bool isInversedEnd))
                                return true;
                            break;
                        case EndPointType.Both:
                            if (framingBeam.GetSetting(CncConnectionInverse.InverseStartConnection, out bool isInversedStartAlt))
                                return true;
                            if (framingBeam.GetSetting(CncConnectionInverse.InverseEndConnection, out bool isInversedEndAlt))
                                return true;
                            break;
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Finds the segment holding the element by UniqueId, then the FramingBeam with that
        /// UniqueId in the segment's profile-curve beam manager. Returns null when the segment,
        /// curve, manager or beam is missing, or when the lookup throws.
        /// </summary>
        private FramingBeam GetFramingBeam(Element element)
        {
            try
            {
                var segment = _frame.FindAnySegmentByBeamUid(element.UniqueId);
                if (segment != null)
                {
                    return segment?.ProfileCurve?.FramingBeamsMngr?.Find(element.UniqueId);
                }
            }
            catch { }

            return null;
        }

    }
}
