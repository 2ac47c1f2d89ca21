/*
 * Re-binds the dimension, text-note and tag type references kept in a MeasureConfiguration to the
 * types that exist in a Revit document. Three repositories are built lazily over the document and
 * cached by Id. Refresh first reads every type of each kind once. It then walks the settings'
 * total dimensions and every rule, measure detail and near-measurement section, replacing each
 * stored DisplayModel with the match chosen by LoadDimensionDisplayModels. The whole pass sits in
 * a try with an empty catch, so an exception stops it midway with earlier slots already replaced.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Common.Model;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.CollectionExtensions;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Config;
using BelveTra.Utilities;
using BelveTra.WorkshopDrawings.TextNote;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule
{
    public class MeasureConfigurationRefreshDimensionTypesHelper
    {
        /// <summary>
        /// Document the three repositories read from; it is fixed at construction.
        /// </summary>
        private readonly Document _doc;
        private IGetRepositoryWithMaybe<DisplayModel> _dimensionRepository;
        /// <summary>
        /// Created on first access and then reused for the helper's lifetime, so repeated Refresh
        /// calls hit the same cache keyed by DisplayModel.Id.
        /// </summary>
        private IGetRepositoryWithMaybe<DisplayModel> DimensionRepository
        {
            get
            {
                return _dimensionRepository ?? (_dimensionRepository =
                    new CachedGetRepository<DisplayModel>(
                        new DimensionTypesRepository(new QuickProvider<Document>(_doc)), (m) => m.Id));
            }
        }

        private IGetRepositoryWithMaybe<DisplayModel> _textNotesRepository;
        private IGetRepositoryWithMaybe<DisplayModel> TextNotesRepository
        {
            get
            {
                // Unlike the other two, this repository takes the document directly rather than
                // through a QuickProvider.
                return _textNotesRepository ?? (_textNotesRepository =
                    new CachedGetRepository<DisplayModel>(
                        new TextNoteTypesRepository(_doc) , (m) => m.Id));
            }
        }

        private IGetRepositoryWithMaybe<DisplayModel> _tagsRepository;
        private IGetRepositoryWithMaybe<DisplayModel> TagsRepository
        {
            get
            {
                return _tagsRepository ?? (_tagsRepository =
                    new CachedGetRepository<DisplayModel>(new TagTypesRepository(new QuickProvider<Document>(_doc)), (m) => m.Id));
            }
        }

        public MeasureConfigurationRefreshDimensionTypesHelper(Document doc)
        {
            _doc = doc;
        }

        public void Refresh(MeasureConfiguration configuration, Document doc)
        {
            try
            {

                var linearDimensionTypesRepository = DimensionRepository;
                var textNotesRepository = TextNotesRepository;
                var tagRepository = TagsRepository;

                // Full lists of each kind, fetched once per Refresh and passed to every lookup as
                // the fallback source when an Id is not found.
                var dimensionTypes = linearDimensionTypesRepository.Get();
                var textNoteTypes = textNotesRepository.Get();
                var tagTypes = tagRepository.Get();

                // The three total-dimension types in the settings are refreshed before any rule,
                // and all of them draw only on the dimension type list.
                configuration.Settings.TotalMeasureDetails.VerticalDimensionType = LoadDimensionDisplayModels(linearDimensionTypesRepository, dimensionTypes, configuration.Settings.TotalMeasureDetails.VerticalDimensionType);
                configuration.Settings.TotalMeasureDetails.HorizontalDimensionType = LoadDimensionDisplayModels(linearDimensionTypesRepository, dimensionTypes, configuration.Settings.TotalMeasureDetails.HorizontalDimensionType);
                configuration.Settings.TotalMeasureDetails.DiagonalDimensionType = LoadDimensionDisplayModels(linearDimensionTypesRepository, dimensionTypes, configuration.Settings.TotalMeasureDetails.DiagonalDimensionType);

                foreach (var rule in configuration.GetRules())
                {
                    rule.CommonDetails.DimensionType = LoadDimensionDisplayModels(linearDimensionTypesRepository, dimensionTypes, rule.CommonDetails.DimensionType);

                    // Text-note types come from their own repository, so a text-note slot is never
                    // filled with a dimension type.
                    rule.GeneralTextNoteSettings.TextNoteSettings.TextNoteType = LoadDimensionDisplayModels(textNotesRepository, textNoteTypes, rule.GeneralTextNoteSettings.TextNoteSettings.TextNoteType);

                    foreach (var measureDetail in rule.MeasureDetails)
                    {
                        measureDetail.HorizontalDetails.DimensionType = LoadDimensionDisplayModels(linearDimensionTypesRepository, dimensionTypes,
                                                                            measureDetail.HorizontalDetails.DimensionType);
                        measureDetail.LengthDetails.DimensionType = LoadDimensionDisplayModels(linearDimensionTypesRepository, dimensionTypes,
                                                                                measureDetail.LengthDetails.DimensionType);
                        measureDetail.VerticalDetails.DimensionType = LoadDimensionDisplayModels(linearDimensionTypesRepository, dimensionTypes,
                                                                                measureDetail.VerticalDetails.DimensionType);
                        measureDetail.DiagonalAcrossDetails.DimensionType = LoadDimensionDisplayModels(linearDimensionTypesRepository, dimensionTypes,
                                                                                measureDetail.DiagonalAcrossDetails.DimensionType);
                        measureDetail.TotalDiagonalDetails.DimensionType = LoadDimensionDisplayModels(linearDimensionTypesRepository, dimensionTypes,
                                                                                measureDetail.TotalDiagonalDetails.DimensionType);

                        // Tag slots use the tag repository, while the five dimension slots of a
                        // measure detail share the dimension list.
                        measureDetail.TagType = LoadDimensionDisplayModels(tagRepository, tagTypes, measureDetail.TagType);
                    }

                    rule.MeasureNearDetails.HorizontalDetails.DimensionType = LoadDimensionDisplayModels(linearDimensionTypesRepository, dimensionTypes, rule.MeasureNearDetails.HorizontalDetails.DimensionType);
                    rule.MeasureNearDetails.VerticalDetails.DimensionType = LoadDimensionDisplayModels(linearDimensionTypesRepository, dimensionTypes, rule.MeasureNearDetails.VerticalDetails.DimensionType);
                    rule.MeasureNearDetails.TagType = LoadDimensionDisplayModels(tagRepository, tagTypes, rule.MeasureNearDetails.TagType);

                }
            }
            catch
            { }
        }

        /// <summary>
        /// Picks the replacement for one stored model in three steps: the repository entry with the
        /// same Id, else the first type in backupCollection with the same Name, else the first type
        /// of all. For example, if the stored model's Id is gone but a type with its Name still
        /// exists, that type is returned. If neither matches, the first type is returned. An empty
        /// collection yields null, which then replaces the slot. A null model throws, which ends
        /// Refresh.
        /// </summary>
        private static DisplayModel LoadDimensionDisplayModels(IGetRepositoryWithMaybe<DisplayModel> repository, IEnumerable<DisplayModel> backupCollection, DisplayModel model)
        {
            var loadedModel = repository.Get(model.Id);
            if (loadedModel.HasValue)
                return loadedModel.Value;
            else
                return backupCollection.FirstOrDefault(d => d.Name == model.Name) ?? backupCollection.FirstOrDefault();
        }

    }
}
