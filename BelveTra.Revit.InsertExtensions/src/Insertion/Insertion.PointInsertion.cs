/*
 * Places and finishes a detail at a single layout point. The class keeps the placement settings
 * (rotation in degrees, translation, searching direction and distances, the element to connect to
 * and the host end connection data). GetCopy duplicates these settings for a new candidate, and
 * SetInsertedDetail hands the chosen result to the base class. After placement, ConnectToElements
 * runs the finishing steps in order: an optional host cut, then InitializeDetail, which resets the
 * work plane, rotates the detail and initializes the connection, then CutElements, which picks
 * which element cuts which from the cut type. Cut tries a void cut first and a solid cut second,
 * swallowing any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelveTra.CollectionExtensions;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Common.EqualityComparers;
using BelveTra.Revit.InsertExtensions.Common.ExtensionMethods;
using BelveTra.Revit.InsertExtensions.Intersections;
using BelveTra.Revit.InsertExtensions.Insertion.Validators;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.Connection;
using BelveTra.Revit.InsertExtensions.Model.DTOs;
using BelveTra.Revit.InsertExtensions.Intersections.Validators;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

namespace BelveTra.Revit.InsertExtensions.Insertion
{
    public class PointDetailInsertion : DetailInsertion<XYZ>
    {
        private const string _distanceToName = "Distance To";
        /// <summary>
        /// Copied from the connection settings every time InitializeDetail runs; GetCopy does not
        /// carry it over, so a copy holds 0 until InitializeDetail runs on it.
        /// </summary>
        private double _maximalSearchingDistance;
        /// <summary>
        /// Passed to the base class by SetInsertedDetail in place of the hostConnectionData
        /// argument; GetCopy gives the copy the same value.
        /// </summary>
        public DetailsHostEndPointConnectionData HostConnectionEndData;
        
        /// <summary>
        /// Starts with a zero translation, no searching direction, a default searching distance of
        /// 0.01 and TopByProject off; the other settings keep their defaults until set.
        /// </summary>
        public PointDetailInsertion(XYZ layoutPoint, bool doNotPlaceDetailInPointIfAnotherDetailExists) 
            : base(layoutPoint)
        {
            this.Translation = new XYZ();
            this.SearchingDirection = null;
            DefaultSearchingDistance = .01;
            this.TopByProject = false;
            DoNotPlaceDetailInPointIfAnotherDetailExists = doNotPlaceDetailInPointIfAnotherDetailExists;
        }

        /// <summary>
        /// Angle in degrees; InitializeDetail converts it to radians, so 90 becomes about 1.5708,
        /// and 0 skips the rotation.
        /// </summary>
        public double Rotation { get; set; }
        public ConnectionToElement ConnectToElement { get; set; }
        public Location? SearchingDirection { get; set; }
        public XYZ Translation { get; set; }
        public XYZ DefaultSearchingDirection { get; set; }
        public XYZ ConnectedElementDirectionFromConnection { get; set; }
        public double DefaultSearchingDistance { get; set; }
        /// <summary>
        /// Pairs of a searching direction and a line length, looked up by direction in
        /// GetDefaultFaceSearchingLine(XYZ).
        /// </summary>
        public List<Tuple<XYZ, double>> DefaultSearchingDirections { get; set; }
        public bool TopByProject { get; set; }
        public bool DoNotPlaceDetailInPointIfAnotherDetailExists { get; set; }
        
        [XmlIgnore]
        public IPlaceOnHostSideValidator PlaceOnHostSideValidator { get; set; }

        /// <summary>
        /// The connectedElement and hostConnectionData arguments are not forwarded: the base
        /// receives ConnectToElement's target (null when ConnectToElement is null) and
        /// HostConnectionEndData instead.
        /// </summary>
        public override void SetInsertedDetail(Element detail, ElementHost host, SDRule rule, XYZ insertionPoint, Face face, Line faceSearchingLine, Element connectedElement = null, 
            Location? locationDeterminedFromSearchDirection = null, DetailsHostEndPointConnectionData hostConnectionData = null)
        {
            base.SetInsertedDetail(detail, host, rule, insertionPoint, face, faceSearchingLine, ConnectToElement?.ConnectTo, 
                locationDeterminedFromSearchDirection, HostConnectionEndData);
        }

        /// <summary>
        /// Property values are assigned one by one, so reference-type members such as Detail, Face,
        /// ConnectToElement and the DefaultSearchingDirections list are shared with the original.
        /// The copied values overwrite the constructor defaults, and _maximalSearchingDistance is
        /// not copied.
        /// </summary>
        public override DetailInsertion<XYZ> GetCopy()
        {
            return new PointDetailInsertion(LayoutLocation, DoNotPlaceDetailInPointIfAnotherDetailExists)
            {
                Rotation = Rotation,
                ConnectToElement = ConnectToElement,
                SearchingDirection = SearchingDirection,
                Translation = Translation,
                Detail = Detail,
                FaceSearchingLine = FaceSearchingLine,
                InsertLocation = InsertLocation,
                Face = Face,
                ConnectedElementDirectionFromConnection = ConnectedElementDirectionFromConnection,
                DefaultSearchingDirection = DefaultSearchingDirection,
                DefaultSearchingDistance = DefaultSearchingDistance,
                DefaultSearchingDirections = DefaultSearchingDirections,
                HasToFlipWorkPlane = HasToFlipWorkPlane,
                HasToFlipByProject = HasToFlipByProject,
                HasToFlipFace = HasToFlipFace,
                HasToFlipHand = HasToFlipHand,
                _hasBeenFlipped = _hasBeenFlipped,
                _isFacesInsideHost = _isFacesInsideHost,
                _isBottomFace = _isBottomFace,
                _hostCategory = _hostCategory,
                WorkPlaneIsAlreadyInCorrectPossition = WorkPlaneIsAlreadyInCorrectPossition,
                TopByProject = TopByProject,                
                DoNotPlaceDetailInPointIfAnotherDetailExists = DoNotPlaceDetailInPointIfAnotherDetailExists,
                PlaceOnHostSideValidator  =PlaceOnHostSideValidator,
                HostConnectionEndData = this.HostConnectionEndData
            };
        }

        /// <summary>
        /// The host is cut first when cutHost is true; rotation and connection set-up then run
        /// before the connected elements are cut.
        /// </summary>
        public void ConnectToElements(ElementHost host, ConnTypeSettings connectionSettings, bool cutHost, SDRule rule)
        {
            if (cutHost)
            {
                CutHost(host, Detail, rule);
            }
            InitializeDetail(host, connectionSettings);
            CutElements(host, Detail, connectionSettings.CutConnectedElementWithDetailType);
        }

        public Line GetDefaultFaceSearchingLine()
        {
            return Line.CreateBound(LayoutLocation - DefaultSearchingDirection.Normalize() * DefaultSearchingDistance, LayoutLocation + DefaultSearchingDirection.Normalize() * DefaultSearchingDistance);
        }

        /// <summary>
        /// Unlike the other overload, the line starts at LayoutLocation and runs one way, with the
        /// length stored next to the matching direction. When no entry matches, the list is null or
        /// the line cannot be created, the exception is caught and null is returned.
        /// </summary>
        public Line GetDefaultFaceSearchingLine(XYZ faceSearchingDirection)
        {
            try
            {
                var itemDirections=DefaultSearchingDirections.Find(x => BelveTra.Geometry.PointUtils.IsTwoPointsEqual(x.Item1, faceSearchingDirection));
                return Line.CreateBound(LayoutLocation, LayoutLocation + itemDirections.Item1.Normalize() * itemDirections.Item2);
            }
           catch { }
            return null;
        }

        private void InitializeDetail(ElementHost host, ConnTypeSettings connectionSettings)
        {
            // Recorded before the family-instance check, so it is set even when the detail is not
            // a family instance.
            _maximalSearchingDistance = connectionSettings.MaximalSearchingDistance;

            if (DetailAsFamilyInstance != null)
            {
                // Resets the work plane to unflipped unless WorkPlaneIsAlreadyInCorrectPossition
                // says the current state is to be kept.
                if (DetailAsFamilyInstance.CanFlipWorkPlane && !WorkPlaneIsAlreadyInCorrectPossition)
                {
                    DetailAsFamilyInstance.IsWorkPlaneFlipped = false;
                }

                var angleToRotate = Rotation / 180 * Math.PI;

                if (!DoubleUtilities.IsDoublesEqual(angleToRotate, 0))
                {
                    var axis = LineUtils.ReverseLine(FaceSearchingLine);

                    // Regenerates so the hand and facing orientations read next include the
                    // work-plane change made above.
                    DocumentRefreshUtils.RegenerateDocument(Detail.Document);
                    XYZ dOHand = this.DetailAsFamilyInstance.HandOrientation;
                    XYZ dOFacing = this.DetailAsFamilyInstance.FacingOrientation;
                    // The rotation axis is perpendicular to hand and facing: hand (1,0,0) and
                    // facing (0,1,0) give (0,0,1), so the detail turns about a vertical axis
                    // through its location.
                    XYZ dODirection = dOHand.CrossProduct(dOFacing);
                    var locationPointPoint = LocationUtils.GetLocationPointPoint(Detail);
                    // A detail with no location point uses the midpoint of its location curve as
                    // the axis origin.
                    if (locationPointPoint == null)
                    {
                        locationPointPoint = CurveUtils.GetMiddlePointOfCurve(LocationUtils.GetLocationCurveCurve(Detail));
                    }
                    axis = LineUtils.NewLineUnbound(locationPointPoint, dODirection);
                    ElementTransformUtils.RotateElement(Detail.Document, Detail.Id, axis, angleToRotate);
                }
            }
            if (ConnectToElement != null)
            {
                // Runs after the rotation, with the connection type from the settings; nothing
                // happens when there is no element to connect to.
                ConnectToElement.InitializeConnectionToElement(host, this, connectionSettings.ConnectionType);
            }
        }

        /// <summary>
        /// Each Cut call takes the element to be cut first and the element that cuts it second.
        /// </summary>
        protected void CutElements(ElementHost host, Element detail, CutConnectedElementWithDetailType cutType)
        {
            if (ConnectToElement != null)
            {
                Element hostingElement = null;
                Element cutingElement = null;

                // cutConnectedElement and the combined type let the detail cut the connected
                // element, cutDetail reverses the pair, and cutHostingElement lets the detail cut
                // the connected element's host. Other cut types leave both null, so the Cut call
                // below does nothing and the blocks after it do the work.
                switch (cutType)
                {
                    case CutConnectedElementWithDetailType.cutConnectedElement:
                    case CutConnectedElementWithDetailType.cutHostingElementAndCutConnectedElement:
                        hostingElement = ConnectToElement.ConnectTo;
                        cutingElement = detail;
                        break;
                    case CutConnectedElementWithDetailType.cutDetail:
                        hostingElement = detail;
                        cutingElement = ConnectToElement.ConnectTo;
                        break;
                    case CutConnectedElementWithDetailType.cutHostingElement:
                        hostingElement = ConnectToElement.ConnectTo.GetHostElement();
                        cutingElement = detail;
                        break;
                }

                Cut(host, hostingElement, cutingElement);

                // The combined type also cuts the connected element's host and every element of
                // the connected element's category found by the detail's bounding box, skipping
                // the connected element and the host.
                if (cutType == CutConnectedElementWithDetailType.cutHostingElementAndCutConnectedElement
                    && ConnectToElement?.ConnectTo != null)
                {
                    Cut(host, ConnectToElement.ConnectTo.GetHostElement(), detail);
                    var links = FilteredElementCollectorUtils
                       .GetFilteredElementCollectorByBoundingBoxXYZ(detail, false)
                       .OfCategoryId(ConnectToElement.ConnectTo.Category.Id)
                       .ToElements();
                    foreach (var link in links)
                    {
                        if (link.Id != ConnectToElement?.ConnectTo?.Id
                            && link.Id != host?.Element?.Id)
                        {
                            Cut(host, link, detail);
                        }
                    }
                }

                if (cutType == CutConnectedElementWithDetailType.cutByProximity)
                {
                    try
                    {
                        // Elements intersecting a cylinder at the connected element's location
                        // point are cut by the detail. Any exception raised while building the
                        // cylinder or collecting elements ends the whole block silently.
                        var proximityCylinder = SolidUtilities.GetProximityCylinder(LocationUtils.GetLocationPointPoint(ConnectToElement.ConnectTo), 0.1, 0.2);
                        var links = detail.Document.GetFilteredElementCollectorByElementFilter(new ElementIntersectsSolidFilter(proximityCylinder)).ToElements();
                        foreach (var link in links)
                        {
                            Cut(host, link, detail);
                        }
                    }
                    catch { }
                }

                if (cutType == CutConnectedElementWithDetailType.cutByAttachedElements)
                {
                    // Each sub-component of the detail gets a solid cut with the host and, when
                    // present, with the connected element, wherever CanCutSolids allows it.
                    var components = SubComponentsUtils.GetSubComponents(detail as FamilyInstance);
                    if (components.Any())
                    {
                        foreach (var component in components)
                        {
                            if (host.Element.CanCutSolids(component))
                            {
                                SolidSolidCutUtils.AddCutBetweenSolids(host.Element.Document, host.Element, component);
                            }
                            if (ConnectToElement.ConnectTo != null)
                            {
                                if (ConnectToElement.ConnectTo.CanCutSolids(component))
                                {
                                    SolidSolidCutUtils.AddCutBetweenSolids(host.Element.Document, ConnectToElement.ConnectTo, component);
                                }
                            }
                        }
                    }
                }

                if (cutType == CutConnectedElementWithDetailType.cutByAnotherDetails)
                {
                    // Walls, floors and roofs within the detail's bounding box are cut only by
                    // void cuts here, because allowCutWithSolid is false.
                    var buildingElements = FilteredElementCollectorUtils
                       .GetFilteredElementCollectorByBoundingBoxXYZ(detail, false)
                       .WherePasses(new ElementMulticategoryFilter(new List<BuiltInCategory>() { BuiltInCategory.OST_Walls, BuiltInCategory.OST_Floors, BuiltInCategory.OST_Roofs }))
                       .ToElements();
                    foreach (var link in buildingElements)
                    {
                        Cut(host, link, detail, false);
                    }

                }
            }
        }

        /// <summary>
        /// A void cut is tried first, and a solid cut only when no void cut is possible and
        /// allowCutWithSolid is true. A null element on either side does nothing, and exceptions
        /// are swallowed so one failing pair does not stop the callers' loops.
        /// </summary>
        private static void Cut(ElementHost host, Element cutElement, Element cutingElement, bool allowCutWithSolid = true)
        {
            try
            {
                if (cutElement != null && cutingElement != null)
                {
                    if (cutElement.CanCutVoids(cutingElement))
                    {
                        InstanceVoidCutUtils.AddInstanceVoidCut(host.Element.Document, cutElement, cutingElement);
                    }
                    else if (allowCutWithSolid && cutElement.CanCutSolids(cutingElement))
                    {
                        SolidSolidCutUtils.AddCutBetweenSolids(host.Element.Document, cutElement, cutingElement);
                    }
                }
            }
            catch { }
        }
    }
}
