/*
 * Reads and writes one entity's P&L attribute row in the metadata database, and each call opens
 * its own connection from Default.sMetaDataSystem_StringConnect. GetZEntityAtribute returns the
 * first row for a key and fills NULL columns with 0 or an empty string. The insert and update
 * methods share Execute, which binds every property as a parameter and passes null strings as
 * DBNull. The read takes only the row with the lowest zEntityAttribute_Key, but the update matches
 * rows by Entity_Key.
 */
using System;
using System.Data.SqlClient;

namespace EvveRo.RENBELIX.Model
{
    /// <summary>The P&amp;L attributes of an entity (metadata table zEntityAttribute).</summary>
    public class zEntityAttribute
    {
        public int Entity_Key { get; set; }
        public string EntityID { get; set; }
        public string PnLType { get; set; }
        public int FYrStart_Int2 { get; set; }
        public string CYE_Value { get; set; }
        public int ReportingDateSelection { get; set; }

        /// <summary>The entity's row; an object with Entity_Key 0 when it has none.</summary>
        public zEntityAttribute GetZEntityAtribute(int entityKey)
        {
            // When no row matches, the string properties stay null, unlike a row with NULL
            // columns, where they become empty strings.
            var result = new zEntityAttribute();
            using (var cn = new SqlConnection(Default.sMetaDataSystem_StringConnect))
            using (var cmd = new SqlCommand("SELECT TOP 1 [Entity_Key],[EntityID],[PnLType],[FYrStart_Int2],[CYE_Value],[ReportingDateSelection] FROM [zEntityAttribute] WITH (NOLOCK) WHERE [Entity_Key] = @Entity_Key ORDER BY [zEntityAttribute_Key]", cn))
            {
                cmd.Parameters.AddWithValue("@Entity_Key", entityKey);
                cn.Open();
                using (SqlDataReader r = cmd.ExecuteReader())
                {
                    if (r.Read())
                    {
                        // GetInt32 expects int columns; a column of another SQL type makes the
                        // read throw InvalidCastException.
                        result.Entity_Key = r.IsDBNull(0) ? 0 : r.GetInt32(0);
                        result.EntityID = r.IsDBNull(1) ? "" : r.GetString(1);
                        // Only PnLType is trimmed; the other strings come back exactly as stored.
                        result.PnLType = r.IsDBNull(2) ? "" : r.GetString(2).Trim();
                        result.FYrStart_Int2 = r.IsDBNull(3) ? 0 : r.GetInt32(3);
                        result.CYE_Value = r.IsDBNull(4) ? "" : r.GetString(4);
                        result.ReportingDateSelection = r.IsDBNull(5) ? 0 : r.GetInt32(5);
                    }
                }
            }
            return result;
        }

        public void InsertZEntityAtribute(zEntityAttribute a) => Execute("INSERT INTO [zEntityAttribute] ([EntityID],[Entity_Key],[PnLType],[FYrStart_Int2],[CYE_Value],[ReportingDateSelection]) " +
                                                                         "VALUES (@EntityID,@Entity_Key,@PnLType,@FYrStart_Int2,@CYE_Value,@ReportingDateSelection)", a);

        /// <summary>
        /// The WHERE uses Entity_Key, not zEntityAttribute_Key, so every row with that key is
        /// rewritten. When no row exists, nothing is added, so a new entity needs the insert
        /// method.
        /// </summary>
        public void UpdateZEntityAtribute(zEntityAttribute a) => Execute("UPDATE [zEntityAttribute] SET [EntityID] = @EntityID,[PnLType] = @PnLType,[FYrStart_Int2] = @FYrStart_Int2," +
                                                                         "[CYE_Value] = @CYE_Value,[ReportingDateSelection] = @ReportingDateSelection WHERE [Entity_Key] = @Entity_Key", a);

        /// <summary>
        /// Binds all six parameters, and both the INSERT and the UPDATE use every one of them, so
        /// the parameter names must match the SQL text.
        /// </summary>
        private static void Execute(string sql, zEntityAttribute a)
        {
            using (var cn = new SqlConnection(Default.sMetaDataSystem_StringConnect))
            using (var cmd = new SqlCommand(sql, cn))
            {
                // Null strings are bound as DBNull, because a parameter whose value is null counts
                // as not supplied and the command fails.
                cmd.Parameters.AddWithValue("@EntityID", (object)a.EntityID ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Entity_Key", a.Entity_Key);
                cmd.Parameters.AddWithValue("@PnLType", (object)a.PnLType ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@FYrStart_Int2", a.FYrStart_Int2);
                cmd.Parameters.AddWithValue("@CYE_Value", (object)a.CYE_Value ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@ReportingDateSelection", a.ReportingDateSelection);
                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }
    }
}
