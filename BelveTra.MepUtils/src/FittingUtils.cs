/*
 * Places MEP fittings through the document's creation API where curves meet. Before each creation
 * call, the connectors are put in the order that call expects, mostly by testing which connector
 * owners lie on a common line. AddFittings is the entry point: it gathers the connectors at a
 * point and, from their count and geometry, calls the tee, cross, elbow or transition helper,
 * regenerating the document after each placement. Each New...Fitting helper catches every
 * exception and returns null, so a failed placement shows up only as a null instance. Further
 * helpers shift a placed fitting along a connector, list the curves or caps reached through a
 * fitting, and build a line along a fitting's hand orientation.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.MepUtils.StorageClasses;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace BelveTra.MepUtils
{
    public class FittingUtils
    {
        /// <summary>
        /// Finds the first fitting connector whose BasisZ is opposite to c's BasisZ and moves the
        /// fitting along c's BasisZ by that connector's distance from origin. For example, a facing
        /// connector 0.25 units from origin moves the fitting 0.25 units in c's direction. A
        /// distance of 0.001 or less, or no facing connector (d stays 0), leaves the fitting where
        /// it is. This method has no catch, so exceptions reach the caller.
        /// </summary>
        public static void MoveInsertedFittingByOriginDistanceToConnector(Document document, Connector c, XYZ origin, FamilyInstance fittingInstance, List<Connector> fittingConnectors)
        {
            if (fittingConnectors != null && fittingConnectors.Count > 0)
            {
                double d = 0;
                foreach (Connector cf in fittingConnectors)
                {
                    if (cf != null)
                    {
                        if (cf.CoordinateSystem.BasisZ.IsAlmostEqualTo(-c.CoordinateSystem.BasisZ))
                        {
                            d = cf.Origin.DistanceTo(origin);
                            break;
                        }
                    }
                }
                if (d > 0.001)
                {
                    ElementTransformUtils.MoveElement(document, fittingInstance.Id, c.CoordinateSystem.BasisZ * d);
                }
            }
        }
        /// <summary>
        /// For every pipe connector lying more than 0.001 from c1, asks for a union between that
        /// connector and c2. c1 only marks the position to skip. Any exception ends the loop
        /// silently, and unions already created stay in the document.
        /// </summary>
        public static void ConnectUnionTest(Pipe pipe, Connector c1, Connector c2, Document doc)
        {
            if (pipe != null && c1 != null && c2 != null && doc != null)
            {
                try
                {
                    foreach (Connector pc in pipe.ConnectorManager.Connectors)
                    {
                        if (pc != null)
                        {
                            double d = pc.Origin.DistanceTo(c1.Origin);
                            if (d > 0.001)
                            {
                                doc.Create.NewUnionFitting(pc, c2);
                            }
                        }
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Passes the two connectors whose owners lie on one line as the run and the remaining
        /// connector as the branch, in the order NewTeeFitting takes them. For example, if the
        /// owners of connectors 1 and 3 are collinear, the call is made with (1, 3, 2). When no
        /// pair is collinear, the input order is used unchanged.
        /// </summary>
        public static FamilyInstance NewTeeFitting(Document document, Connector connector1, Connector connector2, Connector connector3)
        {
            try
            {
                Connector c = connector1;
                Connector tc = connector2;
                Connector to = connector3;
                if (LocationUtils.IsCollinearLocationCurveCurves(connector1.Owner, connector2.Owner))
                {
                    c = connector1; tc = connector2; to = connector3;
                }
                else if (LocationUtils.IsCollinearLocationCurveCurves(connector1.Owner, connector3.Owner))
                {
                    c = connector1; tc = connector3; to = connector2;
                }
                else if (LocationUtils.IsCollinearLocationCurveCurves(connector2.Owner, connector3.Owner))
                {
                    c = connector2; tc = connector3; to = connector1;
                }
                return document.Create.NewTeeFitting(c, tc, to);
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// A pipe-owned connector is passed first. connector1 stays first only when its owner is a
        /// Pipe; otherwise the two connectors are swapped, whatever connector2's owner is.
        /// </summary>
        public static FamilyInstance NewTransitionFitting(Document document, Connector connector1, Connector connector2)
        {
            try
            {
                Connector c = connector1;
                Connector to = connector2;
                if (connector1.Owner is Pipe)
                {
                    // ok
                }
                else
                {
                    // switch parameters
                    c = connector2;
                    to = connector1;
                }
                return document.Create.NewTransitionFitting(c, to);
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Uses the same swap rule as NewTransitionFitting, but connector1 is kept first when its
        /// owner is any MEPCurve rather than only a Pipe.
        /// </summary>
        public static FamilyInstance NewUnionFitting(Document document, Connector connector1, Connector connector2, XYZ vector)
        {
            try
            {
                Connector c = connector1;
                Connector to = connector2;
                if (connector1.Owner is MEPCurve)
                {
                    // ok
                }
                else
                {
                    // switch parameters
                    c = connector2;
                    to = connector1;
                }
                return document.Create.NewUnionFitting(c, to);
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Any exception from creating the elbow is turned into a null return.
        /// </summary>
        public static FamilyInstance NewElbowFitting(Document document, Connector connector1, Connector connector2)
        {
            try
            {
                return document.Create.NewElbowFitting(connector1, connector2);
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Returns null at once when all four owners are collinear with the first. Otherwise
        /// connector1 and the later connector whose owner lies on its line form the main run, and
        /// the other two form the branch. For example, collinear owners for connectors 1 and 4 give
        /// the call (1, 4, 2, 3). If no owner lines up with connector1's, all four stay null, and
        /// whatever the creation call throws ends in null.
        /// </summary>
        public static FamilyInstance NewCrossFitting(Document document, Connector connector1, Connector connector2, Connector connector3, Connector connector4)
        {
            try
            {
                Connector c = null, tc = null, to = null, f = null;
                List<Element> pipes = new List<Element>() { connector1.Owner, connector2.Owner, connector3.Owner, connector4.Owner };
                // All() also compares pipes[0] with itself, so this tests whether all four owners
                // lie on one line; such a set is rejected before any creation is attempted.
                if (pipes.All(p => LocationUtils.IsCollinearLocationCurveCurves(p, pipes[0])))
                {
                    return null;
                }
                if (LocationUtils.IsCollinearLocationCurveCurves(connector1.Owner, connector2.Owner))
                {
                    c = connector1; tc = connector2; to = connector3; f = connector4;
                }
                else if (LocationUtils.IsCollinearLocationCurveCurves(connector1.Owner, connector3.Owner))
                {
                    c = connector1; tc = connector3; to = connector2; f = connector4;
                }
                else if (LocationUtils.IsCollinearLocationCurveCurves(connector1.Owner, connector4.Owner))
                {
                    c = connector1; tc = connector4; to = connector2; f = connector3;
                }
                return document.Create.NewCrossFitting(c, tc, to, f);
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Creates a takeoff from the branch pipe onto the pipe that owns the connector. When that
        /// main pipe's type prefers a junction other than Tee, the main pipe temporarily takes the
        /// branch pipe's type. When the branch is narrower than the main pipe, the branch diameter
        /// is raised to match the main. Each change is followed by a zero-distance move of the
        /// changed pipe.
        /// </summary>
        public static FamilyInstance NewTakeoffFitting(Connector connector, Pipe pipe)
        {
            try
            {
                PipeType ptBackup = null;
                double diaBackup = 0;
                Pipe barePipe = connector.Owner as Pipe;
                if (barePipe != null)
                {
                    JunctionType jt = MepCurveUtils.GetPreferredJunctionType(barePipe.PipeType);
                    if (jt != JunctionType.Tee)
                    {
                        ptBackup = barePipe.PipeType;
                        barePipe.PipeType = pipe.PipeType;
                        BelveTra.ElementUtils.TransformationUtils.MoveElement(barePipe, XYZ.Zero, false);
                    }
                    // For example, a branch of 0.1 on a main of 0.2 is raised to 0.2, and 0.1 is
                    // kept in diaBackup. A branch as wide as the main, or wider, is left
                    // untouched.
                    if (pipe.Diameter < barePipe.Diameter)
                    {
                        diaBackup = pipe.Diameter;
                        ParameterUtilsAc.SetParameterValue(pipe, BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, barePipe.Diameter);
                        BelveTra.ElementUtils.TransformationUtils.MoveElement(pipe, XYZ.Zero, false);
                    }
                }
                FamilyInstance fi = null;
                try
                {
                    // The try/finally puts the type and diameter back even when creation throws.
                    // The exception then reaches the outer catch, and null is returned.
                    fi = pipe.Document.Create.NewTakeoffFitting(connector, pipe);
                }
                finally
                {
                    // Restores the original pipe type after placement; the diameter change on the
                    // branch pipe is kept only when the takeoff was created.
                    if (ptBackup != null)
                    {
                        barePipe.PipeType = ptBackup;
                        BelveTra.ElementUtils.TransformationUtils.MoveElement(barePipe, XYZ.Zero, false);
                    }
                    if (fi == null && diaBackup > 0)
                    {
                        ParameterUtilsAc.SetParameterValue(pipe, BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, diaBackup);
                        BelveTra.ElementUtils.TransformationUtils.MoveElement(pipe, XYZ.Zero, false);
                    }
                }
                return fi;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Orders a cross by junction preference. After pairing connector1 with the later connector
        /// whose owner lies on its line, that pair goes first only when its owner type's preferred
        /// junction equals preferedJunctionType; otherwise the other pair leads. For example, with
        /// 1 and 3 collinear, a type preferring Tee and Tee requested, the call is (1, 3, 2, 4);
        /// with a different preference it is (2, 4, 1, 3). Unlike the four-connector overload, this
        /// one does not reject an all-collinear set.
        /// </summary>
        public static FamilyInstance NewCrossFitting(Document document, Connector connector1, Connector connector2, Connector connector3, Connector connector4, JunctionType preferedJunctionType)
        {
            try
            {
                Connector c = null, tc = null, to = null, f = null;

                if (LocationUtils.IsCollinearLocationCurveCurves(connector1.Owner, connector2.Owner))
                {
                    c = connector1; tc = connector2; to = connector3; f = connector4;
                }
                else if (LocationUtils.IsCollinearLocationCurveCurves(connector1.Owner, connector3.Owner))
                {
                    c = connector1; tc = connector3; to = connector2; f = connector4;
                }
                else if (LocationUtils.IsCollinearLocationCurveCurves(connector1.Owner, connector4.Owner))
                {
                    c = connector1; tc = connector4; to = connector2; f = connector3;
                }

                Connector mainC = null, mainTC = null, secondC = null, secondTc = null;

                // Only the owner type of c is consulted. If no collinear pair was found, c is
                // still null, so reading c.Owner throws and the method returns null.
                MEPCurveType pt = ElementInfoUtils.GetObjectTypeAsElementType(c.Owner) as MEPCurveType;

                JunctionType jt = MepCurveUtils.GetPreferredJunctionType(pt);

                if (jt == preferedJunctionType)
                {
                    mainC = c; mainTC = tc; secondC = to; secondTc = f;
                }
                else
                {
                    mainC = to; mainTC = f; secondC = c; secondTc = tc;
                }


                return document.Create.NewCrossFitting(mainC, mainTC, secondC, secondTc);
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Finds the connectors meeting at pdPoint and chooses a fitting by their count. Three
        /// connectors give a tee, and four give a cross when they form two collinear pairs. Two
        /// connectors give a transition, an elbow or nothing, depending on what owns them and the
        /// angle between the pipes. fi is cleared first, so it is null whenever nothing is placed
        /// or creation fails. Any other count places nothing.
        /// </summary>
        public static void AddFittings(Document _document, XYZ pdPoint, ref FamilyInstance fi, XYZ mainVector = null)
        {
            try
            {
                fi = null;
                List<Connector> cs = ConnectorUtils.GetConnectorsAtPoint(_document, pdPoint);
                if (cs != null)
                {
                    if (cs.Count == 3)
                    {
                        fi = FittingUtils.NewTeeFitting(_document, cs[0], cs[1], cs[2]);
                        DocumentRefreshUtils.RegenerateDocument(_document);
                    }
                    else if (cs.Count == 4)
                    {
                        // The four owners must split into two collinear pairs; any other
                        // arrangement of four connectors places no fitting.
                        bool check = false;
                        if (LocationUtils.IsCollinearLocationCurveCurves(cs[0].Owner, cs[1].Owner)
                            && LocationUtils.IsCollinearLocationCurveCurves(cs[2].Owner, cs[3].Owner))
                        {
                            check = true;
                        }
                        else if (LocationUtils.IsCollinearLocationCurveCurves(cs[0].Owner, cs[2].Owner)
                            && LocationUtils.IsCollinearLocationCurveCurves(cs[1].Owner, cs[3].Owner))
                        {
                            check = true;
                        }
                        else if (LocationUtils.IsCollinearLocationCurveCurves(cs[0].Owner, cs[3].Owner)
                            && LocationUtils.IsCollinearLocationCurveCurves(cs[1].Owner, cs[2].Owner))
                        {
                            check = true;
                        }

                        if (check)
                        {
                            bool leftRight = false;
                            if (mainVector != null)
                            {
                                // When mainVector does not run along cs[0]'s direction, the pair
                                // that does not contain cs[0] is passed first. For example, with
                                // cs[0] and cs[1] collinear, the call is NewCrossFitting(cs[2],
                                // cs[3], cs[0], cs[1]). Otherwise, or with no mainVector, the
                                // order cs[0] to cs[3] is used.
                                if (!VectorUtils.IsCollinearVectors(mainVector, cs[0].CoordinateSystem.BasisZ, 0.001))
                                {
                                    if (LocationUtils.IsCollinearLocationCurveCurves(cs[0].Owner, cs[1].Owner))
                                        fi = NewCrossFitting(_document, cs[2], cs[3], cs[0], cs[1]);
                                    else
                                        fi = NewCrossFitting(_document, cs[1], cs[3], cs[0], cs[2]);
                                    leftRight = true;
                                }
                            }
                            if (!leftRight)
                            {
                                fi = NewCrossFitting(_document, cs[0], cs[1], cs[2], cs[3]);
                            }
                            DocumentRefreshUtils.RegenerateDocument(_document);
                        }

                    }
                    else if (cs.Count == 2)
                    {
                        List<FamilyInstance> connectedFittings = new List<FamilyInstance>();
                        List<Pipe> connectedPipes = new List<Pipe>();
                        // Each connector owner is given to QualifyElement, which fills the fitting
                        // and pipe lists. Their counts then choose the case: one fitting and one
                        // pipe give a transition.
                        MepCurveUtils.QualifyElement(cs[0].Owner, ref connectedFittings, ref connectedPipes);
                        MepCurveUtils.QualifyElement(cs[1].Owner, ref connectedFittings, ref connectedPipes);

                        if (connectedFittings.Count == 1 && connectedPipes.Count == 1)
                        {
                            fi = FittingUtils.NewTransitionFitting(_document, cs[0], cs[1]);
                            DocumentRefreshUtils.RegenerateDocument(_document);
                        }
                        else if (connectedPipes.Count == 2)
                        {
                            var cvA = LocationUtils.GetLocationCurveCurve(connectedPipes[0]);
                            var cvB = LocationUtils.GetLocationCurveCurve(connectedPipes[1]);
                            var vcA = VectorUtils.GetVectorOfCurve(cvA);
                            var vcB = VectorUtils.GetVectorOfCurve(cvB);
                            // AngleTo returns a value from 0 to pi between the two pipe
                            // directions. An angle within 0.01 of pi/2 gets an elbow; for example,
                            // 1.575 differs from about 1.5708 by roughly 0.004 and qualifies.
                            var ang = vcA.AngleTo(vcB);

                            if (Math.Abs(Math.PI / 2 - ang) < 0.01)
                            {
                                fi = FittingUtils.NewElbowFitting(_document, cs[0], cs[1]);
                                DocumentRefreshUtils.RegenerateDocument(_document);
                            }
                            else
                            {
                                double pDia = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(connectedPipes[0], BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                double pDia2 = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(connectedPipes[1], BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                // Parallel pipes, with an angle within 0.001 of 0 or pi, get a transition only
                                // when their diameters differ by more than 0.001; other angles
                                // place nothing.
                                if ((Math.Abs(ang) < 0.001 || Math.Abs(Math.PI - ang) < 0.001) && Math.Abs(pDia - pDia2) > 0.001)
                                {
                                    fi = FittingUtils.NewTransitionFitting(_document, cs[0], cs[1]);
                                    DocumentRefreshUtils.RegenerateDocument(_document);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Follows every connector of the element to each linked connector on another owner. A
        /// linked MEPCurve or cap is recorded with both connectors. Any other FamilyInstance with
        /// two connectors is looked through, and each curve or cap beyond it is recorded as an
        /// entry for that fitting, whose ChildNode holds the far connector pair. Nothing is
        /// deduplicated, so a curve reached by two paths appears twice.
        /// </summary>
        public static List<ConnectorsAndElement> GetConnectedMepCurvesOrCap(Element element)
        {
            List<ConnectorsAndElement> connectedCurvesOrCaps = new List<ConnectorsAndElement>();
            try
            {
                if (element != null && element.Id != ElementId.InvalidElementId)
                {
                    List<Connector> cs = ConnectorUtils.GetConnectors(element);
                    if (!CollectionUtils.IsNullOrEmptyIList(cs))
                    {
                        foreach (Connector c in cs)
                        {
                            foreach (Connector cf in c.AllRefs)
                            {
                                if (element.UniqueId != cf.Owner.UniqueId)
                                {
                                    if (cf.Owner is MEPCurve)
                                    {
                                        connectedCurvesOrCaps.Add(new ConnectorsAndElement() { ComponentConnector = cf, ParentConnector = c });
                                    }
                                    else if (cf.Owner is FamilyInstance)
                                    {
                                        if (PartTypeUtils.GetPartType(cf.Owner) == PartType.Cap)
                                        {
                                            connectedCurvesOrCaps.Add(new ConnectorsAndElement() { ComponentConnector = cf, ParentConnector = c });
                                        }
                                        else
                                        {
                                            List<Connector> fittingConnectors = ConnectorUtils.GetConnectors(cf.Owner);
                                            if (fittingConnectors != null && fittingConnectors.Count == 2)
                                            {
                                                foreach (Connector fittingConnector in fittingConnectors)
                                                {
                                                    foreach (Connector farConnector in fittingConnector.AllRefs)
                                                    {
                                                        // The far connector must belong to neither the start
                                                        // element nor the fitting itself, so the path
                                                        // neither leads back to the start element nor stays
                                                        // on the fitting.
                                                        if (element.UniqueId != farConnector.Owner.UniqueId && cf.Owner.UniqueId != farConnector.Owner.UniqueId)
                                                        {
                                                            if (farConnector.Owner is MEPCurve || PartTypeUtils.GetPartType(farConnector.Owner) == PartType.Cap)
                                                            {
                                                                ConnectorsAndElement fittingEntry = new ConnectorsAndElement() { ComponentConnector = cf, ParentConnector = c };
                                                                fittingEntry.ChildNode = new ConnectorsAndElement() { ComponentConnector = farConnector, ParentConnector = fittingConnector };
                                                                connectedCurvesOrCaps.Add(fittingEntry);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return connectedCurvesOrCaps;
        }
        /// <summary>
        /// Getting dummy Curve of fitting based on its location point, hand orientation and the points of its face edges.
        /// </summary>
        public static Curve GetFittingDummyLocationCurveByHandOrientationAndLocationPoint(FamilyInstance fitting)
        {
            Curve fittingCurve = null;
            try
            {
                IEnumerable<XYZ> edgePoints = FaceUtils.GetPointsOfFaceEadges(FaceUtils.GetFacesAll(fitting));
                var points = edgePoints?.GetDistinctPoints()?.ToList();
                if (!CollectionUtils.IsNullOrEmptyIList(points))
                {
                    var locationPoint = LocationUtils.GetLocationPointPoint(fitting);
                    var handOrientationLine = locationPoint.NewLine(fitting.HandOrientation, false);
                    points = points.GetOnCurve(handOrientationLine);
                    var mostDistantPoints = points.GetMostDistantTwoPoints().OrderPoints(fitting.HandOrientation);
                    fittingCurve = mostDistantPoints[0].NewLine(mostDistantPoints[1], true);
                }
            }
            catch (Exception) { }
            return fittingCurve;
        }
    }
}
