/*
 * Computes elevations and plan coordinates of Revit elements relative to the survey point, the
 * project base point or a level. The elevation methods first find a raw Z and then subtract a
 * reference height. For column family instances in the shared and project methods the raw Z comes
 * from level parameters; otherwise it comes from the element's bounding box or a box the caller
 * supplies. Coordinate strings start from the element's location point or curve and are shifted
 * into shared or project-base terms. They are then formatted by writing X and then Y into a
 * scratch length parameter on Project Information and reading back its display string. The
 * constructor creates that parameter only on request, and its success flag gates every coordinate
 * call.
 */
using Ac.ProgressBar;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;


namespace BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands
{
    public class CalculateCoordinates
    {
        UIApplication _application;
        /// <summary>
        /// Name of the Project Information parameter that CalculateCoordinatess uses only as a
        /// scratch field for unit formatting; SetTmpLengthParameter looks up and creates the
        /// parameter under this same name.
        /// </summary>
        string _tmpLengthParameterName = "BID_Tmp_Length";
        /// <summary>
        /// Stays false unless the constructor was asked to set up the scratch parameter and that
        /// succeeded; while it is false, CalculateCoordinatess always returns an empty string.
        /// </summary>
        bool _isSetTmpLengthParameter = false;

        public CalculateCoordinates(UIApplication revitApplication, bool setLengthParameter = true)
        {
            _application = revitApplication;

            // Callers that only need elevations pass false and skip the shared-parameter setup, as
            // CalculateElevations does; coordinate strings from such an instance are then always
            // empty.
            if (setLengthParameter)
            {
                _isSetTmpLengthParameter = SetTmpLengthParameter();
            }
        }

        /// <summary>
        /// Takes the raw internal Z at the chosen position and subtracts the value the survey-point
        /// helper returns for elevation 0. It differs from CalculateProjectElevation only in the
        /// reference that is subtracted.
        /// </summary>
        public double CalculateSharedElevation(Element element, BoundingBoxXYZ precalculatedBBox, ElevationPositionType position)
        {
            double z = 0;                                        // отметка

            if (IsColumnOrStructuralColumn(element))
            {
                z = GetColumnZ(element, position);
            }
            else
            {
                z = GetBoundingBoxZ(element, precalculatedBBox, position);
            }

            z -= ProjectBasePointUtils.GetElevationByProjectSurveyPoint(element.Document, 0);

            return z;
        }

        /// <summary>
        /// Uses the same raw Z as CalculateSharedElevation but subtracts the Z of the project base
        /// coordinate. For example, a box top at 12.0 internal feet with a project base Z of 2.0
        /// yields 10.0.
        /// </summary>
        public double CalculateProjectElevation(Element element, BoundingBoxXYZ precalculatedBBox, ElevationPositionType position)
        {
            double z = 0;                                        // отметка

            if (IsColumnOrStructuralColumn(element))
            {
                z = GetColumnZ(element, position);
            }
            else
            {
                z = GetBoundingBoxZ(element, precalculatedBBox, position);
            }

            //  переместить на точку Project
            XYZ pbLocation = ProjectBasePointUtils.GetProjectBaseCoordinate(element.Document);
            z -= pbLocation.Z;

            return z;
        }

        /// <summary>
        /// The element's model box is always fetched and is then replaced by precalculatedBBox when
        /// one is given; the supplied box is used as is, with no check that it belongs to this
        /// element. A null box or an unmatched position returns 0, which callers cannot tell apart
        /// from a real Z of 0.
        /// </summary>
        public double GetBoundingBoxZ(Element element, BoundingBoxXYZ precalculatedBBox, ElevationPositionType position)
        {
            BoundingBoxXYZ boundig = element.get_BoundingBox(null);
            if (precalculatedBBox != null)
            {
                boundig = precalculatedBBox;
            }

            if (boundig != null)
            {
                switch (position)
                {
                    case ElevationPositionType.Bottom:
                        return boundig.Calc_BottomFaceZ();
                    case ElevationPositionType.Center:
                        return boundig.Calc_CenterZ();
                    case ElevationPositionType.Top:
                        return boundig.Calc_TopFaceZ();
                    default:
                        break;
                }
            }

            return 0;
        }

