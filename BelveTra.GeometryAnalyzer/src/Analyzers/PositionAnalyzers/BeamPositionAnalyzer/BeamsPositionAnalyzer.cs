/*
 * Finds the marking positions on each selected beam and writes them as text into a parameter.
 * CalculatePositions runs its steps in a fixed order: get elements from BeamsProvider, drop those
 * MultiFilter rejects, and parse each one with BeamsParser. It then collects connected beams for
 * every parsed beam and stores each beam's markings in AdditionalCachedProperties under
 * "Markings". Finally WritePositions reads that cache back. All injected properties are used
 * without null checks, so they must be set before the call, and any exception during the run ends
 * in a false result.
 */
using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.Geometry;
using System.Collections.Generic;
using System.Linq;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using System;
using BelveTra.Revit.UnitUtilities;

namespace BelveTra.GeometryAnalyzer.Analyzers.PositionAnalyzers.BeamPositionAnalyzer
{
    public class BeamsPositionAnalyzer : IBeamsPositionAnalyzer
    {
        public IValueProvider<Document, List<Element>> BeamsProvider { get; set; }
        public IFilter<Element> MultiFilter { get; set; }
        public IConnectedParsedBeamsCollector ConnectedBeamsCollector { get; set; }
        public IBeamParserWithMarkingCollector BeamsParser { get; set; }
        public IValueGeterAndSetter<Element, Parameter, object> PostionParameterProvider { get; set; }
        public Document Doc { get; set; }

        public BeamsPositionAnalyzer(Document doc)
        {
            Doc = doc;
        }

        /// <summary>
        /// Returns false when no elements are provided or none pass the filter, and otherwise
        /// returns what WritePositions reports.
        /// </summary>
        public bool CalculatePositions()
        {
            try
            {
                var beams = BeamsProvider.Provide(Doc);

                if (beams.IsNullOrEmptyIList())
                    return false;

                // Removes rejected elements from the provider's own list in place.
                beams.RemoveAll(x => !MultiFilter.Belongs(x));

                if (beams.IsNullOrEmptyIList())
                    return false;

                var parsedBeams = ParseElements(beams);

                if (beams.IsNullOrEmptyIList())
                    return false;

                // Connections are collected for all beams in one full pass before any marking is
                // computed. Each beam is given the whole parsed list, itself included, as
                // candidates.
                parsedBeams.ForEach(x => x.ConnectedBeams = ConnectedBeamsCollector.CollectConnectedBeams(x, parsedBeams));
                parsedBeams.ForEach(x => x.AdditionalCachedProperties["Markings"] = BeamsParser.MarkingCollector.CalculateBeamMarkings(x));

                return WritePositions(parsedBeams);
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Parses in model coordinates using the identity transform. Beams for which the parser
        /// returns null are left out, so the result can be shorter than the input.
        /// </summary>
        private List<IParsedBeam> ParseElements(List<Element> beams)
        {
            List<IParsedBeam> parsedBeams = new List<IParsedBeam>();

            foreach (Element element in beams)
            {
                var parsedBeam = BeamsParser.Parse(element as FamilyInstance, Transform.Identity);

                if (parsedBeam != null)
                {
                    parsedBeams.Add(parsedBeam);
                }
            }

            return parsedBeams;
        }

        /// <summary>
        /// Builds one string per beam by keying marks by reference side and grouping them by side
        /// in ascending order. Each group is written as the side number followed by its distances,
        /// sorted ascending and converted to display length; items are joined by ";" and groups by
        /// "; ". For example, side 1 marks at 300 and 100 and a side 2 mark at 50 give "1;100;300;
        /// 2;50", with distances in converted form. result is overwritten for each beam written, so
        /// the method returns the outcome of the last SetValue.
        /// </summary>
        private bool WritePositions(List<IParsedBeam> parsedBeams)
        {
            bool result = false;

            foreach (var beam in parsedBeams)
            {
                // Beams with no Markings entry, or with a null or empty list, are skipped and
                // leave result unchanged.
                if (beam.AdditionalCachedProperties?.ContainsKey("Markings") ?? false)
                {
                    List<MarkingInfo> markings = beam.AdditionalCachedProperties["Markings"] as List<MarkingInfo>;

                    if (!markings.IsNullOrEmptyIList())
                    {
                        List<Tuple<int, double>> listsMpointDistanceToBack = new List<Tuple<int, double>>();

                        foreach (var mark in markings)
                        {
                            // The distance is measured from the mark point to the beam's Left
                            // bounding plane, BP.Left.
                            listsMpointDistanceToBack.Add(Tuple.Create(
                                CutParsingHelperUtils.GetRederenceSide(mark.Position, false),
                                PlaneUtils.GetDistanceToPlaneWithRegardOfPlaneNormal(mark.Point, beam.BP.Left, 1, -1)));
                        }

                        var group = listsMpointDistanceToBack.GroupBy(x => x.Item1).OrderBy(x => x.Key);
                        List<string> nums = new List<string>();

                        foreach (var side in group)
                        {
                            List<double> sideDistances = side.ToList().Select(x => x.Item2).ToList();
                            sideDistances = sideDistances.OrderBy(x => x).ToList();
                            List<Object> sideInfo = new List<Object>() { side.Key };
                            sideDistances.ForEach(x => sideInfo.Add(MyUnit.ConvertLengthFromApiToVisibleStringValue(x, beam.E.Document, false, null, -1d)));
                            nums.Add(string.Join(";", sideInfo));
                        }

                        string stringToWrite = string.Join("; ", nums);
                        result = PostionParameterProvider.SetValue(beam.E, stringToWrite);
                    }
                }
            }

            return result;
        }
    }
}
