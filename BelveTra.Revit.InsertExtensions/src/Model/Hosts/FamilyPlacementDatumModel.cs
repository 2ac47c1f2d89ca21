/*
 * Gives the downward hand used for vertical MEP placement and the face normal an insert needs for
 * a given facing and hand. The static form uses the facing as given, while the instance form first
 * rotates the facing by a connection angle read from the hanger family type.
 */
using System;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Model.Hosts
{
    public class FamilyPlacementDatumModel
    {
        public static XYZ GetVerticalMepHand()
        {
            return XYZ.BasisZ.Negate();
        }

        public static XYZ GetNeededFaceNormal(XYZ predefinedFacingOrientation, XYZ predefinedHandOrientation)
        {
            // The normal is −(facing × hand), normalized; a facing of +Y and a hand of +X give Y×X
            // = −Z, so the result is +Z.
            return predefinedFacingOrientation.CrossProduct(predefinedHandOrientation).Negate().Normalize();
        }
    }
    public class FamilyPlacementDatumModelInstance
    {
        private readonly double _connectionRotatedAngle;
        public FamilyPlacementDatumModelInstance(FamilySymbol hangerFs)
        {
            _connectionRotatedAngle = 0;
            Parameter hangerRotatedAngleParam = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(hangerFs, Revit.Extentions.MEP.Common.HangersManager.ConnectionRotated_ParameterName);
            // The parameter value is used only when the parameter exists, stores a double and is
            // defined as an angle; otherwise the angle stays 0.
            if (hangerRotatedAngleParam != null && hangerRotatedAngleParam.StorageType == StorageType.Double &&
                hangerRotatedAngleParam.Definition.GetDataType() == SpecTypeId.Angle)
            {
                _connectionRotatedAngle = hangerRotatedAngleParam.AsDouble();
            }
        }

        public XYZ GetVerticalMepHand()
        {
            return XYZ.BasisZ.Negate();
        }
		
        public XYZ GetNeededFaceNormal(XYZ predefinedFacingOrientation, XYZ predefinedHandOrientation)
        {
            XYZ familyFacingOrientation = GetFamilyFacingOrientationFromStandartNorthPointingFacingOrientation(predefinedFacingOrientation, predefinedHandOrientation);
            // Same formula as the static version, but applied to the rotated facing.
            return familyFacingOrientation.CrossProduct(predefinedHandOrientation).Negate().Normalize();
        }

        private XYZ GetFamilyFacingOrientationFromStandartNorthPointingFacingOrientation(XYZ predefinedFacingOrientation, XYZ predefinedHandOrientation)
        {
            // Rotates about the hand axis by the stored angle minus π/2, taken with C# remainder,
            // which keeps the sign; the default angle of 0 gives a −π/2 rotation.
            Transform rotTr = Transform.CreateRotation(predefinedHandOrientation, (_connectionRotatedAngle - Math.PI / 2) % (Math.PI * 2));
            return rotTr.OfVector(predefinedFacingOrientation);
        }
    }
}
