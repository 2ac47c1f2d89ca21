/*
 * Collects the cuts of a parsed element by passing each of its initial cutouts through the
 * ParserRules chain and adding the results to Cuts. Cuts is replaced on every call, and
 * ParserRules must be set before the call. When a cutout yields no cuts but has more than two
 * faces, exactly one of them cylindrical, that face is removed and the chain is run again.
 */
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing
{
    public class ChainedCutsParser : IChainedCutsParser
    {
        public List<ICut> Cuts { get; set; }
        public IChainedCutParser ParserRules { get; set; }

        public List<ICut> AnalyzeElementForCuts(IParsedElement parsedElement)
        {
            this.Cuts = new List<ICut>();

            if (parsedElement != null && !parsedElement.InitialCutouts.IsNullOrEmptyIList())
            {
                // Every cutout gets its host before the first Calculate call runs.
                parsedElement.InitialCutouts.ForEach(x => x.HostSolidData = parsedElement);

                parsedElement.InitialCutouts.ForEach(x =>
                {
                    var cuts = ParserRules.Calculate(parsedElement, x);

                    if (!cuts.IsNullOrEmptyIList())
                    {
                        Cuts.AddRange(cuts);
                    }
                    else if (x.AllFaces.Count > 2 && x.AllFaces.FindAll(fi => fi.F is CylindricalFace).Count == 1)
                    {
                        // Only CutFaces and CutFacesOnSamePlanes are changed, and the cutout keeps
                        // this change. AllFaces still holds the cylindrical face.
                        x.CutFaces.RemoveAll(fi => fi.F is CylindricalFace);
                        x.CutFacesOnSamePlanes.RemoveAll(fi => fi.F is CylindricalFace);
                        Cuts.AddRange(ParserRules.Calculate(parsedElement, x));
                    }
                });
            }

            // A null element, or one with no initial cutouts, gives an empty list.
            return Cuts;
        }
    }
}
