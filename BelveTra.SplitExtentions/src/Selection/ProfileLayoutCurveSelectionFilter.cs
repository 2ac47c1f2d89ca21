/*
 * Revit pick filters that accept only model curves or family instances carrying layout-curve data
 * in the given schema, each filter applying its own test to the decoded LayoutCurve. Every
 * AllowElement runs the same chain: type check, then HasHostInfo, then
 * GetLayoutCurveInfoFromElement, then the filter-specific test. Any exception along that chain is
 * caught and the element is rejected. AllowReference returns false in all six filters, so only
 * whole elements can be picked. The schema sits in a public settable property and must be non-null
 * before picking, or every element is rejected through the catch.
 */
using System.Linq;
using BelveTra.SplitExtentions.Enums;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance.Schemas;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.SplitExtentions.Selection;

/// <summary>
/// Accepts panel curves whose HostSideGuids are non-blank and all identical, meaning the curve is
/// tied to exactly one host side.
/// </summary>
public class ProfileLayoutCurveSelectionFilterForAllign : ISelectionFilter
{
    public LayoutCurvePersistanceSchema DataSchema { get; set; }

    public ProfileLayoutCurveSelectionFilterForAllign(LayoutCurvePersistanceSchema dataSchema)
    {
        DataSchema = dataSchema;
    }

