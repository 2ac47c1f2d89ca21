/*
 * Holds one cell of a layer-join table: a row layer, a column layer and the connection state
 * recorded for each side, all public and settable after construction.
 */
using BelveTra.CompoundStructureExtensions.Classes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils.WallJoinAnalysis.LayerJoins
{
    public class JoinTableCell
    {
        public CompoundStructureLayerInfo RowLayer;
        public CompoundStructureLayerInfo ColumnLayer;

        public LayerConnectionState RowConnection;
        public LayerConnectionState ColumnConnection;

        public JoinTableCell(CompoundStructureLayerInfo rowLayer,
            CompoundStructureLayerInfo columnLayer)
        {
            RowLayer = rowLayer;
            ColumnLayer = columnLayer;
        }

        /// <summary>
        /// True only when neither side is Connects or AlreadyOccupied; any other state on both
        /// sides counts as free.
        /// </summary>
        public bool IsNotConnectedOrOccupied()
        {
            return ColumnConnection != LayerConnectionState.Connects
                && ColumnConnection != LayerConnectionState.AlreadyOccupied
                && RowConnection != LayerConnectionState.Connects
                && RowConnection != LayerConnectionState.AlreadyOccupied;
        }
    }
}
