using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Parameters
{
    /// <summary>
    /// Fills the "##" parameters of the frame's horizontal noggings from one of its studs (the
    /// first found), as the trimmers and headers take them from the members they join.
    /// </summary>
    public class ParameterCopierFromAnyStudInstanceToHorizonatalNoggings
    {
        private readonly TotalFrame _frame;
        private readonly Document _doc;

        public ParameterCopierFromAnyStudInstanceToHorizonatalNoggings(TotalFrame frame, Document doc)
        {
            _frame = frame;
            _doc = doc;
        }

        public void Copy()
        {
            FamilyInstance anyStud = _frame.GetBeams(_doc, new List<StudType>() { StudType.VerticalStud }).FirstOrDefault();
            if (anyStud == null)
                return;

            foreach (FamilyInstance nogging in _frame.GetHorizontalNoggingBeams(_doc))
            {
                ParameterUtilsAc.CopyParameterValuesInstanceOrType(anyStud, nogging, FramingParameterUtils.GetParametersToCopy(nogging));
            }
        }
    }
}
