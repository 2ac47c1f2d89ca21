/*
 * Holds dimension mark items and the view model that offers them. Each item adds spacing, letter
 * and start-number settings to a DimensionMarkMajorItemType. The view model starts with one
 * available item per listed type. Synchronizing removes from the available list any item whose
 * type is already selected.
 */
using System.Collections.Generic;
using System.Linq;

using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.WPFStyles.Collections;
using BelveTra.WorkshopDrawings.Features.TextNoteFormula;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensionMarks;

public class DimensionMarkMajorItem : DimensionMarkMajorItemBase
{
    public int Spaces { get; set; } = 0;
    public bool Letters { get; set; } = false;
    public int StartNr { get; set; } = 1;

    public DimensionMarkMajorItem()
    {
    }

    public DimensionMarkMajorItem(DimensionMarkMajorItemType parameter)
    {
        Parameter = parameter;
    }

    public DimensionMarkMajorItem GetCopy()
    {
        // MemberwiseClone makes a shallow copy: value settings are independent, but any
        // reference-type members stay shared with the source.
        return (DimensionMarkMajorItem)MemberwiseClone();
    }
}

public class DimensionMarksVm : DimensionMarksBase<DimensionMarkMajorItem>
{
    public DimensionMarksVm()
    {
        // Default order of the available list: assembly number, framing number, dimension rank
        // number.
        var items = new TrulyObservableCollection<DimensionMarkMajorItem>
        {
            new(DimensionMarkMajorItemType.AssemblyNumber),
            new(DimensionMarkMajorItemType.FramingNumber),
            new(DimensionMarkMajorItemType.DimensionRankNumber)
        };

        AvailableItems = items;
    }

    public void SynchronizeSelectedWithAvailabale()
    {
        // Matching is by Parameter only, and at most one available item is removed for each
        // selected item.
        foreach (var selected in SelectedItems)
        {
            var allready = AvailableItems.FirstOrDefault(x => x.Parameter == selected.Parameter);

            if (allready is not null)
            {
                AvailableItems.Remove(allready);
            }
        }
    }

    public DimensionMarksVm GetCopy()
    {
        // Unlike the item's GetCopy, this copies through ObjectCopier.CloneXML instead of
        // MemberwiseClone.
        return ObjectCopier.CloneXML<DimensionMarksVm>(this);
    }
}
