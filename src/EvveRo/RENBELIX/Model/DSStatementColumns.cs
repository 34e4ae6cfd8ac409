namespace EvveRo.RENBELIX.Model
{
    using EvveRo.RENBELIX;
    using System;

    /// <summary>
    /// This is one source-to-target column mapping of a statement, with temporary and final table
    /// types.
    /// </summary>
    public class DSStatementColumns
    {
        public int StatementColumn_Key { get; set; } // Seq_DSETL_Statement_Columns
        public int Entity_Key { get; set; }

        public int StatementID { get; set; }
        public int ColumnID { get; set; }
        public string SourceColumnName { get; set; }
        public string SourceType { get; set; }
        public string SourceTypeMirrored { get; set; }
        public bool SourcePK { get; set; }
        public int SourcePKSequence { get; set; }

        //temporary table
        public bool TempForceVMax { get; set; } // temporary bool: force varchar(max) conversion
        public string TransformSQL { get; set; }
        /// <summary>
        /// These filter flags are ints, with 0 meaning off, as set for new columns.
        /// </summary>
        public int Load_ReplaceFilter { get; set; }
        public int Load_UpsertFilter { get; set; }
        public string Load_FilterValue { get; set; }
        public string Load_FilterOperator { get; set; }

        //final table
        public string TargetColumnName { get; set; } // se possui extenções ".." adicionar corte do extra (o nome deve somente conter o campo origem e um alias) 
        public string TargetType { get; set; } // en Boolean, Integer, Decimal, DateTime, Char, Varchar, NChar, NVarchar
        public string TargetTypeAUX { get; set; }
        public bool TargetPK { get; set; }
        public int TargetPKSequence { get; set; }
        public bool TargetIsNulls { get; set; }

        //CONTROL do mapeamento
        public string TempType { get; set; } //Tempral type - option diferente da coluna alvo
        public int IconCode { get; set; }
        public bool Ctrl_Modified { get; set; }
        public bool Ctrl_Exist { get; set; }
        /// <summary>
        /// This gives the mapping order as assigned in InsertFieldsInStmColList, counting only
        /// fields admitted by the control list.
        /// </summary>
        public int Ctrl_SortMapping { get; set; }
    }


    public class DSRefeshsteps
    {
        public string ObjectName { get; set; }
        public int ObjectID { get; set; }
        public int ObjectType { get; set; }
        public string Parameter { get; set; }
        public bool Checkd { get; set; }
        public string LoadType { get; set; }
    }
}
