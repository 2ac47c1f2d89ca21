// Stand-in for the Revit host (RevitAPI): dynamic model updaters. UpdaterRegistry keeps the registered
// updaters and their triggers in memory; the stand-in host does not follow changes, so whoever plays the
// host hands a transaction's changes to ExecuteUpdaters before committing it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Registered updaters and their triggers are kept in two static dictionaries keyed by
    /// UpdaterId. Its equality compares only the updater GUID, so ids with the same GUID under
    /// different add-ins count as one updater.
    /// </summary>
    public class AddInId
    {
        private readonly Guid _guid;
        public AddInId(Guid guid) { _guid = guid; }
        public Guid GetGUID() => _guid;
    }

    public class UpdaterId
    {
        private readonly AddInId _addInId;
        private readonly Guid _guid;
        public UpdaterId(AddInId addInId, Guid guid) { _addInId = addInId; _guid = guid; }
        public AddInId GetAddInId() => _addInId;
        public Guid GetGUID() => _guid;
        public override bool Equals(object obj) => obj is UpdaterId other && other._guid == _guid;
        public override int GetHashCode() => _guid.GetHashCode();
    }

    public enum ChangePriority
    {
        GridsLevelsReferencePlanes, Annotations, Views, FloorsRoofsStructuralWalls, DoorsOpeningsWindows,
        RoomsSpacesZones, Structure, MEPAccessoriesFittingsSegmentsWires, MEPCalculations, MEPSystems,
        MEPFixtures, InteriorWalls, FreeStandingComponents, GroupsFilterables
    }

    public interface IUpdater
    {
        void Execute(UpdaterData data);
        string GetAdditionalInformation();
        ChangePriority GetChangePriority();
        UpdaterId GetUpdaterId();
        string GetUpdaterName();
    }

    /// <summary>What change of an element triggers an updater; the names say which.</summary>
    public class ChangeType
    {
        public IList<string> Kinds { get; }
        internal ChangeType(params string[] kinds) { Kinds = kinds.ToList(); }
        public static ChangeType ConcatenateChangeTypes(ChangeType changeType1, ChangeType changeType2) =>
            new ChangeType(changeType1.Kinds.Concat(changeType2.Kinds).ToArray());
    }

    public partial class Element
    {
        public static ChangeType GetChangeTypeAny() => new ChangeType("Any");
        public static ChangeType GetChangeTypeGeometry() => new ChangeType("Geometry");
        public static ChangeType GetChangeTypeElementAddition() => new ChangeType("Addition");
        public static ChangeType GetChangeTypeElementDeletion() => new ChangeType("Deletion");
        public static ChangeType GetChangeTypeParameter(ElementId parameterId) => new ChangeType("Parameter " + parameterId);
    }

    /// <summary>What the registry tells of a registered updater.</summary>
    public class UpdaterInfo
    {
        public string UpdaterName { get; internal set; }
        public string AdditionalInformation { get; internal set; }
    }

    public static class UpdaterRegistry
    {
        private static readonly Dictionary<UpdaterId, IUpdater> Updaters = new Dictionary<UpdaterId, IUpdater>();
        private static readonly Dictionary<UpdaterId, List<(Func<ElementId, Document, bool> Passes, ChangeType Change)>> Triggers = new Dictionary<UpdaterId, List<(Func<ElementId, Document, bool>, ChangeType)>>();

        public static void RegisterUpdater(IUpdater updater) => RegisterUpdater(updater, false);
        public static void RegisterUpdater(IUpdater updater, bool isOptional)
        {
            if (Updaters.ContainsKey(updater.GetUpdaterId()))
                throw new Exceptions.ArgumentException("The updater is already registered.");
            Updaters[updater.GetUpdaterId()] = updater;
            Triggers[updater.GetUpdaterId()] = new List<(Func<ElementId, Document, bool>, ChangeType)>();
        }
        /// <summary>
        /// Like the other overloads that take a Document, this one ignores it. The updater is
        /// registered, looked up and unregistered for every document, where Revit keeps
        /// registration per document.
        /// </summary>
        public static void RegisterUpdater(IUpdater updater, Document document, bool isOptional) => RegisterUpdater(updater, isOptional);

        public static bool IsUpdaterRegistered(UpdaterId id) => Updaters.ContainsKey(id);
        public static IList<UpdaterInfo> GetRegisteredUpdaterInfos() => Updaters.Values.Select(u => new UpdaterInfo { UpdaterName = u.GetUpdaterName(), AdditionalInformation = u.GetAdditionalInformation() }).ToList();
        public static bool IsUpdaterRegistered(UpdaterId id, Document document) => IsUpdaterRegistered(id);

        public static void UnregisterUpdater(UpdaterId id) { Updaters.Remove(id); Triggers.Remove(id); }
        public static void UnregisterUpdater(UpdaterId id, Document document) => UnregisterUpdater(id);

        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change) => AddTrigger(id, (e, d) => d.GetElement(e) is Element x && filter.PassesFilter(x), change);
        public static void AddTrigger(UpdaterId id, Document document, ElementFilter filter, ChangeType change) => AddTrigger(id, (e, d) => d == document && d.GetElement(e) is Element x && filter.PassesFilter(x), change);
        public static void AddTrigger(UpdaterId id, Document document, ICollection<ElementId> elements, ChangeType change) => AddTrigger(id, (e, d) => d == document && elements.Contains(e), change);

        private static void AddTrigger(UpdaterId id, Func<ElementId, Document, bool> passes, ChangeType change)
        {
            if (!Triggers.ContainsKey(id))
                throw new Exceptions.ArgumentException("The updater is not registered.");
            Triggers[id].Add((passes, change));
        }

        /// <summary>Host side: runs each registered updater once when one of its triggers matches a changed element
        /// (a deleted element is matched by its id only, as it is gone).</summary>
        public static void ExecuteUpdaters(UpdaterData data)
        {
            var ids = data.GetAddedElementIds().Concat(data.GetModifiedElementIds()).Concat(data.GetDeletedElementIds()).ToList();
            // Each matching updater gets the same UpdaterData holding every changed id, where
            // Revit gives each updater only the ids that triggered it. Updaters run in the
            // dictionary's order, and GetChangePriority is never read.
            foreach (var entry in Updaters.ToList())
                if (Triggers[entry.Key].Any(t => ids.Any(e => data.IsChangeTriggered(e, t.Change) && (data.GetDeletedElementIds().Contains(e) || t.Passes(e, data.GetDocument())))))
                    entry.Value.Execute(data);
        }

    }
}
