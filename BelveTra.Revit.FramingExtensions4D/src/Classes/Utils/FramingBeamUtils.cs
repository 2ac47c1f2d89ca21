/*
 * Reads and writes beam section dimensions (B, H and TF) through layers of caches. For a
 * FamilySymbol, the MaterialClassAndTypesCahce entry for its UniqueId is checked first. For
 * instances, and for H on symbols too, a CacheManager value keyed by type id plus a constant GUID
 * suffix is checked next. Last comes FramingParameterUtils' cached parameter, whose factory reads
 * the value through BeamUtils. The unit-type helpers report SectionDimension or Length. The
 * setters write the Revit parameter and then its cached copy, and the Uncached getters skip every
 * cache.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Cache.GlobalCache;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class FramingBeamUtils
    {
        /// <summary>
        /// Fixed suffixes keep the cache keys for each dimension apart; they are combined with a
        /// UniqueId or a type id, or used alone.
        /// </summary>
        private static string _TfParameterCahcheGuid = "C3E1725B-9D1E-4F34-916B-10DA4848A365";
        private static string _BParameterCahcheGuid = "85A24766-CE4F-40C8-8403-2113754EB0D8";
        private static string _HParameterCahcheGuid = "55A7D9FC-ADEC-4F56-A281-12F65B048B10";

        public static double GetB(Element beam)
        {
            if(beam != null)
            {
                if(beam is FamilySymbol f)
                {
                    var cache = CacheManager.Get<MaterialClassAndTypesCahce>();
                    if(cache != null)
                    {
                        if (cache.TryGetB(beam.UniqueId, out double cachedB))
                        {
                            return cachedB;
                        }
                    }

                    // The key includes the symbol's UniqueId, which is the same key SetB writes,
                    // so a value set there is found here.
                    return FramingParameterUtils.GetCachedParameterValue<double>(beam, _BParameterCahcheGuid + beam.UniqueId, () =>
                         BelveTra.ElementUtils.BeamUtils.GetB(beam));
                }
                else
                {
                    // Instances share one value per type: every instance whose type id renders as
                    // "123" reads the key "123" plus the B suffix. A null id leaves only the
                    // suffix.
                    string bTypeParameterCacheGuid = beam.GetTypeId()?.ToString() + _BParameterCahcheGuid;
                    double v = CacheManager.GetBuiltInType<double>(bTypeParameterCacheGuid);
                    // Zero counts as "not cached", so a real zero width is computed again on every
                    // call.
                    if (!DoubleUtilities.IsZero(v))
                    {
                        return v;
                    }
                    return FramingParameterUtils.GetCachedParameterValue<double>(beam, _BParameterCahcheGuid, () =>
                    {
                        var b = BelveTra.ElementUtils.BeamUtils.GetB(beam, out bool canCache);
                        // The type-level entry is stored only when BeamUtils says the value may be
                        // cached; otherwise only the per-element cache keeps it.
                        if (canCache)
                        {
                            CacheManager.Set(bTypeParameterCacheGuid, b);
                        }
                        return b;
                    });
                }
            }
            return 0;
        }

        public static double GetH(Element beam)
        {
            if (beam != null)
            {
                if (beam is FamilySymbol f)
                {
                    var cache = CacheManager.Get<MaterialClassAndTypesCahce>();
                    if (cache != null)
                    {
                        if (cache.TryGetH(beam.UniqueId, out double cachedH))
                        {
                            return cachedH;
                        }
                    }
                }

                // A symbol is itself a type, so its own Id is used. Symbol 123 and an instance
                // whose type id is 123 both build "123" plus the H suffix and share one entry.
                string hTypeParameterCacheGuid = (beam is FamilySymbol ? beam.Id : beam.GetTypeId())?.ToString() + _HParameterCahcheGuid;
                double v = CacheManager.GetBuiltInType<double>(hTypeParameterCacheGuid);
                if (!DoubleUtilities.IsZero(v))
                {
                    return v;
                }

                // Unlike GetB's symbol branch, the per-element key here is the bare suffix,
                // matching what SetH writes.
                return FramingParameterUtils.GetCachedParameterValue<double>(beam, _HParameterCahcheGuid, () =>
                {
                    var h = BelveTra.ElementUtils.BeamUtils.GetH(beam, out bool canCache);
                    if (canCache)
                    {
                        CacheManager.Set(hTypeParameterCacheGuid, h);
                    }
                    return h;
                });
            }
            return 0;
        }

        public static double GetTF(Element beam)
        {
            if (beam != null)
            {
                if (beam is FamilySymbol f)
                {
                    var cache = CacheManager.Get<MaterialClassAndTypesCahce>();
                    if (cache != null)
                    {
                        if (cache.TryGetTf(beam.UniqueId, out double cachedB))
                        {
                            return cachedB;
                        }
                    }
                }

                // TF has no type-level CacheManager step; after the symbol cache, it goes straight
                // to the per-element cache.
                return FramingParameterUtils.GetCachedParameterValue<double>(beam, _TfParameterCahcheGuid, () =>
                    BelveTra.ElementUtils.BeamUtils.GetTF(beam));
            }
            return 0;
        }

        public static double GetBf(Element element)
        {
            // Reads "bf" from the instance or its type.
            return FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(element, "bf");
        }

        public static string GetFmMis(Element element)
        {
            return BelveTra.ElementUtils.ParameterUtilsAc.GetParameterValueString(element, "FM Mils");
        }

        public static double GetLip(Element element)
        {
            return FramingParameterUtils.GetParameterValueInstaceOrTypeDoubleNotNulable(element, "Lip");
        }

        /// <summary>
        /// Returns the cached unit type when one exists, otherwise reads it from the parameter
        /// definition; a null symbol or any exception gives Length.
        /// </summary>
        public static ForgeTypeId GetBParameterUnitType(this FamilySymbol fs)
        {
            if (fs != null)
            {
                try
                {
                    var cache = CacheManager.Get<MaterialClassAndTypesCahce>();
                    if (cache != null)
                    {
                        if (cache.TryGetBUnitType(fs.UniqueId, out ForgeTypeId unitType))
                        {
                            return unitType;
                        }
                    }
                    return GetBParameterUnitTypeNonCached(fs);
                }
                catch
                {

                }
            }
            return SpecTypeId.Length;
        }
        public static ForgeTypeId GetHParameterUnitType(this FamilySymbol fs)
        {
            if (fs != null)
            {
                try
                {
                    var cache = CacheManager.Get<MaterialClassAndTypesCahce>();
                    if (cache != null)
                    {
                        if (cache.TryGetHUnitType(fs.UniqueId, out ForgeTypeId unitType))
                        {
                            return unitType;
                        }
                    }
                    return GetHParameterUnitTypeNonCached(fs);
                }
                catch
                {

                }
            }
            return SpecTypeId.Length;
        }

        public static ForgeTypeId GetBParameterUnitTypeNonCached(FamilySymbol fs)
        {
            try
            {
                var p = BelveTra.ElementUtils.BeamUtils.GetBParameter(fs);
                if (p != null)
                {
                    var spec = p.Definition.GetDataType();
                    // Only SectionDimension is passed through; any other data type, or a missing
                    // parameter, is reported as Length.
                    if(spec == SpecTypeId.SectionDimension)
                    {
                        return SpecTypeId.SectionDimension;
                    }
                }
            }
            catch { }
            return SpecTypeId.Length;
        }

        public static ForgeTypeId GetHParameterUnitTypeNonCached(FamilySymbol fs)
        {
            try
            {
                var p = BelveTra.ElementUtils.BeamUtils.GetHParameter(fs);
                if (p != null)
                {
                    var spec = p.Definition.GetDataType();
                    if (spec == SpecTypeId.SectionDimension)
                    {
                        return SpecTypeId.SectionDimension;
                    }
                }
            }
            catch { }
            return SpecTypeId.Length;
        }

        internal static void SetB(FamilySymbol fs, double b)
        {
            // The Revit parameter is written before the cache, so if the write throws, the cache
            // keeps its old value.
            BelveTra.ElementUtils.BeamUtils.SetBeamB(fs, b);
            // Uses the same UniqueId-based key that GetB's symbol branch reads, and flags the
            // parameter as existing on the element.
            FramingParameterUtils.SetCachedParameterValue(fs, _BParameterCahcheGuid + fs.UniqueId, b, true);
        }

        internal static void SetH(FamilySymbol fs, double h)
        {
            BelveTra.ElementUtils.BeamUtils.SetBeamH(fs, h);
            // Uses the bare H suffix key, the same key GetH passes to FramingParameterUtils.
            FramingParameterUtils.SetCachedParameterValue(fs, _HParameterCahcheGuid, h, true);
        }

        /// <summary>
        /// Reads straight from the element every time, skipping all cache layers.
        /// </summary>
        public static double GetBUncached(Element beam)
        {
            return BelveTra.ElementUtils.BeamUtils.GetB(beam);
        }

        public static double GetHUncached(Element beam)
        {
            return BelveTra.ElementUtils.BeamUtils.GetH(beam);
        }
    }
}
