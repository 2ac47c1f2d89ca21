/*
 * Records a set of Revit dimensions as one group tied to a measure configuration. Each dimension
 * gets the group's ID written onto it through an element-level EntityRepository, and its integer
 * element ID is added to the group. Once every dimension is handled, the group itself is saved
 * through the injected repository. The group ID is returned so later saves can refer to it.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.DataAccess.EntityRepository;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;

public class DimensionPersister
{
    private Guid _configID;
    private string _configName;
    private IRepository<DimensionGroup> _dimensionRepository;

    public DimensionPersister(MeasureConfiguration config,
       IRepository<DimensionGroup> dimensionRepository) :
       this(config.ID, config.Name, dimensionRepository)
    {
    }

    public DimensionPersister(Guid id, string configName,
        IRepository<DimensionGroup> dimensionRepository)
    {
        _configID = id;
        _configName = configName;
        _dimensionRepository = dimensionRepository;
    }

    public Guid SaveDimensions(IEnumerable<Dimension> dimensions)
    {
        return SaveDimensions(dimensions, Enumerable.Empty<ElementInDocument>(), false);
    }
    public Guid SaveDimensions(IEnumerable<Dimension> dimensions,
        IEnumerable<ElementInDocument> elementIds)
    {
        return SaveDimensions(dimensions, elementIds, true);
    }
    /// <summary>
    /// Per-dimension data is written before the group record, so if any dimension save throws, the
    /// group is never saved. When saveWithElements is false, elementIds is ignored; when true, it
    /// is copied with ToList, so a null sequence throws.
    /// </summary>
    public Guid SaveDimensions(IEnumerable<Dimension> dimensions,
        IEnumerable<ElementInDocument> elementIds,
        bool saveWithElements)
    {
        DimensionGroup dimGroup = new DimensionGroup();
        dimGroup.ConfigID = _configID;
        dimGroup.ConfigName = _configName;
        if (saveWithElements)
        {
            dimGroup.ElementsInDocument = elementIds.ToList();
        }

        foreach (Dimension dim in dimensions)
        {
            var repository = new EntityRepository<string>(
                new BelveTra.Common.ValueProviders.Implementations.Elements.ElementProvider<Dimension>(dim), s => Guid.Parse(s));

            repository.Save(dimGroup.ID.ToString());
            dimGroup.Dimensions.Add(dim.Id.IntegerValue);
        }
        _dimensionRepository.Save(dimGroup);
        return dimGroup.ID;
    }

}
