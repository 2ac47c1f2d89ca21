/*
 * Keeps each group's member element ids in project information through the ProjectInfoPersistence
 * table, one row per group id. The constructor binds that table by calling InitData or
 * InitDataIfExists, depending on the flag, and SetGroupIds then replaces a group's row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Common.Persistence;

namespace BelveTra.Revit.Extentions.InsertElements.Grouping
{
    /// <summary>
    /// Member ids of each group, kept in project information: one Code (group id) / Value (element
    /// ids, comma separated) row per group.
    /// </summary>
    public class GroupProjectInfoPersistence : ProjectInfoPersistence
    {
        public GroupProjectInfoPersistence(Document document, bool createIfMissing)
        {
            if (createIfMissing)
                InitData(document, "GroupProjectInfoV01", new Guid("6B0F6F7E-3C52-4A8E-9D07-2F6F0C1D5A41"), "Groups", "Group members");
            else
                InitDataIfExists(document, "GroupProjectInfoV01", new Guid("6B0F6F7E-3C52-4A8E-9D07-2F6F0C1D5A41"), "Groups", "Group members");
        }

        public void SetGroupIds(string groupId, List<ElementId> ids)
        {
            if (_dataTable == null) return;
            // ToList takes a snapshot before any row is removed, and every row for this id is
            // dropped, so exactly one row remains.
            foreach (var row in _dataTable.Select().Where(r => r[Code_FieldName] as string == groupId).ToList())
                _dataTable.Rows.Remove(row);
            // For example, ids 12 and 40 are stored as "12,40", and an empty list stores "".
            _dataTable.Rows.Add(groupId, string.Join(",", ids.Select(id => id.IntegerValue)));
        }
    }
}
