using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.VB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Insertion.Fabrication;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.Connection;
using BelveTra.Revit.UnitUtilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

namespace BelveTra.Revit.InsertExtensions.Insertion
{
    /// <summary>
    /// Represents an object, with witch the inserted SD is associated.
    /// </summary>
    public abstract class DetailInsertion<T> : DetailInsertion
    {
        /// <summary>
        /// Creates <see cref="DetailInsertion{T}"/>.
        /// </summary>
        /// <param name="layoutItem">The detail layout location type.</param>
        public DetailInsertion(T layoutItem)
        {
            LayoutLocation = layoutItem;
            // A new object starts unflipped, so FlipDetailIfNeeded may run once.
            _hasBeenFlipped = false;
        }

        /// <summary>
        /// The insert location of the detail.
        /// </summary>
        public T InsertLocation { get; protected set; }
        /// <summary>
        /// The detail layout location.
        /// </summary>
        public T LayoutLocation { get; protected set; }

        /// <summary>
        /// Gets a copy of <see cref="DetailInsertion{T}"/> with all parameters that already were set.
        /// </summary>
        /// <returns>The copy.</returns>
        public abstract DetailInsertion<T> GetCopy();

        /// <summary>
        /// Sets detail, that was inserted into Revit project accross <seealso cref="DetailInsertion"/> object.
        /// Also sets detail parameters.
        /// </summary>
        /// <param name="detail"></param>
        /// <param name="host"></param>
        /// <param name="rule"></param>
        /// <param name="insertionLocation"></param>
        /// <param name="face"></param>
        /// <param name="faceSearchingLine"></param>
        public virtual void SetInsertedDetail(Element detail,
                                              ElementHost host,
                                              SDRule rule,
                                              T insertionLocation,
                                              Face face,
                                              Line faceSearchingLine,
                                              Element connectedElement = null,
                                              Location? locationDeterminedFromSearchDirection = null,
                                              DetailsHostEndPointConnectionData hostConnectionData = null)
        {
            try
            {
                var detailSettings = rule.DetailSettings;
                try
                {
                    // A bottom face is one where the search line points against the host's height
                    // direction. A failure here leaves _isBottomFace at its previous value, which
                    // is false on a new instance.
                    _isBottomFace = (-host.HeightCurve.Direction).IsAlmostEqualTo(faceSearchingLine.Direction);
                }
                catch { }
                // The category id is kept as an int so GetFlipWorkPlaneValue can compare it with a
                // fixed id.
                _hostCategory = host.Element.Category.Id.IntegerValue;
                HostElementId = host.Element.Id;
                InsertLocation = insertionLocation;
                Detail = detail;
                Face = face;
                FaceSearchingLine = faceSearchingLine;
                // When the connection data gives a direction, or the rule is a side or height
                // rule, the work plane counts as already placed. GetFlipWorkPlaneValue then
                // returns the instance's current IsWorkPlaneFlipped unchanged.
                WorkPlaneIsAlreadyInCorrectPossition = (hostConnectionData?.DirectionFromIntersectionToConnectedElement is not null) || rule.IsSideRule() || rule.IsHeightRule();
                if (connectedElement is not null && rule.ConnTypeSettings.ConnectionType.IsOwnNestedConnection())
                {
                    HasToFlipByProject = detailSettings.FlipByProject && (FacingUtils.IsFacingFliped(connectedElement) || FacingUtils.IsHandFliped(connectedElement));
                }
                else
                {
                    HasToFlipByProject = detailSettings.FlipByProject && (host.IsFacingFlipped() || host.IsHandFlipped());
                }
                HasToFlipFace = detailSettings.FlipFacing;
                HasToFlipHand = detailSettings.FlipHand;
                // With FlipByProject set, the FlipFacing and FlipHand settings are overwritten by
                // the source element's own flip states. For an own nested connection that source
                // is the connected element; otherwise it is the host.
                if (detailSettings.FlipByProject)
                {
                    if (connectedElement is not null && rule.ConnTypeSettings.ConnectionType.IsOwnNestedConnection())
                    {
                        HasToFlipFace = FacingUtils.IsFacingFliped(connectedElement);
                        HasToFlipHand = FacingUtils.IsHandFliped(connectedElement);
                    }
                    else
                    {
                        HasToFlipFace = host.IsFacingFlipped();
                        HasToFlipHand = host.IsHandFlipped();
                    }
                }
                HasToFlipWorkPlane = detailSettings.FlipWorkPlane;
                _isFacesInsideHost = host.IsFacesInsideHost;
                ChangeParameters(host.Element, rule, detail);
                if (connectedElement is not null)
                {
                    ConnectionToElement.CopyParametersFromConnectToElement(connectedElement, detail);
                }
                if (rule.DetailSettings.JoinGeometry)
                {
                    JoinToHost(host);
                }
            }
            catch { }
            // This call sits outside the try above, so parameters are still written when an
            // earlier assignment, the parameter change or the join failed partway.
            SetParatemeters(detail, rule, locationDeterminedFromSearchDirection, hostConnectionData, host.Element, connectedElement);
        }

