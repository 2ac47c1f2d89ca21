/*
 * Decides whether a framing member's start and end should be extended, and stores each decision as
 * a boolean in the ExtendStart or ExtendEnd parameter. A decision comes from one of two sources: a
 * precomputed HorOpeningElementConnectionData with a stud type (the header and sill path), or a
 * geometric test on the location lines of the element and a partner element through
 * LConnectionChecker. Every overload ends in the bool SetStartExtended or SetEndExtended, which
 * write the parameter. Start decisions test curve end index 0 and end decisions test index 1.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Geometry;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins
{
    public static class BeamEndExtendService
    {
        public static void SetStartExtended(Element element, HorOpeningElementConnectionData connection, ExtendEndsData extendSettings, StudType studType)
        {
            // Only the ExtendStart rule of extendSettings is used here, and the decision ignores
            // geometry and relies on the stored connection kind.
            SetStartExtended(element, GetExtendValue(connection, extendSettings.ExtendStart, studType));
        }

        public static void SetEndExtended(Element element, HorOpeningElementConnectionData connection, ExtendEndsData extendSettings, StudType studType)
        {
            SetEndExtended(element, GetExtendValue(connection, extendSettings.ExtendEnd, studType));
        }

        public static void SetEndExtended(Element element, Element connectsToElement, ExtendEndsData extendSettings, XYZ normal)
        {
            // Only the ExtendEnd rule is taken, and the normal is passed on unchanged for the
            // geometric test.
            SetEndExtended(element, connectsToElement, extendSettings.ExtendEnd, normal);
        }

        public static void SetStartExtended(Element element, Element connectsToElement, ExtendEndsData extendSettings, XYZ normal)
        {
            SetStartExtended(element, connectsToElement, extendSettings.ExtendStart, normal);
        }

        public static void SetEndExtended(Element element, Element connectsToElement, ExtendEndType extendEndType, XYZ normal)
        {
            // Passing 1 makes the L test run at the end point of the element's curve.
            SetEndExtended(element, GetExtendValue(element, connectsToElement, extendEndType, normal, 1));
        }

        public static void SetStartExtended(Element element, Element connectsToElement, ExtendEndType extendEndType, XYZ normal)
        {
            // Passing 0 makes the L test run at the start point of the element's curve.
            SetStartExtended(element, GetExtendValue(element, connectsToElement, extendEndType, normal, 0));
        }

        /// <summary>
        /// onEndPoint picks the curve end to test: 0 for start, 1 for end.
        /// </summary>
        public static bool GetExtendValue(
            Element element, Element connectsToElement, ExtendEndType extendEndType, XYZ normal, int onEndPoint)
        {
            // DontExtend or a missing partner element always leaves the end unextended.
            if (extendEndType != ExtendEndType.DontExtend && connectsToElement != null)
            {
                if (extendEndType == ExtendEndType.ExtendWhenAnyConnection)
                {
                    return true;
                }
                else
                {
                    // With an L or T rule, the geometry decides: an end meeting the partner at its
                    // end point is L, any other case is treated as T.
                    Line line = element.GetLocationCurveLine();
                    bool hasConnection = LConnectionChecker.HasConnection(line,  connectsToElement.GetLocationCurveLine(), (line as Curve).GetEndPoint(onEndPoint), normal);
                    // Example: when the checker reports an end connection, ExtendWhenLConnection
                    // gives true and ExtendWhenTConnection gives false. Without a reported
                    // connection, the results are the other way round.
                    bool isExtended = (hasConnection && extendEndType == ExtendEndType.ExtendWhenLConnection)
                        || (!hasConnection && extendEndType == ExtendEndType.ExtendWhenTConnection);
                    return isExtended;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Decides extension from a precomputed connection kind instead of geometry.
        /// </summary>
        private static bool GetExtendValue(HorOpeningElementConnectionData connection, ExtendEndType extendType, StudType studType)
        {
            // Any exception raised while deciding is swallowed and gives false. For example, a
            // null connection under the L, T or Any rule throws when Connection is read and is
            // caught here.
            try
            {
                // Top support header studs extend for every rule except DontExtend, ignoring the
                // connection kind.
                if (studType == StudType.TopSupportHeaderStud)
                {
                    // The connection argument is not read on this path, so it may be null here
                    // without causing a false result.
                    return extendType != ExtendEndType.DontExtend;
                }

                switch (extendType)
                {
                    case ExtendEndType.ExtendWhenLConnection:
                        return connection.Connection == TwoElementsConnectionType.L;

                    case ExtendEndType.ExtendWhenTConnection:
                        return connection.Connection == TwoElementsConnectionType.T;

                    case ExtendEndType.ExtendWhenAnyConnection:
                        // Example: an L or T connection returns true and None returns false.
                        return connection.Connection != TwoElementsConnectionType.None;

                    default:
                        // This covers DontExtend and any rule value not listed above.
                        return false;
                }
            }
            catch
            {                
            }

            return false;
        }

        /// <summary>
        /// The same value is written to both ends, start first and then end.
        /// </summary>
        public static void SetStartAndEndExtended(Element element, bool isExtended)
        {
            SetStartExtended(element, isExtended);
            SetEndExtended(element, isExtended);
        }

        /// <summary>
        /// Writes the decision into the element's ExtendStart parameter.
        /// </summary>
        public static void SetStartExtended(Element element, bool isExtended)
        {
            element.SetParameterValue(GLOBAL_PARAMETERS.ExtendStart, isExtended);            
        }

        public static void SetEndExtended(Element element, bool isExtended)
        {
            // This mirrors the start setter but writes the ExtendEnd parameter.
            element.SetParameterValue(GLOBAL_PARAMETERS.ExtendEnd, isExtended);
        }
    }
}
