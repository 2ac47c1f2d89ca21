using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.SideCutOutOpening
{
    /// <summary>
    /// Called by StartEndDataSetter for each header or sill beam of an opening; it may replace the
    /// elements the beam joins to on its start and end.
    /// </summary>
    public delegate void AdditionalActionForHeaderSillBeamsByRef(FrameOpening fOpening, List<FamilyInstance> beams, StudType headerStudType,
        bool setStartData, bool setEndData, ref FamilyInstance headerBeamJoinsToOnStart, ref FamilyInstance headerBeamJoinsToOnEnd);
}
