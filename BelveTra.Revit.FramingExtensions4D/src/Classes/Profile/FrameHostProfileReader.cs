/*
 * Reads a framing host's outline as a CurveArray and picks the method by host kind. Curtain walls
 * go to the curtain wall calculator, and hosts whose direct frame host is a HostObject go to
 * BaseProfileManager with an optional layer plane. Other hosts are measured inside a rolled-back
 * sub-transaction with doors, sweeps and reveals removed. CalculateProfileWithOpenings reads the
 * opening analysis face directly, with no removal.
 */
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.WallUtils;
using GlobalCache = BelveTra.Revit.FramingExtensions4D.Classes.Cache.GlobalCache;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Revit.FramingExtensions4D.Classes.CurtainWall;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile.CurtainWallModel;
using System;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile {
    public static class FrameHostProfileReader {
        public static CurveArray CalculateProfile(FramingHost hostObject, Plane currentLayerPlane = null) {
            CurveArray curveArray;
            if (CurtainWallAnalyzer.IsCurtainWall(hostObject)) {
                curveArray = CurtainWallProfileCurveModelCalculator.CalculateProfile(hostObject.ParentHost);
            }
            else if (hostObject.DirectFrameHost is HostObject) {
                // The first lambda selects faces with shadow inserts; the second stores that
                // face's wall opening outlines in the global cache under the parent host's
                // UniqueId followed by "OpeningsOutlines".
                curveArray = BaseProfileManager.CalculateProfile(hostObject.ParentHost,
                   x => x.GetShadowInserts().Any(), x => GlobalCache.CacheManager.Set(hostObject.ParentHost.UniqueId + "OpeningsOutlines",
                       (x as Face).GetWallOpeningsOutlines(hostObject.ParentHost)),
                   currentLayerPlane);
            }
            else {
                CurveArray defaultCurveArray = new CurveArray();
                try {
                    // Door-category inserts of the parent host and merged parent hosts are
                    // deleted, the wall's sweeps and reveals are removed, and the document is
                    // regenerated before the face is read. The sub-transaction is then rolled back
                    // and the document regenerated again, so the model and its geometry are
                    // restored. A Revit SubTransaction can only start inside an open transaction.
                    var hostinserts = BaseProfileManager.GetHostObjectInserts(hostObject.ParentHost, true);
                    var inserts = hostinserts.ToList();
                    inserts.AddRange(hostObject.GetMergedParentHostsWithoutMainInserts());
                    SubTransaction tr = new SubTransaction(hostObject.Document);
                    tr.Start();
                    try {
                        foreach (var id in inserts) {
                            var e = CollectorUtils.GetElement(hostObject.Document, id);
                            if (e?.Category != null && e.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors) {
                                e.DeleteElement();
                            }
                        }
                        (hostObject.ParentHost as Wall).RemoveSweepsAndReveals(false);
                        hostObject.Document.RegenerateDocument();
                        defaultCurveArray = BaseProfileManager.CalculateProfile(hostObject.GetFaceForOpeningAnalysis());
                        if (tr.GetStatus() == TransactionStatus.Started) {
                            tr.RollBack();
                        }
                        hostObject.Document.RegenerateDocument();
                    }
                    catch (Exception) {
                        tr.RollBack();
                        hostObject.Document.RegenerateDocument();
                    }
                }
                catch { }
                // On failure the empty array stays the result; currentLayerPlane is not used on
                // this path.
                curveArray = defaultCurveArray;
            }
            return curveArray;
        }
        /// <summary>
        /// Unlike CalculateProfile, nothing is deleted and no sub-transaction is opened; the layer
        /// plane reaches the face only when one is given.
        /// </summary>
        public static CurveArray CalculateProfileWithOpenings(FramingHost hostObject, Plane currentLayerPlane = null)
        {
            if (CurtainWallAnalyzer.IsCurtainWall(hostObject))
            {
                return CurtainWallProfileCurveModelCalculator.CalculateProfile(hostObject.ParentHost);
            }
            else if (hostObject.DirectFrameHost is HostObject)
            {
                // The analysis face keeps its inserts, so openings cut into its edge stay in the
                // outer loop.
                return BaseProfileManager.CalculateProfile(hostObject.GetFaceForOpeningAnalysis(currentLayerPlane != null, currentLayerPlane));
            }
            else return BaseProfileManager.CalculateProfile(hostObject.GetFaceForOpeningAnalysis());
        }
    }
}
