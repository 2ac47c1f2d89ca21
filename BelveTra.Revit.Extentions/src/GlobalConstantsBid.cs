using System.Collections.Generic;

namespace BelveTra.Revit.Extentions
{
    /// <summary>
    /// The bid grouping columns: element data that is not a Revit parameter (document, level,
    /// room, host, system, assembly, group...), filled from ElementInfoCS by
    /// TableBuilder.AddBidGroupingValuesToRow under these names.
    /// </summary>
    public static class GlobalConstantsBid
    {
        public static readonly List<string> BidGroupingParameters = new List<string>
        {
            "Type", "Document", "Id", "Category", "Phase", "Mark", "Family", "Type Mark", "Level", "Department",
            "Room Name", "Room Number", "Functionality", "Host Category", "Host Family", "Host Type", "Host Mark",
            "Host Type Mark", "Host Keynote", "Host Comments", "Host ID", "Host Type Description",
            "Host Type Fire Rating", "Host Type Assembly Code", "Host Type Assembly Description",
            "Host Type Manufacturer", "System Name", "System Type", "Space Name", "Space Number", "Zone Name",
            "Assembly Category", "Assembly ID", "Assembly Mark", "Assembly Family", "Assembly Type", "Group ID",
            "Group Name", "NestLevel"
        };

        /// <summary>
        /// Ids of the parameters a schedule shows but cannot filter by: family, type, and family
        /// and type.
        /// </summary>
        public static readonly HashSet<int> ScheduleNoFiltersparameters = new HashSet<int>
        {
            (int)Autodesk.Revit.DB.BuiltInParameter.ELEM_FAMILY_PARAM, (int)Autodesk.Revit.DB.BuiltInParameter.ELEM_TYPE_PARAM,
            (int)Autodesk.Revit.DB.BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM
        };
    }
}
