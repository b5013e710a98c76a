using NanoDropOne.Client.Core.Domain.Importer.Model;

namespace NanoDropOne.Client.Core.Domain.Importer
{
    /// <summary>
    /// Reads the SQL lines of legacy method exports (parsing only; no SQL is run).
    /// </summary>
    public static class Transformer
    {
        /// <summary>
        /// Parses one <c>INSERT OR REPLACE INTO Groups (...) VALUES (...)</c> line.
        /// Throws FormatException when the line is not such an insert.
        /// </summary>
        public static SqlGroups MethodToSQLGroups(string sqlLine)
        {
            return new SqlGroups(SqlInsertParser.Parse(sqlLine, "Groups"));
        }

        /// <summary>
        /// Parses one <c>INSERT OR REPLACE INTO GroupData (...) VALUES (...)</c> line.
        /// Throws FormatException when the line is not such an insert.
        /// </summary>
        public static SqlGroupData MethodToGroupData(string sqlLine)
        {
            return new SqlGroupData(SqlInsertParser.Parse(sqlLine, "GroupData"));
        }
    }
}
