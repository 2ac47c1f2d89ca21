/*
 * Finds the roof that hosts a framing element. It first follows the element's stud info to its
 * frame host; failing that, it looks up the element's UniqueId in the hip/valley data stored in
 * the document. Either way, the element found is then walked up its chain of panel host GUIDs to
 * the last element that still resolves.
 */
using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley;
using BelveTra.SplitExtentions.Models;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Models;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities;
using System.Collections.Generic;
using BelveTra.ElementUtils;
using BelveTra.SplitExtentions.Persistance.Schemas;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.GirderHostRoof
{
    public class SideBeamHostRoofProvider : IValueProvider<Element, Element>
    {
        private DocumentContainer _docH;
        /// <summary>
        /// Loaded on the first call that reaches the fallback and reused on later calls. A null
        /// lookup result is not cached, so it is retried on the next call.
        /// </summary>
        List<DataStorageAndEntityAndValue<HipValleyInsertedData>> _persisted;

        public SideBeamHostRoofProvider(DocumentContainer docH)
        {
            _docH = docH;
        }

        public Element Provide(Element item)
        {
            try
            {
                Element sideBeam = StudInfo.GetStudInfoFromElement(item)?.GetFrameHostAsElement(_docH.Doc);
                Element r;
                // The fallback below runs when there is no frame host, or when resolving that host
                // hits an exception and returns null.
                if (sideBeam != null && (r = GetRoofsHostIfPossible(sideBeam)) != null) return r;
                if (_persisted == null) _persisted = HipValleyPeristance.GetAllDataStoragesWithEntities<HipValleyInsertedData>(_docH.Doc);
                if (_persisted != null)
                {
                    foreach (var el in _persisted)
                    {
                        for (int j = el.Value.InsertedHipValleyBeams.Count - 1; j >= 0; j--)
                        {
                            // The first stored entry whose beam list holds this UniqueId decides
                            // the result, even when its host cannot be resolved; later entries are
                            // not checked.
                            if (el.Value.InsertedHipValleyBeams[j].BeamUid == item.UniqueId) return GetRoofsHostIfPossible(CollectorUtils.GetElement(_docH.Doc, el.Value.HostGuid));
                        }
                    }
                }
            }
            catch { }
            // Reached when nothing matches or when any exception was swallowed.
            return null;
        }

        private Element GetRoofsHostIfPossible(Element roof)
        {
            try
            {
                if (roof != null)
                {
                    SidePanel spi = CreatedPanelPersistanceSchema.GetInfoFromElement(roof);
                    if (!string.IsNullOrWhiteSpace(spi?.HostGUID))
                    {
                        Element roofHost= CollectorUtils.GetElement(_docH.Doc, spi.HostGUID);
                        // Recursion goes on while each element names a host that exists. The chain
                        // stops at the first element with no host GUID, or whose host is missing,
                        // and that element is returned.
                        if (roofHost != null) return GetRoofsHostIfPossible(roofHost);
                        else return roof;
                    }
                    else return roof;
                }
            }
            catch { }
            return null;
        }
    }
}
