/*
 * Chooses placement-direction flags for a frame's studs from the wall's stud spacing type and
 * writes them through SetElementPlacementDirection.SetPlacementDirection. Centre-line and
 * local-axis spacing split the studs into a left group and a right group that are placed from
 * opposite ends. Every other spacing type gives all stud beams one pair of flags taken from the
 * spacing type itself.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingRules
{
    public class SetStudPlacementDirectionParameters
    {
        private readonly DataClasses.TotalFrame _frame;
        private readonly Document _doc;

        public SetStudPlacementDirectionParameters(DataClasses.TotalFrame frame, Document doc)
        {
            _frame = frame;
            _doc = doc;
        }

        
        public void SetParameters()
        {
            // A null frame is skipped without error, so nothing is written.
            if (_frame != null)
            {
                switch (_frame.CommonWallFrameInfo.StudSpacingType)
                {
                    case Config.SpacingType.Center_Line:
                    case Config.SpacingType.Local_Axis:
                        SetElementPlacementDirection.SetPlacementDirection(_frame.GetLeftStuds(_doc), true, false);
                        SetElementPlacementDirection.SetPlacementDirection(_frame.GetRightStuds(_doc), false, true);
                        break;
                    default:
                        // IsFromStart and IsFromEnd on the spacing type decide the flags, and the
                        // same pair is applied to every stud beam.
                        SetElementPlacementDirection.SetPlacementDirection
                            (_frame.GetStudBeams(_doc),
                            _frame.CommonWallFrameInfo.StudSpacingType.IsFromStart(),
                            _frame.CommonWallFrameInfo.StudSpacingType.IsFromEnd());
                        break;
                }
            }
        }
    }
}
