using System;
using System.Collections.Generic;

namespace NanoDropOne.Client.Core.Domain.Importer.Model
{
    /// <summary>
    /// One row of the legacy Groups table, with the group data rows that belong to it.
    /// </summary>
    public class SqlGroups
    {
        public SqlGroups(IDictionary<string, string> columns)
        {
            Columns = new Dictionary<string, string>(columns ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
            if (!Columns.TryGetValue("GroupDataId", out string groupDataId))
            {
                Columns.TryGetValue("GroupData_id", out groupDataId);
            }

            GroupDataId = groupDataId;
        }

        /// <summary>
        /// Every column as written in the insert (NULL gives null).
        /// </summary>
        public Dictionary<string, string> Columns { get; }

        /// <summary>
        /// Id of the group data row of this group (column GroupDataId, or GroupData_id).
        /// </summary>
        public string GroupDataId { get; }

        public List<SqlGroupData> GroupDataList { get; } = new List<SqlGroupData>();

        public void AddGroupData(SqlGroupData groupData)
        {
            if (groupData != null)
            {
                GroupDataList.Add(groupData);
            }
        }
    }

    /// <summary>
    /// One row of the legacy GroupData table: its id and the JSV blob of the method parameters.
    /// </summary>
    public class SqlGroupData
    {
        public SqlGroupData(IDictionary<string, string> columns)
        {
            Columns = new Dictionary<string, string>(columns ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
            Columns.TryGetValue("_id", out string id);
            _id = id;
            Columns.TryGetValue("BlobData", out string blobData);
            BlobData = blobData;
        }

        /// <summary>
        /// Every column as written in the insert (NULL gives null).
        /// </summary>
        public Dictionary<string, string> Columns { get; }

        public string _id { get; }

        public string BlobData { get; }
    }
}
