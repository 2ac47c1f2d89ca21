/*
 * Picks the inserter for a host by its runtime type. Fabrication hosts get a
 * FabricationPartInserter, MEP hosts whose IsVertical() returns true get a VerticalMepInserter,
 * and all other hosts get a plain DetailInserter. The rule is passed only to the first two.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.Hosts;
using BelveTra.Revit.InsertExtensions.Model.Interfaces;

namespace BelveTra.Revit.InsertExtensions.Insertion.Inserters
{
    public static class DetailInserterFactory
    {
        public static IDetailInserter Create(ElementHost elementHost, IDetailsLayouter detailLayouter, SDRule rule)
        {
            // The fabrication check comes first, so a fabrication host never reaches the vertical
            // MEP branch even if it is also a MepHost.
            if (elementHost is FabricationMepHost)
            {
                return new FabricationPartInserter(elementHost, detailLayouter, rule);
            }
            else if (elementHost is MepHost && (elementHost as MepHost).IsVertical())
            {
                return new VerticalMepInserter(elementHost, detailLayouter, rule);
            }
            else return new DetailInserter(elementHost, detailLayouter);
        }
    }
}
