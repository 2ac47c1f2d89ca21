/*
 * Gathers the connectors of one MEP element and looks up a connector by flow direction. The
 * constructor tries the element as a cable tray, a pipe, a duct and a family instance's MEP model
 * in turn, and each match adds its non-null connectors to Connectors through AddConnector. The
 * instance GetConnector then scans that list. The static GetConnector builds a throwaway
 * ConnectorInfo and queries it in one call. GetConnectorFromAllRefs works on a single connector's
 * linked connectors instead, without this list.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Common
{
    /// <summary>
    /// Класс информации о коннекторах MEP-элемента.
    /// </summary>
    public class ConnectorInfo
    {
        /// <summary>
        /// Stays null when no branch added a connector, for example for an element of none of the
        /// four kinds or one whose connector set is empty. It is filled in ConnectorManager
        /// iteration order, which decides which connector a lookup returns first.
        /// </summary>
        public List<Connector> Connectors;

        /// <summary>
        /// Конструктор с построением данных о коннекторах указанного элемента.
        /// </summary>
        /// <param name="element">Анализируемый элемент.</param>
        public ConnectorInfo(Element element)
        {
            // Each of the four type checks is an independent cast followed by its own try. An
            // exception in one branch leaves the connectors already added by that branch and lets
            // the remaining checks run.
            Autodesk.Revit.DB.Electrical.CableTray item_CableTray = element as Autodesk.Revit.DB.Electrical.CableTray;
            if (item_CableTray != null)
            {
                try
                {
                    if (item_CableTray.ConnectorManager != null)
                    {
                        ConnectorManager connectorManager = item_CableTray.ConnectorManager;
                        // Connectors is read again here instead of being cached, so an empty set
                        // (Size 0) skips the loop, the same as a null set.
                        if (connectorManager.Connectors != null && connectorManager.Connectors.Size > 0)
                        {
                            ConnectorSet connectorSet = connectorManager.Connectors;
                            foreach (Connector conn in connectorSet)
                            {
                                if (conn != null)
                                {
                                    AddConnector(conn);
                                }
                            }
                        }
                    }
                }

                catch
                { }
            }

            Autodesk.Revit.DB.Plumbing.Pipe item_Pipe = element as Autodesk.Revit.DB.Plumbing.Pipe;
            if (item_Pipe != null)
            {
                try
                {
                    if (item_Pipe.ConnectorManager != null)
                    {
                        ConnectorManager connectorManager = item_Pipe.ConnectorManager;
                        if (connectorManager.Connectors != null && connectorManager.Connectors.Size > 0)
                        {
                            ConnectorSet connectorSet = connectorManager.Connectors;
                            if (connectorSet != null)
                            {
                                foreach (Connector conn in connectorSet)
                                {
                                    if (conn != null)
                                    {
                                        AddConnector(conn);
                                    }
                                }
                            }
                        }
                    }
                }

                catch
                { }
            }

            Autodesk.Revit.DB.Mechanical.Duct item_Duct = element as Autodesk.Revit.DB.Mechanical.Duct;
            if (item_Duct != null)
            {
                try
                {
                    if (item_Duct.ConnectorManager != null)
                    {
                        ConnectorManager connectorManager = item_Duct.ConnectorManager;
                        if (connectorManager != null && connectorManager.Connectors != null && connectorManager.Connectors.Size > 0)
                        {
                            ConnectorSet connectorSet = connectorManager.Connectors;
                            if (connectorSet != null)
                            {
                                foreach (Connector conn in connectorSet)
                                {
                                    if (conn != null)
                                    {
                                        AddConnector(conn);
                                    }
                                }
                            }
                        }
                    }
                }

                catch
                { }
            }

            // Family instances such as fittings and equipment expose connectors through MEPModel
            // rather than a ConnectorManager of their own. An instance without an MEP model adds
            // nothing.
            Autodesk.Revit.DB.FamilyInstance item_FamilyInstance = element as Autodesk.Revit.DB.FamilyInstance;
            if (item_FamilyInstance != null)
            {
                try
                {
                    if (item_FamilyInstance.MEPModel != null)
                    {
                        Autodesk.Revit.DB.MEPModel item_CableTray_MEPModel = item_FamilyInstance.MEPModel;
                        if (item_CableTray_MEPModel != null && item_CableTray_MEPModel.ConnectorManager != null && item_CableTray_MEPModel.ConnectorManager.Connectors != null && item_CableTray_MEPModel.ConnectorManager.Connectors.Size > 0)
                        {
                            ConnectorSet connectorSet = item_CableTray_MEPModel.ConnectorManager.Connectors;

                            foreach (Connector conn in connectorSet)
                            {
                                if (conn != null)
                                {
                                    AddConnector(conn);
                                }
                            }
                        }
                    }
                }

                catch
                { }
            }
        }

        /// <summary>
        /// Добавление коннектора в список извлеченных из MEP-элемента коннекторов.
        /// </summary>
        /// <param name="connector">Добавляемый коннектор.</param>
        private void AddConnector(Connector connector)
        {
            // The list is created lazily, so it exists only when at least one connector was found.
            if (Connectors == null)
            {
                Connectors = new List<Connector>();
            }

            Connectors.Add(connector);
        }

        /// <summary>
        /// Получение коннектора из анализа заданного элемента по направлению потока. Null - нет коннектора с таким направлением или ошибка.
        /// </summary>
        /// <param name="direction">Направление потока, для которого требуется получить коннектор.</param>
        public Connector GetConnector(FlowDirectionType direction)
        {
            try
            {
                // When Connectors is null, this foreach throws. The outer catch absorbs it, and
                // the method falls through to return null, the same result as finding no match.
                foreach (Connector conn in Connectors)
                {
                    if (conn != null)
                    {
                        try
                        {
                            // A connector whose Direction read throws is skipped by the inner
                            // catch, and the scan continues with the next one. The first match in
                            // list order wins. For a pipe listed as [In, Out], asking for Out
                            // returns the second entry.
                            if (conn.Direction == direction)
                            {
                                return conn;
                            }
                        }

                        catch
                        {}
                    }
                }
            }

            catch
            { }
            return null;
        }

        /// <summary>
        /// Получение коннектора из заданного элемента по направлению потока. Null - нет коннектора с таким направлением или ошибка.
        /// </summary>
        /// <param name="element">Элемент, из которого требуется получить коннектор.</param>
        /// <param name="direction">Направление потока, для которого требуется получить коннектор.</param>
        public static Connector GetConnector(Element element, FlowDirectionType direction)
        {
            // Re-reads the element's connectors on every call. Callers making several lookups on
            // one element can keep a ConnectorInfo and call the instance method instead.
            ConnectorInfo connectorInfo = new ConnectorInfo(element);
            return connectorInfo.GetConnector(direction);
        }

        /// <summary>
        /// Получение коннектора из всех внешние коннекторов (всех связанных) заданного коннектора по направлению потока. Null - нет коннектора с таким направлением или ошибка.
        /// </summary>
        /// <param name="connector">Коннектор, из всех внешних связанных коннекторов которого требуется получить коннектор.</param>
        /// <param name="direction">Направление потока, для которого требуется получить коннектор.</param>
        public static Connector GetConnectorFromAllRefs(Connector connector, FlowDirectionType direction)
        {
            // These guards run outside the try, so a null connector or an empty AllRefs returns
            // null without iterating.
            if (connector != null && connector.AllRefs != null && connector.AllRefs.Size > 0)
            {
                try
                {
                    // AllRefs holds the connectors joined to this one, including those of
                    // neighbouring elements. The first whose Direction equals the requested one is
                    // returned, and one whose Direction cannot be read is skipped.
                    foreach (Connector conn in connector.AllRefs)
                    {
                        try
                        {
                            if (conn.Direction == direction)
                            {
                                return conn;
                            }
                        }

                        catch
                        {}
                    }
                }

                catch
                { }
            }
            // Reached for a null or unconnected connector, when no linked connector has the
            // direction, or after an exception during the iteration.
            return null;
        }
    }
}