    public bool AllowElement(Element element)
    {
        if (element is ModelCurve || element is FamilyInstance)
        {
            // Schema reads can throw on unexpected stored data; swallowing here makes such
            // elements unpickable instead of aborting the pick.
            try
            {
                if (DataSchema.HasHostInfo(element))
                {
                    LayoutCurve lci = LayoutCurve.GetLayoutCurveInfoFromElement(element, DataSchema);

                    // Passes when the curve is a panel and at least one of the three guid lists
                    // has entries. The host-side test below still requires HostSideGuids to be
                    // non-empty, so panels with only side or main panel guids fail there.
                    if (lci != null && lci.CurveType == LayoutCurveType.Panel &&
                        (!(lci.HostSideGuids.IsNullOrEmptyIList() && lci.MainPanelGuids.IsNullOrEmptyIList()) ||
                         !lci.SidePanelGuids.IsNullOrEmptyIList()))
                    {
                        // Example: ["a","a"] is accepted, ["a","b"] fails the All check, and an
                        // empty list gives null and fails. A null list makes FirstOrDefault throw,
                        // which the catch turns into false.
                        string hostSideGuid = lci.HostSideGuids.FirstOrDefault();

                        if (!string.IsNullOrWhiteSpace(hostSideGuid) &&
                            lci.HostSideGuids.All(x => x == hostSideGuid))
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        return false;
    }

    /// <summary>
    /// Rejecting references limits the pick to element selection only.
    /// </summary>
    public bool AllowReference(Reference refer, XYZ point)
    {
        return false;
    }
}

/// <summary>
/// Same single-host-side test as the align filter but without the panel type check, plus a join
/// needs more than one side-panel or main-panel guid.
/// </summary>
public class ProfileLayoutCurveSelectionFilterForJoin : ISelectionFilter
{
    public LayoutCurvePersistanceSchema DataSchema { get; set; }

    public ProfileLayoutCurveSelectionFilterForJoin(LayoutCurvePersistanceSchema dataSchema)
    {
        DataSchema = dataSchema;
    }

    public bool AllowElement(Element element)
    {
        if (element is ModelCurve || element is FamilyInstance)
        {
            try
            {
                if (DataSchema.HasHostInfo(element))
                {
                    LayoutCurve lci = LayoutCurve.GetLayoutCurveInfoFromElement(element, DataSchema);

                    if (lci != null &&
                        (!(lci.HostSideGuids.IsNullOrEmptyIList() && lci.MainPanelGuids.IsNullOrEmptyIList()) ||
                         !lci.SidePanelGuids.IsNullOrEmptyIList()))
                    {
                        string hostSideGuid = lci.HostSideGuids.FirstOrDefault();

                        if (!string.IsNullOrWhiteSpace(hostSideGuid) &&
                            lci.HostSideGuids.All(x => x == hostSideGuid))
                        {
                            // Example: MainPanelGuids with 2 entries is accepted, while both lists
                            // holding 1 entry is rejected. Count on a null list throws and is
                            // rejected through the catch.
                            if (lci.SidePanelGuids.Count > 1 || lci.MainPanelGuids.Count > 1)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        return false;
    }

    public bool AllowReference(Reference refer, XYZ point)
    {
        return false;
    }
}

/// <summary>
/// Accepts any layout curve whose Side is one of the four frame sides; any other FrameSide value is
/// rejected.
/// </summary>
public class ProfileLayoutCurveSelectionFilterForSplit : ISelectionFilter
{
    public LayoutCurvePersistanceSchema DataSchema { get; set; }

    public ProfileLayoutCurveSelectionFilterForSplit(LayoutCurvePersistanceSchema dataSchema)
    {
        DataSchema = dataSchema;
    }

    public bool AllowElement(Element element)
    {
        if (element is ModelCurve || element is FamilyInstance)
        {
            try
            {
                if (DataSchema.HasHostInfo(element))
                {
                    LayoutCurve lci = LayoutCurve.GetLayoutCurveInfoFromElement(element, DataSchema);

                    if (lci != null && (lci.Side == FrameSide.Bottom ||
                                        lci.Side == FrameSide.Top || lci.Side == FrameSide.Left ||
                                        lci.Side == FrameSide.Right))
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
        }

        return false;
    }

    public bool AllowReference(Reference refer, XYZ point)
    {
        return false;
    }
}

/// <summary>
/// Accepts only curves whose stored type is Region, with no check on guids or side.
/// </summary>
public class RegionLayoutCurveSelectionFilterForSplit : ISelectionFilter
{
    public LayoutCurvePersistanceSchema DataSchema { get; set; }

    public RegionLayoutCurveSelectionFilterForSplit(LayoutCurvePersistanceSchema dataSchema)
    {
        DataSchema = dataSchema;
    }

    public bool AllowElement(Element element)
    {
        if (element is ModelCurve || element is FamilyInstance)
        {
            try
            {
                if (DataSchema.HasHostInfo(element))
                {
                    LayoutCurve lci = LayoutCurve.GetLayoutCurveInfoFromElement(element, DataSchema);

                    if (lci != null && lci.CurveType == LayoutCurveType.Region)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
        }

        return false;
    }

    public bool AllowReference(Reference refer, XYZ point)
    {
        return false;
    }
}

/// <summary>
/// Accepts the pair of opposite frame sides that matches the split direction fixed at construction.
/// </summary>
public class ProfileLayoutCurveSelectionFilterForDirectionFrom : ISelectionFilter
{
    /// <summary>
    /// Set once in the constructor; only Vertical is tested, so every other value selects the
    /// horizontal pair.
    /// </summary>
    private SplitDirection _splitDirection;
    public LayoutCurvePersistanceSchema DataSchema { get; set; }

    public ProfileLayoutCurveSelectionFilterForDirectionFrom(
        LayoutCurvePersistanceSchema dataSchema,
        SplitDirection splitDirection = SplitDirection.Vertical)
    {
        DataSchema = dataSchema;
        _splitDirection = splitDirection;
    }

    public bool AllowElement(Element element)
    {
        if (element is ModelCurve || element is FamilyInstance)
        {
            try
            {
                if (DataSchema.HasHostInfo(element))
                {
                    LayoutCurve lci = LayoutCurve.GetLayoutCurveInfoFromElement(element, DataSchema);

                    // Vertical accepts Right or Left; any other direction accepts Top or Bottom.
                    // Example: a Top curve passes with Horizontal but fails with the default
                    // Vertical.
                    if (lci != null && (lci.Side == (_splitDirection == SplitDirection.Vertical
                                           ? FrameSide.Right
                                           : FrameSide.Top) ||
                                       lci.Side == (_splitDirection == SplitDirection.Vertical
                                           ? FrameSide.Left
                                           : FrameSide.Bottom)))
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
        }

        return false;
    }

    public bool AllowReference(Reference refer, XYZ point)
    {
        return false;
    }
}

/// <summary>
/// Accepts panel curves with at least one non-empty guid list, without requiring a single host side
/// as the align filter does.
/// </summary>
public class RegionLayoutCurveSelectionFilterForPanel : ISelectionFilter
{
    public LayoutCurvePersistanceSchema DataSchema { get; set; }

    public RegionLayoutCurveSelectionFilterForPanel(LayoutCurvePersistanceSchema dataSchema)
    {
        DataSchema = dataSchema;
    }

    public bool AllowElement(Element element)
    {
        if (element is ModelCurve || element is FamilyInstance)
        {
            try
            {
                if (DataSchema.HasHostInfo(element))
                {
                    LayoutCurve lci = LayoutCurve.GetLayoutCurveInfoFromElement(element, DataSchema);

                    if (lci != null && (!lci.HostSideGuids.IsNullOrEmptyIList() ||
                                        !lci.MainPanelGuids.IsNullOrEmptyIList() ||
                                        !lci.SidePanelGuids.IsNullOrEmptyIList()) &&
                        lci.CurveType == LayoutCurveType.Panel)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
        }

        return false;
    }

    public bool AllowReference(Reference refer, XYZ point)
    {
        return false;
    }
}
