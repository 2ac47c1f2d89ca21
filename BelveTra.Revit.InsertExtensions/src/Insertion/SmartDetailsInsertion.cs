using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using BelveTra.Revit.InsertExtensions.Insertion.Inserters;
using BelveTra.Revit.InsertExtensions.Intersections.Factories;
using BelveTra.Revit.InsertExtensions.Model;
using BelveTra.Revit.InsertExtensions.Searching.ElementSearchers;

namespace BelveTra.Revit.InsertExtensions.Insertion
{
    /// <summary>
    /// Runs a smart details rule on host elements: each element becomes its host, its connections
    /// and intersections are found, the rule's points or lines are laid out on it and the details
    /// inserted there, then flipped as the rule asks. All of it happens in the smart details
    /// transaction.
    /// </summary>
    public static partial class SmartDetailsInsertion
    {
        /// <summary>
        /// Runs every rule of the configuration that inserts details on the elements of the
        /// configuration's category (on all of them when it names none).
        /// </summary>
        public static List<DetailInsertion> InsertDetails(IEnumerable<Element> elements, SmartDetailsConfiguration configuration)
        {
            var category = SmartDetailSupportedCategories.GetBuiltInCategoryFromName(configuration.ElementCategory);
            var hosts = elements.Where(e => category == BuiltInCategory.INVALID || e.Category?.Id.IntegerValue == (int)category).ToList();
            return configuration.GetAllConfigRules()
                .Where(rule => rule.DetailSettings.InsertDetails)
                .SelectMany(rule => InsertDetails(hosts, rule))
                .ToList();
        }

        public static List<DetailInsertion> InsertDetails(IEnumerable<Element> elements, SDRule rule)
        {
            var result = new List<DetailInsertion>();
            var hosts = elements.Select(e => ElementHost.GetObjectHost(e, rule.DetailSettings.ReverseBeam)).Where(h => h != null && h.HasMeasures).ToList();
            if (hosts.Count == 0)
            {
                return result;
            }

            var doc = hosts[0].Element.Document;
            DetailSettings.doc = doc;
            DetailSettings.SmartDetailsTransaction = new Transaction(doc, "Smart Details");
            DetailSettings.SmartDetailsTransaction.Start();
            foreach (var host in hosts)
            {
                result.AddRange(InsertDetails(host, rule));
            }
            if (DetailSettings.SmartDetailsTransaction.HasStarted())
            {
                DetailSettings.SmartDetailsTransaction.Commit();
            }
            return result;
        }

        public static List<DetailInsertion> InsertDetails(ElementHost host, SDRule rule)
        {
            var intersectionsFinder = new IntersectionsFinder(host, rule, new ElementSearcherWithLinkedDocs(host, host.Element.Document, rule.ConnTypeSettings));
            var connectionFinder = new ConnectionFinderFactory(host, rule).Create(rule.ConnTypeSettings.ConnectionDirection);
            var inserter = DetailInserterFactory.Create(host, new DetailsLayouter(host, rule, intersectionsFinder, connectionFinder), rule);
            if (inserter is DetailInserterBase inserterBase)
            {
                inserterBase.PointInsertionValidator = host.GetInsertionValidator(rule);
            }
            var insertions = inserter.InsertDetails(rule).ToList();
            insertions.ForEach(insertion => insertion.FlipDetailIfNeeded());
            return insertions;
        }
    }
}
