using System.Collections.Generic;
using LitJson;

namespace Utils
{
    /// <summary>
    /// Look-ups in config tables: JSON arrays of rows, each row an object keyed by column name.
    /// </summary>
    public static class JsonUtils
    {
        /// <summary>
        /// The rows whose "id" column equals value, in table order; empty when none does (or no
        /// table is loaded).
        /// </summary>
        public static List<JsonData> MatchJsonDataByCol(JsonData table, string value)
        {
            List<JsonData> rows = new List<JsonData>();
            if (table == null || !table.IsArray)
            {
                return rows;
            }
            for (int i = 0; i < table.Count; i++)
            {
                JsonData row = table[i];
                if (row != null && row.IsObject && row.TryGetString("id", null) == value)
                {
                    rows.Add(row);
                }
            }
            return rows;
        }
    }
}
