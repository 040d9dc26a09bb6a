using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// What a sign-in reads (TVTSession) and the company's options row, table mainOptions: one row a company (company_ID),
    /// one column a field of TVTBufOptions, of the same name; the arrays in the "num,value¤num,value" form of
    /// packedArguments (index, value; zeros and empty strings left out). Values are sent as parameters.
    /// </summary>
    public partial class BraraLinLocalDatabase
    {
        private static readonly FieldInfo[] optionsFields = typeof(TVTBufOptions).GetFields();

        /// <summary>
        /// The session of the company named company (the first one when none has that name): its users, its options
        /// row, every media item, schedule level and playlist.
        /// </summary>
        public TVTSession getSessionSQL(string company)
        {
            List<CompaniesLevels> cl = getCompaniesLevelsList(0);
            TVTSession s = new TVTSession { companyID = (cl.Find(c => c.name == company) ?? cl.FirstOrDefault())?.compteur ?? 0 };
            s.users = getTVTUserListSQL(s.companyID, true, 0, 0);
            s.options = readListSQL("SELECT * FROM mainOptions WHERE company_ID=@company_ID;", readOptionsRowSQL, new SqlParameter("@company_ID", s.companyID))?.FirstOrDefault();
            s.medias = readListSQL<MediaItems>("SELECT * FROM MediaItems ORDER BY compteur;");
            s.levels = getScheduleLevelsList(s.companyID, null);
            s.groups = readListSQL("SELECT * FROM ScheduleGroups ORDER BY compteur;", readScheduleGroupsSQL);
            return s;
        }

        /// <summary>Writes the company's options row (a new row when it has none); false when the database refuses it.</summary>
        public bool saveOptionsSQL(int companyID, TVTBufOptions o)
        {
            string cols = string.Join(",", optionsFields.Select(f => "[" + f.Name + "]"));
            string set = string.Join(",", optionsFields.Select(f => "[" + f.Name + "]=@" + f.Name));
            return executeSQL("UPDATE mainOptions SET " + set + " WHERE company_ID=@company_ID; IF @@ROWCOUNT=0 INSERT INTO mainOptions ([company_ID]," + cols + ") VALUES (@company_ID," + cols.Replace("[", "@").Replace("]", "") + ");",
                optionsParametersSQL(companyID, o)) >= 0;
        }

        /// <summary>The values of the options row: @company_ID and one parameter a field of TVTBufOptions.</summary>
        public static SqlParameter[] optionsParametersSQL(int companyID, TVTBufOptions o)
        {
            List<SqlParameter> p = new List<SqlParameter> { new SqlParameter("@company_ID", companyID) };
            foreach (FieldInfo f in optionsFields)
            {
                object v = f.GetValue(o);
                string s = "";
                if (v is int[] ints) for (int i = 0; i < ints.Length; i++) s = packedArguments.add(s, i, ints[i]);
                else if (v is string[] strings) for (int i = 0; i < strings.Length; i++) s = packedArguments.add(s, i, strings[i]);
                else s = Convert.ToString(v) ?? "";
                p.Add(new SqlParameter("@" + f.Name, s));
            }
            return p.ToArray();
        }

        /// <summary>The options of a mainOptions row: each column of a field's name; a field without one keeps its default.</summary>
        public static TVTBufOptions readOptionsRowSQL(IDataRecord r)
        {
            TVTBufOptions o = new TVTBufOptions();
            for (int c = 0; c < r.FieldCount; c++)
            {
                FieldInfo f = optionsFields.FirstOrDefault(x => string.Equals(x.Name, r.GetName(c), StringComparison.OrdinalIgnoreCase));
                if (f == null || r.IsDBNull(c)) continue;
                string s = Convert.ToString(r.GetValue(c));
                object v = f.GetValue(o);
                if (v is int[] ints) for (int i = 0; i < ints.Length; i++) ints[i] = packedArguments.getInt(s, i);
                else if (v is string[] strings) for (int i = 0; i < strings.Length; i++) strings[i] = packedArguments.get(s, i);
                else f.SetValue(o, s);
            }
            return o;
        }
    }
}
