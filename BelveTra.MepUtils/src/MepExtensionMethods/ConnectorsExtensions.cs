/*
 * Extension methods that gather connectors from one element or from a list of elements through
 * ConnectorUtils. They also pick, from a list of connectors, the one whose coordinate-system Z
 * axis makes the smallest angle with a given direction.
 */
using BelveTra.Utilities;
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using System.Diagnostics;
using BelveTra.Geometry.Extensions;

namespace BelveTra.MepUtils.MepExtensionMethods
{
    public static class ConnectorsExtensions
    {
        #region Get Connectors
        public static List<Connector> GetConnectors(this Element element)
        {
            return ConnectorUtils.GetConnectors(element);
        }

        /// <summary>
        /// Adds each element's connectors in list order and skips null or empty results. An
        /// exception ends the loop but still returns the connectors gathered up to that point; a
        /// null list gives an empty result.
        /// </summary>
        public static List<Connector> GetConnectors(this List<Element> elements)
        {
            List<Connector> returnItems = new List<Connector>();
            try
            {
                foreach (var item in elements)
                {
                    List<Connector> result = GetConnectors(item);
                    if (!CollectionUtils.IsNullOrEmptyIList(result))
                    {
                        returnItems.AddRange(result);
                    }
                }
            }
            catch (Exception ex)
            { Debug.WriteLine(ex); }
            return returnItems;
        }
        #endregion

        /// <summary>
        /// The comparison is strict, so on equal angles the earlier connector wins. An empty list
        /// gives null. An exception ends the search and returns the best connector found so far, or
        /// null if none was found.
        /// </summary>
        public static Connector FindConnectorBySmallestAngleToNormal(this List<Connector> connectors, XYZ n)
        {
            Connector returnConnector = null;
            try
            {
                var currAngle = double.MaxValue;
                foreach (var item in connectors)
                {
                    var d = VectorExtentions.GetSmallestAngle(item.CoordinateSystem.BasisZ, n);
                    if (d < currAngle)
                    {
                        currAngle = d;
                        returnConnector = item;
                    }
                }
            }
            catch (Exception ex)
            { }
            return returnConnector;
        }
    }
}
