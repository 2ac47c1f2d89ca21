namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// Frame ends saved without a connection configuration take the custom join of their join
    /// type from the frame's configuration.
    /// </summary>
    public class MigrateFrameEndsAndTToCustomJoins
    {
        /// <summary>
        /// When true, frame ends and T joins are configured only by custom joins, and the
        /// configuration window hides the older join type pickers.
        /// </summary>
        public static bool EnableMigrate = false;

        public void Migrate(TotalFrame frame)
        {
            var defaultWallFrame = frame?.DefaultFrameInfo?.DefaultWallFrame;
            if (defaultWallFrame == null || frame.SideSegments == null) return;

            foreach (var endSegment in frame.SideSegments)
            {
                if (endSegment != null && endSegment.ConnectionConfig == null)
                    endSegment.InitConnectionConfig(defaultWallFrame);
            }
        }
    }
}
