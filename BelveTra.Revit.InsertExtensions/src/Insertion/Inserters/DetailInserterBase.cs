/*
 * Places detail family instances on a host element according to a rule, either at laid-out points
 * or along laid-out lines. InsertDetails stores the rule through SetRule, which also resolves and
 * activates its family symbol. It then asks the layouter for points or lines along the layout and
 * array curves chosen by rule kind, and passes them to the InsertDetail overloads. For points,
 * each layout point yields face searching directions, FindInsertPosition finds the farthest face
 * hit along each, and the hits are grouped per direction for the validator. InsertPointDetail then
 * creates each instance and corrects its rotation, and AfterInsertDetails connects it to elements.
 * The rule, symbol and host are shared fields, so SetRule must run before any InsertDetail
 * overload.
 */
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Common.EqualityComparers;
using BelveTra.Revit.InsertExtensions.Insertion.SmartRotateFlip;
using BelveTra.Revit.InsertExtensions.Insertion.Validators;
using BelveTra.Revit.InsertExtensions.Model;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.DTOs;
using BelveTra.Revit.InsertExtensions.Model.Hosts;
using BelveTra.Revit.InsertExtensions.Model.Interfaces;
using BelveTra.Revit.InsertExtensions.Spliting;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

namespace BelveTra.Revit.InsertExtensions.Insertion.Inserters
{
    /// <summary>
    /// Subclasses supply the placement of a single line detail and the mapping from a location to
    /// the ElementHost that owns it; every other step is shared here.
    /// </summary>
    public abstract class DetailInserterBase : IDetailInserter
    {
        /// <summary>
        /// Host whose length, width and height curves drive layout and face searching; the
        /// constructor rejects null.
        /// </summary>
        protected ElementHostBase _elementHostBase;
        /// <summary>
        /// Set only by SetRule; the InsertDetail overloads, GetLayoutLine and GetArrayLine all
        /// dereference it, so they require SetRule to have run first.
        /// </summary>
        protected SDRule _detailRule;
        /// <summary>
        /// Resolved from the rule's FamilySymbolId in SetRule; the as cast leaves it null when that
        /// id is not a FamilySymbol.
        /// </summary>
        protected FamilySymbol _familySymbol;
        protected Document _doc;
        protected IDetailsLayouter _layouter;
        protected IInsertionValidator _pointInsertionValidator;

        /// <summary>
        /// Key comparer for grouping point insertions by face searching direction in InsertDetail.
        /// </summary>
        protected IEqualityComparer<XYZ> _pointEqualityComparer;

        public abstract IEnumerable<LineDetailInsertion> InsertDetail(Line line,
            FamilySymbol familySymbol, IEnumerable<XYZ> faceSearchingDirections);

        protected abstract ElementHost GetElementHost(XYZ insertionPoint);

        /// <summary>
        /// Sum of the host's three curve lengths, for example 10 + 0.5 + 1 = 11.5 for a 10 long,
        /// 0.5 wide, 1 high host, which exceeds each single dimension.
        /// </summary>
        protected double _faceSearchingDistance => _elementHostBase.HeightCurve.Length + _elementHostBase.WidthCurve.Length + _elementHostBase.LengthCurve.Length;

        /// <summary>
        /// Only the host is null-checked; the document and layouter are stored as given.
        /// </summary>
        public DetailInserterBase(ElementHostBase elementHostBase, Document doc, IDetailsLayouter layouter)
        {
            if (elementHostBase is null)
            {
                throw new ArgumentNullException(nameof(elementHostBase), $"{nameof(ElementHostBase)} connot be null");
            }

            _elementHostBase = elementHostBase;
            _layouter = layouter;
            _doc = doc;
            // Assigned through the property so its null check applies; EmptyValidator stays in use
            // until a caller sets another validator.
            PointInsertionValidator = new EmptyValidator();
            _pointEqualityComparer = new PointEqualityComparer();
        }

        #region Public

