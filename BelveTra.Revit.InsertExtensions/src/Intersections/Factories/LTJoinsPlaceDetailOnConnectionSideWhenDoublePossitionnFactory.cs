/*
 * Chooses the single-side detail placement rule for a host and wraps the given rule in it; the
 * factory keeps the host from construction and builds a new rule object on each Create call.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.Hosts;

namespace BelveTra.Revit.InsertExtensions.Intersections.Factories
{
    public class LTJoinsPlaceDetailOnConnectionSideWhenDoublePossitionnFactory
    {
        private readonly ElementHost _host;


        public LTJoinsPlaceDetailOnConnectionSideWhenDoublePossitionnFactory(ElementHost host)
        {
            _host = host;
        }


        public IPlaceDetailOnConnectionSideWhenDoublePossition Create(SDRule rule)
        {
            // Column and structural framing hosts get the column variant; any other host,
            // including a null one, falls through to the left/right variant.
            if (_host is StrColumnHost || _host is StructuralFramingHost)
                return new LtJoinsPlaceDetailsOnSingleSideColumnRule(rule);
            return new LtJoinsLeftRightPlaceDetailsOnSingleSideRule(rule);
        }
    }
}
