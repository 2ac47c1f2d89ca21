/*
 * Builds a new SleeperInserter on every Provide call. It wires the inserter to sleeper-specific
 * host, parameter, insertion-info and persistence providers, plus a config-by-selection provider
 * that receives the form caption. The symbol provider is fixed to the RidgeBeam kind, matching the
 * mark kind that SleeperInserter applies.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.ConfigsSelection;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.RafterSymbolProviderByCinfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.Providers;
using BelveTra.SplitExtentions.Models;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers
{
    public class SleeperInserterProvider : IProvider<SleeperInserter>
    {
        private DocumentContainer _docH;
        private string _formCaption;

        public SleeperInserterProvider(DocumentContainer docH, string formCaption)
        {
            _docH = docH;
            _formCaption = formCaption;
        }

        /// <summary>
        /// Nothing is cached here, so each inserter gets fresh providers bound to the same document
        /// container.
        /// </summary>
        public SleeperInserter Provide()
        {
            return new SleeperInserter(_docH,
                                    new SleeperHostProvider(_docH),
                                    new RafterInsertionConfigWithIndexBySelectionProvider(_docH, _formCaption, null),
                                     new RafterSymbolProvider(_docH, ElementUtils.RoofBeamType.RidgeBeam),
                                    new SleeperParametersProvider(_docH),
                                    new SleeperInsertionInfoFromDataProvider(),
                                    new SleeperPersistanceSchemaProvider());
        }
    }
}
