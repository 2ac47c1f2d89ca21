/*
 * Chooses the single-side placement rule for T butt joins from the stored host. StrColumnHost
 * hosts share the L butt column rule, and any other host gets
 * ButJoinsPlaceDetailsOnSingleSideRule, built new around the given SDRule.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.Hosts;


namespace BelveTra.Revit.InsertExtensions.Intersections.Factories;

public class TButtJoinsPlaceDetailsOnSingleSideRuleFactory
{
    private readonly ElementHost _host;

    public TButtJoinsPlaceDetailsOnSingleSideRuleFactory(ElementHost host)
    {
        _host = host;
    }

    public IPlaceDetailOnConnectionSideWhenDoublePossitionEnds Create(SDRule rule)
    {
        return _host is StrColumnHost
            ? new LButtJoinsPlaceDetailsOnSingleSideColumnRule(rule)
            : new ButJoinsPlaceDetailsOnSingleSideRule(rule);
    }
}