        public IEnumerable<DetailInsertion> InsertDetails(SDRule rule)
        {
            if (rule is null)
            {
                throw new ArgumentNullException(nameof(rule), $"{nameof(SDRule)} connot be null");
            }

            // MEP hanger tool, top/bottom connection and a vertical MEP host give no details; this
            // returns before SetRule, so the previously stored rule and symbol stay unchanged.
            if (SmartDetailsGlobalSettings.SmartDetailsToolType.IsMepHanges()
                && rule.ConnTypeSettings.ConnectionType.IsTopBottom()
                && _elementHostBase is MepHost mepHost && mepHost.IsVertical())
            {
                return new List<DetailInsertion>();
            }

            // Must come before layout, because GetLayoutLine, GetArrayLine and InsertDetail read
            // the stored rule and family symbol.
            SetRule(rule);

            var res = new List<DetailInsertion>();
            // A rule that is neither PointBasedRule nor LineBasedRule falls through both branches
            // and yields an empty list.
            if (rule is PointBasedRule)
            {
                IEnumerable<PointDetailInsertion> detailInsertions = null;
                if (rule.ConnTypeSettings.ConnectionType.IsValidConnection()
                    && rule.ConnTypeSettings.ConnectionType == ConnectionType.Middle)
                {
                    // With direction All, the middle points are laid out twice, once for Left and
                    // once for Right, and each set is searched toward its own side, so details can
                    // land on both sides.
                    if (rule.ConnTypeSettings.ConnectionDirection == ConnectionDirection.All)
                    {
                        detailInsertions = _layouter.LayoutPointsOnFace(_elementHostBase.LengthCurve, _elementHostBase.WidthCurve, Location.Left);
                        res.AddRange(InsertDetail(detailInsertions, Location.Left));

                        detailInsertions = _layouter.LayoutPointsOnFace(_elementHostBase.LengthCurve, _elementHostBase.WidthCurve, Location.Right);
                        res.AddRange(InsertDetail(detailInsertions, Location.Right));
                    }
                    else
                    {
                        // The one-argument InsertDetail searches toward the rule's XAxis location,
                        // the same location used for this layout.
                        detailInsertions = _layouter.LayoutPointsOnFace(_elementHostBase.LengthCurve, _elementHostBase.WidthCurve, rule.XAxis.Location);
                        res.AddRange(InsertDetail(detailInsertions));
                    }
                }
                else
                {
                    // GetLayoutLine and GetArrayLine return null for rule kinds they do not map,
                    // and that null is passed to the layouter as is.
                    detailInsertions = _layouter.LayoutPoints(GetLayoutLine(), GetArrayLine()).ToList();
                    res.AddRange(InsertDetail(detailInsertions));
                }
            }
            else if (rule is LineBasedRule)
            {
                var lines = _layouter.LayoutLines(GetLayoutLine(), GetArrayLine()).ToList();
                res.AddRange(InsertDetail(lines));
            }

            return res;
        }

        /// <summary>
        /// Shorthand that searches toward the rule's X-axis location; requires SetRule first.
        /// </summary>
        public IEnumerable<PointDetailInsertion> InsertDetail(IEnumerable<PointDetailInsertion> detailInsertions)
        {
            return InsertDetail(detailInsertions, _detailRule.XAxis.Location);
        }

