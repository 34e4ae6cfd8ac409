/*
 * Keeps the metadata and working state of one extraction statement, and derives its source table
 * name and column structures. GetOriginalTableFromStatement builds "schema.table" from the stored
 * fields and the data source type found in Default.dicDataSource. When that name is missing or
 * does not appear in the load statement, it falls back to PolishingName, which reads the name out
 * of the SQL text and writes the schema and table back into the statement. ConvertSTCinSC parses
 * the delimited source-target string into column objects. ConvertStmColListinTable turns
 * vStamentColumnsList into a DsTable, and InsertFieldsInStmColList appends fields from a DsTable
 * that are not yet in that list, together with any new key columns.
 */
namespace EvveRo.RENBELIX.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EvveRo.RENBELIX.DatabaseObjects;

    /// <summary>
    /// Instances sort by vStatement_Name_Statement through the explicit IComparable implementation,
    /// which the default comparer of List.Sort uses.
    /// </summary>
    public class DSStatement : IComparable<DSStatement>
    {
        public int vStatement_Key { get; set; }
        public int vStatement_ID { get; set; }
        public int vStatement_Entity_Key { get; set; }
        public int vStatement_StatementType { get; set; }
        public int vStatement_DataSource_Key { get; set; }
        public string vStatement_Name_Statement { get; set; }
        public string vStatement_SQLStatement { get; set; }
        public string vStatement_SQLStatement_Light { get; set; }
        public string vStatementVersion { get; set; }
        public string vStatement_DsTableName { get; set; }
        public string vStatement_DsSchemaName { get; set; }
        public string vStatement_Option { get; set; }
        public string vStatement_Value { get; set; }
        public string vStatement_SourceTargetColumns { get; set; }
        public string vStatement_LoadFunction { get; set; }
        public string vStatement_LoadType { get; set; }
        public string vStatement_LoadPKColumns { get; set; }
        public string WorkMappingColumns_SourcePK { get; set; }
        public string vStatement_ActiveFilterColumns { get; set; }
        public string vStatement_ReplaceFilterColumns { get; set; }
        public string vStatement_UpsertFilterColumns { get; set; }
        public string vStatement_LoadOperator { get; set; }
        public string vStatement_LoadConstant { get; set; }

        /// <summary>
        /// These Work strings start as empty rather than null, so InsertFieldsInStmColList can call
        /// Trim and ToLower on Work_CtrlColumnSList without a null check.
        /// </summary>
        public string Work_LoadFinalStructureinDW { get; set; } = string.Empty;
        public string Work_LoadTempStructure { get; set; } = string.Empty;
        public string Work_LoadInsertColumns { get; set; } = string.Empty;
        public string Work_LoadTMP2FinalTransformations { get; set; } = string.Empty;
        public string Work_LoadPKColumns { get; set; } = string.Empty;
        public string Work_DeltaColumnCntrl { get; set; } = string.Empty;
        public string Work_CtrlColumnSList { get; set; } = string.Empty;
        public string Work_LoadStatement { get; set; } = string.Empty;
        public string Work_StatementTemp { get; set; } = string.Empty;

        public bool Work_UI_IsEditing { get; set; }
        public bool Work_UI_IsStructModify { get; set; }
        public bool Work_Ctrl_ColumnReset { get; set; }
        public bool Work_Ctrl_Remapping { get; set; }
        public bool Work_Ctrl_RemapReset { get; set; }
        public int Work_Ctrl_isFreeze { get; set; }

        /// <summary>
        /// The lists are created up front so the conversion methods can Add to them and call
        /// FindIndex without a null check.
        /// </summary>
        public List<string> Work_CtrlColumnName { get; set; } = new List<string>();
        public List<string> Work_CtrlColumnType { get; set; } = new List<string>();
        public List<DSStatementColumns> vStamentColumnsList { get; set; } = new List<DSStatementColumns>();

        /// <summary>
        /// Because the implementation is explicit, it is reached only through an
        /// IComparable&lt;DSStatement&gt; reference. A null other counts as smaller, so nulls sort
        /// first. This instance's name must be non-null, while other's name may be null.
        /// </summary>
        int IComparable<DSStatement>.CompareTo( DSStatement other)
        {
            if (other == null)
            {
                return 1;
            }
            else
            {
                return this.vStatement_Name_Statement.CompareTo(other.vStatement_Name_Statement);
            }
        }

        /// <summary>
        /// Identifica o nome original da tabela no Alimentador 
        /// </summary>
        /// <param name="stmCurr"></param>
        /// <returns></returns>
        public static string GetOriginalTableFromStatement(DSStatement stmCurr)
        {
            // Drops the schema when it is empty or "dbo" in any case: schema "Sales" with table
            // "Orders" gives "Sales.Orders", and schema "DBO" gives "Orders".
            var retOriginalTable = ((string.IsNullOrEmpty(stmCurr.vStatement_DsSchemaName)
                || stmCurr.vStatement_DsSchemaName.ToLower() == "dbo") ? "" : stmCurr.vStatement_DsSchemaName + ".") 
               + stmCurr.vStatement_DsTableName;

            // When the name is not wrapped in brackets and the data source has TypeID 2, the
            // composed name is dropped so the later steps derive it again. Each dictionary lookup
            // throws KeyNotFoundException if the data source key is absent.
            if (!retOriginalTable.StartsWith("[") || !retOriginalTable.EndsWith("]"))
            {
                if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID.Equals(2)) retOriginalTable = string.Empty;
            }

            // Whatever the type tests give, the inner assignment runs only when the name is still
            // empty.
            if (string.IsNullOrEmpty(retOriginalTable) 
                || Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID.Equals(2) 
                || Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID.Equals(7))
            {
                if (string.IsNullOrEmpty(retOriginalTable)) retOriginalTable = PolishingName(stmCurr);
            }

            // With a load statement present, the name is checked against that statement's text.
            // Bracketed table names are compared as uppercase bracketed forms. Unbracketed ones
            // are compared lowercased and unbracketed, with a space on each side. If the name is
            // not found, it is derived again from the SQL.
            if (!string.IsNullOrEmpty(stmCurr.Work_LoadStatement) && 
                !string.IsNullOrEmpty(stmCurr.vStatement_DsTableName) &&
                    Default.DSValidColumn(stmCurr.vStatement_DsTableName).Contains("[") && !Default.DSBracket(stmCurr.Work_LoadStatement.ToUpper()).Contains(Default.DSBracket(retOriginalTable.ToUpper())))
                retOriginalTable = PolishingName(stmCurr);

            else if (!string.IsNullOrEmpty(stmCurr.Work_LoadStatement) && 
                !string.IsNullOrEmpty(stmCurr.vStatement_DsTableName) &&
                    !(Default.DSValidColumn(stmCurr.vStatement_DsTableName).Contains("[")) && !Default.DSLowerUnBracket(stmCurr.Work_LoadStatement).Contains(" " + Default.DSLowerUnBracket(retOriginalTable) + " "))
                retOriginalTable = PolishingName(stmCurr);

            // Final fallback: parse the SQL, then use the statement's own name if that is still
            // empty. The result is prefixed with the data source's default schema, where a null
            // schema counts as empty.
            if (string.IsNullOrEmpty(retOriginalTable))
            {
                retOriginalTable = PolishingName(stmCurr);
                var schemaDefault = Default.WhatismySchemaName(Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Schema) ?? "";

                if (string.IsNullOrEmpty(retOriginalTable))
                {
                    retOriginalTable = stmCurr.vStatement_Name_Statement;
                }
                retOriginalTable = (string.IsNullOrEmpty(schemaDefault)? "" : schemaDefault + ".") + retOriginalTable;
            }

            return retOriginalTable;
        }


        /// <summary>
        /// Limpeza do nome para constar na lista de tabelas no formulário
        /// Egetamento pois a tabela do Folder retorna como Schema.Nome
        /// </summary>
        /// <param name="stmCurr"></param>
        public static string PolishingName(DSStatement stmCurr)
        {
            // The nested calls apply TruncateBeforeWord with "UNION" first, then "WHERE",
            // "HAVING", "GROUP BY", "ORDER BY" and " JOIN", and finally TruncateAfterWord with
            // "FROM". The light SQL is used when present; otherwise it is computed from the full
            // SQL statement.
            var retPolish = RENBELIXMapping.TruncateAfterWord(
                            RENBELIXMapping.TruncateBeforeWord(
                            RENBELIXMapping.TruncateBeforeWord(
                            RENBELIXMapping.TruncateBeforeWord(
                            RENBELIXMapping.TruncateBeforeWord(
                            RENBELIXMapping.TruncateBeforeWord(
                            RENBELIXMapping.TruncateBeforeWord((string.IsNullOrEmpty(stmCurr.vStatement_SQLStatement_Light) ? RENBELIXMapping.Light_Statement(stmCurr.vStatement_SQLStatement) : stmCurr.vStatement_SQLStatement_Light)
                  , "UNION"), "WHERE"), "HAVING"), "GROUP BY"), "ORDER BY"), " JOIN"), "FROM");

            // Cuts at the first " [", so "[dbo].[T] [x]" becomes "[dbo].[T]".
            if (Default.DSCharOccur(retPolish, '[') > 1 && retPolish.Contains(" ["))
            {
                retPolish = retPolish.Substring(0, retPolish.IndexOf(" ["));
            }

            // For names not wrapped in brackets on data sources other than TypeID 2, only the text
            // before the first space is kept: "Orders o" gives "Orders". TypeID 2 keeps any
            // spaces.
            if (!retPolish.StartsWith("[") || !retPolish.EndsWith("]"))
            {
                if (!Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID.Equals(2))
                {
                    if (retPolish.Contains(" ")) retPolish = retPolish.Substring(0, retPolish.IndexOf(" "));
                }
            }

            // Removes an uppercase alias, so "[T] AS [x]" becomes "[T]". The test is
            // case-sensitive, so a lowercase " as " stays.
            if (retPolish.Contains(" AS ") || retPolish.Contains(" AS["))
            {
                retPolish = retPolish.Substring(0, retPolish.IndexOf(" AS"));
            }

            // Covers an alias written with no space after the closing bracket, as in "[T]AS x".
            if (retPolish.Contains("]AS"))
                retPolish = retPolish.Substring(0, retPolish.IndexOf("]AS"));

            // An unbracketed list such as "A,B" keeps only "A".
            if (!retPolish.StartsWith("[") && retPolish.Contains(","))
                retPolish = retPolish.Substring(0, retPolish.IndexOf(","));


            // exclusão de casos quando o texto não é identificado
            if (retPolish.ToUpper().Contains(" JOIN "))
                retPolish = string.Empty;

            else
            {

                // fragmentação de Schema e Tabela - > Create Structure descarta Schema
                if (retPolish.Contains(".")) // todos os casos Schema.Nome
                {
                    // The first part goes to the schema and the second to the table, and any
                    // further parts are dropped. These writes change stmCurr itself, so the caller
                    // sees the new schema and table afterwards.
                    string[] tnameSplit = Default.DSUnBracket(retPolish, false).Split('.');
                    stmCurr.vStatement_DsSchemaName = tnameSplit[0];
                    stmCurr.vStatement_DsTableName = tnameSplit[1];
                    Default.DSUtilLog("              Adjusting Table name to (" + retPolish + ")", "_", Default.gAppCnstETLProdNam, 0, false, Default.gAppFlagDebugMapping_on);
                }
                else
                {
                    // Without a dot, the existing schema survives only if it is "dbo" in any case;
                    // otherwise it is cleared.
                    if (string.IsNullOrEmpty(stmCurr.vStatement_DsSchemaName) || stmCurr.vStatement_DsSchemaName.ToLower() != "dbo")
                    {
                        stmCurr.vStatement_DsSchemaName = string.Empty; // onde schema não for dbo o motor retorna como em branco
                    }
                    stmCurr.vStatement_DsTableName = retPolish;
                }

                // Rebuilds the name with the same dbo rule as GetOriginalTableFromStatement, and
                // the result is returned unbracketed.
                retPolish = ((string.IsNullOrEmpty(stmCurr.vStatement_DsSchemaName)
                              || stmCurr.vStatement_DsSchemaName.ToLower() == "dbo") ? "" : stmCurr.vStatement_DsSchemaName + ".")
                           + stmCurr.vStatement_DsTableName;
            }
            return Default.DSUnBracket(retPolish, false);
        }

        /// <summary>
        /// Parses entries of the form "source|type|transform|pk" separated by ';'. For example,
        /// "[Id]|int||1;Name|varchar(50)||0" gives two columns with Id as the key. A null string
        /// gives an empty list. Blank entries are skipped, and an entry with fewer than four parts
        /// throws IndexOutOfRangeException.
        /// </summary>
        public List<DSStatementColumns> ConvertSTCinSC()
        {
            var stc = new List<DSStatementColumns>();
            if (this.vStatement_SourceTargetColumns != null)
            {
                string[] lsStmCol = this.vStatement_SourceTargetColumns.Split(';');
                foreach (var col in lsStmCol)
                {
                    if (col.Trim() != "")
                    {
                        string[] val = col.Split('|');
                        var sColumn = new DSStatementColumns()
                        {
                            SourceColumnName = Default.DSUnBracket(val[0], false),
                            SourceType = val[1],
                            TempType = val[1],
                            TransformSQL = val[2],
                            SourcePK = ((!string.IsNullOrEmpty(val[3])) && (val[3] != "0")) ? true : false,
                            StatementID = this.vStatement_ID,
                            Entity_Key = this.vStatement_Entity_Key
                        };

                        stc.Add(sColumn);
                    }
                }
            }
            return stc;
        }

        /// <summary>
        /// The fields are read from vStamentColumnsList, not from the source-target string. That
        /// string only has to be non-empty for any field to be added.
        /// </summary>
        public DsTable ConvertStmColListinTable()
        {
            //Criar lista de Tabelas com os campos de Source
            var table = new DsTable
            {
                name = this.vStatement_Name_Statement
                ,
                schema = this.vStatement_DsSchemaName
                ,
                statement = this.vStatement_SQLStatement
            };
            // showName is "[name]" without a schema, or "[schema].[name]" with one.
            table.showName = string.IsNullOrEmpty(table.schema) ? "[" + table.name + "]" : "[" + table.schema + "].[" + table.name + "]";

            if (!string.IsNullOrEmpty(this.vStatement_SourceTargetColumns))
            {
                String[] type;
                String size = ""; String precision = ""; String scale = string.Empty;
                foreach (var col in this.vStamentColumnsList)
                {
                    // "decimal(18,2)" splits into "decimal" and "18,2)". The closing parenthesis
                    // is trimmed later.
                    type = col.TargetType.ToLower().Split('(');
                    // For types other than nchar and varchar, the text in parentheses is taken as
                    // is, e.g. "decimal(18,2)" gives size "18,2" and "varchar(max)" gives "max".
                    // For nchar and varchar the size is "max" or must parse as an int.
                    if (!type[0].ToLower().Equals("nchar") && !type[0].ToString().ToLower().Equals("varchar"))
                    {
                        size = type.Length > 1 ? (type[1].TrimEnd(')').Trim() == string.Empty ? "0" : type[1].TrimEnd(')').Trim()) : "0";
                    }
                    else if (type.Length > 1 && type[1].TrimEnd(')').Trim().ToLower() == "max")
                        size = "max";
                    else if (type.Length > 1 && int.Parse(type[1].TrimEnd(')')) > 0)
                        size = int.Parse(type[1].TrimEnd(')')).ToString();


                    if (string.IsNullOrEmpty(size)) size = "0";
                    // A size containing ',' or '.' is split into precision and scale, so "18,2"
                    // and "18.2" both give precision 18 and scale 2. An empty part becomes "0".
                    if (size.Replace(".", ",").Contains(","))
                    {
                        String[] sizePre = size.Replace(".", ",").Split(',');
                        precision = sizePre[0].Trim() == string.Empty ? "0" : sizePre[0].Trim();
                        scale = sizePre[1].Trim() == string.Empty ? "0" : sizePre[1].Trim();
                    }

                    // For max-sized types, an empty "()" in the source type becomes "(-1)":
                    // "nvarchar()" gives "nvarchar(-1)".
                    var field = new DsField()
                    {
                        name = Default.DSValidColumn(col.SourceColumnName),
                        type = type[0].Trim(),
                        size = size,
                        precision = precision,
                        scale = scale,
                        sourceType = col.SourceType.Contains("()") && size.ToLower() == "max" ? col.SourceType.Replace("()", "(-1)") : col.SourceType,
                        isPk = col.SourcePK
                    };

                    // Names are compared lowercased and without brackets. A key field replaces an
                    // earlier field of the same name, while a non-key field is always appended.
                    if (field.isPk && table.fields.Exists(f => Default.DSLowerUnBracket(f.name).Equals(Default.DSLowerUnBracket(field.name))))
                    {
                        table.fields[table.fields.FindIndex(f => Default.DSLowerUnBracket(f.name).Equals(Default.DSLowerUnBracket(field.name)))] = field;
                    }
                    else
                    {
                        table.fields.Add(field);
                    }
                }
            }
            return table;
        }

        /// <summary>
        /// Reads Work_LoadPKColumns and Work_CtrlColumnSList from stmCurr, but writes the columns
        /// and the key list to this instance.
        /// </summary>
        public void InsertFieldsInStmColList(DsTable table, DSStatement stmCurr)
        {
            string mirroring = string.Empty;
            int stateOrdering = 0;

            // Work_LoadPKColumns is seeded from vStatement_LoadPKColumns only when it is still
            // empty.
            if (string.IsNullOrEmpty(stmCurr.Work_LoadPKColumns)) stmCurr.Work_LoadPKColumns = stmCurr.vStatement_LoadPKColumns;

            if (table.fields.Count > 0)
            {
                // Keys are PkOrder values. Two new key fields with the same PkOrder make Add throw
                // ArgumentException.
                SortedList<int, string> insPKs = new SortedList<int, string>(); //Relação de PKs que será atualizada caso haja inclusão de campo pós-design

                foreach (var field in table.fields)
                {
                    int colIxlst = vStamentColumnsList.FindIndex(c => Default.DSLowerUnBracket(c.SourceColumnName) == Default.DSLowerUnBracket(field.name));
                    // Membership is a substring test of the lowercased bracketed name: "[id]" is
                    // found in "[id],[name]".
                    bool inCtrlColumnSList = stmCurr.Work_CtrlColumnSList.ToLower().Contains(Default.DSBracket(field.name.ToLower()));
                    // A blank control list admits every field.
                    if (!(stmCurr.Work_CtrlColumnSList.Trim() != "") || inCtrlColumnSList)
                    {
                        string transforMap = string.Empty;
                        // The counter advances for each admitted field, including fields already
                        // in the list, so Ctrl_SortMapping is the field's position among admitted
                        // fields in table order.
                        stateOrdering++;
                        // Only fields whose unbracketed lowercase name is not yet in
                        // vStamentColumnsList are added.
                        if (colIxlst < 0)
                        {
                            mirroring = RENBELIXMapping.GetBasicFormat(field.type);
                            bool sizeless = RENBELIXMapping.GetTypeWithoutSize(field.type);

                            // The size is appended only when it is non-blank, the type takes a
                            // size, and the type has no "(" yet: type "varchar" with size "50"
                            // gives "varchar(50)".
                            var tempType = field.type
                                         + ((field.size.Trim() != string.Empty && !sizeless && !field.type.Contains("(")) ? "(" + field.size + ")" : "");

                            // ChangLstColumn and ConvetColumn are read by the same index. Element
                            // 1 of a ConvetColumn entry replaces the temp type, and element 2
                            // supplies the transform, each only when non-empty.
                            if (Default.ChangLstColumn.Count > 0)
                            {
                                int ixCol = Default.ChangLstColumn.FindIndex(c => Default.DSLowerUnBracket(c) == Default.DSLowerUnBracket(field.name));
                                if (ixCol >= 0 && !string.IsNullOrEmpty(Default.ChangLstColumn[ixCol].Trim()) && Default.DSLowerUnBracket(Default.ChangLstColumn[ixCol]) == Default.DSLowerUnBracket(field.name))
                                {
                                    if (((string[])Default.ConvetColumn[ixCol])[1].ToString() != "")
                                        tempType = ((string[])Default.ConvetColumn[ixCol])[1].ToString();

                                    if (((string[])Default.ConvetColumn[ixCol])[2].ToString() != "")
                                        transforMap = ((string[])Default.ConvetColumn[ixCol])[2].ToString();
                                }
                            }

                            // Ovewrite de define novo tipo de campo
                            if (tempType.ToLower() == "timestamp")
                            {
                                // Only the exact word "timestamp", in any case, is replaced, so
                                // "timestamp(6)" is left as it is.
                                tempType = "varchar(23)";
                            }

                            // Default.vEntity_Key must parse as an int. ColumnID is taken before
                            // the Add, so successive new columns get consecutive numbers. TargetPK
                            // comes from PkOrder being above zero, not from isPk.
                            DSStatementColumns stmColadd = new DSStatementColumns
                            {
                                SourceColumnName = field.name,
                                SourceType = field.sourceType,
                                SourcePK = field.isPk,
                                SourcePKSequence = field.PkOrder,
                                Entity_Key = int.Parse(Default.vEntity_Key),
                                StatementID = vStatement_ID,
                                ColumnID = (vStamentColumnsList.Count) + 1,
                                TempType = tempType,
                                TempForceVMax = false,
                                TransformSQL = transforMap,
                                Load_ReplaceFilter = 0,
                                Load_UpsertFilter = 0,
                                Load_FilterValue = null,
                                Load_FilterOperator = null,
                                TargetColumnName = field.name,
                                TargetType = tempType,
                                TargetPK = field.PkOrder > 0 ? true : false,
                                TargetPKSequence = field.PkOrder,
                                TargetIsNulls = true,
                                SourceTypeMirrored = mirroring,
                                Ctrl_Exist = true,
                                Ctrl_SortMapping = stateOrdering
                            };

                            if (stmColadd.SourcePK)  //Incluir PK nova PK na lista de carga (ordenando pelo PK Ordinal)
                            {
                                insPKs.Add(stmColadd.SourcePKSequence, stmColadd.SourceColumnName);
                            }

                            vStamentColumnsList.Add(stmColadd);
                        }

                    }

                }

                // New key names are appended in ascending PkOrder, each followed by a comma: "Id,"
                // plus new key "Code" gives "Id,Code,".
                foreach (KeyValuePair<int, string> kvp in insPKs)   //Incluir PKs novas na lista de carga (ordenando pelo PK Ordinal)
                {
                    vStatement_LoadPKColumns = vStatement_LoadPKColumns + kvp.Value + ",";
                }
            }
        }
    }
}