        /// <summary>
        /// Columns take Z from their base and top level constraints rather than from geometry.
        /// Bottom is the base level elevation plus the base offset, and Top is the top level
        /// elevation plus the top offset. Center is the mean of the two. For example, base level 0
        /// with offset 1 and top level 10 with offset -2 give (0+10)/2 + (-2+1)/2 = 4.5, midway
        /// between 1 and 8.
        /// </summary>
        public double GetColumnZ(Element element, ElevationPositionType position)
        {
            try
            {
                //  расчитываем отметку пересечения колонны со структурой нижнего уровня
                ElementId baseLevelId = element.GetParameterValueAsElementId(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM);
                Level baseLevel = CollectorUtils.GetElement(element.Document, baseLevelId) as Level;
                ElementId topLevelId = element.GetParameterValueAsElementId(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM);
                Level topLevel = CollectorUtils.GetElement(element.Document, topLevelId) as Level;
                switch (position)
                {
                    case ElevationPositionType.Bottom:
                        {
                            double baseElevation = element.GetParameterValueAsDoubleNotNullable(BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM);
                            return baseLevel.Elevation + baseElevation;
                        }
                    case ElevationPositionType.Center:
                        {
                            double topElevation = element.GetParameterValueAsDoubleNotNullable(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM);
                            double baseElevation = element.GetParameterValueAsDoubleNotNullable(BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM);
                            return (baseLevel.Elevation + topLevel.Elevation) / 2 + (topElevation + baseElevation) / 2;

                        }
                    case ElevationPositionType.Top:
                        {
                            double topElevation = element.GetParameterValueAsDoubleNotNullable(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM);
                            return topLevel.Elevation + topElevation;
                        }
                    default:
                        break;
                }
            }
            catch (Exception)
            {

            }
            // Reached when the position is unmatched or any step throws, for example when a level
            // id resolves to no Level and Elevation is then read on null; the result is then 0.
            return 0;
        }