        /// <summary>
        /// An iterator: nothing is searched or created until the result is enumerated, so a caller
        /// of this public overload must enumerate it for any instance to exist.
        /// </summary>
        public virtual IEnumerable<PointDetailInsertion> InsertDetail(IEnumerable<PointDetailInsertion> detailInsertions,
                Location searchingDirection)
        {
            // Для разделения элементов на соответствующие стороны.
            var hostInsertInfos = new Dictionary<XYZ, HostInsertInfo>(_pointEqualityComparer);
            var insertions = new List<PointDetailInsertion>();

            // A split rule cuts the host MEP curve at every layout location and inserts union
            // fittings. Those fittings are returned directly, each with no face and a unit
            // vertical line from the origin as its search line. They skip the validator and
            // AfterInsertDetails. The host must be an ElementHost wrapping an MEPCurve, or the as
            // casts pass null.
            if (_detailRule.IsSplitRule)
            {
                var insertedUnions = new BelveTra.Revit.InsertExtensions.Spliting.MepSplitter(_doc, _familySymbol)
                    .SplitAndInsertUnionFittingsBetween((_elementHostBase as ElementHost).Element as MEPCurve,
                        detailInsertions.Select(x=>x.LayoutLocation).ToList());
                foreach (var insertedUnion in insertedUnions)
                {
                    var insertedPointDetail = new PointDetailInsertion(insertedUnion.GetLocationPointPoint(), _detailRule.ConnTypeSettings.DoNotPlaceDetailInPointIfAnotherDetailExists);
                    insertedPointDetail.SetInsertedDetail(insertedUnion,
                                _elementHostBase as ElementHost, _detailRule,
                                insertedUnion.GetLocationPointPoint(), null,
                               LineUtils.NewLineBound(XYZ.Zero, XYZ.Zero + XYZ.BasisZ * 1));
                    if (insertedPointDetail != null)
                    {
                        insertions.Add(insertedPointDetail);
                    }
                }
                foreach (var insertion in insertions)
                {
                    yield return insertion;
                }
                // Ends the sequence so the face search below never runs for split rules.
                yield break;
            }

            foreach (var point in detailInsertions)
            {
                // ReverseBeam forces top-by-project for every point, which also disables the side
                // validator check further down.
                bool topByProject = _detailRule.DetailSettings.ReverseBeam || point.TopByProject;

                IEnumerable<XYZ> faceSearchinhDirections = _elementHostBase.GetFaceSearchingDirections(searchingDirection, topByProject).ToList();
                IEnumerable<XYZ> tempFaceSearchinhDirections = faceSearchinhDirections;

                // For structural framing with side or height rules and a known connected element
                // direction, each candidate direction is replaced by that connected direction or
                // its negation, whichever the helper reports as on the candidate's side. The count
                // is kept. For example, candidates +X and -X with connected (1,0.2,0) become
                // (1,0.2,0) and (-1,-0.2,0). Two candidates on one side give equal vectors, which
                // share one dictionary key below.
                if (point.ConnectedElementDirectionFromConnection != null
                    && _elementHostBase is StructuralFramingHost
                    && (_detailRule.IsSideRule() || _detailRule.IsHeightRule()))
                {
                    // A point's own searching direction, when set, replaces the host defaults
                    // before the mapping.
                    if (point.SearchingDirection.HasValue)
                    {
                        tempFaceSearchinhDirections = _elementHostBase.GetFaceSearchingDirections(point.SearchingDirection.Value, _detailRule).ToList();
                    }

                    List<XYZ> searchDirectionsByConnectedElementDirection = new List<XYZ>();

                    foreach (var faceSearchDirection in tempFaceSearchinhDirections)
                    {
                        if (faceSearchDirection
                            .IsVectorPointingToSide(point.ConnectedElementDirectionFromConnection, 0))
                        {
                            searchDirectionsByConnectedElementDirection.Add(point.ConnectedElementDirectionFromConnection);
                        }
                        else
                        {
                            searchDirectionsByConnectedElementDirection.Add(point.ConnectedElementDirectionFromConnection.Negate());
                        }
                    }

                    tempFaceSearchinhDirections = searchDirectionsByConnectedElementDirection;
                }
                else if (point.DefaultSearchingDirection is not null)
                {
                    // A zero default direction means no search for this point, so it gets no
                    // detail.
                    tempFaceSearchinhDirections = (point.DefaultSearchingDirection.IsAlmostEqualTo(XYZ.Zero)) ? Enumerable.Empty<XYZ>() : (new[] { point.DefaultSearchingDirection });
                }
                else if (point.DefaultSearchingDirections is not null)
                {
                    // Only the vector of each tuple is searched; the second item is not read here.
                    tempFaceSearchinhDirections = point.DefaultSearchingDirections.Select(x => x.Item1);
                }
                else if (point.SearchingDirection.HasValue)
                {
                    tempFaceSearchinhDirections = _elementHostBase.GetFaceSearchingDirections(point.SearchingDirection.Value, _detailRule).ToList();
                }

                foreach (var faceSearchingDirection in tempFaceSearchinhDirections)
                {
                    // A point's side validator can veto a direction, but top-by-project overrides
                    // the veto.
                    if (point.PlaceOnHostSideValidator != null
                        && !point.PlaceOnHostSideValidator.IsAllowedToPlaceOnHostSide(faceSearchingDirection)
                        && !topByProject)
                    {
                        continue;
                    }

                    var insertInfo = FindInsertPosition(point, faceSearchingDirection, topByProject);
                    if (insertInfo is not null)
                    {
                        // Grouping by direction lets the validator judge all insertions on one
                        // host side together.
                        if (!hostInsertInfos.ContainsKey(faceSearchingDirection))
                        {
                            hostInsertInfos.Add(faceSearchingDirection, new HostInsertInfo(_elementHostBase, _detailRule, faceSearchingDirection));
                        }
                        hostInsertInfos[faceSearchingDirection].InsertInfos.Add(insertInfo);
                    }
                }
            }

            // Only insertions the validator returns are instantiated; a null from
            // InsertPointDetail (skipped or failed creation) is dropped.
            foreach (var hostInsertInfo in hostInsertInfos.Values)
            {
                foreach (var insertInfo in PointInsertionValidator.GetValidInsertions(hostInsertInfo.Host,
                                   hostInsertInfo.Rule, hostInsertInfo.FaceSearchingDirection, hostInsertInfo.InsertInfos))
                {
                    var insertedPointDetail = InsertPointDetail(insertInfo, _familySymbol);

                    if (insertedPointDetail != null)
                    {
                        insertions.Add(insertedPointDetail);
                    }
                }
            }

            // Connection runs only after every instance of this call has been created.
            foreach (var pointDetailInsertion in AfterInsertDetails(insertions))
            {
                yield return pointDetailInsertion;
            }
        }


