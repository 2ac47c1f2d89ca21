/*
 * Splits a joined frame opening into its separate openings and builds one FrameModule per separate
 * opening. Each module takes its mark from a fixed type, the wall mark, the opening's mark and its
 * number. SetFmModuleParameters builds these modules through GetSeparateFmModules and then writes
 * each module's type and mark onto its elements. Building the modules also sets the preassembled
 * parameter on every beam involved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.FrameModules;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark
{
    public class JoinedOpeningSeparateOpeningsFmModuleWriter
    {
        public static void SetFmModuleParameters(JoinedFrameOpening jOpening, Document doc, TotalFrame frame, string wallMark, 
            JoinedOpeningUpdater jUpdater, string fmModuleType, 
            string fmModuleMark, string openingMark,        
            string fmModuleMarkOpeningNumber, FrameOpeningsNumberer openingNumberer)
        {
            try
            {
                var lst =
                    GetSeparateFmModules(jOpening, doc, frame, wallMark, jUpdater, fmModuleType, fmModuleMark, openingMark,
                        fmModuleMarkOpeningNumber, openingNumberer);
                foreach (var fmModule in lst)
                {
                    FmModuleWriter.SetFmModuleParameters(fmModule.Elements,fmModule.FmModuleType, fmModule.FmModuleMark);
                }
            }
            catch (Exception e)
            {
                //ignored
            }
        }

        /// <summary>
        /// Recomputes the type, mark, opening mark and opening number for each separate opening
        /// inside the loop. An exception stops the loop and returns the modules built so far.
        /// </summary>
        public static List<FrameModule> GetSeparateFmModules(JoinedFrameOpening jOpening, Document doc, TotalFrame frame, string wallMark,
            JoinedOpeningUpdater jUpdater, string fmModuleType,
            string fmModuleMark, string openingMark,
            string fmModuleMarkOpeningNumber, FrameOpeningsNumberer openingNumberer)
        {
            var fmModules = new List<FrameModule>();
            try
            {
                var mapper = new JoinedOpeningToSeparateOpeningsWithElementsMapper(doc, frame);
                var sep = " ";
                var sepOpenings = mapper.Map(jOpening, jUpdater);
                foreach (var sepOpening in sepOpenings)
                {
                    // The number comes from the numberer for the separate opening, not the joined
                    // one.
                    fmModuleMarkOpeningNumber = openingNumberer.GetOpeningNumber(sepOpening.SeparateOpening).ToString();
                    var openings = new List<Element> {sepOpening.SeparateOpening.OpeningInfo.GetOpening(doc)};
                    // The list holds one opening, so Aggregate yields that opening's mark
                    // unchanged, for example "W1". Several marks would be joined with ", ".
                    openingMark = openings.Select(ParameterUtilsAc.GetMark).Aggregate((a, b) => a + ", " + b);

                    var beams = sepOpening.Elements;
                    // Sets preassembled to true while gathering, before any FM module parameter is
                    // written. So calling GetSeparateFmModules on its own already changes the
                    // beams.
                    beams.ForEach(beam
                        => CustomJoinFmModuleManager.SetPreassembledParameter(beam, true));
                    fmModuleType = "JoinedOpening";
                    // With wall mark "A", opening mark "W1" and number 2, this gives
                    // "JoinedOpening A W1 2".
                    fmModuleMark = fmModuleType +sep + wallMark + sep + openingMark + sep + fmModuleMarkOpeningNumber;
                    // Cast throws if an element is not a FamilyInstance; the catch then returns
                    // only the modules added earlier.
                    fmModules.Add(new FrameModule(beams.Cast<FamilyInstance>().ToList(),
                        fmModuleMark,fmModuleType, FrameModuleSide.Undefined));
                }
            }
            catch (Exception e)
            {
                //ignored
            }

            return fmModules;
        }
    }

    /// <summary>
    /// Pairs one separate opening with its elements. Elements starts as an empty list, so it is not
    /// null unless reassigned.
    /// </summary>
    public class SeparateOpeningElementsInJoinedOpening
    {
        public FrameOpening SeparateOpening;
        public List<Element> Elements = new List<Element>();
    }
}
