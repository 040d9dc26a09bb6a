using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace QuaviZo.sources
{
    /// <summary>
    /// The core members the Demandes pieces (.3, .4) call: the JSON filter of the web grids turned
    /// into a parameterised WHERE clause, and the creation of the two path procedures (mediaPathProcedures).
    /// </summary>
    public partial class BraraLinLocalDatabase
    {
        /// <summary>
        /// A filter [field, op, value] goes to ProcessSimpleFilter; [filter, "and"/"or", filter, ...]
        /// to ProcessPairFilter, the rest of a longer chain being its right side. Anything else gives "".
        /// </summary>
        private string ConvertFilterToSql(object filter, SqlCommand command, int depth = 0)
        {
            IList list = filter as IList;
            if (list == null || list.Count < 3) return "";
            if (list[0] is IList && (list[1] is string || list[1] is JValue))
            {
                object right = list.Count == 3 ? list[2] : list.Cast<object>().Skip(2).ToList();
                return (string)ProcessPairFilter(new List<object> { list[1], list[0], right }, list[1].ToString(), command, depth);
            }
            if ((list[0] is string || list[0] is JValue) && (list[1] is string || list[1] is JValue) && list.Count == 3)
                return ProcessSimpleFilter(list[0].ToString(), list[1].ToString(), filterValue(list[2]), command);
            return "";
        }

        /// <summary>The CLR value of a JSON value (null for JSON null), a list of them for a JSON array.</summary>
        private static object filterValue(object value)
        {
            if (value is JValue jv) return jv.Value;
            if (value is JArray ja) return ja.Select(filterValue).ToList();
            return value;
        }

        private void CreateGetMediaFullPathProcedure(SqlConnection connection)
        {
            using (SqlCommand command = new SqlCommand(mediaPathProcedures.GetMediaFullPath, connection))
                command.ExecuteNonQuery();
        }

        private void CreateGetMediaIdFromPathProcedure(SqlConnection connection)
        {
            using (SqlCommand command = new SqlCommand(mediaPathProcedures.GetMediaIdFromPath, connection))
                command.ExecuteNonQuery();
        }
    }
}