        /// <summary>
        /// Lazy like its caller; an exception from ConnectToElements is ignored, and the insertion
        /// is still yielded.
        /// </summary>
        protected IEnumerable<PointDetailInsertion> AfterInsertDetails(List<PointDetailInsertion> insertions)
        {
            foreach (var insertion in insertions)
            {
                // Resolved per insertion because the subclass maps each location to its own
                // ElementHost.
                ElementHost elementHost = GetElementHost(insertion.InsertLocation);

                try
                {
                    insertion.ConnectToElements(elementHost, _detailRule.ConnTypeSettings, _detailRule.DetailSettings.CutGeometry, _detailRule);
                }
                catch
                {

                }

                yield return insertion;
            }
        }

        /// <summary>
        /// For line rules, all lines share one direction set, derived from the rule's X-axis
        /// location; the abstract overload does each placement.
        /// </summary>
        public IEnumerable<LineDetailInsertion> InsertDetail(IEnumerable<Line> lines)
        {
            var res = new List<LineDetailInsertion>();

            var faceSearchingDirections = _elementHostBase.GetFaceSearchingDirections(_detailRule.XAxis.Location, _detailRule);

            foreach (Line line in lines)
            {
                res.AddRange(InsertDetail(line, _familySymbol, faceSearchingDirections));
            }

            return res;
        }

        /// <summary>
        /// Throws on a null rule. The symbol is activated here because Revit requires an active
        /// symbol before NewFamilyInstance can place it.
        /// </summary>
        public void SetRule(SDRule rule)
        {
            if (rule is null)
            {
                throw new ArgumentNullException(nameof(rule), $"{nameof(rule)} cannot be null");
            }

            _detailRule = rule;

            _familySymbol = _doc.GetElement(_detailRule.DetailSettings.FamilySymbolId) as FamilySymbol;
            CreateFamilyInstanceUtils.ActivateSymbolIfNeeded(_familySymbol);
        }

