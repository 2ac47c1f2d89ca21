/*
 * Records text notes and tags as groups tied to a measure configuration and attached to a given
 * group GUID. Both classes build a DimensionGroup from that GUID and stamp it with the
 * configuration ID and name. They then write the group ID onto each element through an
 * EntityRepository with its own schema provider and add each element's integer ID to the group's
 * Dimensions list. The group is saved through the injected repository last. The shorter overloads
 * only supply an empty element list and the saveWithElements flag.
 */
using BelveTra.ElementUtils.PersistanceUtils;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.DataAccess.EntityRepository;
using Autodesk.Revit.DB;
using BelveTra.WorkshopDrawings.TextNote;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.ElementMeasurers;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingDimensioning.Common.Factories;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;

public class TextNotesPersister
{
    private readonly Guid _configID;
    private readonly string _configName;
    private readonly IRepository<DimensionGroup> _repository;

    public TextNotesPersister(MeasureConfiguration config,
       IRepository<DimensionGroup> dimensionRepository) :
       this(config.ID, config.Name, dimensionRepository)
    {
    }

    public TextNotesPersister(Guid id, string configName,
        IRepository<DimensionGroup> repository)
    {
        _configID = id;
        _configName = configName;
        _repository = repository;
    }
    public void Save(IEnumerable<TextNote> textNotes, Guid assosiatedDimensionGroupGuid)
    {
        Save(textNotes, Enumerable.Empty<ElementInDocument>(), false, assosiatedDimensionGroupGuid);
    }

    public void Save(IEnumerable<TextNote> textNotes, IEnumerable<ElementInDocument> elementIds, Guid assosiatedDimensionGroupGuid)
    {
        Save(textNotes, elementIds, true, assosiatedDimensionGroupGuid);
    }

    /// <summary>
    /// The group is constructed from assosiatedDimensionGroupGuid rather than with the
    /// parameterless constructor, and its ID is what gets written on each note. Each note's
    /// repository uses a TextNoteSchemaProvider over a SchemaFactory named TextNoteRepository,
    /// separate from the one used for tags. Unlike the dimension save, nothing is returned.
    /// </summary>
    public void Save(IEnumerable<TextNote> textNotes, IEnumerable<ElementInDocument> elementIds, bool saveWithElements,
        Guid assosiatedDimensionGroupGuid)
    {
        DimensionGroup dimGroup = new DimensionGroup(assosiatedDimensionGroupGuid);
        dimGroup.ConfigID = _configID;
        dimGroup.ConfigName = _configName;
        if (saveWithElements)
        {
            dimGroup.ElementsInDocument = elementIds.ToList();
        }

        foreach (TextNote textNote in textNotes)
        {
            var repository = new EntityRepository<string>(
                new BelveTra.Common.ValueProviders.Implementations.Elements.ElementProvider<TextNote>(textNote),
                new TextNoteSchemaProvider(
                    new SchemaFactory("TextNoteRepository")
                ),
                s => Guid.Parse(s));
            repository.Save(dimGroup.ID.ToString());
            dimGroup.Dimensions.Add(textNote.Id.IntegerValue);
        }
        // Runs only after every note has been written, so an exception inside the loop leaves the
        // group unsaved.
        _repository.Save(dimGroup);
    }
}

/// <summary>
/// Follows the same flow as TextNotesPersister, applied to IndependentTag elements, with a
/// TagsSchemaProvider over a SchemaFactory named TagRepository.
/// </summary>
public class TagsPersister
{
    private readonly Guid _configID;
    private readonly string _configName;
    private readonly IRepository<DimensionGroup> _repository;

    public TagsPersister(MeasureConfiguration config,
       IRepository<DimensionGroup> dimensionRepository) :
       this(config.ID, config.Name, dimensionRepository)
    {
    }

    public TagsPersister(Guid id, string configName,
        IRepository<DimensionGroup> repository)
    {
        _configID = id;
        _configName = configName;
        _repository = repository;
    }
    /// <summary>
    /// Projects each pair to its Tag and lets overload resolution pick the matching Save. The
    /// projection is lazy, so Tag is read only during the loop.
    /// </summary>
    public void Save(IEnumerable<DimensionAndTag> textNotes, Guid assosiatedDimensionGroupGuid)
    {
        Save(textNotes.Select(x => x.Tag), assosiatedDimensionGroupGuid);
    }

    public void Save(IEnumerable<IndependentTag> textNotes, Guid assosiatedDimensionGroupGuid)
    {
        Save(textNotes, Enumerable.Empty<ElementInDocument>(), false, assosiatedDimensionGroupGuid);
    }

    public void Save(IEnumerable<IndependentTag> textNotes, IEnumerable<ElementInDocument> elementIds, Guid assosiatedDimensionGroupGuid)
    {
        Save(textNotes, elementIds, true, assosiatedDimensionGroupGuid);
    }

    public void Save(IEnumerable<DimensionAndTag> textNotes, IEnumerable<ElementInDocument> elementIds, bool saveWithElements,
        Guid assosiatedDimensionGroupGuid)
    {
        Save(textNotes.Select(x => x.Tag), elementIds, saveWithElements, assosiatedDimensionGroupGuid);
    }

    /// <summary>
    /// Each tag is handled as a plain Element, so the element provider and the ID added to
    /// Dimensions use only Element members. When saveWithElements is false, elementIds is never
    /// read; when true, a null sequence throws from ToList.
    /// </summary>
    public void Save(IEnumerable<IndependentTag> textNotes, IEnumerable<ElementInDocument> elementIds, bool saveWithElements,
        Guid assosiatedDimensionGroupGuid)
    {
        DimensionGroup dimGroup = new DimensionGroup(assosiatedDimensionGroupGuid);
        dimGroup.ConfigID = _configID;
        dimGroup.ConfigName = _configName;
        if (saveWithElements)
            dimGroup.ElementsInDocument = elementIds.ToList();

        foreach (Element tag in textNotes)
        {
            var repository = new EntityRepository<string>(
                    new BelveTra.Common.ValueProviders.Implementations.Elements.ElementProvider<Element>
                    (tag),
                    new TagsSchemaProvider(
                        new SchemaFactory("TagRepository")),
                    s => Guid.Parse(s));

            repository.Save(dimGroup.ID.ToString());
            dimGroup.Dimensions.Add(tag.Id.IntegerValue);
        }

        _repository.Save(dimGroup);
    }
}
