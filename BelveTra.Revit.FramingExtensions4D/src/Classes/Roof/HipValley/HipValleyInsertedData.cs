/*
 * Tracks the hip and valley beams placed in a Revit document for one host element and
 * compound-structure layer, and stores itself as XML in a DataStorage entity through
 * HipValleyPeristance. Cleanup runs at several levels. DeleteWithInvalidHostUid removes whole
 * records whose host is gone, DeleteAlreadyExisting clears beams of matching stored records, and
 * DeleteBeamsWithInvalidFaceInfo and DeleteEqualBeam prune single beams. Beams are tracked in two
 * lists, a plain id list and a per-beam list, and DeleteAllBeams deletes from both. Most methods
 * catch and discard every exception.
 */
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PersistanceUtils;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley
{
    public class HipValleyInsertedData
    {
        /// <summary>
        /// Compared in IsEqual, where a blank value on a Frame layer request matches any layer guid
        /// passed in.
        /// </summary>
        public string CompoundStructureLayerGuid { get; set; }

        /// <summary>
        /// Excluded from the XML so serialization skips the Revit element.
        /// </summary>
        [XmlIgnore]
        public DataStorage Ds { get; set; }
        private string _hostGuid = string.Empty;


        /// <summary>
        /// IsEqual compares this by plain string equality, and HostStillExists looks the element up
        /// by it.
        /// </summary>
        public string HostGuid
        {
            get { return _hostGuid; }
            set { _hostGuid = value; }
        }

        /// <summary>
        /// Plain list of element ids. Within this class only ObsoletedDelete reads it, deleting
        /// each listed element.
        /// </summary>
        private List<string> _insertedBeams = new List<string>();

        public List<string> InsertedBeams
        {
            get { return _insertedBeams; }
            set { _insertedBeams = value; }
        }

        /// <summary>
        /// Per-beam records with type, faces and insert position. The filtered and face-based
        /// deletions work on this list, and the initializer keeps it non-null on a new instance.
        /// </summary>
        public List<HipValleyBeamInsertedData> InsertedHipValleyBeams { get; set; } = new List<HipValleyBeamInsertedData>();

        public HipValleyInsertedData()
        {
                
        }


        /// <summary>
        /// Writes this record as XML into the given storage element, replacing any earlier value
        /// under the same key. Revit requires an open transaction for this change.
        /// </summary>
        public void Persist(Document doc, DataStorage dataStorage)
        {
            HipValleyPeristance.Persist(doc, this, dataStorage);
        }

        /// <summary>
        /// Iterates all elements of type InsertedBeams and check its HostUid is valid
        /// If it is not valid it deletes the element from dosument
        /// </summary>
        /// <param name="doc"></param>
        public static void DeleteWithInvalidHostUid(Document doc)
        {
           // Each entry pairs the decoded record with its storage element, so both can be deleted
           // together. A record that could not be decoded has a null Value, which throws inside
           // the inner try, so that entry is skipped.
           var exists = HipValleyPeristance.GetAllDataStoragesWithEntities<HipValleyInsertedData>(doc);

            try
            {
                // Walks backwards so RemoveAt does not shift entries not yet visited.
                for (int i = exists.Count - 1; i >= 0; i--)
                {

                    var existing = exists[i];
                    try
                    {
                        if (!existing.Value.HostStillExists(doc))
                        {
                            DeleteFromProject(doc, existing);
                            exists.RemoveAt(i);
                        }
                    }
                    catch { }

                }
            }
            catch { }
        }

        /// <summary>
        /// Deletes every tracked beam, with no filter because the predicate is null, then deletes
        /// the storage element. DeleteAllBeams swallows its own failures, so the storage is deleted
        /// even when beam deletion fails.
        /// </summary>
        private static void DeleteFromProject(Document doc, DataStorageAndEntityAndValue<HipValleyInsertedData> existing)
        {
            try
            {
                existing.Value.DeleteAllBeams(doc, null);
                DocumentUtils.DeleteElement(doc, existing.StorageAndEntity.DataStorage);
            }
            catch { }
        }

        /// <summary>
        /// Scans every stored record, not only this one, for those with this instance's HostGuid
        /// and the given layer, and deletes their beams that pass the filter. The stored records
        /// themselves are not rewritten here.
        /// </summary>
        public void DeleteAlreadyExisting(Document doc, System.Predicate<RoofBeamType> roofBeamTypeFilter, string compoundStructureLayerGuid, FrameLayerType frameLayerType)
        {
            var exists = HipValleyPeristance.GetAllPersisted<HipValleyInsertedData>(doc);
            foreach (HipValleyInsertedData existing in exists)
            {
                if (existing.IsEqual(HostGuid, compoundStructureLayerGuid, frameLayerType))
                {
                    existing.DeleteAllBeams(doc, roofBeamTypeFilter);
                }
            }
        }

        /// <summary>
        /// Deletes the plain-list ids first, then each per-beam record whose type passes the
        /// filter, and a null filter matches every type. Neither list is changed, and any exception
        /// ends the pass silently.
        /// </summary>
        public void DeleteAllBeams(Document doc, System.Predicate<RoofBeamType> roofBeamTypeFilter)
        {
            try
            {
                ObsoletedDelete(doc);
                foreach (var x in InsertedHipValleyBeams)
                {
                    var isMatch = roofBeamTypeFilter == null || roofBeamTypeFilter(x.BeamType);
                    if (isMatch)
                    {
                        DocumentUtils.DeleteElement(doc, x.BeamUid);
                    }
                }
            }
            catch { }
        }

        public void DeleteBeamsWithInvalidFaceInfo(Document doc, System.Predicate<RoofBeamType> roofBeamTypeFilter)
        {
            try
            {
                // Iterates from the end so RemoveAt keeps the remaining indices valid. Only beams
                // of a matching type whose face no longer resolves lose both their element and
                // their entry.
                for (int z = InsertedHipValleyBeams.Count - 1; z >= 0; z--)
                {
                    var x = InsertedHipValleyBeams[z];

                    var isMatch = roofBeamTypeFilter == null || roofBeamTypeFilter(x.BeamType);
                    if (isMatch)
                    {
                        var isValid = IsFaceInfoValid(doc, x);
                        if (!isValid)
                        {
                            DocumentUtils.DeleteElement(doc, x.BeamUid);
                            InsertedHipValleyBeams.RemoveAt(z);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Blank guids are skipped, so a beam with only a right face is judged by that face alone,
        /// and a beam with no faces counts as valid. A string that fails to parse counts as a
        /// missing face.
        /// </summary>
        private static bool IsFaceInfoValid(Document doc, HipValleyBeamInsertedData insertedBeam)
        {
            var isValid = true;

            if (!string.IsNullOrWhiteSpace(insertedBeam.LeftFaceGuid))
            {
                var rf = ParseReference(doc, insertedBeam.LeftFaceGuid);
                if (rf == null || CollectorUtils.GetElement(doc, rf) == null)
                {
                    isValid = false;
                }
            }

            if (!string.IsNullOrWhiteSpace(insertedBeam.RightFaceGuid))
            {
                var rf = ParseReference(doc, insertedBeam.RightFaceGuid);
                if (rf == null || CollectorUtils.GetElement(doc, rf) == null)
                {
                    isValid = false;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Returns null instead of throwing when the string is not a valid stable representation in
        /// this document.
        /// </summary>
        private static Reference ParseReference(Document doc, string stableRepresentation)
        {
            Reference r = null;
            try
            {
                r = Reference.ParseFromStableRepresentation(doc, stableRepresentation);
            }
            catch { }

            return r;
        }

        /// <summary>
        /// Removes each tracked beam that matches the given beam by type, face pair and insert
        /// position, deleting both the element and its entry. With deletePinned false, pinned beams
        /// stay in the document and in the list. A null beam does nothing.
        /// </summary>
        public void DeleteEqualBeam(RoofBeamM beam, Document doc, HipValleyBeamInsertedPossition insertPossition, bool deletePinned = true)
        {
            try
            {
                if (beam != null)
                {
                    for (int i = InsertedHipValleyBeams.Count - 1; i >= 0; i--)
                    {
                        var insertedBeam = InsertedHipValleyBeams[i];
                        var isMatchingBeam = IsFaceInfoEqual(beam, insertedBeam, insertPossition);
                        if (isMatchingBeam)
                        {
                            var mayDelete = true;
                            if (!deletePinned)
                            {
                                if (doc?.GetElement(insertedBeam.BeamUid)?.Pinned == true)
                                {
                                    mayDelete = false;
                                }
                            }
                            if (mayDelete)
                            {
                                DocumentUtils.DeleteElement(doc, insertedBeam.BeamUid);
                                InsertedHipValleyBeams.RemoveAt(i);
                            }
                        }
                    }
                }
            }
            catch { }
        }

        private static bool IsFaceInfoEqual(RoofBeamM beam, HipValleyBeamInsertedData insertedBeam, HipValleyBeamInsertedPossition insertPossition)
        {
            var retVal = false;
            if (insertedBeam.BeamType == beam.RoofbeamType)
            {
                // A side without a face is compared as an empty string.
                var leftFaceGuid = "";
                if (beam.LeftFace != null)
                {
                    leftFaceGuid = beam.LeftFace.Guid;
                }
                var rightFaceGuid = "";
                if (beam.RightFace != null)
                {
                    rightFaceGuid = beam.RightFace.Guid;
                }


                // Either orientation counts: a record with left A and right B matches a beam with
                // left B and right A.
                retVal = (insertedBeam.LeftFaceGuid == leftFaceGuid && insertedBeam.RightFaceGuid == rightFaceGuid) ||
                         (insertedBeam.RightFaceGuid == leftFaceGuid && insertedBeam.LeftFaceGuid == rightFaceGuid);

                //let the default value in configurations to override and match any values
                retVal = retVal && (insertPossition == HipValleyBeamInsertedPossition.ReplaceMeOrIfMultipleAlongHidden || insertPossition == insertedBeam.InsertPossition);
            }
            return retVal;
        }

        /// <summary>
        /// Runs only when both the document and the list are non-null, and the list is not cleared
        /// afterwards.
        /// </summary>
        public void ObsoletedDelete(Document doc)
        {
            if (doc != null && _insertedBeams != null)
            {
                foreach (string x in _insertedBeams)
                {
                    DocumentUtils.DeleteElement(doc, x);
                }
            }
        }

        /// <summary>
        /// Checks the host id first, then requires an equal layer guid, or a Frame request against
        /// a record stored with a blank layer guid. For example, a record (host H, layer blank)
        /// called with (H, L1, Frame) gives true, while the same call with another layer type gives
        /// false.
        /// </summary>
        public bool IsEqual(string hostUid, string compoundStructureLayerGuid, FrameLayerType frameLayerType)
        {
            if (HostGuid == hostUid)
            {
                if (CompoundStructureLayerGuid == compoundStructureLayerGuid)
                {
                    return true;
                }
                else if(frameLayerType == FrameLayerType.Frame && string.IsNullOrWhiteSpace(CompoundStructureLayerGuid))
                {
                    //This situation occurs if user changes the default value in the configuration window.
                    //Configuration dafult value of insert possition is set to differnet as the default value in last settings (using this mehod) 
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false when HostGuid no longer resolves to an element in the document.
        /// </summary>
        public bool HostStillExists(Document doc)
        {
            var existing = CollectorUtils.GetElement(doc, HostGuid);

            return existing != null;
        }
    }
}
