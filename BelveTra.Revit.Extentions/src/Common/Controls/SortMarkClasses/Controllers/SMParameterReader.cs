/*
 * Moves values between Revit elements and the sort-mark table and orders elements by position. The
 * reader takes a value from the parameter's ValueProvider, from a calculation keyed on
 * config.PredefinedParameters, or from the Revit parameter, and turns null or any exception into
 * DBNull. The writer first resolves which element holds the parameter (the instance, its type,
 * family, host or space), then sets the value by Revit storage type and reports a
 * RenumberSetParameterResult. The comparer orders elements by one signed coordinate, with closer
 * places counting as equal. The reader keeps one list of levels, taken at construction from the
 * first element's document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using static BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config.SMParameter;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controllers
{
    /// <summary>
    /// Reads the value of a sort-mark parameter of an element as a table value (DBNull when it has none).
    /// </summary>
    public class SMParameterReader
    {
        /// <summary>
        /// Levels ordered by ascending elevation; LevelNumber is an element's index here plus one.
        /// The list is filled once, so levels added after construction are not counted.
        /// </summary>
        private readonly List<Level> _levels;

        public SMParameterReader(List<Element> elements)
        {
            // With no elements there is no document to ask, so the list stays empty, and
            // LevelNumber then gives FindIndex's -1 plus 1, which is 0.
            _levels = elements.Count == 0 ? new List<Level>()
                : new FilteredElementCollector(elements[0].Document).OfClass(typeof(Level)).Cast<Level>().OrderBy(x => x.Elevation).ToList();
        }

        /// <summary>
        /// The element a parameter of the given source is read from: the element itself, its type, its family,
        /// its host, the host's type or its space. <paramref name="shared"/> tells whether the parameter is a shared one.
        /// </summary>
        public static Element GetParameterElementSource(SMParameter param, Element element, ref bool shared)
        {
            // shared is only ever set to true here, never back to false, so callers start it at
            // false as SMParameterWriter does.
            switch (param.Source)
            {
                case ParameterSource.InstanceShared:
                    shared = true;
                    return element;
                case ParameterSource.Type:
                    return element.Document.GetElement(element.GetTypeId());
                case ParameterSource.TypeShared:
                    shared = true;
                    return element.Document.GetElement(element.GetTypeId());
                case ParameterSource.Family:
                    // Family, Host and HostType give null for elements that are not family
                    // instances; Host and HostType also give null when the instance has no host.
                    return (element as FamilyInstance)?.Symbol?.Family;
                case ParameterSource.Host:
                    return (element as FamilyInstance)?.Host;
                case ParameterSource.HostType:
                    var host = (element as FamilyInstance)?.Host;
                    return host == null ? null : host.Document.GetElement(host.GetTypeId());
                case ParameterSource.Space:
                    return BelveTra.ElementUtils.CalculatedParams.GetSpace(element);
                default:
                    return element;
            }
        }

        /// <param name="forSorting">Read the form the elements are ordered by (the ordering key on a sort curve) rather than the shown one.</param>
        public object GetParameterValueAsDBValue(Element element, SMParameter param, SMConfig config, List<Document> linkedDocuments, bool forSorting)
        {
            object value = null;
            try
            {
                // Precedence is a ValueProvider first, then the calculation for Calculated
                // parameters, then the Revit parameter read through the indexer with the shared
                // flag set for the two shared sources.
                value = param.ValueProvider != null ? param.ValueProvider.Provide(element)
                    : param.Type == ParameterType.Calculated
                    ? GetCalculatedValue(element, param, config, forSorting)
                    : GetParameterValue(param[element, true, false, param.Source == ParameterSource.InstanceShared || param.Source == ParameterSource.TypeShared], param);
            }
            catch
            {
            }
            // Any exception during the read leaves value null, so a failing read ends as
            // DBNull.Value just like a missing value and does not stop the other elements.
            return value ?? DBNull.Value;
        }

        private static object GetParameterValue(Parameter p, SMParameter param)
        {
            if (p == null || !p.HasValue)
                return null;
            // The branch follows the parameter's DisplayType, not Revit's storage type: an Integer
            // display of an ElementId parameter yields the id's integer, Double yields the raw
            // internal double, and anything else yields the string, or AsValueString for
            // non-string storage.
            switch (param.DisplayType)
            {
                case ParameterStorageType.Integer:
                    return p.StorageType == StorageType.ElementId ? p.AsElementId().IntegerValue : p.AsInteger();
                case ParameterStorageType.Double:
                    return p.AsDouble();
                default:
                    return p.StorageType == StorageType.String ? p.AsString() : p.AsValueString();
            }
        }

        /// <summary>
        /// A chain of == tests against the configuration's predefined parameters; the first match
        /// returns, and a parameter with no branch returns null.
        /// </summary>
        private object GetCalculatedValue(Element element, SMParameter param, SMConfig config, bool forSorting)
        {
            var pp = config.PredefinedParameters;
            var host = (element as FamilyInstance)?.Host;
            var level = element.Document.GetElement(element.LevelId) as Level;
            if (param == pp.ParameterByModelLines)
                return config.SortCurves == null ? null : config.GetPickSortCurvesDataMark(element, forSorting);
            if (param == pp.ParameterLevelName)
                return level?.Name;
            if (param == pp.ParameterLevelElevation)
                return level?.Elevation;
            // A level that is missing from the cached list gives -1 plus 1, which is 0.
            if (param == pp.ParameterLevelNumber)
                return level == null ? (object)null : _levels.FindIndex(x => x.Id == level.Id) + 1;
            if (param == pp.ParameterHostLevel)
                return (host?.Document.GetElement(host.LevelId) as Level)?.Name;
            if (param == pp.ParameterElementId)
                return element.Id.IntegerValue;
            if (param == pp.ParameterElementUniqueId)
                return element.UniqueId;
            if (param == pp.ParameterTypeName)
                return element.Document.GetElement(element.GetTypeId())?.Name;
            if (param == pp.ParameterFamilyName)
                return (element as FamilyInstance)?.Symbol?.FamilyName;
            if (param == pp.ParameterHostElementId)
                return host?.Id.IntegerValue;
            if (param == pp.ParameterHostFamilyName)
                return (host as FamilyInstance)?.Symbol?.FamilyName;
            if (param == pp.ParameterHostTypeName)
                return host?.Document.GetElement(host.GetTypeId())?.Name;
            // The position branches come last because they need a location point; when the element
            // has none, every position parameter, and any parameter not matched above, gives null.
            var point = element.GetLocationPointPoint();
            if (point == null)
                return null;
            if (param == pp.ParameterPositionX) return point.X;
            if (param == pp.ParameterPositionMinusX) return -point.X;
            if (param == pp.ParameterPositionY) return point.Y;
            if (param == pp.ParameterPositionMinusY) return -point.Y;
            if (param == pp.ParameterPositionZ) return point.Z;
            if (param == pp.ParameterPositionMinusZ) return -point.Z;
            return null;
        }
    }

    public enum RenumberSetParameterResult
    {
        Success,
        ParameterNotFound,
        ParameterReadOnly,
        Failed
    }

    /// <summary>
    /// Writes a table value into the parameter of an element.
    /// </summary>
    public static class SMParameterWriter
    {
        /// <summary>
        /// Resolves the holding element, fetches the parameter, then refuses a missing or read-only
        /// one before any Set is tried.
        /// </summary>
        public static RenumberSetParameterResult SetParameterValueFromDBValue(Element element, SMParameter param, object value)
        {
            bool shared = false;
            var source = SMParameterReader.GetParameterElementSource(param, element, ref shared);
            var p = param[source, false, shared, shared];
            if (p == null)
                return RenumberSetParameterResult.ParameterNotFound;
            if (p.IsReadOnly)
                return RenumberSetParameterResult.ParameterReadOnly;
            bool done;
            // A null or DBNull value clears only string parameters; for any other storage type
            // done stays false and the result is Failed.
            if (value == null || value is DBNull)
                done = p.StorageType == StorageType.String && p.Set((string)null);
            else switch (p.StorageType)
                {
                    case StorageType.Integer:
                        // Convert.ToInt32 parses strings and rounds doubles to the nearest even
                        // integer, so 2.5 becomes 2; a value it cannot convert throws out of this
                        // method, since nothing here catches.
                        done = p.Set(Convert.ToInt32(value));
                        break;
                    case StorageType.Double:
                        done = p.Set(Convert.ToDouble(value));
                        break;
                    case StorageType.String:
                        done = p.Set(Convert.ToString(value));
                        break;
                    default:
                        // Any other storage type, such as ElementId, is set from the value's
                        // string form through SetValueString.
                        done = p.SetValueString(Convert.ToString(value));
                        break;
                }
            return done ? RenumberSetParameterResult.Success : RenumberSetParameterResult.Failed;
        }
    }

    /// <summary>
    /// Orders elements by their location along the axis a position parameter names (X, -X, Y, -Y, Z, -Z);
    /// places closer than the configuration's tolerance count as equal.
    /// </summary>
    public class SortMarkElementXYZ_ByDirectionComparer : IComparer<Element>
    {
        private readonly SMParameter _param;
        private readonly SMConfig _config;

        public SortMarkElementXYZ_ByDirectionComparer(SMParameter param, SMConfig config)
        {
            _param = param;
            _config = config;
        }

        /// <summary>
        /// Places within Toleration compare as equal: with a tolerance of 0.01, coordinates 1.000
        /// and 1.005 return 0 and keep whatever order the sort gives them.
        /// </summary>
        public int Compare(Element x, Element y)
        {
            double a = Coordinate(x), b = Coordinate(y);
            if (Math.Abs(a - b) <= _config.Toleration)
                return 0;
            return a.CompareTo(b);
        }

        private double Coordinate(Element element)
        {
            var pp = _config.PredefinedParameters;
            // An element without a location point is placed at the origin, so its coordinate on
            // every axis is 0.
            var point = element.GetLocationPointPoint() ?? XYZ.Zero;
            if (_param == pp.ParameterPositionMinusX) return -point.X;
            if (_param == pp.ParameterPositionY) return point.Y;
            if (_param == pp.ParameterPositionMinusY) return -point.Y;
            if (_param == pp.ParameterPositionZ) return point.Z;
            if (_param == pp.ParameterPositionMinusZ) return -point.Z;
            // PositionX and any parameter that is not a position entry both fall through to X.
            return point.X;
        }
    }
}
