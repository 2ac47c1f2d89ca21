/*
 * Recomputes a sheeting part's division curves to account for merging of its pieces when the
 * layout's PartMergeType enables merging. It first gets profile models of the part's original
 * pieces from ProfileCurveModelsProvider, handing it the splitParts callback, then passes the
 * input curves and those profiles to SplitCurvesAfterMergerProvider.DrawSplitCurves. Any failure
 * returns the input curves unchanged.
 */
using System;
using System.Collections.Generic;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Merge;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.NRound;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split;

public class DivisionCurvesRecalculatorByMergeTwoRoundsByPriority
{
    private readonly FramingHost _frameHost;
    private readonly Document _doc;
    private readonly SheathingLayout _sheathingLayout;
    private readonly PartOrSheathingConfiguration _sheathingConfig;
    /// <summary>
    /// Handed to ProfileCurveModelsProvider, which decides whether and when to call it.
    /// </summary>
    private Action _splitParts;

    public DivisionCurvesRecalculatorByMergeTwoRoundsByPriority(FramingHost frameHost, SheathingLayout sheathingLayout,
        PartOrSheathingConfiguration sheathingConfig, Action splitParts)
    {
        _frameHost = frameHost;
        _doc = frameHost.Document;
        _sheathingLayout = sheathingLayout;
        _sheathingConfig = sheathingConfig;
        _splitParts = splitParts;
    }

    public List<SplittingCurve> GetDivisionCurveAfterMergeTwoRoundsByPriority(Part part,
        List<SplittingCurve> divisionCurves)
    {   
        try
        {
            // With merging disabled, the input list itself is returned, not a copy.
            if (!_sheathingLayout.PartMergeType.IsMergeEnabled()) return divisionCurves;

            // ...take profile models for original parts
            List<ProfileCurveModel> profileModels = GetProfileModelsFromDivisionCurves(part);

            SplitCurvesAfterMergerProvider provider = new(part, _doc, _frameHost, _sheathingConfig, _sheathingLayout);
            return provider.DrawSplitCurves(divisionCurves, profileModels);
        }
        catch
        {
            // ...if error then return original division curves...
            return divisionCurves;
        }
    }

    private List<ProfileCurveModel> GetProfileModelsFromDivisionCurves(Part part)
    {
        try
        {
            ProfileCurveModelsProvider provider = new(part, _doc, _frameHost, _splitParts);
            return provider.Provide();
        }
        catch
        {
            // A failure here yields an empty list, which is still passed on to DrawSplitCurves
            // rather than ending the recalculation.
            return new List<ProfileCurveModel>();
        }
    }
}
