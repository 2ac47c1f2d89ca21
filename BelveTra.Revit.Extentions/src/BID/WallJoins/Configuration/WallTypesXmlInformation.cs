/*
 * Keeps a list of per-wall-type gap settings matched by type name and family name, and answers
 * lookups for a given wall. The gap lookups pick the structural or non-structural value from the
 * wall's structural-significance parameter. They fall back to a caller default when the type has
 * no entry or any step throws. New entries come from a wall type element with zero gaps and joins
 * allowed. Re-adding a known type copies fields onto the existing entry so it keeps its place in
 * the list. Most methods swallow exceptions and treat the public list as possibly null.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using static BelveTra.ElementUtils.ParameterUtilsAc;
using static Autodesk.Revit.DB.BuiltInParameter;

namespace BelveTra.Revit.Extentions.BID.WallJoins.Configuration
{
    /// <summary>
    /// One wall type's settings: four gap values split by structural versus non-structural and
    /// normal versus horizontal, plus a joins flag. Entries are matched by TypeName and
    /// TypeFamilyName; ElementId and UniqueId are stored but play no part in matching.
    /// </summary>
    public class WallTypeGapInformation
    {
        private int _elementId;
        private string _uniqueId;
        private string _typeName;
        private string _typeFamilyName;
        private double _gapDistance;
        private double _gapDistanceNonStructural;
        private double _gapDistanceHorizontal;
        private double _gapDistanceNonStructuralHorizontal;
        /// <summary>
        /// Read back through GetIfUnjoinIsAllowed.
        /// </summary>
        private bool _allowJoins;

        public bool AllowJoins
        {
            get => _allowJoins;
            set => _allowJoins = value;
        }

        public double GapDistance
        {
            get => _gapDistance;
            set => _gapDistance = value;
        }

        public double GapDistanceNonStructural
        {
            get => _gapDistanceNonStructural;
            set => _gapDistanceNonStructural = value;
        }

        public double GapDistanceHorizontal
        {
            get => _gapDistanceHorizontal;
            set => _gapDistanceHorizontal = value;
        }

        public double GapDistanceNonStructuralHorizontal
        {
            get => _gapDistanceNonStructuralHorizontal;
            set => _gapDistanceNonStructuralHorizontal = value;
        }

        public string TypeFamilyName
        {
            get => _typeFamilyName;
            set => _typeFamilyName = value;
        }

        public string TypeName
        {
            get => _typeName;
            set => _typeName = value;
        }

        public string UniqueId
        {
            get => _uniqueId;
            set => _uniqueId = value;
        }

        public int ElementId
        {
            get => _elementId;
            set => _elementId = value;
        }
    }

    public class WallTypesXmlInformation
    {
        /// <summary>
        /// Public and replaceable from outside, so every method checks it for null, and the add
        /// methods create a new list when it is null.
        /// </summary>
        public List<WallTypeGapInformation> _wallTypes;
        /// <summary>
        /// Returned by GetIfUnjoinIsAllowed whenever the wall has no matching entry or the lookup
        /// throws.
        /// </summary>
        const bool _defaultIfUnjoinAllowed = true;

        public WallTypesXmlInformation()
        {
            _wallTypes = new List<WallTypeGapInformation>();
        }

        /// <summary>
        /// Matches on type name alone and returns the first entry in list order, so two families
        /// with the same type name resolve to whichever was added first. An exception during the
        /// search, such as from an entry with a null TypeName, is swallowed and gives null.
        /// </summary>
        public WallTypeGapInformation GetTypeInformation(string typeName)
        {
            if (_wallTypes != null)
            {
                WallTypeGapInformation result = null;
                try
                {
                    result = _wallTypes.Where(x => x.TypeName.Equals(typeName)).FirstOrDefault();
                }
                catch
                {

                }

                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Matches both names with string.Equals, which is ordinal and case-sensitive, so "Basic
        /// Wall" and "basic wall" are different entries.
        /// </summary>
        public WallTypeGapInformation GetTypeInformation(string typeName, string familyName)
        {
            if (_wallTypes != null)
            {
                WallTypeGapInformation result = null;
                try
                {
                    result = _wallTypes.Where(x => x.TypeName.Equals(typeName) && x.TypeFamilyName.Equals(familyName)).FirstOrDefault();
                }
                catch
                {

                }

                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Adds the given object when no entry has the same type and family name. Otherwise it
        /// copies every field onto the stored entry, so code holding that stored object sees the
        /// new values.
        /// </summary>
        public void AddUpdateType(WallTypeGapInformation gapInfo)
        {
            if (_wallTypes != null)
            {
                if (IsInList(gapInfo))
                {
                    // The stored entry is kept and overwritten in place rather than replaced,
                    // which preserves its list position.
                    WallTypeGapInformation oldGapTypeInformation = GetTypeInformation(gapInfo.TypeName, gapInfo.TypeFamilyName);

                    Update(gapInfo, oldGapTypeInformation);
                }
                else
                {
                    _wallTypes.Add(gapInfo);
                }
            }
            else
            {
                _wallTypes = new List<WallTypeGapInformation>() { gapInfo };
            }
        }

        /// <summary>
        /// Returns the stored entry unchanged if the element's type and family names already match
        /// one; otherwise it adds and returns a default entry from FromElement. It returns null
        /// when either name parameter is missing, but only while the list exists; with a null list
        /// it builds an entry without that check.
        /// </summary>
        public WallTypeGapInformation AddUpdateType(Element e)
        {
            if (_wallTypes != null)
            {

                Parameter typeNameParameter = ParameterUtilsAc.GetParameter(e, SYMBOL_NAME_PARAM);
                Parameter typeFamilyNameParameter = ParameterUtilsAc.GetParameter(e, ALL_MODEL_FAMILY_NAME);

                if (typeNameParameter != null && typeFamilyNameParameter != null)
                {
                    WallTypeGapInformation gapInfo = GetTypeInformation(typeNameParameter.AsString(), typeFamilyNameParameter.AsString());

                    if (gapInfo == null)
                    {
                        gapInfo = FromElement(e);
                        _wallTypes.Add(gapInfo);
                    }

                    return gapInfo;
                }
                else
                {
                    return null;
                }


            }
            else
            {
                WallTypeGapInformation gapInfo = FromElement(e);
                _wallTypes = new List<WallTypeGapInformation>() { gapInfo };

                return gapInfo;
            }
        }

        /// <summary>
        /// Builds a default entry with joins allowed and zero gaps; the horizontal gaps are left at
        /// their default of 0. An exception part way leaves the fields set so far. For example,
        /// when the family name parameter is missing, TypeName is filled but TypeFamilyName stays
        /// null.
        /// </summary>
        private WallTypeGapInformation FromElement(Element e)
        {
            WallTypeGapInformation result = new WallTypeGapInformation();

            try
            {
                result.AllowJoins = true;
                result.ElementId = e.Id.IntegerValue;
                result.UniqueId = e.UniqueId;
                result.GapDistance = 0;
                result.GapDistanceNonStructural = 0;
                result.TypeName = ParameterUtilsAc.GetParameter(e, SYMBOL_NAME_PARAM).AsString();
                result.TypeFamilyName = ParameterUtilsAc.GetParameter(e, ALL_MODEL_FAMILY_NAME).AsString();
            }
            catch
            {
            }


            return result;
        }

        /// <summary>
        /// Copies all nine fields, including the names, so a match on type and family leaves those
        /// names unchanged.
        /// </summary>
        private void Update(WallTypeGapInformation newInfo, WallTypeGapInformation oldInfo)
        {
            oldInfo.AllowJoins = newInfo.AllowJoins;
            oldInfo.ElementId = newInfo.ElementId;
            oldInfo.GapDistance = newInfo.GapDistance;
            oldInfo.GapDistanceNonStructural = newInfo.GapDistanceNonStructural;
            oldInfo.GapDistanceHorizontal = newInfo.GapDistanceHorizontal;
            oldInfo.GapDistanceNonStructuralHorizontal = newInfo.GapDistanceNonStructuralHorizontal;
            oldInfo.TypeFamilyName = newInfo.TypeFamilyName;
            oldInfo.TypeName = newInfo.TypeName;
            oldInfo.UniqueId = newInfo.UniqueId;
        }

        /// <summary>
        /// Gives false for a null entry, a null list or any exception during the comparison, so a
        /// failed check makes AddUpdateType append rather than update.
        /// </summary>
        public bool IsInList(WallTypeGapInformation gapInfo)
        {
            if (gapInfo != null)
            {
                if (_wallTypes != null)
                {
                    try
                    {
                        return _wallTypes.Any(x => x.TypeName.Equals(gapInfo.TypeName) && x.TypeFamilyName.Equals(gapInfo.TypeFamilyName));
                    }
                    catch
                    {
                    }
                }
            }

            return false;

        }

        /// <summary>
        /// Looks the wall's type up by its Name and family name. WALL_STRUCTURAL_SIGNIFICANT on the
        /// wall instance then picks the gap: an entry with GapDistance 0.05 and
        /// GapDistanceNonStructural 0.02 gives 0.05 for a structural wall and 0.02 otherwise.
        /// Without a match the default is returned.
        /// </summary>
        public double GetGapDistanceForType(Wall wall, double defaultGapDistance = 0)
        {
            if (wall != null && wall.WallType != null)
            {
                try
                {
                    WallTypeGapInformation info = GetTypeInformation(wall.WallType.Name,
                        ParameterUtilsAc.GetParameter(wall.WallType, ALL_MODEL_FAMILY_NAME).AsString());

                    if (info != null)
                    {
                        if (ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(wall, WALL_STRUCTURAL_SIGNIFICANT))
                        {
                            return info.GapDistance;
                        }
                        else
                        {
                            return info.GapDistanceNonStructural;
                        }

                    }

                }
                catch
                {

                }
            }

            return defaultGapDistance;
        }

        /// <summary>
        /// Same lookup and structural choice as GetGapDistanceForType, returning the horizontal gap
        /// values instead.
        /// </summary>
        public double GetHorizontalGapDistanceForType(Wall wall, double defaultGapDistance = 0)
        {
            if (wall != null && wall.WallType != null)
            {
                try
                {
                    WallTypeGapInformation info = GetTypeInformation(wall.WallType.Name,
                        ParameterUtilsAc.GetParameter(wall.WallType, ALL_MODEL_FAMILY_NAME).AsString());

                    if (info != null)
                    {
                        if (ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(wall, WALL_STRUCTURAL_SIGNIFICANT))
                        {
                            return info.GapDistanceHorizontal;
                        }
                        else
                        {
                            return info.GapDistanceNonStructuralHorizontal;
                        }

                    }

                }
                catch
                {

                }
            }

            return defaultGapDistance;
        }

        /// <summary>
        /// Returns the matching entry's AllowJoins, or true when the wall, its type or the entry is
        /// missing or the lookup throws.
        /// </summary>
        internal bool GetIfUnjoinIsAllowed(Wall wall)
        {
            if (wall != null && wall.WallType != null)
            {
                try
                {
                    WallTypeGapInformation info = GetTypeInformation(wall.WallType.Name,
                        ParameterUtilsAc.GetParameter(wall.WallType, ALL_MODEL_FAMILY_NAME).AsString());

                    if (info != null)
                    {
                        return info.AllowJoins;
                    }
                }
                catch
                {

                }
            }

            return _defaultIfUnjoinAllowed;
        }
    }
}
