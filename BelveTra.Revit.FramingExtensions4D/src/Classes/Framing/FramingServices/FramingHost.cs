/*
 * Builds and holds a local frame of vectors for an element used as a framing host. Construction
 * records the element, its parent host object and its document, then calls
 * SetSmartViewElementMainVectors. That method picks the frame from the element's kind: rebar
 * normals, a reinforcement's host, a family instance's facing and hand orientations, stair run or
 * railing path lines, or the location line. The Fv getter builds vectors from the parent host when
 * none were set. The query methods use the frame and the parent host to find opening-analysis
 * faces, the slope, categories and merged-part hosts.
 */
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using FabricSheet = Autodesk.Revit.DB.Structure.FabricSheet;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices
{
    public class FramingHost
    {
        /// <summary>
        /// Backing field for Fv. It stays null until a constructor, SetSmartViewElementMainVectors
        /// or the lazy getter assigns it.
        /// </summary>
        private FrameVectors _fv;

        public FramingHost(Element frameHost)
        {
            // ParentHost is set before the vector call, because SetSmartViewElementMainVectors
            // reads it to decide whether vectors must be computed.
            this.ParentHost=HostObjectUtilities.GetParentHostObject(frameHost);
            this.DirectFrameHost= frameHost;
            this.Document = frameHost.Document;
            UniqueId = this.DirectFrameHost.UniqueId;

            FramingHost.SetSmartViewElementMainVectors(this, Document);
        }

        public FramingHost(Autodesk.Revit.DB.Structure.Truss frameHost)
        {
            this.DirectFrameHost = frameHost;
            this.Document = frameHost.Document;
            this.UniqueId = this.DirectFrameHost.UniqueId;

            // ParentHost is not assigned for trusses, so GetParentHostOrMainElement returns the
            // truss itself.
            var zVector = (this.DirectFrameHost as Autodesk.Revit.DB.Structure.Truss).GetVectorOfElementLocationLine().Normalize();
            // Crossing with BasisZ gives a vector perpendicular to both the location line and
            // vertical, so it is horizontal.
            var xVector = zVector.CrossProduct(Autodesk.Revit.DB.XYZ.BasisZ).Normalize();

            _fv = new FrameVectors(FrameVectorBase.Create(xVector, zVector, Autodesk.Revit.DB.XYZ.BasisZ));

            FramingHost.SetSmartViewElementMainVectors(this, Document);
        }

        public Element DirectFrameHost { get; set; }

        public HostObject ParentHost { get; set; }
        public Element GetParentHostOrMainElement() => ParentHost??DirectFrameHost;

        public Document Document { get; set; }

        public FrameVectors Fv
        {
            get
            {
                // Lazy fallback: vectors come from ParentHost only when nothing has assigned _fv.
                if (_fv == null)
                {
                    _fv = new FrameVectors(ParentHost);
                }

                return _fv;
            }
            set => _fv = value;
        }

        public string UniqueId { get; set; }

        public Face GetFaceForOpeningAnalysis(bool useCurrentLayerCenter = false, Plane currentLayerFrame = null)
        {
            // Host objects use the parent host's own opening face, optionally re-cut at a layer
            // plane. Other elements use their largest face along the frame normal.
            if (this.DirectFrameHost is HostObject)
            {
                // The plane cut is tried only when both the flag and a plane are given. If the cut
                // returns null, the default face below is used.
                if (useCurrentLayerCenter && currentLayerFrame != null)
                {
                    var reintersectedFace = new ReintersectOnLayerByPlane().
                        CutWithPlaneGetTopFace(this.ParentHost, currentLayerFrame);
                    if (reintersectedFace != null)
                    {
                        return reintersectedFace;
                    }
                }

                // The as cast returns null when the face is not a PlanarFace.
                return this.ParentHost.
                    GetFaceForOpeningAnalysis() as PlanarFace;
            }

            return this.DirectFrameHost.GetBiggestFaceByDirection(this.Fv.Normal, true);
        }

        public bool IsPart()
        {
            return this.DirectFrameHost is Part;
        }

        public void GetAllPartMergedHosts()
        {
            if (IsPart() is bool b && b && this.DirectFrameHost as Part is Part part)
            {
                if (PartUtils.IsMergedPart(part))
                {
                    var parentHosts = GetMergedParentHostsWithoutMain();
                }

            }
        }

        /// <summary>
        /// Category checks use the parent host rather than the direct element, so a part reports
        /// its host's category.
        /// </summary>
        public bool IsFloorRoof()
        {
            return this.ParentHost.IsElementOfCategory(BuiltInCategory.OST_Floors,
                BuiltInCategory.OST_Roofs);
        }

        public bool IsWall()
        {
            return this.ParentHost.IsElementOfCategory(BuiltInCategory.OST_Walls);
        }

        public bool IsSlabShapeEditedAndFrameHorizontally()
        {
            return HostObjectUtilities.IsSlabShapeEditedAndFrameHorizontally(this.ParentHost);
        }


        /// <summary>
        /// Takes the angle between BottomToTop with its Z set to 0 and BottomToTop itself. Any
        /// exception from the geometry helpers gives 0 instead of propagating.
        /// </summary>
        public double GetFrameHostSlope()
        {
            try
            {
                return this.Fv.BottomToTop.GetXYZWithZ(0).GetRealAngle(this.Fv.BottomToTop);
            }
            catch
            {
                return 0;
            }

        }


        public List<Element> GetMergedParentHostsWithoutMain()
        {
            try
            {
                // Maps each merged part to its host, removes duplicates by Id, then drops the main
                // ParentHost. Any failure, including a DirectFrameHost that is not a Part, gives
                // an empty list.
                return PartUtils.GetMergedParts(this.DirectFrameHost as Part).
                    Select(x => (Document.GetElement(x) as Part).GetPartsHost()).DistinctByExt(x => x.Id).
                    Where(x => x.Id != this.ParentHost.Id).ToList();
            }
            catch
            {
                return new List<Element>();
            }
        }


        public List<ElementId> GetMergedParentHostsWithoutMainInserts()
        {
            var ids = new List<ElementId>();
            // If one host throws part-way through the loop, the ids already added are still
            // returned.
            try
            {
                foreach (var element in GetMergedParentHostsWithoutMain())
                {
                    ids.AddRange(BaseProfileManager.GetHostObjectInserts(element as HostObject, true));
                }
            }
            catch
            {
            }

            return ids;
        }

        public static void SetSmartViewElementMainVectors(FramingHost framingHost, Document doc)
        {
            // Because && short-circuits, the Fv getter runs here only when ParentHost is non-null.
            // Fv.Normal is checked only when both ParentHost and Fv exist. Any other case
            // recomputes the vectors.
            if (!(framingHost.ParentHost != null && framingHost.Fv != null) || framingHost.Fv.Normal == null)
            {
                var element = framingHost.DirectFrameHost;

                var zVector = XYZ.Zero;
                var xVector = XYZ.Zero;

                if (element is PathReinforcement || element is AreaReinforcement || element is FabricSheet || element is Rebar ||
                    element is RebarInSystem)
                {
                    // Rebar types return early with a frame built from their normal. Other
                    // reinforcement types borrow their host's frame or fall through using that
                    // host.
                    var rebarInSystem = element as RebarInSystem;

                    if (rebarInSystem != null)
                    {
                        var normal = rebarInSystem.Normal;

                        // A vertical normal in either direction would give a zero cross product
                        // with BasisZ, so BasisY replaces it. This keeps the second vector
                        // non-zero.
                        if (normal.IsVectorsEqualAnySide(Autodesk.Revit.DB.XYZ.BasisZ))
                            normal = Autodesk.Revit.DB.XYZ.BasisY;

                        // Example: normal (1,0,0) gives BasisZ × normal = (0,1,0) as the second
                        // vector.
                        framingHost.Fv = new FrameVectors(FrameVectorBase.Create(normal, Autodesk.Revit.DB.XYZ.BasisZ.CrossProduct(normal), Autodesk.Revit.DB.XYZ.BasisZ));
                        return;
                    }
                    else
                    {
                        var rebar = element as Rebar;

                        if (rebar != null)
                        {
                            // Same rule as RebarInSystem, with the normal taken from RebarUtils.
                            var bestRebarNormal = RebarUtils.GetRebarNormal(rebar);

                            if (bestRebarNormal.IsVectorsEqualAnySide(Autodesk.Revit.DB.XYZ.BasisZ))
                                bestRebarNormal = Autodesk.Revit.DB.XYZ.BasisY;

                            var bestRebarXDirection =
                                Autodesk.Revit.DB.XYZ
                                    .BasisZ.CrossProduct(bestRebarNormal);

                            var frameVectors = FrameVectorBase.Create(
                                bestRebarNormal,
                                bestRebarXDirection,
                                Autodesk.Revit.DB.XYZ.BasisZ);

                            framingHost.Fv = new FrameVectors(frameVectors);
                            return;
                        }
                        else
                        {
                            // Path reinforcement, area reinforcement and fabric sheets reach this
                            // point. A fabric sheet without GetHost is looked up through its
                            // HostId.
                            var parentHost = element.GetHost();

                            if (parentHost == null)
                            {
                                if (element as FabricSheet is FabricSheet fabricSheet)
                                {
                                    var hostId = fabricSheet.HostId;
                                    if (hostId != null)
                                    {
                                        var host = doc.GetElement(hostId);
                                        parentHost = host;
                                    }
                                }
                            }

                            if (parentHost != null)
                            {
                                // Building a FramingHost for the parent runs this method again on
                                // the parent. Its frame is adopted only when it has a normal.
                                var parentFramingHost = new FramingHost(parentHost);

                                if (parentFramingHost.Fv != null &&
                                    parentFramingHost.Fv.Normal != null)
                                {
                                    framingHost.Fv = parentFramingHost.Fv;
                                    return;
                                }
                                else
                                {
                                    // Otherwise the parent host replaces the element for the
                                    // fallbacks below. With no parent, the reinforcement element
                                    // itself is used.
                                    element = parentHost;
                                }
                            }
                        }
                    }
                }

                var familyInstance = element as FamilyInstance;

                if (familyInstance != null)
                {
                    // Example: facing (0,1,0) gives x = (0,-1,0) × BasisZ = (-1,0,0). The up
                    // vector x × z is then (0,0,-1), which passes the check below.
                    zVector = (element as FamilyInstance).FacingOrientation;
                    xVector = zVector.Negate().CrossProduct(Autodesk.Revit.DB.XYZ.BasisZ);

                    // A vertical facing makes the cross product zero, so the hand orientation
                    // becomes x and z is derived from it.
                    if (xVector.IsAlmostEqualTo(Autodesk.Revit.DB.XYZ.Zero, 0.000001))
                    {
                        xVector = (element as FamilyInstance).HandOrientation;
                        zVector = xVector.Negate().CrossProduct(Autodesk.Revit.DB.XYZ.BasisZ);
                    }

                    var upVector = xVector.CrossProduct(zVector);
                    // If x and z do not span a horizontal plane, the frame is rebuilt from the
                    // hand orientation, with z = BasisZ × x.
                    if (!upVector.IsAlmostEqualTo(Autodesk.Revit.DB.XYZ.BasisZ) &&
                        !upVector.IsAlmostEqualTo(Autodesk.Revit.DB.XYZ.BasisZ.Negate()))
                    {
                        xVector = VectorUtils.Get2DVector(familyInstance.HandOrientation);
                        zVector = Autodesk.Revit.DB.XYZ.BasisZ.CrossProduct(xVector);
                    }
                }
                else if (element is Autodesk.Revit.DB.Architecture.Stairs)
                {
                    // The loop overwrites the vectors on each match. The last stairs run whose
                    // first path curve is a Line decides the frame.
                    var eFilter = new ElementClassFilter(typeof(Autodesk.Revit.DB.Architecture.StairsRun));

                    var stairsRunIds = element.GetDependentElements(eFilter);

                    foreach (var stairsRunId in stairsRunIds)
                    {
                        var el = doc.GetElement(stairsRunId);

                        if (el is StairsRun stairsRun)
                        {
                            var c = stairsRun.GetStairsPath().FirstOrDefault();
                            if (c is Line line)
                            {
                                zVector = line.Direction;
                                xVector = zVector.Negate().CrossProduct(Autodesk.Revit.DB.XYZ.BasisZ);
                            }
                        }
                    }
                }
                else if (element is Autodesk.Revit.DB.Architecture.Railing ||
                    element.GetVectorOfElementLocationLine().Normalize().IsZeroLength())
                {
                    // Railings, and elements whose location-line vector is zero length, take the
                    // direction of the first path Line of a dependent railing. The last match
                    // wins.
                    var eFilter = new ElementClassFilter(typeof(Autodesk.Revit.DB.Architecture.Railing));

                    var railingIds = element.GetDependentElements(eFilter);

                    foreach (var railingId in railingIds)
                    {
                        var el = doc.GetElement(railingId);

                        if (el is Autodesk.Revit.DB.Architecture.Railing)
                        {
                            var railing = el as Autodesk.Revit.DB.Architecture.Railing;
                            var c = railing.GetPath().FirstOrDefault();
                            if (c is Line line)
                            {
                                zVector = line.Direction;
                                xVector = zVector.Negate().CrossProduct(Autodesk.Revit.DB.XYZ.BasisZ);
                            }
                        }
                    }
                }
                else if (!element.GetVectorOfElementLocationLine().Normalize().IsZeroLength())
                {
                    // Example: location direction (1,0,0) gives z = (1,0,0) × BasisZ = (0,-1,0).
                    xVector = element.GetVectorOfElementLocationLine().Normalize();
                    zVector = xVector.CrossProduct(Autodesk.Revit.DB.XYZ.BasisZ).Normalize();
                }

                // If no branch assigned them, the zero vectors set at the start are passed to
                // FrameVectorBase.Create.
                framingHost.Fv = new FrameVectors(FrameVectorBase.Create(zVector, xVector, Autodesk.Revit.DB.XYZ.BasisZ));
            }

        }
    }
}
