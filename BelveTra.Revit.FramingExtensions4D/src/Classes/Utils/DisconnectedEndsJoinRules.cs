using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    /// <summary>
    /// Which walls a frame end that is not joined to them may still treat as a T connection.
    /// </summary>
    public static class DisconnectedEndsJoinRules
    {
        /// <summary>
        /// Curtain walls are not framed, so no T connection is made to them.
        /// </summary>
        public static bool IsDisconnectedTJoinAllowed(Wall otherWall)
        {
            return otherWall != null && !BelveTra.ElementUtils.HostObjectUtilities.IsCurtainWall(otherWall);
        }
    }
}