        /// <summary>
        /// Side, height and horizontal-side line rules lay out along the length curve; end,
        /// vertical-side and end line rules lay out along the height curve; any other rule gets
        /// null.
        /// </summary>
        public Line GetLayoutLine()
        {
            if (_detailRule.IsSidePointRule() || _detailRule.IsHeightPointRule()
                || _detailRule.IsHorizontalSideLineRule() || _detailRule.IsHeightLineRule() 
                || _detailRule.IsHeightLineRuleCopy())
            {
                return _elementHostBase.LengthCurve;
            }
            else if (_detailRule.IsEndPointRule() || _detailRule.IsVerticalSideLineRule() || _detailRule.IsEndLineRule())
            {
                return _elementHostBase.HeightCurve;
            }

            return null;
        }

        /// <summary>
        /// With ReverseBeam, this first picks a project direction by rule kind and returns the host
        /// defining line parallel to it in either sense. The checks are separate ifs, so a later
        /// match overwrites an earlier one. If no direction or line is found, the fixed curve
        /// mapping below applies.
        /// </summary>
        public Line GetArrayLine()
        {
            if (_detailRule.DetailSettings.ReverseBeam)
            {
                XYZ tempDirection = null;

                if (_detailRule.IsSidePointRule() || _detailRule.IsHorizontalSideLineRule())
                {
                    tempDirection = _elementHostBase.GetDirectionByProject(Location.LeftByProject);
                }

                if (_detailRule.IsEndPointRule() || _detailRule.IsHeightPointRule()
                    || _detailRule.IsHeightLineRule() || _detailRule.IsHeightLineRuleCopy() 
                    || _detailRule.IsEndLineRule())
                {
                    tempDirection = _elementHostBase.GetDirectionByProject(Location.RightByProject);
                }

                if (_detailRule.IsVerticalSideLineRule())
                {
                    tempDirection = _elementHostBase.GetDirectionByProject(Location.TopByProject);
                }

                if (tempDirection != null)
                {
                    // A null list of defining lines gives null here and falls through to the fixed
                    // mapping.
                    var defLin = _elementHostBase.GetDefiningLines()
                        ?.FirstOrDefault(x => x.Direction.IsVectorsEqualAnySide(tempDirection));
                    if (defLin != default(Line))
                    {
                        return defLin;
                    }
                }
            }

            // Fixed mapping: side rules array along the height curve, end and height rules along
            // the width curve, vertical side lines along the length curve; anything else gets
            // null.
            if (_detailRule.IsSidePointRule() || _detailRule.IsHorizontalSideLineRule())
            {
                return _elementHostBase.HeightCurve;
            }
            else if (_detailRule.IsEndPointRule() || _detailRule.IsHeightPointRule()
                    || _detailRule.IsHeightLineRule() || _detailRule.IsHeightLineRuleCopy() 
                    || _detailRule.IsEndLineRule())
            {
                return _elementHostBase.WidthCurve;
            }
            else if (_detailRule.IsVerticalSideLineRule())
            {
                return _elementHostBase.LengthCurve;
            }


            return null;
        }

        /// <summary>
        /// The setter rejects null, so InsertDetail calls GetValidInsertions on it without a check.
        /// </summary>
        public IInsertionValidator PointInsertionValidator
        {
            get
            {
                return _pointInsertionValidator;
            }
            set
            {
                if (value is null)
                {
                    throw new ArgumentNullException(nameof(PointInsertionValidator));
                }
                _pointInsertionValidator = value;
            }
        }
        #endregion

        #region Protected and private methods

