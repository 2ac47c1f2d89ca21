/*
 * Places detail family instances on the members of a wall frame. For each configured tab it
 * collects the selected studs and plates, drops the ones flagged to skip, and finds the largest
 * face on each in a search direction. It then inserts a row of instances along that face, spaced
 * as the configuration says. The public Create writes the resulting unique ids into the manager,
 * and the private overloads narrow the work from one tab to one host to one start point. The
 * inherited _configuration field is overwritten for each tab, so base helpers read that tab's
 * settings. Exceptions are swallowed at every level, so a failing tab, host or instance is simply
 * absent from the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement;
using BelveTra.Utilities;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.CreateElementUtils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details.AdditionalDetails
{
    public class AdditionalDetailsCreator : AdditionalDetailsCreatorSimple
    {
        /// <summary>
        /// Supplies the frame, its host element and the current layer width; the constructor also
        /// takes the base document from this manager's host.
        /// </summary>
        private readonly WallFramingManager _frameManager;

        public AdditionalDetailsCreator(WallFramingManager frameManager, DetailOnVerticalConfig configuration)
            : base(frameManager.FrameHost.Document, configuration)
        {
            this._frameManager = frameManager;
        }

        /// <summary>
        /// Replaces AdditionalDetails with a new list before looping, so ids from an earlier run
        /// are dropped; if Settings or its tabs throw, the list stays empty or partly filled.
        /// </summary>
        public void Create(AdditionalDetailsManager additionalDetailsManager)
        {
            try
            {
                // create details
                additionalDetailsManager.AdditionalDetails = new List<string>();
                foreach (var tabConfig in additionalDetailsManager.Settings.AdditionalTabs)
                {
                    additionalDetailsManager.AdditionalDetails.AddRange(Create(tabConfig));
                }
            }
            catch
            {
            }
        }

        private List<string> Create(DetailOnVerticalConfig config)
        {
            // Stored before anything else so that the placement helpers and the loop below use
            // this tab's offsets, spacing, count and origin type.
            _configuration = config;

            var detailsUniqueIds = new List<string>();

            try
            {

                GetElementsToInsertTo(config, out var studs, out var plates);

                // Studs come first, then plates; both are handled as hosts in one pass, and only
                // the predicate below tells them apart.
                var allHosts = new List<FamilyInstance>(studs);
                allHosts.AddRange(plates);

                if (allHosts.Any())
                {
                    // The symbol depends on the document and the current layer width; if it comes
                    // back null, the next overload returns an empty list.
                    var fs = config.GetSymbol(this._frameManager.FrameHost.Document, this._frameManager.CurrentLayerWidth);

                    // Matches by element id against the studs list only, so every plate tests
                    // false; each call scans that list.
                    bool isElementStud(Element e) => studs.Any(el => el.Id == e.Id);

                    detailsUniqueIds = Create(allHosts, fs, isElementStud).Select(x => x.UniqueId).ToList();
                }
            }
            catch
            {
            }

            return detailsUniqueIds;
        }

        /// <summary>
        /// The parameter named studs receives all hosts, plates included.
        /// </summary>
        private List<FamilyInstance> Create(List<FamilyInstance> studs, FamilySymbol fs,
            Predicate<Element> isElementStud)
        {
            var listNewElements = new List<FamilyInstance>();

            try
            {
                if (studs != null && studs.Count > 0 && fs != null)
                {
                    var frame = _frameManager.Frame;
                    var frameHost = _frameManager.FrameHost;

                    foreach (var stud in studs)
                    {
                        var detailsToInsert = new List<FamilyInstance>();

                        var isPlate = BeamAutoParameterFiller.IsPlate(stud);

                        var isStud = BeamAutoParameterFiller.IsStud(stud);

                        var searchDirection = GetSearchDirection(stud, isPlate, frame.CommonWallFrameInfo.FrameV);

                        try
                        {
                            var facesByFacing = GetBiggestFaceByDirectionIncludedNested(stud, searchDirection,
                                isElementStud, false);

                            if (facesByFacing.Count > 0)
                            {
                                // The face with the largest area is the base face; the other faces
                                // stay available for the per-point choice later.
                                var faceForInsert = facesByFacing.OrderBy(x => x.Face.Area).Last();
                                if (faceForInsert != null)
                                {
                                    try
                                    {
                                        // Initialization errors are ignored so that placement on
                                        // this host still goes ahead.
                                        frame.InitAdditionalManagerIfEmpty();
                                    }
                                    catch
                                    {
                                    }

                                    // StartAndEndPoint is mapped to StartPoint for the first pass,
                                    // and the EndPoint pass below appends a second row; any other
                                    // origin type gives a single row.
                                    var point =
                                        GetInitialZeroPointAndPlacingVector(out var placingVector, stud, null,
                                            _configuration.DefaultOriginPointType == OriginPointType.StartAndEndPoint ? OriginPointType.StartPoint : _configuration.DefaultOriginPointType);

                                    detailsToInsert = Create(fs, point, stud, isStud, faceForInsert,
                                        placingVector, facesByFacing, searchDirection);


                                    if (_configuration.DefaultOriginPointType == OriginPointType.StartAndEndPoint)
                                    {
                                        point = GetInitialZeroPointAndPlacingVector(out placingVector, stud, null, OriginPointType.EndPoint);

                                        detailsToInsert.AddRange(Create(fs, point, stud, isStud, faceForInsert,
                                            placingVector, facesByFacing, searchDirection));
                                    }
                                }
                            }


                            // A hole is cut in the host for every inserted detail before any
                            // marking or parameter copy.
                            detailsToInsert.ForEach(x => DetailsUpdaterBase.CutHole(this._doc, stud, x));


                            if (detailsToInsert.Count > 0)
                            {
                                listNewElements.AddRange(detailsToInsert);

                                try
                                {
                                    // Marking and parameter copying share one try, so a failure
                                    // here leaves the details placed but possibly unmarked.
                                    var studMarker = FrameMarker.GetFrameMarker(frame, frameHost);

                                    listNewElements.ForEach(x => studMarker.SetFramingMark(x,
                                        StudType.DetailsOnVerticalFace));

                                    // GetDetailHost returns the stud itself, so model-property
                                    // parameters are copied from this host into each of its new
                                    // details.
                                    detailsToInsert.ForEach(x =>
                                            ParameterCopier
                                                .CopyParametersFromConnectsToInsertedElement(
                                                    GetDetailHost(x, stud), x, GroupTypeId.AdskModelProperties, true, true));
                                }
                                catch
                                {
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }

            return listNewElements;
        }

        /// <summary>
        /// Builds one row of instances from zeroPoint along placingVector on the frame's datum
        /// plane, and returns the instances that were created.
        /// </summary>
        private List<FamilyInstance> Create(FamilySymbol fs, XYZ zeroPoint,
            FamilyInstance stud, bool isStud, FaceAndTransfom faceForInsert, XYZ placingVector,
            List<FaceAndTransfom> facesByFacing,
            XYZ searchDirection)
        {
            var frameHost = this._frameManager.FrameHost;
            
            var listNewElements = new List<FamilyInstance>();

            // начинаем вставлять элементы детализации с расчетом точки вставки и оступов

            var datumPlane = GetFrameDatumPlane(frameHost, zeroPoint);

            // The start point may first move to a virtual intersection, then is projected onto the
            // chosen face along the member's curve, then shifted by BottomStartOffset across the
            // layer surface.
            zeroPoint = RecalculateZeroPointFromVirtualIntersectionIfNeeded(zeroPoint, stud, out var isStrongWall);

            zeroPoint = RecalculateZeroPointOnFace(datumPlane, zeroPoint, isStud, faceForInsert,
                stud.GetLocationCurveCurve(), placingVector);

            zeroPoint = datumPlane.OffsetPointOnLayerSurface(zeroPoint, placingVector, this._configuration.BottomStartOffset, false, true);

            var initialStudLocation = zeroPoint;

            // With TotalAmount 3 and DistanceSpacing 600, instances sit at the start point, +600
            // and +1200; a count of zero or less inserts nothing.
            for (var spacingOffsetCounter = 0; spacingOffsetCounter < _configuration.TotalAmount; spacingOffsetCounter++)
            {

                try
                {
                    var face = faceForInsert;

                    // The face can change for each point, because the most distant face among
                    // those found at this location is preferred over the base face.
                    face = GetMostDistantFaceToInsert(facesByFacing, initialStudLocation, searchDirection, face);

                    // The point is taken into the face's local space through the inverse
                    // transform, projected, then brought back; a null projection skips this
                    // instance.
                    var projectedPoint = face.Face.GetPointProjected(face.T.Inverse.OfPoint(initialStudLocation));

                    if (projectedPoint != null)
                    {
                        var insertPoint = face.T.OfPoint(projectedPoint);

                        if (insertPoint != null)
                        {
                            var localS = XYZ.Zero;

                            var newElement = _doc.NewFamilyInstance(face.Face, insertPoint,
                                localS,
                                fs);

                            if (newElement != null)
                            {
                                // The detail is turned to face away from the frame host's normal.
                                DetailsUpdaterBase.FlipFacingToDirection(newElement, frameHost.Fv.Normal.Negate());

                                listNewElements.Add(newElement);

                                if (newElement.CanFlipWorkPlane)
                                {
                                    if (_configuration.FlipWorkPlane)
                                        newElement.IsWorkPlaneFlipped = true;
                                }

                                // Records the frame host's unique id on the new detail, with an
                                // empty second value.
                                StudInfo.PersistOn(newElement, frameHost.UniqueId, "");

                                if (!_configuration.RotateAngle.Is0Or360Angle())
                                {
                                    // Regenerating first lets the location point reflect the
                                    // placed position; the rotation axis runs through it along the
                                    // face normal.
                                    this._doc.RegenerateDocument();

                                    var axis = LineUtils.NewLineUnbound(newElement.GetLocationPointPoint(), face.GetNormal());

                                    TransformationUtils.RotateElement(newElement, axis, _configuration.RotateAngle, true);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }

                // The point advances even when this iteration failed, so later instances keep
                // their spacing; here the isStud flag is passed, while the start offset passed
                // false.
                initialStudLocation = datumPlane.OffsetPointOnLayerSurface(initialStudLocation, placingVector, _configuration.DistanceSpacing, isStud, true);
            }

            return listNewElements;
        }

        /// <summary>
        /// Ignores the detail and returns the host it was given.
        /// </summary>
        public Element GetDetailHost(FamilyInstance detail, Element nonNestedHost)
        {
            return nonNestedHost;
        }

        private void GetElementsToInsertTo(DetailOnVerticalConfig config, out List<FamilyInstance> studs, out List<FamilyInstance> plates)
        {
            // Studs are fetched with the additional-details stud options and plates with null
            // options; both use only the types marked IsSelected.
            studs = _frameManager.Frame.GetBeams(_frameManager.FrameHost.Document, config.StudTypes.SelectedStudTypes
                    .Where(x => x.IsSelected).Select(x => x.Item).ToList(), FrameBeamsOptions.GetAdditionalDetailsStudOptions());

            plates = _frameManager.Frame.GetBeams(_frameManager.FrameHost.Document, config.PlateTypes.SelectedStudTypes
                .Where(x => x.IsSelected).Select(x => x.Item).ToList(), null);

            Filter(studs);
            Filter(plates);
        }

        private void Filter(List<FamilyInstance> elements)
        {
            // A null list is skipped; elements whose instance or type parameter "Skip Additional
            // Details" reads true are removed in place.
            elements?.RemoveAll(e =>
                e.GetParameterValueAsBooleanNotNullableInstanceOrType("Skip Additional Details"));
        }
    }
}
