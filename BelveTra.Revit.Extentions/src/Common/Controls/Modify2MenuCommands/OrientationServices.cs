using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.OrientationForm;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands
{
  /// <summary>
  /// Helpers that turn an element's facing direction into a compass value and write it into a text
  /// parameter.
  /// </summary>
  public class OrientationServices
  {
    private const string OrientationParameterName = "Orientation";

    /// <summary>
    /// Finds element host parent element for family
    /// Finds element super component parent for family
    /// Return angle between element orientation vector and north direction
    /// </summary>
    public static double CalculateAngleToNorth(Element element, ref XYZ orientationVector)
    {
      var familyInstance = element as FamilyInstance;
      var north = new XYZ(0, 1, 0);
      var zVector = new XYZ(0, 0, 1);
      // NaN is the "no orientation" result; callers test it with double.IsNaN before writing
      // anything.
      var elementOrientation = double.NaN;
      XYZ elementOrientationVector = null;

      if (familyInstance != null)
      {
        // Instances hosted on a roof or a face wall get their facing from the cross product of
        // hand and facing orientation, with flips applied.
        if ((familyInstance.Host != null && familyInstance.Host.Category.Id.IntegerValue == (int) BuiltInCategory.OST_Roofs) ||
            familyInstance.Host is FaceWall)
        {
          var locationPoint = (LocationPoint) element.Location;
          XYZ faceOrientation = null;

          // A hand flip reverses the hand vector, so the cross product is taken with the negated
          // hand orientation to keep the sign consistent.
          if (familyInstance.HandFlipped)
            faceOrientation = (familyInstance.HandOrientation*-1d).CrossProduct(familyInstance.FacingOrientation);
          else
            faceOrientation = familyInstance.HandOrientation.CrossProduct(familyInstance.FacingOrientation);
          if (familyInstance.FacingFlipped)
            faceOrientation *= -1d;
          elementOrientationVector = faceOrientation;
        }
        else
        {
          // Doors and windows hosted on a wall take the wall's orientation, so the returned vector
          // is the wall's, not the instance's.
          if (element.Category.Id.IntegerValue == (int) BuiltInCategory.OST_Doors ||
              element.Category.Id.IntegerValue == (int) BuiltInCategory.OST_Windows)
          {
            if (familyInstance.Host != null && familyInstance.Host.Category.Id.IntegerValue == (int) BuiltInCategory.OST_Walls)
              return CalculateAngleToNorth(familyInstance.Host, ref orientationVector);
          }
          if (familyInstance.Host != null && familyInstance.Host.Category.Id.IntegerValue == (int) BuiltInCategory.OST_Walls)
            return CalculateAngleToNorth(familyInstance.Host, ref orientationVector);
          // Nested instances fall back to their parent component; the recursion ends at a wall, a
          // non-instance or an instance with no host or parent.
          if (familyInstance.SuperComponent != null)
            return CalculateAngleToNorth(familyInstance.SuperComponent, ref orientationVector);
        }
      }
      else if (element is Wall)
      {
        // Any exception here leaves the vector null, so the method returns NaN.
        try
        {
          var wall = (Wall) element;
          elementOrientationVector = wall.Orientation;
        }
        catch
        {
        }
      }

      if (elementOrientationVector != null)
      {
        orientationVector = elementOrientationVector;

        var pnt = new XYZ(elementOrientationVector.X, elementOrientationVector.Y, 0);

        // Angle from north measured about +Z, then shifted by the project position angle so the
        // result is relative to true north rather than project north.
        elementOrientation = north.AngleOnPlaneTo(elementOrientationVector, zVector);
        var positionPoint = LocationUtils.GetProjectPositionForPoint(element.Document, new XYZ(0, 0, 0));
        var angle = positionPoint.Angle;
        elementOrientation += angle;

        // Keeps the result at or below pi after adding the project angle; values below -pi are not
        // wrapped.
        if (elementOrientation > Math.PI)
          elementOrientation -= 2*Math.PI;
      }

      return elementOrientation;
    }

    /// <summary>
    /// Writes the translated orientation of the element into the specified text parameter
    /// </summary>
    public static bool SaveElementOrientation(Element element, string parameterName)
    {
      var result = false;

      try
      {
        XYZ familyOrientation = null;

        var angle = CalculateAngleToNorth(element, ref familyOrientation);

        // A NaN angle writes nothing and returns false.
        if (!double.IsNaN(angle))
        {
          var param = ParameterUtilsAc.GetParameter(element, parameterName);
          // Only writable string parameters are set; anything else leaves the result false.
          if (param != null && !param.IsReadOnly && param.StorageType == StorageType.String)
          {
            var paramValue = OrientationUtis.GetTranslated(GetOrientationFromAngle(angle));
            // An INVALID orientation clears the parameter to an empty string, which still counts
            // as success.
            if (paramValue != Orientation.INVALID.ToString())
            {
              param.Set(paramValue);
            }
            else
              param.Set(string.Empty);
            result = true;
          }
        }
      }
      catch
      {
        // Any exception during calculation or writing is reported as false.
        result = false;
      }

      return result;
    }

    /// <summary>
    /// Returns the translated orientation of the element
    /// </summary>
    /// <returns>
    /// Translated orientation, or null if it could not be calculated
    /// </returns>
    public static string GetElementOrientation(Element element)
    {
      XYZ familyOrientation = null;

      var angle = CalculateAngleToNorth(element, ref familyOrientation);

      if (!double.IsNaN(angle))
      {
        // This reads the fixed "Orientation" parameter only to check that it exists and is a
        // string; its value is not used.
        var param = ParameterUtilsAc.GetParameter(element, OrientationParameterName);
        if (param != null && param.StorageType == StorageType.String)
        {
          return OrientationUtis.GetTranslated(GetOrientationFromAngle(angle));
        }
      }

      return null;
    }

    /// <summary>
    /// Use config parameters to get final angle
    /// </summary>
    public static bool CalculateElementOrientation(Element element, CalculateOrientationConfig config,
                                                   string parameterName)
    {
      try
      {
        XYZ orientationVector = null;

        var angle = CalculateAngleToNorth(element, ref orientationVector);

        if (!double.IsNaN(angle))
        {
          var param = ParameterUtilsAc.GetParameter(element, parameterName);
          if (param != null && param.StorageType == StorageType.String)
          {
            // The config formats the translated text and also receives the raw angle.
            var orientation = config.FormatValue(OrientationUtis.GetTranslated(GetOrientationFromAngle(angle, config)), angle);
            if (orientation != Orientation.INVALID.ToString())
              return param.Set(orientation);
            else
              return param.Set(string.Empty);
          }
        }
      }
      catch
      {
      }

      return false;
    }

    /// <summary>
    /// Maps an angle in radians to one of eight compass points, each covering pi/4. Positive angles
    /// run toward west. Example: pi/4 gives _v = 2, which is NW.
    /// </summary>
    public static Orientation GetOrientationFromAngle(double angleToNorth)
    {
      // _v - angle in units of pi/8, range [-8, +8]
      var _v = angleToNorth/(Math.PI/8);

      // step 2*pi/8: between 8 major
      if (-1 <= _v && _v < 1)
        return Orientation.N;
      if (1 <= _v && _v < 3)
        return Orientation.NW;
      if (3 <= _v && _v < 5)
        return Orientation.W;
      if (5 <= _v && _v < 7)
        return Orientation.SW;
      // South covers both ends of the range, so both +pi and -pi map to S.
      if (7 <= _v && _v < 9 || -9 < _v && _v <= -7)
        return Orientation.S;
      if (-7 < _v && _v <= -5)
        return Orientation.SE;
      if (-5 < _v && _v <= -3)
        return Orientation.E;
      if (-3 < _v && _v <= -1)
        return Orientation.NE;
      // Reached only for angles beyond ±9·pi/8 or NaN.
      return Orientation.INVALID;
    }

    /// <summary>
    /// Get orientation relaive Compass and Orientation values specified in CalculateOrientationConfig
    /// </summary>
    public static Orientation GetOrientationFromAngle(double angleToNorth, CalculateOrientationConfig config)
    {
      // An 8-point compass ignores the config and uses the plain eight-way mapping.
      if (config.Compass == CompassType.c8Point)
      {
        // in config there are specified only 8 points
        // so use simple function to get Orientation
        return GetOrientationFromAngle(angleToNorth);
      }

      // default orientation step value
      var _orientationValue = Math.PI/8;

      // half of orientaion step value
      var _startValue = _orientationValue/2;

      // angle in range [-PI, +PI]
      var _angle = angleToNorth;

      // convert angle to [0, 2PI]
      if (_angle < 0)
        _angle = -_angle;
      else
        _angle = 2*Math.PI - _angle;

      // add start angle value
      _angle += _startValue;

      // _v - angle in orientation steps
      var _v = Math.Abs(_angle/_orientationValue);

      // use Ceiling to get values starting from 1
      var _num = (int) Math.Ceiling(_v);

      // value after the last step wraps around to 1
      if (_num > 16)
        _num = 1;

      // cast value to enum
      return (Orientation) _num;
    }

    /// <summary>
    /// Used to check if element could have Orientation parameter
    /// </summary>
    public static bool SetWriteOrientationMenu(List<Element> elements, Autodesk.Revit.UI.UIApplication uiApp)
    {
      // True only when every element is a window, door or wall in the active document; an empty
      // list gives false.
      int count = 0;
      foreach (var element in elements)
      {
        if (!DocumentUtils.IsActiveUIDocument(uiApp, element.Document))
          return false;

        if (element.Category == null)
          return false;
        if (element.Category.Id.IntegerValue == (int) BuiltInCategory.OST_Windows ||
            element.Category.Id.IntegerValue == (int) BuiltInCategory.OST_Doors ||
            element.Category.Id.IntegerValue == (int) BuiltInCategory.OST_Walls
          )
          count++;
      }
      if (count == elements.Count && count != 0)
      {
        return true;
      }
      else
        return false;
    }
  }
}