        /// <summary>
        /// Returns null when there is no search line or no face is hit along it.
        /// </summary>
        protected InsertInfo FindInsertPosition(PointDetailInsertion detailInsertion,
                XYZ faceSearchingDirection, bool topByProject)
        {
            XYZ insertionLocation;
            
            Line faceSearchingLine = GetFaceSearchingLine(detailInsertion, faceSearchingDirection);

            if (faceSearchingLine is null)
            {
                return null;
            }

            FaceAndTransfom insertFace = _elementHostBase.GetFarestFace(faceSearchingLine, out insertionLocation);

            if (insertFace is null)
            {
                return null;
            }

            var tempFaceSearchingLine = faceSearchingLine;
            // With ReverseBeam, the stored search line is rebuilt from the hit point along the
            // normal of the side plane taken from the half line between the original line's center
            // and its end.
            if (_detailRule.DetailSettings.ReverseBeam)
            {
                var tempPlane = _elementHostBase.GetSidePlane(Line.CreateBound(faceSearchingLine.GetCenter(), faceSearchingLine.GetEndPoint(1)));
                tempFaceSearchingLine = _elementHostBase.GetFaceSearchingLine(insertionLocation, tempPlane.Normal);
            }

            // The refresh lambda repeats the search on the original line, not the reverse-beam
            // one; its out argument writes the captured local, not the location already stored in
            // InsertInfo.
            return new InsertInfo(detailInsertion, insertFace, insertionLocation,
                tempFaceSearchingLine,
                _elementHostBase.GetSingleLocationFormDoubleLocationAndSearchingDirection(faceSearchingDirection, topByProject,
                detailInsertion.SearchingDirection),
                () => _elementHostBase.GetFarestFace(faceSearchingLine, out insertionLocation));
        }

        /// <summary>
        /// Precedence matches InsertDetail: a single default direction wins, then a per-direction
        /// default set, and only then a host line from the layout location.
        /// </summary>
        private Line GetFaceSearchingLine(PointDetailInsertion detailInsertion, 
            XYZ faceSearchingDirection)
        {
            Line faceSearchingLine;
            
            if (detailInsertion.DefaultSearchingDirection is not null)
            {
                faceSearchingLine = detailInsertion.GetDefaultFaceSearchingLine();
            }
            else if (detailInsertion.DefaultSearchingDirections is not null)
            {
                faceSearchingLine = detailInsertion.GetDefaultFaceSearchingLine(faceSearchingDirection);
            }
            else
            {
                faceSearchingLine = _elementHostBase.GetFaceSearchingLine(detailInsertion.LayoutLocation,
                                faceSearchingDirection);
            }

            return faceSearchingLine;
        }