        private void SetParatemeters(Element detailElement, SDRule rule, Location? locationDeterminedFromSearchDirection, DetailsHostEndPointConnectionData hostConnectionData, Element host, Element connectedElement)
        {
            try
            {
                var el = detailElement;
                if (el is not null && rule is not null)
                {
                    el.Document.RegenerateDocument();
                    var location = rule.XAxis.Location;
                    // A double-sided location is replaced by the side found from the search
                    // direction, when one was given.
                    if (rule.XAxis.Location.IsDoubleSidedLocation() && locationDeterminedFromSearchDirection.HasValue)
                    {
                        location = locationDeterminedFromSearchDirection.Value;
                    }
                    // Every other Location flag is cleared so only the chosen one stays true.
                    // Locations that the connection data will write elsewhere are kept as they
                    // are. With no connection data, all other flags are cleared.
                    SetOtherLocationsFalse(el, rule, location, hostConnectionData);
                    // The flag parameter is named after the Location enum member.
                    el.SetParameterValue(location.ToString(), true);
                    el.SetParameterValue("Start Offset", rule.XAxis.StartOffset);
                    el.SetParameterValue("End Offset", rule.XAxis.EndOffset);
                    // The detail's schedule level is taken from the host's level.
                    detailElement.SetParameterValue(BuiltInParameter.INSTANCE_SCHEDULE_ONLY_LEVEL_PARAM, host.GetLevel(false));
                    new FabricationParameterSetter().SetParameters(el);
                    if (detailElement is FamilyInstance e && hostConnectionData != null)
                    {
                        // Index 0 marks the detail as Start and index 1 as End. Any other value
                        // writes neither flag.
                        if (hostConnectionData.ConnectedEndIndexForWritingStartEnd == 0)
                        {
                            e.SetParameterValue("Start", true);
                            e.SetParameterValue("End", false);
                            CopyParametersFromDetailToHost(e, host, "Start");
                            CopyParametersFromDetailToConnectedElement(e, connectedElement, "Start");
                        }
                        else if (hostConnectionData.ConnectedEndIndexForWritingStartEnd == 1)
                        {
                            el.SetParameterValue("Start", false);
                            el.SetParameterValue("End", true);
                            CopyParametersFromDetailToHost(e, host, "End");
                            CopyParametersFromDetailToConnectedElement(e, connectedElement, "End");
                        }
                        // This block runs after the one above. When both indices are 0 or 1, the
                        // Start/End values left on the detail are the ones from
                        // OtherConnectedElementEndIndex.
                        if (hostConnectionData.OtherConnectedElementEndIndex == 0)
                        {
                            el.SetParameterValue("Start", true);
                            el.SetParameterValue("End", false);
                            CopyParametersFromDetailToHost(e, host, "Start");
                            CopyParametersFromDetailToConnectedElement(e, connectedElement, "Start");
                        }
                        else if (hostConnectionData.OtherConnectedElementEndIndex == 1)
                        {
                            el.SetParameterValue("Start", false);
                            el.SetParameterValue("End", true);
                            CopyParametersFromDetailToHost(e, host, "End");
                            CopyParametersFromDetailToConnectedElement(e, connectedElement, "End");
                        }
                        // Values are copied once more using the location name as the replacement,
                        // so a "#Host#" parameter reaches both the Start/End name and the location
                        // name.
                        CopyParametersFromDetailToHost(e, host, location.ToString());
                        CopyParametersFromDetailToConnectedElement(e, connectedElement, location.ToString());
                    }
                    // The rule stores degrees and the parameter takes radians, e.g. 90 becomes
                    // about 1.5708.
                    el.SetParameterValue("Rotate", rule.XAxis.StartLayoutRotate.DegreesToRadians());

                }
            }
            catch
            {
            }
        }

        private void CopyParametersFromDetailToHost(FamilyInstance detail, Element host, String locationString)
        {
            try
            {
                // Type parameters come first and instance parameters second. When both carry the
                // same name, the instance value is written last and stays on the host.
                CopyParametersWihtReplaceMask(detail.Symbol.GetOrderedParameters().Concat(detail.GetOrderedParameters()), host, "#Host#", locationString);
            }
            catch { }
        }

