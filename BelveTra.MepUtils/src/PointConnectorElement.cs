/*
 * Pairs a connector with an element and stores the connector's origin when it is built, skipping
 * Reference connectors. Origin returns the connector's current origin when it can. It falls back
 * to the stored value when the connector is null, is a Reference connector, or throws, so Origin
 * may be null.
 */
using Autodesk.Revit.DB;

namespace BelveTra.MepUtils
{
    public class PointConnectorElement
    {
        public XYZ _origin = null;
        public XYZ Origin
        {
            get
            {
                XYZ point = _origin;
                try
                {
                    if (connector != null && connector.ConnectorType != ConnectorType.Reference)
                    {
                        point = connector.Origin;
                    }
                }
                catch
                {
                    point = _origin;
                }
                return point;
            }
        }
        public Connector connector;
        public Element element;
        public PointConnectorElement(Connector elementConnector, Element element)
        {
            this.connector = elementConnector;
            try
            {
                if (elementConnector.ConnectorType != ConnectorType.Reference)
                {
                    this._origin = elementConnector.Origin;
                }
            }
            catch { }

            this.element = element;
        }
        public PointConnectorElement() { }
    }
}