        protected PointDetailInsertion InsertPointDetail(InsertInfo insertInfo, FamilySymbol familySymbol)
        {
            ElementHost elementHost = GetElementHost(insertInfo.InsertLocation);

            FamilyInstance insertedDetail = null;

            // Reference direction comes from the host; it is negated afterwards for ReverseBeam.
            XYZ referenceDirection = elementHost.GetReferenceDirection(insertInfo.FaceSearchingLine.Direction,
                _detailRule.XAxis.Location, insertInfo.Insertion.PlaceOnHostSideValidator, _detailRule.DetailSettings.ReverseBeam);

            if (_detailRule.DetailSettings.ReverseBeam)
            {
                referenceDirection = -referenceDirection;
            }

            // With the point's flag set and a detail already at this location, creation is skipped
            // and the method returns null.
            if (!insertInfo.Insertion.DoNotPlaceDetailInPointIfAnotherDetailExists
                || !CheckIfModelAlreadyHasPointBasedDetailsInPoint(insertInfo.InsertLocation, _doc))
            {
                // If creation throws, the face is refreshed once and creation retried; a failed
                // refresh or a second exception returns null. A null face is passed through by the
                // ?. operator.
                try
                {
                    insertedDetail = _doc.Create.NewFamilyInstance(insertInfo.InsertFace?.Face, insertInfo.InsertLocation,
                                referenceDirection, familySymbol);
                }
                catch
                {
                    if (insertInfo.RefreshFace())
                    {
                        try
                        {
                            insertedDetail = _doc.Create.NewFamilyInstance(insertInfo.InsertFace?.Face,
                                                                  insertInfo.InsertLocation, referenceDirection,
                                                                  familySymbol);
                        }
                        catch
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            
            PointDetailInsertion res = null;

            if (insertedDetail is not null)
            {
                new AdditionalFliperOnLTAndButtAndOtherConnections().FlipRotateIfNeeded(_detailRule, insertedDetail, insertInfo, elementHost);

                // When InsertInfo reports the placed reference direction as wrong, the document is
                // regenerated so the orientations are current. The instance is then rotated about
                // an axis through its location point until HandOrientation matches
                // referenceDirection. The axis is the search line direction, or hand × facing when
                // UseDetailPlaneForRotate. For example, hand (1,0,0), reference (0,1,0) and axis
                // (0,0,1) give a rotation of 90°. Angles of 0 or 360 skip it.
                bool insertDetailReferenceDirectionIsBuged = insertInfo.InsertDetailReferenceDirectionIsBuged();
                if (insertDetailReferenceDirectionIsBuged)
                {
                    DocumentRefreshUtils.RegenerateDocument(_doc);

                    XYZ facingOrHand = insertInfo.FaceSearchingLine.Direction;
                    if (insertInfo.UseDetailPlaneForRotate())
                    {
                        facingOrHand = insertedDetail.HandOrientation.CrossProduct(insertedDetail.FacingOrientation);
                    }

                    var rotationAngle = insertedDetail.HandOrientation.AngleOnPlaneTo(referenceDirection, facingOrHand);

                    if (!rotationAngle.Is0Or360Angle())
                    {
                        Line rotLine = LineUtils.NewLineUnbound(insertedDetail.GetLocationPointPoint(), facingOrHand);
                        insertedDetail.RotateElement(rotLine, rotationAngle, true);
                    }
                }

                // The copy, not the input insertion, records the placed instance.
                res = insertInfo.Insertion.GetCopy() as PointDetailInsertion;

                res.SetInsertedDetail(insertedDetail, elementHost, _detailRule,
                    insertInfo.InsertLocation,
                    insertInfo.InsertFace?.Face,
                    insertInfo.FaceSearchingLine, null, insertInfo.LocationDeterminedFromSearchDirection);
            }

            return res;
        }

        /// <summary>
        /// Builds a cube centered on the location with half-side (ShortCurveTolerance + 0.000001) /
        /// 2. It keeps detail category elements whose boxes intersect the cube. A match needs a
        /// location point within 0.0001 of the given location.
        /// </summary>
        protected bool CheckIfModelAlreadyHasPointBasedDetailsInPoint(XYZ location, Document doc)
        {
            double extremelySmallOffset = doc.Application.ShortCurveTolerance + 0.000001;
            extremelySmallOffset = extremelySmallOffset / 2;

            Outline div = new Outline(location + new XYZ(-extremelySmallOffset, -extremelySmallOffset, -extremelySmallOffset),
                location + new XYZ(extremelySmallOffset, extremelySmallOffset, extremelySmallOffset));

            var boundingBoxFilter = new BoundingBoxIntersectsFilter(div);

            bool hasDetails = new FilteredElementCollector(doc)
                .WherePasses(new ElementMulticategoryFilter(SelectCategory.Detail.ToBuiltinCategories()))
                .WherePasses(boundingBoxFilter)
                .Any(x => location.IsTwoPointsEqualByDoubleComparison(x.GetLocationPointPoint(), 0.0001));

            return hasDetails;
        }

        #endregion

        /// <summary>
        /// Helper for subclasses' line overload: a creation exception returns null. On success, the
        /// document is regenerated before recording, and the host is taken from the line's start
        /// point.
        /// </summary>
        protected LineDetailInsertion InsertLineDetail(FamilySymbol familySymbol, FaceAndTransfom insertFace, Line insertionLine, Line faceSearchingLine)
        {
            FamilyInstance insertedDetail = null;
            try
            {
                insertedDetail = _doc.Create.NewFamilyInstance(insertFace?.Face, insertionLine, familySymbol);
            }
            catch
            {
            }

            if (insertedDetail is not null)
            {
                DocumentRefreshUtils.RegenerateDocument(_doc);

                ElementHost elementHost = GetElementHost(insertionLine.GetEndPoint(0));
                
                var res = new LineDetailInsertion(insertionLine);

                res.SetInsertedDetail(insertedDetail, elementHost, _detailRule,
                    insertionLine,
                    insertFace?.Face,
                    faceSearchingLine);

                return res;
            }

            return null;
        }
    }
}
