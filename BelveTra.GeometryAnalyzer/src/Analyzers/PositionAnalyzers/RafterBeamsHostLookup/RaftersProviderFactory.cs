/*
 * Builds a document-level provider of rafter beams: structural framing beams passed through the
 * rafter filter for a chosen material type. Each Construct call creates a fresh beams provider and
 * filter and wraps them together in ElementsProviderWithFiler. Unlike the roof lookup's factory,
 * it adds no "FM HostMemberSortMark" requirement.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Implementations.Elements;
using BelveTra.Common.ValueProviders.Implementations.ElementValues;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.GeometryAnalyzer.Analyzers.PositionAnalyzers.BeamPositionAnalyzer.AllRaftersByNama;
using BelveTra.Repository.Data.Factory.Interfaces;
using System.Collections.Generic;


namespace BelveTra.GeometryAnalyzer.Analyzers.PositionAnalyzers.RafterBeamsHostLookup
{
    /// <summary>
    /// Factory that construct beam provider providing Rafters
    /// </summary>
    public class RaftersProviderFactory : IFactory<IValueProvider<Document, List<Element>>>
    {
        private StructuralMaterialType _beamsMaterialType = StructuralMaterialType.Wood;

        public RaftersProviderFactory(StructuralMaterialType materialType)
        {
            // The material type passed in replaces the Wood default and selects which rafter
            // filter Construct builds.
            _beamsMaterialType = materialType;
        }

        /// <summary>
        /// Construct instance providing beams
        /// </summary>
        /// <returns></returns>
        public IValueProvider<Document, List<Element>> Construct()
        {
            var beamsProvider = new StructuralFramingBeamsProvider();
            var filter = RaftersPositionAnalyzerFactory.ConstructRaftersFilter(_beamsMaterialType);

            // The wrapper pairs the unfiltered beam source with the rafter filter, so callers
            // receive only beams that pass it.
            return new ElementsProviderWithFiler(beamsProvider, filter);
        }
    }
}
