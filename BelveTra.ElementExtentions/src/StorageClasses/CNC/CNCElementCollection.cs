using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.StorageClasses;

namespace BelveTra.ElementExtentions.StorageClasses.CNC
{
    /// <summary>
    /// CNC identification of framing elements: the "CNC Part Name"/"CNC Part Number" parameter, or the element id where it is blank;
    /// and the members that meet a log.
    /// </summary>
    public static class CNCElementCollection
    {
        public static string GetCNCPartNameOrId(Element e) => ValueOrId(e, "CNC Part Name");

        public static string GetCNCPartNumberOrId(Element e) => ValueOrId(e, "CNC Part Number");

        /// <summary>
        /// Fills the log's ConnectedElements with the other framing members (of the given member
        /// type) that meet it inside the host's bounding box: their location line comes within half
        /// their widths of the log's line (the lengthened line when asked for and known).
        /// PointOfInstance of each is the meeting point on the log's line. The log is returned.
        /// </summary>
        public static CNCElement CollectConnectedElementsForLog(Element host, CNCElementType connectedType, CNCElement log, bool useLenghtenedLine)
        {
            Line logLine = useLenghtenedLine && log.LenghtenedLine != null ? log.LenghtenedLine : log.CurveOfInstance as Line;
            BoundingBoxXYZ hostBox = host.get_BoundingBox(null);
            if (logLine == null || hostBox == null)
                return log;
            var hostOutline = new Outline(hostBox.Min, hostBox.Max);
            var members = new FilteredElementCollector(host.Document).OfCategory(BuiltInCategory.OST_StructuralFraming).WhereElementIsNotElementType()
                .OfType<FamilyInstance>().Where(x => x.Id != log.InstanceElement.Id).ToList();
            foreach (var member in CncElementUtils.ExtractLocationCurvesForTrussMembers(members, connectedType))
            {
                XYZ pointOnLog = CncElementUtils.GetClosestPointOnFirst(logLine, member.CurveOfInstance as Line, out XYZ pointOnMember);
                if (pointOnLog != null && hostOutline.Contains(pointOnMember, 1e-6) && pointOnLog.DistanceTo(pointOnMember) <= (log.b + member.b) / 2 + 1e-6)
                {
                    member.PointOfInstance = pointOnLog;
                    log.ConnectedElements.Add(member);
                }
            }
            return log;
        }

        private static string ValueOrId(Element e, string parameterName)
        {
            string value = ElementUtils.ParameterUtilsAc.GetParameterValueString(e, parameterName);
            return string.IsNullOrWhiteSpace(value) ? e.Id.IntegerValue.ToString() : value;
        }
    }
}
