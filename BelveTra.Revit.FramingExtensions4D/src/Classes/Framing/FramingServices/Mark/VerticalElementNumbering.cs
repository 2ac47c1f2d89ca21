/*
 * Writes a left-to-right sequence number into the siding-number parameter of each vertical stud of
 * a frame.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark
{
    /// <summary>
    /// Numbers the frame's studs from left to right (FM Number 1, 2, ...), once all of them exist.
    /// </summary>
    public class VerticalElementNumbering
    {
        public void SortVerticalElements(TotalFrame frame, Document doc)
        {
            // Left to right follows the frame's own direction, not the model X axis.
            var comparer = new XYZ_ByDirectionComparer(frame.CommonWallFrameInfo.FrameV.LeftToRight);
            // Studs without a location curve are skipped and get no number. The others are ordered
            // by the midpoint of their curve, read at normalized parameter 0.5.
            List<FamilyInstance> studs = frame.GetBeams(doc, new List<StudType>() { StudType.VerticalStud })
                .Where(x => x.GetLocationCurveCurve() != null)
                .OrderBy(x => x.GetLocationCurveCurve().Evaluate(0.5, true), comparer)
                .ToList();

            for (int i = 0; i < studs.Count; i++)
            {
                // Numbering starts at 1. For example, studs at midpoints 0, 2 and 1 along the
                // direction get 1, 3 and 2.
                FramingParameterUtils.SetParameterValue(studs[i], GLOBAL_PARAMETERS.SIDING_NUMBER, i + 1);
            }
        }
    }
}
