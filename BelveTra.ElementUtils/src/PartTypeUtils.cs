using Autodesk.Revit.DB;
using Ac = BelveTra.ElementUtils;
using UtilsAc = BelveTra.Utilities;
using System.Linq;
using System;
using BelveTra.Geometry;
using BelveTra.CollectionExtensions;
using Autodesk.Revit.DB.Mechanical;

namespace BelveTra.ElementUtils
{
  /// <summary>
  /// Routines about <see cref="PartType"/> enumerable
  /// </summary>
  public class PartTypeUtils
  {
    /// <summary>
    /// Get PartType from <see cref="FamilySymbol"/> with knowledge of underlying <see cref="Family"/>
    /// </summary>
    /// <param name="familySymbol">Symbol of known family to look at the part type of</param>
    /// <returns><see cref="PartType"/> of the family or -1 cast to PartType (whithout it could not be non-nullable) if it could not be obtained</returns>
    public static PartType GetPartType( FamilySymbol familySymbol )
    {
      // Any failure, including a null symbol or a family without the part type parameter, falls
      // through to the -1 sentinel below.
      try
      {
        return GetPartType( familySymbol.Family );
      }
      catch ( Exception )
      {
        // there is no parameter with part type so the element is not a part
      }
      // -1 is no defined PartType member, so callers must compare against (PartType)(-1) rather
      // than test for null.
      return ( PartType ) ( -1 );
    }

    /// <summary>
    /// Get PartType from <see cref="FamilySymbol"/> with knowledge of underlying <see cref="Family"/>
    /// </summary>
    /// <param name="family">Family to get part type from</param>
    /// <returns><see cref="PartType"/> of the family or -1 cast to PartType (whithout it could not be non-nullable) if it could not be obtained</returns>
    public static PartType GetPartType( Family family )
    {
      PartType typeOfPart = ( PartType ) ( -1 );
      try
      {
        // The helper is given -1 as its fallback, so a missing or unreadable value lands in the
        // same sentinel.
        int partType = ParameterUtilsAc.GetParameterValueAsInteger( family, BuiltInParameter.FAMILY_CONTENT_PART_TYPE, -1 );
        // Only non-negative values are cast; a negative stored value keeps the -1 sentinel instead
        // of producing an arbitrary enum.
        if ( partType >= 0 )
        {
          typeOfPart = ( PartType ) partType;
        }
      }
      catch ( Exception )
      {
        // there is no parameter with part type so the element is not a part
      }
      return typeOfPart;
    }

    /// <summary>
    /// Get PartType from <see cref="FamilySymbol"/> with knowledge of underlying <see cref="Family"/>
    /// </summary>
    /// <param name="element">Element to determine the part type for. Expecting a FamilyInstance</param>
    /// <returns><see cref="PartType"/> of the element or -1 cast to PartType (whithout it could not be non-nullable) if it could not be obtained</returns>
    public static PartType GetPartType( Element element )
    {
      try
      {
        // Null and non-FamilyInstance elements return the sentinel early, without relying on the
        // catch.
        if ( element == null )
          return ( PartType ) ( -1 );

        FamilyInstance fi = element as FamilyInstance;
        if ( fi == null )
          return ( PartType ) ( -1 );

        // Goes through Symbol.Family because the part type parameter lives on the family, not on
        // the instance.
        return GetPartType( fi.Symbol.Family );
      }
      catch ( Exception )
      {
        // there is no parameter with part type so the element is not a part
      }
      return ( PartType ) ( -1 );
    }
  }
}
