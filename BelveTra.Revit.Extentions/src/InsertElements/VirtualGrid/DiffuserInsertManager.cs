/*
 * Places family instances at the points of a virtual grid, either hosted on ceiling, floor, roof
 * or wall geometry found near each point, or unhosted on a level. For hosted placement, candidate
 * elements are gathered from the active document and from each linked document by a point-based
 * collector. An unbounded vertical line through the point is then intersected with each candidate,
 * and the top or bottom hit nearest the point becomes the insertion point and face. The symbol's
 * hosting behavior picks the creation overload; faces from linked files are first turned into link
 * references. Callers set WallBased, Host, VectorToSpace and RPlane beforehand to steer rotation,
 * flipping and wall insertion, and some outcomes are reported through static flags on SpecialGrid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.UI;
using CreateElementUtils = BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid
{
    public class DiffuserInsertManager : IElementInsertion
    {

        public Floor TmpFloor { get => _tmpFloor; set => _tmpFloor = value; }
        private Floor _tmpFloor = null;

        /// <summary>
        /// Direction used to orient instances toward the space. When it is null, rotation falls
        /// back to the host wall's orientation and no facing flip is attempted.
        /// </summary>
        public XYZ VectorToSpace { get => vectorToSpace; set => vectorToSpace = value; }
        private XYZ vectorToSpace = null;
        /// <summary>
        /// Rotation in AddNone and AddNoneSingle runs only when this is true and Host is a Wall.
        /// </summary>
        public bool WallBased { get => _wallBased; set => _wallBased = value; }
        private bool _wallBased = false;
        public Element Host { get => _host; set => _host = value; }
        private Element _host;
        /// <summary>
        /// In AddWallSingle, a non-null value stops wall-hosted creation and shows a message
        /// instead.
        /// </summary>
        public ReferencePlane RPlane { get => rPlane; set => rPlane = value; }
        private ReferencePlane rPlane;
        public Func<List<FamilyInstance>, bool, Tuple<string, double>> GetThrowNameAndValue;

        /// <summary>
        /// Replaces the caller's list through the ref parameter, so any earlier contents are
        /// dropped. Null grid cells are skipped, and indices are reported 1-based, so cell [0,0]
        /// becomes (1,1).
        /// </summary>
        public void AddFace(Document doc, XYZ[,] coords, FamilySymbol fs, ref List<InsertedElement> insertedElements, bool ceilingBottomFace, Level l = null)
        {
            insertedElements = new List<InsertedElement>();
            for (int x = 0; x < coords.GetLength(0); x++)
            {
                for (int y = 0; y < coords.GetLength(1); y++)
                {
                    if (coords[x, y] != null)
                    {
                        XYZ p = coords[x, y];
                        // The search point sits one unit (one foot in Revit's internal units)
                        // below the grid point. The vertical intersection line is unchanged, but
                        // host lookup and nearest-hit distances are measured from here. For
                        // example, a grid point at Z=10 gives p1 at Z=9.
                        XYZ p1 = new XYZ(coords[x, y].X, coords[x, y].Y, coords[x, y].Z - 1);
                        if (p1 != null)
                        {
                            // The same document is passed both for host lookup and for creation.
                            // No hosts list is given, so AddFaceSingle gathers ceilings, floors
                            // and roofs itself.
                            AddFaceSingle(doc, fs, insertedElements, ceilingBottomFace, doc, p, p1, x + 1, y + 1, l);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Appends to insertedElements rather than replacing it. A null hosts list means ceilings,
        /// floors and roofs are collected with search distance 2. If a host face is hit, the
        /// symbol's hosting behavior selects the overload; behaviors not listed in the switch
        /// create nothing. If no host is hit, only face-based symbols leave a trace, by setting
        /// SpecialGrid.NO_HOST_FOUND_FOR_FACE_BASED.
        /// </summary>
        public void AddFaceSingle(Document doc, FamilySymbol fs, List<InsertedElement> insertedElements, bool ceilingBottomFace, Document document, XYZ p, XYZ p1, int x, int y, Level l = null, List<Element> hosts = null)
        {
            if (hosts == null)
            {
                hosts = GetHostsAll(doc, p1, 2);
            }
            Element host = null;
            XYZ pInsert = null;
            Face fInsert = null;
            // An empty hosts list leaves host null, which sends control to the no-host branch
            // below.
            if (hosts.Count >= 1)
            {
                GetInsertFaceAndPointBottomOrTop(doc, ceilingBottomFace, p1, hosts, ref host, ref pInsert, ref fInsert);
            }
            if (host != null)
            {

                FamilyInstance famIns = null;
                FamilyHostingBehavior behavior = HostUtils.GetFamilyHostingBehavior(fs);

                switch (behavior)
                {
                    case FamilyHostingBehavior.Ceiling:
                        // With a level the level-taking overload places the instance on it, as the
                        // wall case does; each hosting case below follows the same pattern.
                        if (l == null)
                        {
                            famIns = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(document, pInsert, fs, host, StructuralType.NonStructural);
                        }
                        else
                        {
                            famIns = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(document, pInsert, fs, host, l, StructuralType.NonStructural);
                        }
                        break;
                    case FamilyHostingBehavior.Face:

                        // A face from a linked file carries a reference into the link's document.
                        // CreateLinkReference with the matching link instance converts it into a
                        // reference the active document can host on. Any failure is swallowed,
                        // leaving famIns null so nothing is recorded.
                        if (host.Document.IsLinked)
                        {
                            try
                            {
                                Reference referenceLink = fInsert.Reference;
                                RevitLinkInstance rli = BelveTra.ElementExtentions.DocumentInfo.GetDocumentInstance(doc, host.Document) as RevitLinkInstance;
                                Reference referenceHost = referenceLink.CreateLinkReference(rli);
                                famIns = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(document, referenceHost, pInsert, Autodesk.Revit.DB.XYZ.Zero, fs);
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // Local faces are hosted directly, with a zero reference direction
                            // just like the linked branch.
                            famIns = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(document, fInsert, pInsert, new XYZ(0, 0, 0), fs);
                        }
                        break;
                    case FamilyHostingBehavior.Floor:
                        if (l == null)
                        {
                            famIns = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(document, pInsert, fs, host, StructuralType.NonStructural);
                        }
                        else
                        {
                            famIns = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(document, pInsert, fs, host, l, StructuralType.NonStructural);
                        }
                        break;
                    case FamilyHostingBehavior.Roof:
                        if (l == null)
                        {
                            famIns = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(document, pInsert, fs, host, StructuralType.NonStructural);
                        }
                        else
                        {
                            famIns = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(document, pInsert, fs, host, l, StructuralType.NonStructural);
                        }
                        // Flips the instance when it faces against VectorToSpace. The returned
                        // value overwrites the static flag, so a roof placement that flips, or
                        // needs no flip, resets it to false.
                        SpecialGrid.CANT_FLIP_HOST_BASED_SYMBOL = FlipFamilyInstanceIfNeeded(famIns);

                        break;
                }
                // famIns stays null when the behavior is not handled or creation failed; such
                // points are silently skipped.
                if (famIns != null)
                {
                    // Records the face hit point rather than the grid point p.
                    insertedElements.Add(new InsertedElement(famIns, pInsert, x, y));

                }
            }
            else
            {
                FamilyInstance famIns = null;
                FamilyHostingBehavior behavior = HostUtils.GetFamilyHostingBehavior(fs);

                switch (behavior)
                {
                    case FamilyHostingBehavior.Face:
                        SpecialGrid.NO_HOST_FOUND_FOR_FACE_BASED = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Collects non-type ceilings, floors and roofs near p1 from doc and from every document
        /// DocumentUtils.GetLinkedDocuments returns. Elements from links keep their own Document,
        /// which later lets AddFaceSingle detect IsLinked and build a link reference. The same
        /// category filter is reused for every collector.
        /// </summary>
        public static List<Element> GetHostsAll(Document doc, XYZ p1, double upDistance)
        {
            FilteredElementCollector collector;


            List<Element> hosts = new List<Element>();

            ElementMulticategoryFilter filter = new ElementMulticategoryFilter(
                new List<BuiltInCategory> { BuiltInCategory.OST_Ceilings, BuiltInCategory.OST_Floors, BuiltInCategory.OST_Roofs });
            collector = BelveTra.ElementUtils.FilteredElementCollectorUtils.GetFilteredElementCollectorByPoint(doc,p1, upDistance);
            collector = collector.WherePasses(filter).WhereElementIsNotElementType();
            hosts.AddRange(collector.ToList());

            List<Document> linkedDocuments = DocumentUtils.GetLinkedDocuments(doc);
            foreach (var linkedDoc in linkedDocuments)
            {
                FilteredElementCollector linkedCollector = BelveTra.ElementUtils.FilteredElementCollectorUtils.GetFilteredElementCollectorByPoint(linkedDoc,p1, upDistance);
                linkedCollector = linkedCollector.WherePasses(filter).WhereElementIsNotElementType();
                hosts.AddRange(linkedCollector.ToList());
            }
            return hosts;
        }
        /// <summary>
        /// Same collection as GetHostsAll, but limited to the single category bic.
        /// </summary>
        public static List<Element> GetHosts(BuiltInCategory bic, Document doc, XYZ p1, double upDistance)
        {
            FilteredElementCollector collector;
            List<Element> hosts = new List<Element>();
            collector = BelveTra.ElementUtils.FilteredElementCollectorUtils.GetFilteredElementCollectorByPoint(doc,p1, upDistance);
            collector = collector.OfCategory(bic).WhereElementIsNotElementType();
            hosts.AddRange(collector.ToList());

            List<Document> linkedDocuments = DocumentUtils.GetLinkedDocuments(doc);
            foreach (var linkedDoc in linkedDocuments)
            {
                FilteredElementCollector linkedCollector = BelveTra.ElementUtils.FilteredElementCollectorUtils.GetFilteredElementCollectorByPoint(linkedDoc,p1, upDistance);
                linkedCollector = linkedCollector.OfCategory(bic).WhereElementIsNotElementType();
                hosts.AddRange(linkedCollector.ToList());
            }
            return hosts;
        }

        /// <summary>
        /// Intersects an unbounded line through p1 along Z with each candidate. Only candidates
        /// giving exactly two hits count, such as the top and bottom face of a slab; zero, one or
        /// more hits are ignored. ceilingBottomFace picks the lower hit, otherwise the upper one.
        /// Across candidates, the pick strictly nearest to p1 wins and ties keep the earlier one. A
        /// non-null pInsert passed in acts as an existing best candidate.
        /// </summary>
        private static void GetInsertFaceAndPointBottomOrTop(Document doc, bool ceilingBottomFace, XYZ p1, List<Element> ceilings, ref Element host, ref XYZ pInsert, ref Face fInsert)
        {
            foreach (var ceiling in ceilings)
            {
                List<Face> listFaces = null;
                Line ln1 = LineUtils.NewLineUnbound(p1, Autodesk.Revit.DB.XYZ.BasisZ);
                // listFaces is filled in step with xyzs, so the face at an index is the one hit at
                // the same index.
                List<XYZ> xyzs = IntersectionUtils.FindIntersectionsMethod(ln1, ceiling, ref listFaces, doc.Application);
                if (xyzs.Count == 2)
                {
                    // Example with p1 at Z=9: a ceiling hit at 9.5 and 9.7 gives 9.5 (distance
                    // 0.5). A second ceiling hit at 12 and 12.5 would offer 12 (distance 3), which
                    // is farther, so the first is kept.
                    if (ceilingBottomFace)
                    {
                        // Bottom face wanted: take whichever of the two hits has the smaller Z.
                        if (xyzs[1].Z < xyzs[0].Z)
                        {
                            if (pInsert == null)
                            {
                                host = ceiling;
                                pInsert = xyzs[1];
                                fInsert = listFaces[1];
                            }
                            else if (p1.DistanceTo(xyzs[1]) < p1.DistanceTo(pInsert))
                            {
                                host = ceiling;
                                pInsert = xyzs[1];
                                fInsert = listFaces[1];
                            }
                        }
                        else
                        {
                            if (pInsert == null)
                            {
                                host = ceiling;
                                pInsert = xyzs[0];
                                fInsert = listFaces[0];
                            }
                            else if (p1.DistanceTo(xyzs[0]) < p1.DistanceTo(pInsert))
                            {
                                host = ceiling;
                                pInsert = xyzs[0];
                                fInsert = listFaces[0];
                            }
                        }
                    }
                    else
                    {
                        // Top face wanted: take whichever of the two hits has the larger Z.
                        if (xyzs[1].Z > xyzs[0].Z)
                        {
                            if (pInsert == null)
                            {
                                host = ceiling;
                                pInsert = xyzs[1];
                                fInsert = listFaces[1];
                            }
                            else if (p1.DistanceTo(xyzs[1]) < p1.DistanceTo(pInsert))
                            {
                                host = ceiling;
                                pInsert = xyzs[1];
                                fInsert = listFaces[1];
                            }
                        }
                        else
                        {
                            if (pInsert == null)
                            {
                                host = ceiling;
                                pInsert = xyzs[0];
                                fInsert = listFaces[0];
                            }
                            else if (p1.DistanceTo(xyzs[0]) < p1.DistanceTo(pInsert))
                            {
                                host = ceiling;
                                pInsert = xyzs[0];
                                fInsert = listFaces[0];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unhosted placement on a level; replaces the caller's list and reports 1-based indices.
        /// When l is null, the level is resolved from the first point's Z. Because the parameter
        /// itself is reassigned, that level is reused for all later points. If no level is found, l
        /// stays null and each later point retries the lookup.
        /// </summary>
        public void AddNone(Document doc, XYZ[,] coords, FamilySymbol fs, ref List<InsertedElement> insertedElements, Level l)
        {
            insertedElements = new List<InsertedElement>();
            for (int x = 0; x < coords.GetLength(0); x++)
            {
                for (int y = 0; y < coords.GetLength(1); y++)
                {
                    if (coords[x, y] != null)
                    {
                        XYZ p = new XYZ(coords[x, y].X, coords[x, y].Y, coords[x, y].Z);
                        if (p != null)
                        {
                            if (l == null)
                            {
                                l = LevelUtils.GetLevelByElevationOrNearest(p.Z, true, doc, null, false, false);
                            }
                            if (l != null)
                            {
                                FamilyInstance famIns = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(doc, p, fs, l, StructuralType.NonStructural);
                                // A zero-length move, after which the location point is set back
                                // to p.
                                TransformationUtils.MoveElement(famIns, Autodesk.Revit.DB.XYZ.Zero, true);
                                (famIns.Location as LocationPoint).Point = p;
                                if (WallBased)
                                {
                                    if (Host != null)
                                    {
                                        if (Host is Wall)
                                        {
                                            try
                                            {
                                                Wall hostWall = Host as Wall;
                                                // The angle is measured in the XY plane, from the
                                                // wall orientation, or from VectorToSpace when it is
                                                // set, to the instance's facing. The rotation then
                                                // uses an axis through the location point along the
                                                // facing direction.
                                                double angle = hostWall.Orientation.AngleOnPlaneTo(famIns.FacingOrientation, Autodesk.Revit.DB.XYZ.BasisZ);
                                                if ((object)vectorToSpace != null)
                                                {
                                                    angle = vectorToSpace.AngleOnPlaneTo(famIns.FacingOrientation, Autodesk.Revit.DB.XYZ.BasisZ);
                                                }
                                                bool rotateOnlyNeeded = true;
                                                Line axisNoneOld = LineUtils.NewLine(LocationUtils.GetLocationPoint(famIns).Point, famIns.FacingOrientation, true);
                                                TransformationUtils.RotateElement(doc, famIns.Id, axisNoneOld, angle, true);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                                if (famIns != null)
                                {
                                    // Records the location point read after the move and rotation,
                                    // not the requested p.
                                    InsertedElement ins_e = new InsertedElement(famIns, LocationUtils.GetLocationPointPoint(famIns), x + 1, y + 1);
                                    insertedElements.Add(ins_e);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Single-point variant of AddNone. It does no level lookup, so a null l or p returns null,
        /// and the indices are used as given without adding 1. Rotation here runs in two steps:
        /// first about the hand axis, then about the facing axis, toward a reference built from the
        /// wall orientation or from the negated VectorToSpace.
        /// </summary>
        public InsertedElement AddNoneSingle(Document doc, XYZ p, FamilySymbol fs, int x, int y, Level l)
        {
            if (p != null)
            {
                XYZ p1 = new XYZ(p.X, p.Y, p.Z);
                if (p1 != null)
                {
                    if (l != null)
                    {
                        FamilyInstance famIns = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(doc, p1, fs, l, StructuralType.NonStructural);
                        TransformationUtils.MoveElement(famIns, Autodesk.Revit.DB.XYZ.Zero, true);
                        (famIns.Location as LocationPoint).Point = p1;
                        if (WallBased)
                        {
                            if (Host != null)
                            {
                                if (Host is Wall)
                                {
                                    try
                                    {
                                        Wall hostWall = Host as Wall;
                                        Autodesk.Revit.DB.XYZ crossFacingAsix = famIns.FacingOrientation.CrossProduct(famIns.HandOrientation);
                                        Autodesk.Revit.DB.XYZ crosswallVector = famIns.FacingOrientation.CrossProduct(hostWall.Orientation);
                                        double angleFacing = famIns.FacingOrientation.AngleTo(Autodesk.Revit.DB.XYZ.BasisZ);
                                        double angleCrossFacing = famIns.FacingOrientation.AngleTo(crossFacingAsix);
                                        double angleHanding = famIns.FacingOrientation.AngleOnPlaneTo(famIns.HandOrientation, Autodesk.Revit.DB.XYZ.BasisZ);
                                        bool rotateOnlyNeeded = true;
                                        Line axisNoneOld = LineUtils.NewLine(LocationUtils.GetLocationPoint(famIns).Point, Autodesk.Revit.DB.XYZ.BasisZ, false);
                                        Line axisFacing = LineUtils.NewLine(LocationUtils.GetLocationPoint(famIns).Point, famIns.FacingOrientation, false);
                                        Line axisHanding = LineUtils.NewLine(LocationUtils.GetLocationPoint(famIns).Point, famIns.HandOrientation, false);
                                        // Only the hand axis is used for the first rotation, by
                                        // the XY-plane angle from facing to hand.
                                        axisNoneOld = axisHanding;
                                        TransformationUtils.RotateElement(doc, famIns.Id, axisNoneOld, angleHanding, true);
                                        Autodesk.Revit.DB.XYZ reverceWallVector = hostWall.Orientation;
                                        if (vectorToSpace != null)
                                        {
                                            // When VectorToSpace is set, its negation replaces the
                                            // wall orientation as the reference.
                                            reverceWallVector = vectorToSpace.Negate();
                                        }
                                        Autodesk.Revit.DB.XYZ crossReverceWallVector = famIns.FacingOrientation.CrossProduct(reverceWallVector);
                                        Line axisFacingCurrent = LineUtils.NewLine(LocationUtils.GetLocationPoint(famIns).Point, famIns.FacingOrientation, false);
                                        // After the first rotation, facing crossed with the
                                        // reference gives a target hand direction. The second
                                        // rotation is the XY-plane angle from that target to the
                                        // current hand orientation, taken about the current facing
                                        // axis.
                                        double angleHandingCurrent = crossReverceWallVector.AngleOnPlaneTo(famIns.HandOrientation, Autodesk.Revit.DB.XYZ.BasisZ);
                                        double angleFacingCurrent = crossReverceWallVector.AngleTo(hostWall.Orientation);
                                        TransformationUtils.RotateElement(doc, famIns.Id, axisFacingCurrent, angleHandingCurrent, true);

                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                        if (famIns != null)
                        {
                            return new InsertedElement(famIns, LocationUtils.GetLocationPointPoint(famIns), x, y);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sets IsWorkPlaneFlipped only when flipping is allowed and not already done, so repeated
        /// calls never flip it back. All errors are swallowed.
        /// </summary>
        private static void FlipWorkPlane(FamilyInstance famInstance)
        {
            try
            {
                if (famInstance != null)
                {
                    if (famInstance.CanFlipWorkPlane)
                    {
                        if (!famInstance.IsWorkPlaneFlipped)
                        {
                            try
                            {
                                famInstance.IsWorkPlaneFlipped = true;
                            }
                            catch
                            {
                            }
                        }

                    }
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// The search distance defaults to 2. With an outline it becomes max Z − p1.Z + 1; for
        /// example, max Z 12 and p1 at 9 give 4. Ceilings are collected from doc, while the floor
        /// and roof variants collect from document.
        /// </summary>
        public void AddCeilingSingle(Document doc, FamilySymbol fs, List<InsertedElement> insertedElements, bool ceilingBottomFace, Document document, XYZ p, XYZ p1, int x, int y, Level l = null, Outline outLine = null)
        {
            double upDistance = 2;
            if (outLine != null)
            {
                upDistance = (outLine.MaximumPoint.Z - p1.Z);
                upDistance = upDistance + 1;
            }
            AddFaceSingle(doc, fs, insertedElements, ceilingBottomFace, document, p, p1, x, y, l, GetHosts(BuiltInCategory.OST_Ceilings, doc, p1, upDistance));
        }

        /// <summary>
        /// With an outline, the distance is min Z − p1.Z − 1. For example, min Z 0 and p1 at 9 give
        /// −10, unlike the ceiling and roof variants, which add 1 to the max Z.
        /// </summary>
        public void AddFloorSingle(Document doc, FamilySymbol fs, List<InsertedElement> insertedElements, bool ceilingBottomFace, Document document, XYZ p, XYZ p1, int x, int y, Level l = null, Outline outLine = null)
        {
            double upDistance = 2;
            if (outLine != null)
            {
                upDistance = (outLine.MinimumPoint.Z - p1.Z);
                upDistance = upDistance - 1;
            }
            AddFaceSingle(doc, fs, insertedElements, ceilingBottomFace, document, p, p1, x, y, l, GetHosts(BuiltInCategory.OST_Floors, document, p1, upDistance));
        }

        /// <summary>
        /// Same distance rule as AddCeilingSingle (max Z − p1.Z + 1), but roofs are collected from
        /// document.
        /// </summary>
        public void AddRoofSingle(Document doc, FamilySymbol fs, List<InsertedElement> insertedElements, bool ceilingBottomFace, Document document, XYZ p, XYZ p1, int x, int y, Level l = null, Outline outLine = null)
        {
            double upDistance = 2;
            if (outLine != null)
            {
                upDistance = (outLine.MaximumPoint.Z - p1.Z);
                upDistance = upDistance + 1;
            }
            AddFaceSingle(doc, fs, insertedElements, ceilingBottomFace, document, p, p1, x, y, l, GetHosts(BuiltInCategory.OST_Roofs, document, p1, upDistance));
        }
        /// <summary>
        /// The wall host is given directly, and GetWallFaceNearestToPoint supplies the insertion
        /// point and face nearest p. Face-based and wall-based symbols are created only when a line
        /// through that point along the wall orientation actually hits the wall. Otherwise nothing
        /// is created, and neither is anything when RPlane is set for wall-based symbols. Results
        /// are appended with pInsert and the indices as given.
        /// </summary>
        public void AddWallSingle(Document doc, FamilySymbol fs, List<InsertedElement> insertedElements, bool ceilingBottomFace, Document document, XYZ p, XYZ p1, int x, int y, Wall hostWall, XYZ spatialElementMidPoint, Level l = null, Outline outLine = null)
        {
            Element host = hostWall;
            XYZ pInsert = null;
            Face fInsert = null;
            VGInsertUtilities.GetWallFaceNearestToPoint(p, hostWall, ref pInsert, ref fInsert);
            if (host != null)
            {

                FamilyInstance famIns = null;
                FamilyHostingBehavior behavior = HostUtils.GetFamilyHostingBehavior(fs);

                switch (behavior)
                {
                    case FamilyHostingBehavior.Ceiling:
                        famIns = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(document, pInsert, fs, host, StructuralType.NonStructural);
                        break;
                    case FamilyHostingBehavior.Face:
                        bool wallHasWallFaceIntersectionPoint = true;
                        try
                        {
                            if ((object)hostWall != (object)null)
                            {
                                Line lnWallOrient = LineUtils.NewLineUnbound(pInsert, hostWall.Orientation);
                                List<XYZ> xyzFWallOrient = IntersectionUtils.FindIntersectionsMethod(lnWallOrient, hostWall);
                                if (xyzFWallOrient.Count == 0)
                                {
                                    wallHasWallFaceIntersectionPoint = false;
                                }
                            }
                        }
                        catch { }
                        if (wallHasWallFaceIntersectionPoint)
                        {
                            if (host.Document.IsLinked)
                            {
                                try
                                {
                                    Reference referenceLink = fInsert.Reference;
                                    RevitLinkInstance rli = BelveTra.ElementExtentions.DocumentInfo.GetDocumentInstance(doc, host.Document) as RevitLinkInstance;
                                    Reference referenceHost = referenceLink.CreateLinkReference(rli);
                                    famIns = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(document, referenceHost, pInsert, Autodesk.Revit.DB.XYZ.Zero, fs);
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                famIns = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(document, fInsert, pInsert, new XYZ(0, 0, 0), fs);
                                // After a local face placement, a vector from the origin to the
                                // insertion point and the edges of the hosting face are drawn in
                                // document.
                                DrawUtils.DrawVector(document, Autodesk.Revit.DB.XYZ.Zero, pInsert);
                                DrawUtils.DrawFaceEadges(document, fInsert, false, 1);
                            }
                        }
                        else
                        {
                        }
                        break;

                    case FamilyHostingBehavior.Floor:
                        famIns = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(document, pInsert, fs, host, StructuralType.NonStructural);
                        break;
                    case FamilyHostingBehavior.Roof:
                        famIns = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(document, pInsert, fs, host, StructuralType.NonStructural);
                        break;
                    case FamilyHostingBehavior.Wall:
                        try
                        {
                            if (RPlane == null)
                            {
                                bool wallHasIntersectionPoint = true;
                                try
                                {
                                    if ((object)hostWall != (object)null)
                                    {
                                        Line lnWallOrient = LineUtils.NewLineUnbound(pInsert, hostWall.Orientation);
                                        List<XYZ> xyzFWallOrient = IntersectionUtils.FindIntersectionsMethod(lnWallOrient, hostWall);
                                        if (xyzFWallOrient.Count == 0)
                                        {
                                            wallHasIntersectionPoint = false;
                                        }
                                    }
                                }
                                catch { }
                                if (wallHasIntersectionPoint)
                                {
                                    if (l != null)
                                    {
                                        famIns = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(document, pInsert, fs, host, l, StructuralType.NonStructural);
                                        if (famIns != null)
                                        {
                                            TransformationUtils.MoveElement(famIns, Autodesk.Revit.DB.XYZ.Zero, true);
                                            // Unlike the roof case in AddFaceSingle, this only
                                            // ever sets the static flag to true and never resets
                                            // it.
                                            bool canNotFLip = FlipFamilyInstanceIfNeeded(famIns);
                                            if (canNotFLip)
                                            {
                                                SpecialGrid.CANT_FLIP_HOST_BASED_SYMBOL = true;
                                            }
                                            (famIns.Location as LocationPoint).Point = p1;
                                        }

                                    }
                                    else
                                    {
                                        // Without a level, the instance is created at pInsert
                                        // without the move, flip or relocation done above.
                                        famIns = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(document, pInsert, fs, host, StructuralType.NonStructural);
                                    }
                                }
                                else
                                {
                                }

                            }
                            else
                            {
                                MessageBoxUtilities.ShowMessage1("Can't insert elements on linked wall.\nThis is an Autodesk bug in Revit 2013.\nTo insert elements on linked wall please use 2012 version of Revit and this tool, or wait for bugfix from Autodesk.", System.Windows.Forms.MessageBoxIcon.Asterisk, true, false);
                            }
                        }
                        catch
                        {
                        }
                        break;
                }
                if (famIns != null)
                {
                    insertedElements.Add(new InsertedElement(famIns, pInsert, x, y));
                }
            }
            else
            {
                FamilyInstance famIns = null;
                FamilyHostingBehavior behavior = HostUtils.GetFamilyHostingBehavior(fs);
                switch (behavior)
                {
                    case FamilyHostingBehavior.Face:
                        // With no host wall, face-based symbols fall back to the level at p.Z and
                        // get their work plane flipped. They are recorded at p; other behaviors
                        // add nothing.
                        if (l == null)
                        {
                            l = LevelUtils.GetLevelByElevationOrNearest(p.Z, true, document, null, false, false);
                        }
                        if (l != null)
                        {
                            famIns = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(document, p, fs, (Element)l, StructuralType.NonStructural);
                            if (famIns != null)
                            {
                                FlipWorkPlane(famIns);
                                insertedElements.Add(new InsertedElement(famIns, p, x, y));
                            }
                        }
                        break;
                }
                // no host for wall 
            }
        }


        /// <summary>
        /// Returns true only when the instance faces almost exactly opposite VectorToSpace and
        /// cannot flip its facing. For example, with VectorToSpace (1,0,0), a facing of (−1,0,0) is
        /// flipped if allowed, while (0,1,0) is left alone. A null instance, a null vector or any
        /// exception gives false.
        /// </summary>
        private bool FlipFamilyInstanceIfNeeded(FamilyInstance famInstance)
        {
            bool cantFlip = false;
            try
            {
                if (famInstance != null)
                {
                    if (VectorToSpace != null)
                    {
                        if (famInstance.FacingOrientation.IsAlmostEqualTo(VectorToSpace.Negate()))
                        {
                            if (famInstance.CanFlipFacing)
                            {
                                famInstance.flipFacing();
                            }
                            else
                            {
                                cantFlip = true;
                            }
                        }
                    }
                }

            }
            catch
            {
            }
            return cantFlip;
        }
    }
}
