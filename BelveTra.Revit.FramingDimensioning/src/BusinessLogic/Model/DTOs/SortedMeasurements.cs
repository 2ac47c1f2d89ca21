/*
 * Groups dimension measures into vertical, horizontal and diagonal lists, each created empty by
 * the constructor.
 */
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;

public class SortedMeasurements
{
    public List<DimensionMeasure> Vertical { get; set; }
    public List<DimensionMeasure> Horizontal { get; set; }

    public List<DimensionMeasure> Diagonal { get; set; }

    public SortedMeasurements()
    {
        Vertical = new List<DimensionMeasure>();
        Horizontal = new List<DimensionMeasure>();
        Diagonal = new List<DimensionMeasure>();
    }

    /// <summary>
    /// Yields lazily in a fixed order: horizontal, then vertical, then diagonal. Changing a list
    /// while enumerating makes the List enumerator throw.
    /// </summary>
    public IEnumerable<DimensionMeasure> GetAllMeasurements()
    {
        foreach (var measure in Horizontal)
            yield return measure;
        
        foreach (var measure in Vertical)
            yield return measure;
        
        foreach (var measure in Diagonal)
            yield return measure;
    }
}
