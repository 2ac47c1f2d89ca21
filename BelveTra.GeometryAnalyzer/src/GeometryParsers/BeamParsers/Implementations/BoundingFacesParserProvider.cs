/*
 * Picks a bounding-faces parser for an element by its category's integer id, handing back a new
 * BoundingFacesParserEmpty when that id has no entry.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class BoundingFacesParserProvider : IValueProvider<Element, IBoundingFacesParser>
    {
        Dictionary<int, IBoundingFacesParser> _boudndingFacesParsers = new Dictionary<int, IBoundingFacesParser>();

        public BoundingFacesParserProvider(Dictionary<int, IBoundingFacesParser> boudndingFacesParsers)
        {
            // Rejecting null here means Provide never meets a missing map.
            if (boudndingFacesParsers == null) throw new ArgumentNullException();

            _boudndingFacesParsers = boudndingFacesParsers;
        }

        public IBoundingFacesParser Provide(Element item)
        {
            if (_boudndingFacesParsers.ContainsKey(item.Category.Id.IntegerValue))
            {
                return _boudndingFacesParsers[item.Category.Id.IntegerValue];
            }


            // A new empty parser is created on each miss, not cached.
            return new BoundingFacesParserEmpty();
        }

    }
}
