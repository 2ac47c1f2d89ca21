/*
 * Recomputes a sheeting part's division curves in two steps when merging is enabled. Step one
 * builds profile models of the original pieces through ProfileCurveModelsProvider, giving it a
 * callback that splits the part with the NRoundsPartSpliter using the stored division curves and
 * split priority. Step two hands the stored curves and those profiles to
 * SplitCurvesAfterMergerProvider.DrawSplitCurves, whose result is returned. Unlike
 * DivisionCurvesRecalculatorByMergeTwoRoundsByPriority, nothing here catches exceptions, so they
 * reach the caller.
 */
using System.Collections.Generic;
using System.Linq;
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

public class ProfileSplitter : PartSplitter
{
    private readonly FramingHost _frameHost;
    private readonly Document _doc;
    private readonly Part _sheetingPart;
    private readonly PartOrSheathingConfiguration _sheathingConfig;
    private readonly SheathingLayout _sheathingLayout;
    private readonly List<SplittingCurve> _divisionCurves;
    private readonly SplitPriorityMode _splitPriority;
    /// <summary>
    /// Used only inside the callback given to ProfileCurveModelsProvider, and the provider decides
    /// whether it runs.
    /// </summary>
    private readonly NRoundsPartSpliter _splitter;

    public ProfileSplitter(FramingHost frameHost, Document doc, Part sheetingPart,
        PartOrSheathingConfiguration sheathingConfig, SheathingLayout sheathingLayout,
        List<SplittingCurve> divisionCurves, SplitPriorityMode splitPriority, NRoundsPartSpliter splitter) : base(doc)
    {
        _frameHost = frameHost;
        _doc = doc;
        _sheetingPart = sheetingPart;
        _sheathingConfig = sheathingConfig;
        _sheathingLayout = sheathingLayout;
        _divisionCurves = divisionCurves;
        _splitPriority = splitPriority;
        _splitter = splitter;
    }


    /// <summary>
    /// Recalculates the division curves from all profiles of the original part when merging is enabled.
    /// </summary>
    /// <returns></returns>
    public List<SplittingCurve> UpdateDivisionCurves()
    {
        // ...only if multiple panels merge is enabled...
        if (!_sheathingLayout.PartMergeType.IsMergeEnabled()) return _divisionCurves;

        //Step1: get original profile models
        ProfileCurveModelsProvider provider = new(_sheetingPart, _doc, _frameHost, () => _splitter.SplitNRounds(_sheetingPart, _divisionCurves, _splitPriority));
        List<ProfileCurveModel> originalProfileCurveModels = provider.Provide();

        //Step2: get curves when we merged single parts, but without split consideration
        BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.NRound.SplitCurvesAfterMergerProvider prepare = new(_sheetingPart, _doc, _frameHost, _sheathingConfig, _sheathingLayout);
        // The curves come only from the stored division curves and the step-one profiles, and
        // _splitPriority enters only through the step-one callback.
        List<SplittingCurve> divisionCurvesWithoutSplitConsideration = prepare.DrawSplitCurves(_divisionCurves, originalProfileCurveModels);

        return divisionCurvesWithoutSplitConsideration;
    }
}
