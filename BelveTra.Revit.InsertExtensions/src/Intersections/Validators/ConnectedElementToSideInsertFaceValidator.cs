/*
 * Decides whether a detail may be placed on a given side of the host, based on the side where a
 * connected element was found. The constructor turns validation on only for double-sided locations
 * whose X axis location and connection direction form one of three pairs. Those pairs are beam
 * front with connection to the front, beam back with connection to the back, and column right-back
 * with connection to the right-back. When validation is off, every side is allowed.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Model.Base;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

// ReSharper disable LocalizableElement

namespace BelveTra.Revit.InsertExtensions.Intersections.Validators;

public class ConnectedElementToSideInsertFaceValidator : IPlaceOnHostSideValidator
{
    private readonly XYZ _connectedElementFoundOnHostSide;

    private XYZ _closestElementFaceNormal;
    private bool _applyValidation = false;

    public ConnectedElementToSideInsertFaceValidator(XYZ connectedElementFoundOnHostSide,
        SDRule rule, XYZ closestElementFaceNormal)
    {
        _closestElementFaceNormal = closestElementFaceNormal;
        
        if (LocationEnumUtils.IsDoubleSidedLocation(rule.XAxis.Location))
        {
            // Because && binds tighter than ||, the expression is true when any one of the three
            // location/direction pairs matches.
            _applyValidation = rule.XAxis.Location == Location.StrBeamFrontSide &&
                               rule.ConnTypeSettings.ConnectionDirection ==
                               ConnectionDirection.SbConnectionToTheFrontSide ||
                               rule.XAxis.Location == Location.StrBeamBackSide &&
                               rule.ConnTypeSettings.ConnectionDirection == ConnectionDirection.
                                   SBConnectionToTheBackSide ||
                               rule.XAxis.Location == Location.StrColumnRightBackSide &&
                               rule.ConnTypeSettings.ConnectionDirection == ConnectionDirection.
                                   SCConnectionToTheRightBackSide;
        }

        _connectedElementFoundOnHostSide = connectedElementFoundOnHostSide;
    }

    public bool IsAllowedToPlaceOnHostSide(XYZ hostSide)
    {
        if (_applyValidation)
        {
            // A side that matches the found side under IsVectorsEqualAnySide but not under
            // IsVectorsEqual is rejected, while sides that do not match at all pass.
            if (hostSide.IsVectorsEqualAnySide(_connectedElementFoundOnHostSide))
            {
                return hostSide.IsVectorsEqual(_connectedElementFoundOnHostSide);
            }
        }

        return true;
    }

    public XYZ GetConnectedElementFoundOnHostSide() => _connectedElementFoundOnHostSide;

    public XYZ GetVectorToConnectedElement() => _closestElementFaceNormal;
}
