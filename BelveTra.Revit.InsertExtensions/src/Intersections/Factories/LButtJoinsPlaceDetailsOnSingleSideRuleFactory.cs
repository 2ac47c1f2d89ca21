/*
 * Chooses the single-side placement rule for L butt joins from the host passed to the constructor.
 * A StrColumnHost gets the column rule and any other host gets the L butt rule, each built new
 * around the given SDRule.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.Hosts;

namespace BelveTra.Revit.InsertExtensions.Intersections.Factories;

public class LButtJoinsPlaceDetailsOnSingleSideRuleFactory
{
    private readonly ElementHost _host;

    public LButtJoinsPlaceDetailsOnSingleSideRuleFactory(ElementHost host)
    {
        _host = host;
    }

    public IPlaceDetailOnConnectionSideWhenDoublePossitionEnds Create(SDRule rule)
    {
        return _host is StrColumnHost
            ? new LButtJoinsPlaceDetailsOnSingleSideColumnRule(rule)
            : new LButtJoinsPlaceDetailsOnSingleSideRule(rule);
    }
}
