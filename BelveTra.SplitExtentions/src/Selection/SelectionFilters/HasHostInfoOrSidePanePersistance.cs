using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance.Schemas;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.SplitExtentions.Selection.SelectionFilters;

/// <summary>
/// Filters hosts and their faces during a pick. It skips excluded elements and, for references,
/// hosts that are not among the known host infos.
/// </summary>
public class HasHostInfoOrSidePanePersistance : ISelectionFilter
{
    private List<HostInfo> hostInfos;
    public List<string> ExcludedElementUids { get; set; } = new List<string>();
    /// <summary>
    /// Minus one matches neither roof nor floor, so with this default AllowReference finds no host
    /// and rejects every reference.
    /// </summary>
    private BuiltInCategory _category = BuiltInCategory.INVALID;
    public LayerType SelectionLayer = LayerType.Exterior;
    private List<Document> _docs;

    /// <summary>
    /// With this constructor the docs and host infos stay null, and AllowReference catches the
    /// resulting exception and returns false.
    /// </summary>
    public HasHostInfoOrSidePanePersistance() { }

    public HasHostInfoOrSidePanePersistance(List<Document> docs, LayerType selectionLayer)
    {
        _docs = docs;
        SelectionLayer = selectionLayer;
    }
    
    public HasHostInfoOrSidePanePersistance(List<Document> docs,
        LayerType selectionLayer, List<HostInfo> hostInfos,
        BuiltInCategory category, List<string> excludedElementUids)
        : this(docs, selectionLayer)
    {
        this.hostInfos = hostInfos;
        _category = category;
        // A null list keeps the empty default, so the Any calls below never see null.
        if (excludedElementUids != null)
        {
            ExcludedElementUids = excludedElementUids;
        }
    }

    public bool AllowElement(Element element)
    {
        if (element != null)
        {
            // The exclusion check runs first, so an excluded element is rejected even in the
            // always-allowed category.
            if (ExcludedElementUids.Any(ex => ex == element.UniqueId))
            {
                return false;
            }

            if (element.Category == null)
            {
                return false;
            }

            // This category is accepted whatever _category is set to.
            if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_RvtLinks)
            {
                return true;
            }

            if (element.Category.Id.IntegerValue != (int)_category)
            {
                return false;
            }

            return true;
        }

        return false;
    }

    public bool AllowReference(Reference r, XYZ point)
    {
        bool result = false;

        try
        {
            if (r != null)
            {
                Transform t = null;

                HostObject rb = null;

                PlanarFace f = null;

                if ((int)_category == (int)BuiltInCategory.OST_Roofs)
                {
                    // Fills rb and t with the host and transform found for the reference. f is the
                    // face on the chosen layer.
                    f = RoofUtilities.GetFaceAndRoofByReference(
                        _docs, r, SelectionLayer, out rb, out t);
                }
                else if((int)_category == (int)BuiltInCategory.OST_Floors)
                {
                    f = FloorUtils.GetFaceAndFloorByReference(
                        _docs, r, SelectionLayer, out rb, out t);
                }

                // The host must be a known host or a side panel created on one. The shape of each
                // host info is HostInfo, then HostSides, then SidePanels.
                if (rb != null && !hostInfos.Any(x => x.HostGuid == rb.UniqueId) &&
                    !hostInfos.Any(hI => hI.HostSides.Any(
                        hs => hs.SidePanels.Any(sp => sp.CreatedElementGUID == rb.UniqueId))))
                {
                    return false;
                }

                if (rb != null && ExcludedElementUids.Any(ex => ex == rb.UniqueId))
                {
                    return false;
                }

                // The structure layer needs only the host, so a missing face is accepted there.
                if (rb != null && SelectionLayer == LayerType.Structure)
                {
                    return true;
                }

                if (rb != null && f != null)
                {
                    return true;
                }
            }
        }
        catch (Exception)
        {
            return result;
        }

        return false;
    }
}