        private void CopyParametersFromDetailToConnectedElement(FamilyInstance detail, Element connectedElement, String locationString)
        {
            try
            {
                CopyParametersWihtReplaceMask(detail.Symbol.GetOrderedParameters().Concat(detail.GetOrderedParameters()), connectedElement, "#Conn#", locationString);
            }
            catch { }
        }

        private void CopyParametersWihtReplaceMask(IEnumerable<Parameter> detailParameters, Element otherElement, string mask, string locationString)
        {
            try
            {
                // Only parameters whose names start with the mask are copied. Every occurrence of
                // the mask is replaced, e.g. "#Host#Width" with "Start" becomes "StartWidth" on
                // the other element.
                detailParameters.Where(p => p.Definition.Name.StartsWith(mask)).ForEachExt(p =>
                {
                    var parameterName = p.Definition.Name.Replace(mask, locationString);
                    otherElement.SetParameterValue(parameterName, p.GetParameterValue());
                });
            }
            catch { }
        }

        private static void SetOtherLocationsFalse(Element detail, SDRule rule, Location location, DetailsHostEndPointConnectionData hostConnectionData)
        {
            foreach (var loc in Enum.GetValues(typeof(Location)))
            {
                if (!(loc.Equals(location)))
                {
                    if (hostConnectionData?.IsStartEndGonnaBeWrittenElsware((Location)loc) != true)
                    {
                        detail.SetParameterValue(loc.ToString(), false);
                    }
                }
            }
        }

        /// <summary>
        /// Sets detail layout location. Can be performed only if <seealso cref="InsertLocation"/> is null.
        /// </summary>
        /// <param name="layoutLocation"></param>
        public void SetLayoutLocation(T layoutLocation)
        {
            // The layout location is frozen once SetInsertedDetail has assigned InsertLocation.
            if (InsertLocation != null)
            {
                throw new Exception("Cannot set layout location if detail was inserted");
            }
            LayoutLocation = layoutLocation;
        }


        /// <summary>
        /// Changes detail's parameters.
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="detail"></param>
        public static void ChangeParameters(Element host, SDRule rule, Element detail)
        {
            var parameterChanger = new ParameterChanger(new System.Data.DataTable(), SmartDetailsGlobalSettings.SmartDetailsToolType.IsMepHanges() is false);
            // This iterator is lazy: GetParameterToExclude, and the rule check inside it, run only
            // when Change enumerates the names.
            IEnumerable<String> DetailParameters()
            {
                foreach (var s in GetParameterToExclude(host, rule))
                {
                    yield return s;
                }
            }
            // When the changer gives no name list (null or empty), the
            // AdskModelProperties group is copied with the excluded names left out. Otherwise the
            // changer's own list is used.
            var checkList = parameterChanger.GetParametersNames();
            if (checkList is null || checkList.Count == 0)
            {
                parameterChanger.Change(host, detail, GroupTypeId.AdskModelProperties, DetailParameters(), false);
            }
            else
            {
                parameterChanger.Change(host, detail, false);
            }
        }

        private static IEnumerable<string> GetParameterToExclude(Element host, SDRule rule)
        {
            // Length is excluded unless the X axis is fixed, so a non-fixed detail keeps its own
            // length.
            if (rule.XAxis.IsFixed is false)
            {
                yield return "Length";
            }
            var isLKwithoutWidthOnTop = false;
            try
            {
                // If the rule check fails, it is treated as false, and the cladding parameters are
                // then copied.
                isLKwithoutWidthOnTop = rule.IsLKwithoutWidthOnTopRule();
            } catch { }
            if (isLKwithoutWidthOnTop)
            {
                yield return "Cladding Height";
                yield return "Cladding Width";
            }
        }

        /// <summary>
        /// Joins detail to host for creation precise boundaries (and enabling auto fillets for fabrications) for the host.
        /// </summary>
        /// <param name="host"></param>
        protected void JoinToHost(ElementHost host)
        {
            try
            {
                // An ArgumentException from the join is ignored, so a detail that cannot be joined
                // stays placed but unjoined.
                JoinGeometryUtils.JoinGeometry(host.Element.Document, host.Element, Detail);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
            }
        }

