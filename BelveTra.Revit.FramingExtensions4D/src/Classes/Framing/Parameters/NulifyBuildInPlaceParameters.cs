/*
 * Turns off the build-in-place setting on the frame's beams of a fixed set of stud types.
 * GetBeamsToNulify asks the frame for the beams of those types in the document.
 * SetBuildInPlaceToFalse then passes each of those beams to BeamCreator.SetBuildInPlace with
 * false.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Parameters
{
    public class NulifyBuildInPlaceParameters
    {
        private readonly TotalFrame _frame;
        private readonly Document _doc;

        public NulifyBuildInPlaceParameters(TotalFrame frame, Document doc)
        {
            _frame = frame;
            _doc = doc;
        }


        public void SetBuildInPlaceToFalse()
        {
            var beams = GetBeamsToNulify();
            beams.ForEachExt(beam => BeamCreator.SetBuildInPlace(beam, false));
        }


        /// <summary>
        /// Nine stud types are listed here, and beams of any other type keep their current
        /// build-in-place value. Adding a type to this list is enough to include its beams.
        /// </summary>
        private List<FamilyInstance> GetBeamsToNulify() =>
            _frame.GetBeams(_doc,
                new List<StudType>()
                {
                    StudType.VerticalStud,
                    StudType.RidgeStud,
                    StudType.TopCover,
                    StudType.BottomPad,
                    StudType.TopCrippleStud,
                    StudType.TopCrippleRidgeStud,
                    StudType.BottomCripleStud,
                    StudType.BottomTrimmerStud,
                    StudType.TopTrimmerStud
                });
    }
}
