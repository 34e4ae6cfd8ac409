using System;
using System.Linq;
using System.Text;
using EvveRo.RENBELIX.Model;

namespace EvveRo.RENBELIX
{
    public delegate DsTable MountTableFieldsFromMapping(DsTable table);

    /// <summary>
    /// Shared members of the source dictionary readers (*MetaData): table keys of a GenericRoot,
    /// the SELECT of a table and the tables built from a statement's column mapping.
    /// </summary>
    public abstract class BaseMetaData
    {
        /// <summary>
        /// Writes "SELECT [c1],[c2] FROM [schema].[table]" into the statement of the table under
        /// tableKey, or of every table when tableKey is empty; a "[dbo]." prefix is left off.
        /// </summary>
        public static GenericRoot BuildSelectCommandLine(GenericRoot root, string tableKey)
        {
            try
            {
                foreach (var table in string.IsNullOrEmpty(tableKey) ? root.tables.Values.ToList() : root.tables.Where(t => t.Key == tableKey).Select(t => t.Value).ToList())
                {
                    var sb = new StringBuilder("SELECT ");
                    sb.Append(table.fields.Count == 0 ? "*" : string.Join(",", table.fields.Select(f => "[" + f.name + "]")));
                    sb.Append(" FROM [" + (string.IsNullOrEmpty(table.schema) ? table.name : table.schema + "].[" + table.name) + "]");
                    table.statement = sb.ToString().Replace("[[", "[").Replace("]]", "]").Replace("[dbo].", "");
                }
            }
            catch (Exception er)
            {
                Default.DSUtilLog("[DS ERROR: ERL BuildSelectCommandLine] - " + er.Message, Default.GetExceptionInformation(er).ToString(), Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugLevel_on, false, false);
            }
            return root;
        }

        /// <summary>
        /// Puts into root the table tableName ("schema.table" or "table") with the fields of the
        /// statement's column mapping, as the source of kind dataSourceType would describe it.
        /// </summary>
        public static GenericRoot GetTablesFromStatement(GenericRoot root, DSStatement stmCurr, string tableName, int dataSourceType)
        {
            if (dataSourceType == (int)DataSource_Type.MSSQL)
                return RENBELIXSqlServerMetaData.GetSQLServerMetaData(root, stmCurr, tableName);
            try
            {
                DsTable table = stmCurr.ConvertStmColListinTable();
                string[] parts = (tableName ?? "").Split('.');
                table.name = parts.Length > 1 ? string.Join(".", parts.Skip(1)) : (parts[0] != "" ? parts[0] : table.name);
                table.schema = parts.Length > 1 ? parts[0] : "";
                table.showName = string.IsNullOrEmpty(table.schema) ? "[" + table.name + "]" : "[" + table.schema + "].[" + table.name + "]";
                foreach (var f in table.fields.Where(f => f.isPk))
                    table.key.PropertyRef[table.key.PropertyRef.Count + 1] = f.name;
                string key = InsertTableInRoot(root, table);
                // SQL sources get a SELECT of the mapped columns; OData and Google Sheets keep the statement's own text.
                if (dataSourceType != (int)DataSource_Type.ODATA && dataSourceType != (int)DataSource_Type.GSHEET)
                    root = BuildSelectCommandLine(root, key);
            }
            catch (Exception exc)
            {
                Default.DSUtilLog("[DS ERROR: ERL GetTablesFromStatement] - " + exc.Message, Default.GetExceptionInformation(exc).ToString(), Default.gAppCnstETLProdNam, 1);
            }
            return root;
        }

        /// <summary>
        /// Adds the table to root, or replaces the one with the same key, and returns the key: the
        /// unbracketed show name without a leading "dbo.".
        /// </summary>
        public static string InsertTableInRoot(GenericRoot root, DsTable table)
        {
            string key = (table.showName ?? "").Replace("[", "").Replace("]", "");
            if (key.StartsWith("dbo.")) key = key.Substring(4);
            root.tables[key] = table;
            return key;
        }

        /// <summary>True when the data warehouse is multi-tenant (MultiTenant "1").</summary>
        public static bool IsDataWarehouseMultitenant() => (Default.vDataWarehouse_MultiTenant ?? "").Trim() == "1";

        /// <summary>In a multi-tenant warehouse, schemas other than "dbo" and the entity's own are left out.</summary>
        public static bool IsSchemaIgnorable(DsTable table)
        {
            string schema = (table.schema ?? "").Trim().ToLower();
            return schema != "dbo" && schema != (Default.vEntity_EntityID ?? "").Trim().ToLower()
                && schema != (Default.WhatismySchemaName(Default.vDataWarehouse_Schema) ?? "").Trim().ToLower();
        }
    }
}
