using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Utilities;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.BeamParsers
{
    public class BeamParserForCuts : IBeamParserForCuts
    {
        public IBeamParserBase BeamParser { get; set; }
        public ICutsPrecollector InitialCutsCollector { get; set; }
        public IChainedCutsParser CutsParser { get; set; }

        /// <summary>
        /// Parses beam and collects all cuts from it
        /// </summary>
        /// <param name="beam"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public IParsedBeamWithCuts Parse(Element beam, Transform t)
        {
            // Stays null when the beam is null, when the base parse fails, or when any step
            // throws, because the exception is swallowed.
            IParsedBeamWithCuts parsedBeam = null;

            try
            {
                if (beam == null)
                    return null;

                var parsedBeamBase = BeamParser.Parse(beam, t);
                if (parsedBeamBase == null)
                    return null;

                //collect all maybe cuts from beam faces. They should be analyzed later with cut parser
                parsedBeamBase.InitialCutouts = InitialCutsCollector.CollectPossibleCuts(
                    parsedBeamBase,
                    parsedBeamBase.Faces);
                // An empty list replaces null, so the cut parser always gets a list to work with.
                if (parsedBeamBase.InitialCutouts == null)
                {
                    parsedBeamBase.InitialCutouts = new List<Models.CutInfo>();
                }

                //set parse beam to CutInfo for easier access.
                //CutInfo mostly must work with solid and not with parsed beam info.
                //HostSolidData is assigned to prevent calculating of host solid twice (for parse beam and for CutInfo)
                parsedBeamBase.InitialCutouts?.ForEach(x => x.HostSolidData = parsedBeamBase);


                //collect and analyze all cuts
                var cuts = CutsParser.AnalyzeElementForCuts(parsedBeamBase);
                var filteredCuts = new List<ICut>();


                //delete duplicated cuts
                if (!CollectionUtils.IsNullOrEmptyIList(cuts))
                {
                    foreach (var cut in cuts)
                    {
                        if (!filteredCuts.Any(x => x.AreEqual(cut)))
                        {
                            filteredCuts.Add(cut);
                        }
                    }
                }


                // When there are no cuts the result still comes back, with an empty Cuts list.
                parsedBeam = new ParsedBeamWithCuts()
                {
                    ParsedBeam = parsedBeamBase,
                    Cuts = filteredCuts
                };

            }
            catch (Exception e)
            {

            }

            return parsedBeam;

        }
    }
}