        /// <summary>
        /// Cuts host object by void cutting element for creation precise boundaries (and enabling auto fillets for fabrications) for the host.
        /// Void cutting element should have "Cut geometry" property set to TRUE.
        /// </summary>
        /// <param name="host"></param>
        protected void CutHost(ElementHost host, Element detail, SDRule rule)
        {
            // The void cut needs all of these: a host that can be cut, a detail that is a cutting
            // void instance, and CutGeometry enabled in the rule. A failure while cutting is
            // ignored.
            if (host.CanBeCut && detail is not null && InstanceVoidCutUtils.IsVoidInstanceCuttingElement(detail))
            {
                if (rule.DetailSettings.CutGeometry)
                {
                    try
                    {
                        InstanceVoidCutUtils.AddInstanceVoidCut(host.Element.Document, host.Element, detail);
                    }
                    catch { }
                }
            }
        }
    }

    /// <summary>
    /// Represents a most common type of object, with witch the inserted SD is associated.
    /// </summary>
    public abstract class DetailInsertion
    {
        /// <summary>
        /// The Revit element inserted.
        /// </summary>
        public Element Detail { get; protected set; }

        private FamilyInstance _detailAsFamilyInstance;
        /// <summary>
        /// The Revit element inserted as a family instance.
        /// </summary>
        public FamilyInstance DetailAsFamilyInstance
        {
            get
            {
                // The cast is cached once it succeeds. While Detail is not a family instance, the
                // result stays null and the cast is retried on each read.
                if (_detailAsFamilyInstance == null)
                {
                    _detailAsFamilyInstance = Detail as FamilyInstance;
                }
                return _detailAsFamilyInstance;
            }
        }
        /// <summary>
        /// The inserted Revit element associated face.
        /// </summary>
        public Face Face { get; protected set; }
        /// <summary>
        /// The line that have been used to generate intersections to determine <seealso cref="Face"/>.
        /// </summary>
        public Line FaceSearchingLine { get; protected set; }

        /// <summary>
        /// If the workplane of the detail should be flepped if solid rotatation is not possible.
        /// </summary>
        public bool HasToFlipWorkPlane { get; protected set; }
        /// <summary>
        /// If the detail should be flepped by its face.
        /// </summary>
        public bool HasToFlipFace { get; protected set; }
        /// <summary>
        /// If the detail should be flepped by its hand.
        /// </summary>
        public bool HasToFlipHand { get; protected set; }
        /// <summary>
        /// If the detail should be flepped by the host element that the detail is placed on.
        /// </summary>
        public bool HasToFlipByProject { get; protected set; }
        /// <summary>
        /// Id of the host element that connected by the detail.
        /// </summary>
        public ElementId HostElementId { get; protected set; }

        /// <summary>
        /// True, if the detail already in Flipped state and could not be flipped twice, else - false.
        /// </summary>
        protected bool _hasBeenFlipped;
        public bool WorkPlaneIsAlreadyInCorrectPossition { get; protected set;}
        /// <summary>
        /// True, if the face containes in host object, else - false.
        /// </summary>
        protected bool _isFacesInsideHost;
        protected bool _isBottomFace;
        /// <summary>
        /// The id of category of the element host as int.
        /// </summary>
        protected int _hostCategory;
        /// <summary>
        /// Makes all detail flipps, associated with the object.
        /// </summary>
        public void FlipDetailIfNeeded()
        {
            // flipFacing and flipHand toggle the instance. The guard lets the flips run only once
            // per object, since a second call would undo the first.
            if (_hasBeenFlipped)
            {
                return;
            }
            FlipWorkPlane();
            FlipDetail();
        }

        private void FlipWorkPlane()
        {
            try
            {
                if (DetailAsFamilyInstance?.CanFlipWorkPlane == true)
                {
                    var result = GetFlipWorkPlaneValue(DetailAsFamilyInstance, FaceSearchingLine);
                    if (HasToFlipWorkPlane)
                    {
                        if (DetailAsFamilyInstance.CanFlipWorkPlane)
                        {
                            result = !result;
                        }
                    }
                    DetailAsFamilyInstance.IsWorkPlaneFlipped = result;
                }
            }
            catch { }
        }

