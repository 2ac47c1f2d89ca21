/*
 * Holds the data of one T-join on a frame: join type, connection type (Simple by default),
 * rotatable connection config, a 180-degree rotation flag, the center vertical segment and the UID
 * of the connecting wall. The public properties wrap private fields and are what XML serialization
 * writes. The connecting wall is not stored; it is looked up in a given document from the UID on
 * each call.
 */
using System.Xml.Serialization;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Split;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using Autodesk.Revit.DB;
using Document = Autodesk.Revit.DB.Document;
using TJoinType = BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes.TJoinType;
using Wall = Autodesk.Revit.DB.Wall;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.T
{
    public class TJoinInfo
    {
        private bool _rotate180;
        private TJoinConnectionType _tConnectionType = TJoinConnectionType.Simple;
        private TJoinType _joinType;
        private RotatableConnectionBase _connectionConfig = new RotatableConnectionBase();
        private string _connectorWallUid;
        private VerticalFrameSegment _centerSegment;

        /// <summary>
        /// Marked XmlIgnore, so it is not written to XML and is null after loading until it is set
        /// again.
        /// </summary>
        [XmlIgnore] public SegmentSplitInfo LayerGap = null;

        public RotatableConnectionBase ConnectionConfig
        {
            get => _connectionConfig;
            set => _connectionConfig = value;
        }

        public TJoinType JoinType
        {
            get => _joinType;
            set => _joinType = value;
        }

        public string ConnectorWallUID
        {
            get => _connectorWallUid;
            set => _connectorWallUid = value;
        }

        public VerticalFrameSegment CenterSegment
        {
            get => _centerSegment;
            set => _centerSegment = value;
        }

        public TJoinConnectionType TConnectionType
        {
            get => _tConnectionType;
            set => _tConnectionType = value;
        }

        public bool Rotate180
        {
            get => _rotate180;
            set => _rotate180 = value;
        }

        /// <summary>
        /// Returns null both when the lookup throws and when the element found is not a Wall.
        /// </summary>
        public Wall GetConnectorWall(Document doc)
        {
            try
            {
                return CollectorUtils.GetElement(doc, ConnectorWallUID) as Wall;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the connecting wall's Width, or 0 when no wall is found, so a missing wall and a
        /// zero-width wall give the same result.
        /// </summary>
        public double GetWidth(Document doc)
        {
            var connectorWall = GetConnectorWall(doc);
            if (connectorWall is not null) return connectorWall.Width;

            return 0;
        }
    }
}
