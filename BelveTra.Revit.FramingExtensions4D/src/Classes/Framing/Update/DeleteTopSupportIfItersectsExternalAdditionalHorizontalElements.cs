using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    /// <summary>
    /// Deletes the top support headers of the openings being framed that meet one of the given
    /// additional horizontal elements.
    /// </summary>
    public class DeleteTopSupportIfItersectsExternalAdditionalHorizontalElements
    {
        public void Delete(IEnumerable<FamilyInstance> additionalHorizontalElements)
        {
            foreach (var element in additionalHorizontalElements ?? new List<FamilyInstance>())
            {
                if (element != null && element.IsValidObject)
                {
                    OpeningUpdater.OverlayManagerSingelton?.DeleteTopSupportHeadersIfIntersectsExternalAdditionalElement(element);
                }
            }
        }
    }
}
