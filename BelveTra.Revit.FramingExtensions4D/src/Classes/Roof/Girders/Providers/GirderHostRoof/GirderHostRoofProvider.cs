/*
 * Looks up the roof that hosts a girder by asking the injected beam-to-roof provider about the
 * first beam on each side of the girder. If both sides resolve to roofs with different UniqueIds,
 * a localized warning is shown and null is returned. Otherwise whichever roof was found is
 * returned. Null is also returned when neither side resolves or any exception is thrown.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Models;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System.Linq;
using System.Windows.Forms;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.GirderHostRoof
{
    public class GirderHostRoofProvider : IValueProvider<GirderSideBeams, Element>
    {
        private DocumentContainer _docH;
        private IValueProvider<Element, Element> _beamRoofProvider;

        public GirderHostRoofProvider(DocumentContainer docH, IValueProvider<Element, Element> beamRoofProvider)
        {
            _docH = docH;
            _beamRoofProvider = beamRoofProvider;
        }

        public Element Provide(GirderSideBeams item)
        {
            try
            {
                // Only the first beam of each side's run is consulted; the rest of the run is
                // assumed to sit on the same roof.
                Element e1 = _beamRoofProvider.Provide(item.FromBeam.Beams.FirstOrDefault());
                Element e2 = _beamRoofProvider.Provide(item.ToBeam.Beams.FirstOrDefault());
                // Roofs are compared by UniqueId, so two references to the same roof element count
                // as one roof.
                if (e1 != null && e2 != null && e1.UniqueId != e2.UniqueId)
                {
                    MessageBoxUtilities.ShowMessage1(Ac.Mui.Localization.GetString("messageCannotComputeCommonPlane"), MessageBoxIcon.Exclamation, true, false);
                    return null;
                }

                if (e1 != null || e2 != null)
                {
                    // Example: if the From side resolves to a roof and the To side to null, the
                    // From roof is returned.
                    return e1 ?? e2;
                }
            }
            catch
            {

            }
            return null;
        }
    }
}
