/*
 * Registers a dynamic model updater that runs when elements are added or a KEEP_READONLY_TAG
 * parameter changes. It repairs frame data on any framing hosts found among the added elements.
 * When structural framing was added together with the hosts, each host's frames are remapped to
 * the new elements through FrameCopyMapper. When only hosts were added, their frame entity is
 * deleted instead. The static AllowExecution flag switches the reaction off without unregistering.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame
{
    public class FrameCopyTriggerUpdater : IUpdater
    {
        private readonly UpdaterId _updaterId = null;
        public static bool AllowExecution = true;

        public FrameCopyTriggerUpdater(AddInId addinId)
        {
            // The fixed GUID keeps the id stable, so register and unregister, which each build a
            // fresh instance, refer to the same updater.
            _updaterId = new UpdaterId(addinId, new Guid("6E36855D-6DB7-47E7-9D7C-2093DD3F9ECF"));
        }

        public string GetAdditionalInformation()
        {
            return "Northwind Framing Updater. Monitors and fixes copies of framed elements.";
        }

        public ChangePriority GetChangePriority()
        {
            return ChangePriority.GroupsFilterables;
        }

        public UpdaterId GetUpdaterId()
        {
            return _updaterId;
        }

        public string GetUpdaterName()
        {
            return "Northwind Framing Updater";
        }

        public static void RegisterUpdater(AddInId addInId)
        {
            var updater = new FrameCopyTriggerUpdater(addInId);

            if (!UpdaterRegistry.IsUpdaterRegistered(updater.GetUpdaterId()))
            {
                // Passing true registers the updater as optional, so a document that used it can
                // be opened without this add-in.
                UpdaterRegistry.RegisterUpdater(updater, true);

                // Excluding only the invalid id matches every element, so any element addition
                // triggers Execute.
                var categoryFilter = new ExclusionFilter(new List<ElementId> { ElementId.InvalidElementId });
                UpdaterRegistry.AddTrigger(updater.GetUpdaterId(),
                    categoryFilter, Element.GetChangeTypeElementAddition());

                var paraId = new ElementId(BuiltInParameter.KEEP_READONLY_TAG);

                UpdaterRegistry.AddTrigger(updater.GetUpdaterId(),
                    categoryFilter, Element.GetChangeTypeParameter(paraId));
            }
        }

        public static void UnregisterUpdater(AddInId addInId)
        {
            var updater = new FrameCopyTriggerUpdater(addInId);
            if (UpdaterRegistry.IsUpdaterRegistered(updater.GetUpdaterId()))
            {
                UpdaterRegistry.UnregisterUpdater(updater.GetUpdaterId());
            }
        }

        public void Execute(UpdaterData data)
        {
            // Exceptions are caught here so none escapes back to Revit.
            try
            {
                if (!AllowExecution)
                {
                    return;
                }

                var updateDoc = data.GetDocument();
                // An id may resolve to null, and the category check below tolerates that.
                var textElements = GetAddedElements(data, updateDoc);

                var frameHosts = textElements.GetFrameHostFromElements();
                var frameHosts2 = frameHosts.GetFrameHostFromElements();
                var wasPatingOp = frameHosts2.Any();
                // True when any added element is in the structural framing category. This
                // separates a host copied with its framing from a host added alone.
                var opening = textElements.Any(x => x != null && x.Category != null && x.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming);
                var wasMovedOrCopied = wasPatingOp && !opening;

                if (wasPatingOp)
                {
                    if (opening)
                    {
                        foreach (HostObject frameHost in frameHosts2)
                        {
                            var frameHostTmp = new FramingHost(frameHost);

                            FrameCopyMapper.FixFramesInSelectedFrameHost(frameHostTmp, textElements);
                        }
                    }
                    else
                    {
                        // Hosts added without framing have their frame entity removed rather than
                        // remapped.
                        foreach (HostObject frameHost in frameHosts2)
                        {
                            var frameHostTmp = new FramingHost(frameHost);
                            TotalFrameUtils.DeleteEntity(frameHostTmp);
                        }
                    }
                }
            }
            catch
            {
            }
        }        

        static List<Element> GetAddedElements(UpdaterData data, Document doc)
        {
            var res = new List<Element>();
            foreach (var id in data.GetAddedElementIds())
            {
                res.Add(CollectorUtils.GetElement(doc, id));
            }
            return res;
        }
    }
}