        /// <summary>
        /// Measures from the bottom of the box (its Min corner) to a level. The level is
        /// levelForReference when one is given, otherwise the element's own level from
        /// GetLevelByElementInfoCS. Returns 0 when the element, the box or the level is missing,
        /// and returns a negative value when the point lies below the level.
        /// </summary>
        public double CalculateLevelElevationBottomBoundingBox(Element element, Level levelForReference = null, bool useProjectElevationPropertyOnLevel = false, BoundingBoxXYZ precalculatedBBox = null)
        {
            if (element != null)
            {
                BoundingBoxXYZ boundig = element.get_BoundingBox(null);
                if (precalculatedBBox != null)
                {
                    boundig = precalculatedBBox;
                }

                if (boundig != null)
                {
                    Level level = levelForReference ?? element.GetLevelByElementInfoCS();

                    if (level != null)
                    {
                        // The corner goes through GetTransformedByProjectSurveyPoint. In the
                        // default branch the level elevation goes through
                        // GetElevationByProjectSurveyPoint; otherwise Level.ProjectElevation is
                        // used. For example, a transformed Z of 15.0 against a level value of 12.0
                        // gives 3.0.
                        XYZ boundingBottomPoint= ProjectBasePointUtils.GetTransformedByProjectSurveyPoint(element.Document, boundig.Min);
                        if (!useProjectElevationPropertyOnLevel)
                        {
                            return boundingBottomPoint.Z - ProjectBasePointUtils.GetElevationByProjectSurveyPoint(element.Document, level.Elevation);
                        }
                        else
                        {
                            return boundingBottomPoint.Z - level.ProjectElevation;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Same as the bottom variant but measured from the Max corner of the box;
        /// boundingBottomPoint here holds the transformed Max point.
        /// </summary>
        public double CalculateLevelElevationTopBoundingBox(Element element, Level levelForReference = null, bool useProjectElevationPropertyOnLevel = false, BoundingBoxXYZ precalculatedBBox = null)
        {
            if (element != null)
            {
                BoundingBoxXYZ boundig = element.get_BoundingBox(null);
                if (precalculatedBBox != null)
                {
                    boundig = precalculatedBBox;
                }

                if (boundig != null)
                {
                    Level level = levelForReference ?? element.GetLevelByElementInfoCS();

                    if (level != null)
                    {
                        XYZ boundingBottomPoint = ProjectBasePointUtils.GetTransformedByProjectSurveyPoint(element.Document, boundig.Max);
                        if (!useProjectElevationPropertyOnLevel)
                        {
                            return boundingBottomPoint.Z - ProjectBasePointUtils.GetElevationByProjectSurveyPoint(element.Document, level.Elevation);
                        }
                        else
                        {
                            return boundingBottomPoint.Z - level.ProjectElevation;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Uses the midpoint of the transformed Max and Min Z values. For example, Min 3.0 and Max
        /// 9.0 against a level value of 2.0 give (9+3)/2 - 2 = 4.0.
        /// </summary>
        public double CalculateLevelElevationCenterBoundingBox(Element element, Level levelForReference = null, bool useProjectElevationPropertyOnLevel = false, BoundingBoxXYZ precalculatedBBox = null)
        {
            if (element != null)
            {
                BoundingBoxXYZ boundig = element.get_BoundingBox(null);
                if (precalculatedBBox != null)
                {
                    boundig = precalculatedBBox;
                }

                if (boundig != null)
                {
                    Level level = levelForReference ?? element.GetLevelByElementInfoCS();

                    if (level != null)
                    {
                        XYZ boundingTopPoint = ProjectBasePointUtils.GetTransformedByProjectSurveyPoint(element.Document, boundig.Max);
                        XYZ boundingBottomPoint = ProjectBasePointUtils.GetTransformedByProjectSurveyPoint(element.Document, boundig.Min);

                        if (!useProjectElevationPropertyOnLevel)
                        {
                            return (boundingTopPoint.Z + boundingBottomPoint.Z) / 2 - ProjectBasePointUtils.GetElevationByProjectSurveyPoint(element.Document, level.Elevation);
                        }
                        else
                        {
                            return (boundingTopPoint.Z + boundingBottomPoint.Z) / 2 - level.ProjectElevation;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// The level-above variants differ only in the default level, which is
        /// LevelUtils.GetLevelAbove of the element's level. A supplied levelForReference is used
        /// directly, not the level above it, and a null from GetLevelAbove makes the result 0.
        /// </summary>
        public double CalculateLevelAboveElevationBottomBoundingBox(Element element, Level levelForReference = null, bool useProjectElevationPropertyOnLevel = false, BoundingBoxXYZ precalculatedBBox = null)
        {
            if (element != null)
            {
                BoundingBoxXYZ boundig = element.get_BoundingBox(null);
                if (precalculatedBBox != null)
                {
                    boundig = precalculatedBBox;
                }

                if (boundig != null)
                {
                    Level level = levelForReference ?? LevelUtils.GetLevelAbove(element.GetLevelByElementInfoCS());

                    if (level != null)
                    {
                        XYZ boundingBottomPoint = ProjectBasePointUtils.GetTransformedByProjectSurveyPoint(element.Document, boundig.Min);

                        if (!useProjectElevationPropertyOnLevel)
                        {
                            return boundingBottomPoint.Z - ProjectBasePointUtils.GetElevationByProjectSurveyPoint(element.Document, level.Elevation);
                        }
                        else
                        {
                            // Both branches return element minus level.
                            return boundingBottomPoint.Z - level.ProjectElevation;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Measures from the Max corner against the level above; boundingBottomPoint holds that
        /// transformed Max point.
        /// </summary>
        public double CalculateLevelAboveElevationTopBoundingBox(Element element, Level levelForReference = null, bool useProjectElevationPropertyOnLevel = false, BoundingBoxXYZ precalculatedBBox = null)
        {
            if (element != null)
            {
                BoundingBoxXYZ boundig = element.get_BoundingBox(null);
                if (precalculatedBBox != null)
                {
                    boundig = precalculatedBBox;
                }

                if (boundig != null)
                {
                    Level level = levelForReference ?? LevelUtils.GetLevelAbove(element.GetLevelByElementInfoCS());

                    if (level != null)
                    {
                        XYZ boundingBottomPoint = ProjectBasePointUtils.GetTransformedByProjectSurveyPoint(element.Document, boundig.Max);
                        if (!useProjectElevationPropertyOnLevel)
                        {
                            return boundingBottomPoint.Z - ProjectBasePointUtils.GetElevationByProjectSurveyPoint(element.Document, level.Elevation);
                        }
                        else
                        {
                            return boundingBottomPoint.Z - level.ProjectElevation;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// The midpoint of the two transformed corners is computed once into z before either
        /// subtraction.
        /// </summary>
        public double CalculateLevelAboveElevationCenterBoundingBox(Element element, Level levelForReference = null, bool useProjectElevationPropertyOnLevel = false, BoundingBoxXYZ precalculatedBBox = null)
        {
            if (element != null)
            {
                BoundingBoxXYZ boundig = element.get_BoundingBox(null);
                if (precalculatedBBox != null)
                {
                    boundig = precalculatedBBox;
                }

                if (boundig != null)
                {
                    Level level = levelForReference ?? LevelUtils.GetLevelAbove(element.GetLevelByElementInfoCS());

                    if (level != null)
                    {
                        XYZ boundingTopPoint = ProjectBasePointUtils.GetTransformedByProjectSurveyPoint(element.Document, boundig.Max);
                        XYZ boundingBottomPoint = ProjectBasePointUtils.GetTransformedByProjectSurveyPoint(element.Document, boundig.Min);
                        double z = (boundingTopPoint.Z + boundingBottomPoint.Z) / 2;

                        if (!useProjectElevationPropertyOnLevel)
                        {
                            return z - ProjectBasePointUtils.GetElevationByProjectSurveyPoint(element.Document, level.Elevation);
                        }
                        else
                        {
                            return z - level.ProjectElevation;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// True only for FamilyInstance elements whose category is Columns or Structural Columns.
        /// Such elements take the GetColumnZ path in the shared and project elevation methods,
        /// while the level-relative methods always use the box.
        /// </summary>
        private bool IsColumnOrStructuralColumn(Element e)
        {
            if (e is FamilyInstance)
            {
                if (e.Category != null)
                {
                    // The non-short-circuit | evaluates both comparisons and gives the same result
                    // as || here.
                    if (e.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Columns | e.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralColumns)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the raw internal point of the element's location. Point-based elements ignore
        /// pointType. For curves, the normalized parameters 0, 0.5 and 1 give the start, middle and
        /// end, and Undefined yields null.
        /// </summary>
        private XYZ GetLocationPoint(Element element, CurveCalculationtype pointType)
        {
            XYZ point = null;
            if (element.Location != null)
            {
                Location elementLocation = element.Location;
                if (elementLocation != null)
                {
                    if (elementLocation is LocationPoint)
                    {
                        LocationPoint locationPoint = (element.Location as LocationPoint);
                        return locationPoint.Point;
                    }
                    else if (elementLocation is LocationCurve)
                    {
                        LocationCurve curveLocation = (elementLocation as LocationCurve);
                        Curve curve = curveLocation.Curve;
                        XYZ pointOnCurve = null;
                        switch (pointType)
                        {
                            case CurveCalculationtype.SharedStartPoint:
                            case CurveCalculationtype.ProjectStartPoint:
                                {
                                    pointOnCurve = curve.Evaluate(0, true);
                                    break;
                                }
                            case CurveCalculationtype.SharedMiddlePoint:
                            case CurveCalculationtype.ProjectMiddlePoint:
                                {
                                    pointOnCurve = curve.Evaluate(.5, true);
                                    break;
                                }
                            case CurveCalculationtype.SharedEndPoint:
                            case CurveCalculationtype.ProjectEndPoint:
                                {
                                    pointOnCurve = curve.Evaluate(1, true);
                                    break;
                                }
                        }
                        return pointOnCurve;
                    }
                }
            }
            // Elements with no location, or with a Location of another subtype, return null.
            return point;
        }

        /// <summary>
        /// Ensures the scratch length parameter exists on Project Information of the active
        /// document. It returns true at once if the parameter is already there. Otherwise it queues
        /// one definition (Length spec, Identity Data group, bound to the Project Information
        /// category) and passes it to MySharedParameters_vz.CreateSharedParameters. After that call
        /// it returns true whether or not the parameter is then found. It returns false when an
        /// exception is caught, for instance with no active UI document, or when nothing was
        /// queued.
        /// </summary>
        private bool SetTmpLengthParameter()
        {
            try
            {
                Parameter tmpLengthParameterOnProject = _application.ActiveUIDocument.Document.ProjectInformation.GetParameter(_tmpLengthParameterName);
                if (tmpLengthParameterOnProject != null)
                {
                    return true;
                }

                Dictionary<string, MySharedParameters_vz.Definition> paramNames = new Dictionary<string, MySharedParameters_vz.Definition>();
                Category projectInformationCategory = _application.ActiveUIDocument.Document.Settings.Categories.get_Item(BuiltInCategory.OST_ProjectInformation);
                // Revit binds parameters to a CategorySet, so the single Project Information
                // category is wrapped in one.
                CategorySet projectInformationCategories = _application.Application.Create.NewCategorySet();
                projectInformationCategories.Insert(projectInformationCategory);

                Parameter tmpLengthParameter = _application.ActiveUIDocument.Document.ProjectInformation.GetParameter(_tmpLengthParameterName);
                if (tmpLengthParameter == null)
                {
                    paramNames[_tmpLengthParameterName] = new MySharedParameters_vz.Definition(_tmpLengthParameterName, SpecTypeId.Length, GroupTypeId.IdentityData, projectInformationCategories, false);
                }

                if (paramNames.Count > 0)
                {
                    MySharedParameters_vz.CreateSharedParameters(_application, "BID_Coordinates.txt", "BID_Coordinates", paramNames, null, false);

                    Parameter tmpLengthParameterOnProject2 = _application.ActiveUIDocument.Document.ProjectInformation.GetParameter(_tmpLengthParameterName);
                    if (tmpLengthParameterOnProject2 != null)
                    {
                        return true;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch
            {

            }
            return false;

        }

        /// <summary>
        /// Returns the element's plan X and Y as "x;y" display strings. It returns an empty string
        /// when no point is found, the scratch parameter was not set up, its data type is not
        /// Length, or anything throws.
        /// </summary>
        public string CalculateCoordinatess(Element element, CurveCalculationtype pointType)
        {
            try
            {
                XYZ point = GetLocationPoint(element, pointType);

                if (point != null)
                {
                    //  задаем нулевую отметку
                    point = new XYZ(point.X, point.Y, 0);

                    if (_isSetTmpLengthParameter)
                    {
                        //  вычитаем до проекционной точки

                        //если точка представлена координатами Shared
                        switch (pointType)
                        {
                            // Undefined matches neither group, which leaves the raw internal X and
                            // Y; a point-based element still has a point in that case, while a
                            // curve would already have produced null.
                            case CurveCalculationtype.SharedStartPoint:
                            case CurveCalculationtype.SharedMiddlePoint:
                            case CurveCalculationtype.SharedEndPoint:
                                {
                                    // The location's total transform maps shared coordinates to
                                    // internal ones, so its inverse takes the point into shared
                                    // coordinates, rotation included.
                                    point = element.Document.ActiveProjectLocation.GetTotalTransform().Inverse.OfPoint(point);
                                    // The inverse transform can move Z off zero, so Z is cleared
                                    // again.
                                    point = new XYZ(point.X, point.Y, 0);
                                    break;
                                }
                            case CurveCalculationtype.ProjectStartPoint:
                            case CurveCalculationtype.ProjectMiddlePoint:
                            case CurveCalculationtype.ProjectEndPoint:
                                {
                                    // Only the XY of the project base coordinate is subtracted,
                                    // with no rotation. For example, a point at (100, 50) with the
                                    // base at (30, 20) becomes (70, 30).
                                    XYZ pb = ProjectBasePointUtils.GetProjectBaseCoordinate(element.Document);
                                    pb = new XYZ(pb.X, pb.Y, 0);

                                    point = point - pb;
                                    break;
                                }
                        }

                        //записываем в свойство модели
                        Parameter tmpLength = _application.ActiveUIDocument.Document.ProjectInformation.GetParameter(_tmpLengthParameterName);
                        // The parameter is read from the active document, while the point came
                        // from element.Document. If the parameter is missing, this dereference
                        // throws and the catch returns an empty string.
                        if (tmpLength.Definition.GetDataType() == SpecTypeId.Length)
                        {
                            tmpLength.Set(point.X);
                            string x = tmpLength.AsValueString();
                            tmpLength.Set(point.Y);
                            string y = tmpLength.AsValueString();
                            return $"{x};{y}";
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// The tens digit picks the reference (1 for shared, 2 for project base) and the units
        /// digit the point on a curve (start, middle, end); Undefined (0) matches no case in either
        /// switch.
        /// </summary>
        public enum CurveCalculationtype
        {
            Undefined = 0,
            SharedStartPoint = 11,
            SharedMiddlePoint = 12,
            SharedEndPoint = 13,
            ProjectStartPoint = 21,
            ProjectMiddlePoint = 22,
            ProjectEndPoint = 23,
        }

        /// <summary>
        /// Chooses which Z an elevation method reads: the bottom face, centre or top face of the
        /// box, or the column's base, midpoint or top.
        /// </summary>
        public enum ElevationPositionType
        {
            Bottom,
            Center,
            Top
        }
    }
}
