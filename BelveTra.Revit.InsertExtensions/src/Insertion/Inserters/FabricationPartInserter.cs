/*
 * Places Revit fabrication hangers on a fabrication part host, one per requested point.
 * InsertDetail wraps each incoming point in an InsertInfo and looks up the FabricationPartType
 * named by the rule's FamilySymbolId. It then calls InsertPointDetail for each point, drops points
 * that yield null, and passes the rest through AfterInsertDetails before yielding them.
 * InsertPointDetail finds the hanger service button that contains that type and takes the part
 * connector closest to the host curve's start. It converts the point into a distance along the
 * curve from that start and creates the hanger there, returning a copy of the requested insertion
 * bound to the new hanger.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.InsertExtensions.Insertion.Fabrication;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.DTOs;
using BelveTra.Revit.InsertExtensions.Model.Hosts;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Model.Interfaces;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

namespace BelveTra.Revit.InsertExtensions.Insertion.Inserters
{
    public class FabricationPartInserter : DetailInserter
    {
        /// <summary>
        /// Rule from the factory; its DetailSettings.FamilySymbolId selects the hanger type, and it
        /// is attached to every placed detail.
        /// </summary>
        private SDRule _rule;

        public FabricationPartInserter(ElementHost elementHost, IDetailsLayouter detailLayouter, SDRule rule) : base(elementHost, detailLayouter)
        {
            _rule = rule;
        }

        /// <summary>
        /// As an iterator, this creates no hanger until the caller enumerates the result, and
        /// enumerating it again runs the creation again.
        /// </summary>
        public override IEnumerable<PointDetailInsertion> InsertDetail(IEnumerable<PointDetailInsertion> detailInsertions, Location searchingDirection)
        {
            List<HostInsertInfo> hostInsertInfos = new List<HostInsertInfo>();
            List<PointDetailInsertion> insertions = new List<PointDetailInsertion>();
            XYZ faceSearchingDirection = null;

            // One HostInsertInfo covers the whole host with no face searching direction, and each
            // point's LayoutLocation is used unchanged as its insert location.
            HostInsertInfo hostInsertI = new HostInsertInfo(_elementHostBase, _rule, faceSearchingDirection);

            foreach (PointDetailInsertion point in detailInsertions)
            {
                InsertInfo insertInfo = new InsertInfo(point, null, point.LayoutLocation);
                hostInsertI.InsertInfos.Add(insertInfo);
            }

            // The as cast gives null when the id resolves to no element or to an element of
            // another type.
            FabricationPartType symbol = _doc.GetElement(_rule.DetailSettings.FamilySymbolId) as FabricationPartType;

            foreach (InsertInfo insertInfo in hostInsertI.InsertInfos)
            {
                PointDetailInsertion insertedPointDetail = InsertPointDetail(insertInfo, symbol);

                if (insertedPointDetail != null)
                {
                    insertions.Add(insertedPointDetail);
                }
            }

            // Only successful placements reach AfterInsertDetails.
            foreach (PointDetailInsertion detailInsertion in AfterInsertDetails(insertions))
            {
                yield return detailInsertion;
            } 
        }

        private int counter = -1;

        /// <summary>
        /// Returns null when the insertion asks to skip occupied points and a point-based detail
        /// already exists there, when no hanger button contains the type, or when any step up to
        /// hanger creation throws.
        /// </summary>
        protected PointDetailInsertion InsertPointDetail(InsertInfo insertInfo, FabricationPartType familySymbol)
        {
            PointDetailInsertion point = null;

            try
            {
                // The host is resolved per point through the overridable GetElementHost, so
                // subclasses can pick a different host element by location.
                ElementHost host = GetElementHost(insertInfo.InsertLocation);
                FabricationPart hanger = null;

                // The existing-detail query only runs when the insertion's flag is set; a skipped
                // point leaves hanger null.
                if (!(insertInfo.Insertion.DoNotPlaceDetailInPointIfAnotherDetailExists && 
                    CheckIfModelAlreadyHasPointBasedDetailsInPoint(insertInfo.InsertLocation, _doc)))
                {
                    FabricationPart fabPart = host.Element as FabricationPart;
                    List<Element> buttons = _doc.GetElementTypesOfCategory(BuiltInCategory.OST_FabricationHangers); // получим все типы бабочек
                    // The first hanger button whose part types include the requested type is used.
                    FabricationServiceButton btn = TestFabrication.GetHangerButtons(_doc).FirstOrDefault(bt => bt.ContainsFabricationPartType(familySymbol)); // или попробуем получить подвесной элемент напрямую, но метод вот наверное не самый удачный

                    if (btn == null)
                        return null;

                    // Both the connector choice and the distance below use end point 0 of the
                    // host's length curve.
                    Connector fpConnector = TestFabrication.GetConnectorClosestToPoint(fabPart?.ConnectorManager, host.LengthCurve.GetEndPoint(0));
                    double distance = PointToDistance(insertInfo.InsertLocation, host);

                    // The final true is Revit's attachToStructure argument.
                    hanger = FabricationPart.CreateHanger(_doc, btn, fabPart.Id, fpConnector, distance, true);

                    counter++;
                }

                if (hanger != null)
                {
                    point = insertInfo.Insertion.GetCopy() as PointDetailInsertion;
                    try
                    {
                        // If binding throws, the exception is caught here and the copy is still
                        // returned.
                        point.SetInsertedDetail(
                            hanger,
                            host, 
                            _rule,
                            insertInfo.InsertLocation, 
                            insertInfo.InsertFace?.Face, 
                            insertInfo.FaceSearchingLine, 
                            null,
                            insertInfo.LocationDeterminedFromSearchDirection);
                    }
                    catch 
                    {
                    }
                }
            }
            catch  { }

            return point;
        }

        /// <summary>
        /// Projects the point onto the host's length curve and takes the straight distance to the
        /// curve start. For example, a point 0.5 off a straight run at 3 along it gives 3, not
        /// about 3.04. On a curved host this is chord length, not arc length.
        /// </summary>
        private double PointToDistance(XYZ point, ElementHost host)
        {
            return ProjectionUtils.GetPointProjected(host.LengthCurve, point).DistanceTo(host.LengthCurve.GetEndPoint(0));
        }
    }
}
