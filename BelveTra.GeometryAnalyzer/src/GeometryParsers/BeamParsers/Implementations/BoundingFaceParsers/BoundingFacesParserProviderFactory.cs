/*
 * Builds a provider that picks a bounding-faces parser for an element from a fixed table of four
 * integer-keyed parsers. All four share the factory's document container and the same start/end
 * face extractor. Each Provide call creates a new table and new parser instances, so providers
 * handed out never share parsers.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Utils;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.BoundingFaceParsers
{
    public class BoundingFacesParserProviderFactory : IProvider<IValueProvider<Element, IBoundingFacesParser>>
    {
        private readonly DocumentContainer _docH;

        /// <summary>
        /// Bounding faces parser, which selects bounding faces for beam
        /// </summary>
        /// <param name="docH">Revit-document of beam</param>
        public BoundingFacesParserProviderFactory(DocumentContainer docH)
        {
            _docH = docH;
        }

        public IValueProvider<Element, IBoundingFacesParser> Provide()
        {
            // The keys must stay distinct, because the collection initializer calls
            // Dictionary.Add, which throws on a repeated key. Only the first entry leaves
            // AssignUndefinedFaces at its default; the other three set it to false.
            var dict = new Dictionary<int, IBoundingFacesParser>()
            {
                {-2001320, new BoundingFacesParser(_docH){ExtractStartEndBoundingFaces = BoundingFacesUtils.ExtractStartEndBoundingFaces}},
                {-2009030, new BoundingFacesParser(_docH){ExtractStartEndBoundingFaces = BoundingFacesUtils.ExtractStartEndBoundingFaces, AssignUndefinedFaces = false}},
                {-2001330, new BoundingFacesParser(_docH){ExtractStartEndBoundingFaces = BoundingFacesUtils.ExtractStartEndBoundingFaces, AssignUndefinedFaces = false}},
                {-2000269, new BoundingFacesParser(_docH){ExtractStartEndBoundingFaces = BoundingFacesUtils.ExtractStartEndBoundingFaces,  AssignUndefinedFaces = false}},
            };

            return new BoundingFacesParserProvider(dict);
        }
    }
}