        /// <summary>
        /// Gets the value of 'Is workplane flipped' property.
        /// </summary>
        /// <param name="detail">Detail element.</param>
        /// <param name="faceSearchingLine">The line that were used to get face for hosting the detail.</param>
        /// <returns>Result.</returns>
        public bool GetFlipWorkPlaneValue(FamilyInstance detail, Line faceSearchingLine)
        {
            try
            {
                // Facing × Hand gives the normal of the instance's work plane, which is compared
                // against the search direction below.
                var detailFamilyInstanceWorkPlaneNormal = detail.FacingOrientation.CrossProduct(detail.HandOrientation);
                // For faces inside the host, the expected normal is the reverse of the search
                // direction.
                var targetDirection = _isFacesInsideHost == true ? -faceSearchingLine.Direction : faceSearchingLine.Direction;
                var isWorkPlaneFlipped = detail.IsWorkPlaneFlipped;
                if (!WorkPlaneIsAlreadyInCorrectPossition)
                {
                    try
                    {
                        // A normal that already matches the target toggles the flip state. On a
                        // bottom face of a generic model host, it is toggled back,
                        // so the state stays as it was.
                        if (detailFamilyInstanceWorkPlaneNormal.IsAlmostEqualTo(targetDirection))
                        {
                            if (detail.CanFlipWorkPlane)
                            {
                                isWorkPlaneFlipped = !isWorkPlaneFlipped;
                                if (_isBottomFace)
                                {
                                    if (_hostCategory == (int)BuiltInCategory.OST_GenericModel)
                                    {
                                        isWorkPlaneFlipped = !isWorkPlaneFlipped;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        // If the comparison throws, the current flip state is inverted anyway.
                        isWorkPlaneFlipped = !isWorkPlaneFlipped;
                    }
                }
                return isWorkPlaneFlipped;
            }
            catch
            {
                // Any failure reports the work plane as not flipped.
                return false;
            }
        }

        private void FlipDetail()
        {
            if (DetailAsFamilyInstance is not null)
            {
                if (HasToFlipFace)
                {
                    if (DetailAsFamilyInstance.CanFlipFacing)
                    {
                        DetailAsFamilyInstance.flipFacing();
                    }
                }
                if (HasToFlipHand)
                {
                    if (DetailAsFamilyInstance.CanFlipHand)
                    {
                        DetailAsFamilyInstance.flipHand();
                    }
                }
                _hasBeenFlipped = true;
            }
        }
    }

    /// <summary>
    /// Represents <see cref="DetailInsertion"/> for lines.
    /// </summary>
    public class LineDetailInsertion : DetailInsertion<Line>
    {
        /// <summary>
        /// Creates <see cref="LineDetailInsertion"/>.
        /// </summary>
        /// <param name="layoutLine"></param>
        public LineDetailInsertion(Line layoutLine) : base(layoutLine)
        {
        }

        /// <summary>
        /// Sets detail, that was inserted into Revit project accross <seealso cref="DetailInsertion"/> object.
        /// Also sets detail parameters.
        /// Cuts host object for geometry join.
        /// </summary>
        /// <param name="detail"></param>
        /// <param name="host"></param>
        /// <param name="rule"></param>
        /// <param name="insertionLine"></param>
        /// <param name="face"></param>
        /// <param name="faceSearchingLine"></param>
        public override void SetInsertedDetail(Element detail, ElementHost host, SDRule rule, Line insertionLine, Face face, Line faceSearchingLine, Element connectedElement = null, Location? locationDeterminedFromSearchDirection = null, DetailsHostEndPointConnectionData hostConnectionData = null)
        {
            base.SetInsertedDetail(detail, host, rule, insertionLine, face, faceSearchingLine, connectedElement, locationDeterminedFromSearchDirection, hostConnectionData);
            // The cut runs after the base call, so join and parameter writes are done before the
            // host is cut.
            CutHost(host, detail, rule);
        }

        /// <summary>
        /// /Gets a copy of <see cref="DetailInsertion{Line}"/> with all parameters that already were set.
        /// </summary>
        /// <returns>The copy.</returns>
        public override DetailInsertion<Line> GetCopy()
        {
            // The copy shares the same Detail, Face and line references. HostElementId is not
            // copied, so the copy holds its default: null.
            var copy = new LineDetailInsertion(LayoutLocation)
            {
                Detail = Detail,
                FaceSearchingLine = FaceSearchingLine,
                InsertLocation = InsertLocation,
                Face = Face,
                HasToFlipWorkPlane = HasToFlipWorkPlane,
                HasToFlipByProject = HasToFlipByProject,
                HasToFlipFace = HasToFlipFace,
                HasToFlipHand = HasToFlipHand,
                _hasBeenFlipped = _hasBeenFlipped,
                _isFacesInsideHost = _isFacesInsideHost,
                _isBottomFace = _isBottomFace,
                _hostCategory = _hostCategory,
                WorkPlaneIsAlreadyInCorrectPossition = WorkPlaneIsAlreadyInCorrectPossition
            };
            return copy;
        }
    }
}
