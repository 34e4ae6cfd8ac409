/*
 * Windows Forms dialog where the user reviews the columns of one statement and sets, for each
 * column, a target type, a T-SQL transform expression, a VarChar conversion flag and an ordered
 * Key + position. MountDesignData turns the statement's column list into a DataTable bound to
 * dgvFields. The Load handler then adds the Key + checkbox column and seeds each row's unbound
 * type combo from the hidden dwCol value. Edits flow through the combo's LostFocus handler and the
 * checkbox click handler, which record choices in static dictionaries shared by every instance and
 * keep keysOrder renumbered. On Confirm, each row is written back to the statement's column
 * objects and its tree node, and the key list and a semicolon-joined column summary are stored on
 * the statement.
 */
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.CustomControls;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;
using EvveRo.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Forms;
using static EvveRo.RENBELIX.RENBELIXSqlServerMetaData;

namespace EvveRo
{
    /// <summary>
    /// Load parses CurrentTreeNode.Name as the statement id, so CurrentTreeNode (and DsKeyNode for
    /// the datetime check) must be set before the form loads.
    /// </summary>
    public class DSDesign : Form
    {
        /// <summary>
        /// Designer-created controls and grid columns; each bound grid column's DataPropertyName
        /// matches a DataTable column built by MountDesignData, while typeCol has none and is
        /// filled cell by cell.
        /// </summary>
        private IContainer components;
        private Label label4;
        private Button btnCancelEdit;
        private Button btnConfirmEdit;
        private Label lblTableName;
        private EvveRo.RENBELIX.DSGridView dgvFields;
        private DataGridViewComboBoxColumn typeCol;
        private PictureBox pictureBox1;
        private DataGridViewTextBoxColumn xpressCol;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel1;
        private Button bhelp;
        private DataGridViewTextBoxColumn PK;
        private DataGridViewTextBoxColumn fieldCol;

        private DataGridViewTextBoxColumn typeOrigin;
        private DataGridViewTextBoxColumn isDsKeyCol;
        private Label lResale;
        private Label lVersion;
        private DataGridViewTextBoxColumn dwCol;
        private DataGridViewTextBoxColumn PKTarget;
        private DataGridViewCheckBoxColumn IsInvCol;

        /// <summary>
        /// Icon index for the row being processed in btnConfirmEdit_Click; it is static, so all
        /// instances share it, and it is reset to IconCode_ColumnBase at the start of each row.
        /// </summary>
        public static int Iconcode = 0;
        /// <summary>
        /// Image indices given to a column's tree node: ColumnBase for untouched rows, ColumnModi
        /// for changed rows, ColumnPKBs for a source key with no type value, ColumnPKMd for a row
        /// whose Key + box is checked.
        /// </summary>
        public static int IconCode_ColumnBase = 2;
        public static int IconCode_ColumnModi = 6;
        public static int IconCode_ColumnPKBs = 7;
        public static int IconCode_ColumnPKMd = 8;

        public static Dictionary<int, System.Data.DataTable> loadedDesignFromDS = new Dictionary<int, System.Data.DataTable>();

        /// <summary>
        /// Typed target types keyed by node name, underscore and field name (after DSUnBracket);
        /// static, so edits outlive one dialog and are read again by Load and Confirm.
        /// </summary>
        public static Dictionary<string,string> editedTypeColumns { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Row snapshots taken on checkbox clicks, keyed like editedTypeColumns; after the first
        /// click for a key only isVMax or isPkDw is updated.
        /// </summary>
        public static Dictionary<string, SourceTargetNew> dicSourceTarget = new Dictionary<string, SourceTargetNew>();

        /// <summary>
        /// Mapping entries matched to grid rows by lowercased unbracketed name; Load overlays their
        /// PK, expression and type only for a statement with no column list.
        /// </summary>
        public static List<SourceTargetNew> sourceTargetlist { get; set; } = new List<SourceTargetNew>();

        /// <summary>
        /// Rewrites the tree child for keyField as "name (type)" and sets its icon. The type's base
        /// name, the text before the first '(', must be in columntypesSqlServer or only a message
        /// is shown. Example: Amount with decimal(18,2) checks decimal, wraps the type to
        /// (decimal(18,2)) and sets the text Amount (decimal(18,2)). A blank type changes only the
        /// icon, and only for the two PK icon codes. Errors, such as a null type, are logged rather
        /// than thrown.
        /// </summary>
        private static void SetTypeInTreeviewNode(TreeNode tn, string keyField, string comboValueType, int Iconcode)
        {
            try
            {
                string[] comboValueTypeSplit = comboValueType.Split('(');

                if (comboValueType.Trim() != "")
                {
                    if (RENBELIXSqlServerMetaData.columntypesSqlServer.Contains(comboValueTypeSplit[0]))
                    {
                        if (!comboValueType.StartsWith("("))
                        {
                            comboValueType = "(" + comboValueType + ")";
                        }

                        // Looks first for a child keyed by the bracketed name, then by the plain
                        // name; only direct children are searched, and when neither exists nothing
                        // changes.
                        var treesFound = tn.Nodes.Find(Default.DSBracket(keyField), false);
                        if (treesFound.Length > 0)
                        {
                            treesFound[0].Text = (keyField + " " + comboValueType).Trim();
                            treesFound[0].SelectedImageIndex = treesFound[0].ImageIndex = Iconcode;
                        }
                        else
                        {
                            treesFound = tn.Nodes.Find(keyField, false);
                            if (treesFound.Length > 0)
                            {
                                treesFound[0].Text = (keyField + " " + comboValueType).Trim();
                                treesFound[0].SelectedImageIndex = treesFound[0].ImageIndex = Iconcode;
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("Invalid data type in Field: " + keyField, "ETL Plus - Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
                else
                {
                    // PK requested from user
                    if (Iconcode == IconCode_ColumnPKBs || Iconcode == IconCode_ColumnPKMd)
                    {
                        // The string indexer yields null when no child has this key, so a missing
                        // node ends in the catch below and is logged.
                        tn.Nodes[keyField].SelectedImageIndex = tn.Nodes[keyField].ImageIndex = Iconcode;
                    }
                }
                

            }
            catch (Exception ex)
            {
                Default.DSUtilLog("DS Error [ 621," + DSToolkit.LineNumber(678) + "] An unexpected behavior happened! Contact support@vendor.example for assistance. \r\n " + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, true);
            }
        }

        /// <summary>
        /// Releases the designer container when one exists, then lets the base form dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a six-row layout: title and help button, a hidden picture, table name and version
        /// labels, the field grid and the Cancel/Confirm panel. Confirm and Cancel carry
        /// DialogResult Yes and Cancel and are the form's Accept and Cancel buttons, so Enter and
        /// Esc reach them. IsInvCol stores the strings "1" and "0", matching what MountDesignData
        /// writes, and PKTarget, isDsKeyCol and dwCol stay hidden.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(DSDesign));
            this.label4 = new Label();
            this.btnCancelEdit = new Button();
            this.btnConfirmEdit = new Button();
            this.lblTableName = new Label();
            this.pictureBox1 = new PictureBox();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.lVersion = new Label();
            this.panel1 = new Panel();
            this.bhelp = new Button();
            this.dgvFields = new EvveRo.RENBELIX.DSGridView();
            this.PK = new DataGridViewTextBoxColumn();
            this.fieldCol = new DataGridViewTextBoxColumn();
            this.typeOrigin = new DataGridViewTextBoxColumn();
            this.IsInvCol = new DataGridViewCheckBoxColumn();
            this.PKTarget = new DataGridViewTextBoxColumn();
            this.typeCol = new DataGridViewComboBoxColumn();
            this.xpressCol = new DataGridViewTextBoxColumn();
            this.isDsKeyCol = new DataGridViewTextBoxColumn();
            this.dwCol = new DataGridViewTextBoxColumn();
            this.lResale = new Label();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((ISupportInitialize)(this.dgvFields)).BeginInit();
            this.SuspendLayout();
            // 
            // label4
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.label4, 2);
            this.label4.Dock = DockStyle.Fill;
            this.label4.Font = new Font("Microsoft Sans Serif", 18F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label4.ForeColor = SystemColors.ControlText;
            this.label4.ImeMode = ImeMode.NoControl;
            this.label4.Location = new Point(3, 0);
            this.label4.Name = "label4";
            this.label4.Size = new Size(940, 50);
            this.label4.TabIndex = 47;
            this.label4.Text = "Design";
            this.label4.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // btnCancelEdit
            // 
            this.btnCancelEdit.DialogResult = DialogResult.Cancel;
            this.btnCancelEdit.Location = new Point(30, 3);
            this.btnCancelEdit.Name = "btnCancelEdit";
            this.btnCancelEdit.Size = new Size(75, 23);
            this.btnCancelEdit.TabIndex = 44;
            this.btnCancelEdit.Text = "Cancel";
            this.btnCancelEdit.UseVisualStyleBackColor = true;
            this.btnCancelEdit.Click += new EventHandler(this.btnCancelEdit_Click);
            // 
            // btnConfirmEdit
            // 
            this.btnConfirmEdit.DialogResult = DialogResult.Yes;
            this.btnConfirmEdit.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnConfirmEdit.Location = new Point(113, 3);
            this.btnConfirmEdit.Name = "btnConfirmEdit";
            this.btnConfirmEdit.Size = new Size(75, 23);
            this.btnConfirmEdit.TabIndex = 43;
            this.btnConfirmEdit.Text = "Confirm";
            this.btnConfirmEdit.UseVisualStyleBackColor = true;
            this.btnConfirmEdit.Click += new EventHandler(this.btnConfirmEdit_Click);
            // 
            // lblTableName
            // 
            this.lblTableName.AutoSize = true;
            this.lblTableName.Dock = DockStyle.Left;
            this.lblTableName.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblTableName.Location = new Point(3, 56);
            this.lblTableName.Name = "lblTableName";
            this.lblTableName.Size = new Size(97, 35);
            this.lblTableName.TabIndex = 46;
            this.lblTableName.Text = "lblTableName";
            this.lblTableName.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // pictureBox1
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.pictureBox1, 3);
            this.pictureBox1.Dock = DockStyle.Top;
            this.pictureBox1.Image = global::EvveRo.Properties.Resources.Splash;
            this.pictureBox1.ImeMode = ImeMode.NoControl;
            this.pictureBox1.Location = new Point(3, 53);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(961, 1);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 48;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            this.pictureBox1.WaitOnLoad = true;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 21F));
            this.tableLayoutPanel1.Controls.Add(this.lVersion, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.bhelp, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.label4, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.pictureBox1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.lblTableName, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.dgvFields, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.lResale, 0, 5);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 6;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 6F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 5F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 34F));
            this.tableLayoutPanel1.Size = new Size(967, 769);
            this.tableLayoutPanel1.TabIndex = 49;
            // 
            // lVersion
            // 
            this.lVersion.Dock = DockStyle.Right;
            this.lVersion.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lVersion.ImageAlign = ContentAlignment.MiddleRight;
            this.lVersion.Location = new Point(815, 56);
            this.lVersion.Name = "lVersion";
            this.lVersion.Size = new Size(128, 35);
            this.lVersion.TabIndex = 129;
            this.lVersion.Text = "Version";
            this.lVersion.TextAlign = ContentAlignment.MiddleRight;
            // 
            // panel1
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.panel1, 2);
            this.panel1.Controls.Add(this.btnCancelEdit);
            this.panel1.Controls.Add(this.btnConfirmEdit);
            this.panel1.Dock = DockStyle.Right;
            this.panel1.Location = new Point(764, 738);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(200, 28);
            this.panel1.TabIndex = 49;
            this.panel1.Paint += new PaintEventHandler(this.panel1_Paint);
            // 
            // bhelp
            // 
            this.bhelp.Dock = DockStyle.Bottom;
            this.bhelp.FlatStyle = FlatStyle.Flat;
            this.bhelp.ForeColor = SystemColors.Control;
            this.bhelp.Image = global::EvveRo.Properties.Resources.misc_help;
            this.bhelp.ImageAlign = ContentAlignment.BottomCenter;
            this.bhelp.Location = new Point(949, 22);
            this.bhelp.Name = "bhelp";
            this.bhelp.Size = new System.Drawing.Size(15, 25);
            this.bhelp.TabIndex = 181;
            this.bhelp.UseVisualStyleBackColor = true;
            this.bhelp.Click += new EventHandler(this.bhelp_Click);
            // 
            // dgvFields
            // 
            this.dgvFields.AllowUserToAddRows = false;
            this.dgvFields.AllowUserToDeleteRows = false;
            this.dgvFields.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.dgvFields.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvFields.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            this.dgvFields.Columns.AddRange(new DataGridViewColumn[] {
            this.PK,
            this.fieldCol,
            this.typeOrigin,
            this.IsInvCol,
            this.PKTarget,
            this.typeCol,
            this.xpressCol,
            this.isDsKeyCol,
            this.dwCol});
            this.tableLayoutPanel1.SetColumnSpan(this.dgvFields, 3);
            this.dgvFields.Dock = DockStyle.Fill;
            this.dgvFields.Location = new Point(3, 94);
            this.dgvFields.MultiSelect = false;
            this.dgvFields.Name = "dgvFields";
            this.dgvFields.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            this.dgvFields.RowHeadersVisible = false;
            this.dgvFields.SelectionMode = DataGridViewSelectionMode.CellSelect;
            this.dgvFields.Size = new System.Drawing.Size(961, 633);
            this.dgvFields.TabIndex = 5;
            this.dgvFields.CellContentClick += new DataGridViewCellEventHandler(this.dgvFields_CellContentClick);
            this.dgvFields.ColumnAdded += new DataGridViewColumnEventHandler(this.dgvFields_ColumnAdded);
            this.dgvFields.ColumnSortModeChanged += new DataGridViewColumnEventHandler(this.dgvFields_ColumnSortModeChanged);
            this.dgvFields.DataBindingComplete += new DataGridViewBindingCompleteEventHandler(this.dgvFields_DataBindingComplete);
            this.dgvFields.DataError += new DataGridViewDataErrorEventHandler(this.dgvFields_DataError);
            this.dgvFields.EditingControlShowing += new DataGridViewEditingControlShowingEventHandler(this.dgvFields_EditingControlShowing);
            // 
            // PK
            // 
            this.PK.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.PK.DataPropertyName = "PK";
            this.PK.FillWeight = 30F;
            this.PK.HeaderText = "Src PK";
            this.PK.Name = "PK";
            this.PK.ReadOnly = true;
            this.PK.Resizable = DataGridViewTriState.False;
            this.PK.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.PK.ToolTipText = "Source Unique Key";
            this.PK.Width = 50;
            // 
            // fieldCol
            // 
            this.fieldCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.fieldCol.DataPropertyName = "fieldCol";
            this.fieldCol.FillWeight = 60.07781F;
            this.fieldCol.HeaderText = "Column Name";
            this.fieldCol.Name = "fieldCol";
            this.fieldCol.ReadOnly = true;
            this.fieldCol.Width = 310;
            // 
            // typeOrigin
            // 
            this.typeOrigin.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.typeOrigin.DataPropertyName = "typeOrigin";
            this.typeOrigin.HeaderText = "Source Data Type";
            this.typeOrigin.Name = "typeOrigin";
            this.typeOrigin.ReadOnly = true;
            // 
            // IsInvCol
            // 
            this.IsInvCol.DataPropertyName = "IsInvCol";
            this.IsInvCol.FalseValue = "0";
            this.IsInvCol.HeaderText = "VarChar";
            this.IsInvCol.Name = "IsInvCol";
            this.IsInvCol.ToolTipText = "During the process convert the contents of the source format to character.";
            this.IsInvCol.TrueValue = "1";
            this.IsInvCol.Width = 50;
            // 
            // PKTarget
            // 
            this.PKTarget.DataPropertyName = "PKTarget";
            this.PKTarget.FillWeight = 35F;
            this.PKTarget.HeaderText = "Key +";
            this.PKTarget.Name = "PKTarget";
            this.PKTarget.Resizable = DataGridViewTriState.False;
            this.PKTarget.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.PKTarget.ToolTipText = "Data Warehouse Unique Key";
            this.PKTarget.Visible = false;
            this.PKTarget.Width = 35;
            // 
            // typeCol
            // 
            this.typeCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            this.typeCol.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
            this.typeCol.DropDownWidth = 100;
            this.typeCol.FillWeight = 120F;
            this.typeCol.HeaderText = "Dw Data Type";
            this.typeCol.Items.AddRange(new object[] {
            "bigint",
            "binary(50)",
            "bit",
            "char(10)",
            "date",
            "datetime",
            "datetime2(7)",
            "datetimeoffset(7)",
            "decimal(18,0)",
            "float",
            "geography",
            "geometry",
            "hierarchyid",
            "image",
            "int",
            "money",
            "nchar(10)",
            "ntext",
            "numeric(18,0)",
            "real",
            "smalldatetime",
            "smallint",
            "smallmoney",
            "sql_variant",
            "text",
            "time(7)",
            "timestamp",
            "tinyint",
            "uniqueidentifier",
            "varbinary(50)",
            "varbinary(max)",
            "varchar(50)",
            "varchar(max)",
            "xml"});
            this.typeCol.Name = "typeCol";
            this.typeCol.Resizable = DataGridViewTriState.False;
            this.typeCol.Width = 110;
            // 
            // xpressCol
            // 
            this.xpressCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.xpressCol.DataPropertyName = "xpressCol";
            dataGridViewCellStyle2.NullValue = null;
            this.xpressCol.DefaultCellStyle = dataGridViewCellStyle2;
            this.xpressCol.FillWeight = 60.07781F;
            this.xpressCol.HeaderText = "T-SQL Expression. e.g., LEFT(ColumnName,5)";
            this.xpressCol.Name = "xpressCol";
            this.xpressCol.ToolTipText = "Transform SQL Expression, MS-SQL standard ";
            // 
            // isDsKeyCol
            // 
            this.isDsKeyCol.DataPropertyName = "isDsKeyCol";
            this.isDsKeyCol.HeaderText = "";
            this.isDsKeyCol.Name = "isDsKeyCol";
            this.isDsKeyCol.Visible = false;
            // 
            // dwCol
            // 
            this.dwCol.DataPropertyName = "dwCol";
            this.dwCol.HeaderText = "";
            this.dwCol.Name = "dwCol";
            this.dwCol.Visible = false;
            // 
            // lResale
            // 
            this.lResale.AutoSize = true;
            this.lResale.Location = new Point(3, 735);
            this.lResale.Name = "lResale";
            this.lResale.Size = new Size(45, 13);
            this.lResale.TabIndex = 183;
            this.lResale.Text = "Resales";
            // 
            // DSDesign
            // 
            this.AcceptButton = this.btnConfirmEdit;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancelEdit;
            this.ClientSize = new Size(967, 769);
            this.Controls.Add(this.tableLayoutPanel1);
            this.DoubleBuffered = true;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DSDesign";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "PelvoTor ETL Plus - Design Dw Columns";
            this.Load += new EventHandler(this.DSDesign_Load);
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((ISupportInitialize)(this.dgvFields)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Tree node of the statement being designed; its Name must parse as an int statement id,
        /// and in Confirm its Parent's Name is parsed as the metadata key.
        /// </summary>
        public TreeNode CurrentTreeNode { get; set; }
        /// <summary>
        /// Key + positions mapped to column names and kept sorted by position; seeded by
        /// MountDesignData, changed by Key + clicks, and turned into the PK list by SetPksList.
        /// </summary>
        public SortedList<int, string> keysOrder { get ; set; } = new SortedList<int, string>();

        public DSDesign()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Comma-joined key column list built by SetPksList from keysOrder.
        /// </summary>
        public string tPK { get; set; }

        /// <summary>
        /// Index into Default.dicDataSource whose vDataSource_TypeID decides whether a load-time
        /// datetime type rewrites the expression.
        /// </summary>
        public int DsKeyNode { get; set; }
        public TreeNodeCollection tnColumns { get; set; }//dsTableColumn list source

        public string lblTableNameProp
        {
            get
            {
                return this.lblTableName.Text;
            }
            set
            {
                this.lblTableName.Text = value;
            }
        }

        public static string tQueryProp { get; set; }

        public static TreeView SourceTableForDW { get; set; }


        public static bool isDataSourceConnected { get; set; }



        /// <summary>
        /// Formats columns to DW version before inserting in the grid.
        /// </summary>
        public static DataTable MountDesignData(int stmId, SortedList<int,string> _keysOrder)
        {
            // All columns are untyped strings whose names match the grid columns'
            // DataPropertyName. Any failure below is swallowed, so the rows built so far are
            // returned, or an empty table when stmId is not in Default.dicStatement.
            DataTable dt = new DataTable();
            dt.Columns.Add("PK");
            dt.Columns.Add("PKTarget");
            dt.Columns.Add("fieldCol");
            dt.Columns.Add("xpressCol");
            dt.Columns.Add("typeOrigin");
            dt.Columns.Add("dwCol");
            dt.Columns.Add("isDsKeyCol");
            dt.Columns.Add("IsInvCol");

            try
            {
                DSStatement sSelected = Default.dicStatement[stmId];

                string table_origin = DSStatement.GetOriginalTableFromStatement(sSelected);
                int dsKey = sSelected.vStatement_DataSource_Key;
                // Only when metadata holds the statement's original table with at least one field
                // are those fields merged into the statement's column list.
                if (Default.metadataObj.ContainsKey(dsKey) && Default.metadataObj[dsKey].tables.ContainsKey(table_origin) && Default.metadataObj[dsKey].tables[table_origin].fields.Count > 0)
                {
                    Default.dicStatement[stmId].InsertFieldsInStmColList(Default.metadataObj[dsKey].tables[table_origin], sSelected);


                }

                //LOAD statement columns
                if (string.IsNullOrEmpty(sSelected.vStatement_SQLStatement_Light))
                {
                    // A missing light statement is derived once and stored in three properties, so
                    // later opens reuse it.
                    sSelected.Work_LoadStatement = sSelected.Work_StatementTemp = sSelected.vStatement_SQLStatement_Light = RENBELIXMapping.Light_Statement(sSelected.vStatement_SQLStatement);
                }

                // The control column list is built only when it is empty and the statement has
                // columns; otherwise dfList falls back to a list derived from the light statement.
                if (string.IsNullOrEmpty(sSelected.Work_CtrlColumnSList) && Default.dicStatement[stmId].vStamentColumnsList.Count>0)
                {

                    RENBELIXMapping.BuildColumnList(sSelected.vStatement_SQLStatement_Light, sSelected);
                }
                var dfList = sSelected.Work_CtrlColumnSList;
                if (string.IsNullOrEmpty(dfList))
                {
                    dfList = RENBELIXMapping.GetColumnList_byStatement(sSelected.vStatement_SQLStatement_Light,sSelected);
                }


                // Rows are produced only when the statement has columns; with none the table stays
                // empty.
                if (Default.dicStatement[stmId].vStamentColumnsList.Count > 0)
                {
                    RENBELIXMapping.BuildTargetPKSequence(sSelected);

                    foreach (DSStatementColumns scl in sSelected.vStamentColumnsList)
                    {
                        // A column is shown only when its bracketed source name occurs as text
                        // inside dfList.
                        if (dfList.Contains(Default.DSBracket(scl.SourceColumnName)))
                        {
                            int TargetPK2 = 0;
                            // A target key position survives only when the target name is in
                            // vStatement_LoadPKColumns; otherwise it is reset to 0 on the column
                            // object itself, not just in the row.
                            if (RENBELIXMapping.GetColumnContainedIn(sSelected.vStatement_LoadPKColumns, Default.DSUnBracket(scl.TargetColumnName,false)))
                            {
                                TargetPK2 = scl.TargetPKSequence;
                            }

                            scl.TargetPKSequence = TargetPK2;

                            DataRow dr = dt.NewRow();

                            dr["PK"] = scl.SourcePKSequence;
                            dr["PKTarget"] = scl.TargetPKSequence;
                            dr["fieldCol"] = Default.DSUnBracket(scl.TargetColumnName, false);
                            // Normalises the source type for display and for the later origin
                            // comparison, e.g. NVARCHAR(-1) becomes nvarchar and System.String
                            // becomes string.
                            dr["typeOrigin"] = scl.SourceType.ToLower().Replace("(-1)","").Replace("(0)","").Replace("system.",""); 
                            
                            // A key column is offered as varchar(50) instead of varchar(max);
                            // every other type is shown lowercased.
                            dr["dwCol"] = scl.TargetPKSequence>0 && scl.TargetType.ToLower()== "varchar(max)" ? "varchar(50)" : scl.TargetType.ToLower();
                            dr["IsInvCol"] = scl.TempForceVMax ? "1" : "0";
                            
                            // A key column of varchar(max) or varchar(50) with no transform gets a
                            // matching CAST; any existing TransformSQL is kept. Example: key
                            // column Code with empty TransformSQL gives CAST([Code] AS
                            // varchar(50)).
                            dr["xpressCol"] = scl.TransformSQL == "" && scl.TargetPKSequence > 0 && (scl.TargetType.ToLower() == "varchar(max)" || scl.TargetType.ToLower() == "varchar(50)") ? "CAST([" + scl.TargetColumnName + "] AS varchar(50))" : scl.TransformSQL;

                            dt.Rows.Add(dr);
                            try
                            {
                                if (scl.TargetPKSequence > 0)
                                {
                                    // A repeated key position moves after the current last key:
                                    // with keysOrder {1,2}, a second column at position 1 gets 3,
                                    // and its row's PKTarget shows 3.
                                    int newKey = !_keysOrder.ContainsKey(scl.TargetPKSequence) ? scl.TargetPKSequence : _keysOrder.Last().Key + 1;
                                    
                                    _keysOrder.Add(newKey, scl.TargetColumnName);
                                    dr["PKTarget"] = newKey;
                                }
                            }
                            catch (Exception)
                            {
                            }

                        }



                    }
                }
            }
            catch  { }

            return dt;
        }

        private void DSDesign_Load(object sender, EventArgs e)
        {
            try
            {
                this.lVersion.Text = Default.gAppCnstETLTopVrsn;

                // Key + is a custom checkbox column inserted at index 1, right after Src PK; its
                // Label shows the key position, and the click, binding and confirm handlers find
                // it by the name PKSeqTarget.
                CustomCheckBoxColumn cb = new CustomCheckBoxColumn();
                cb.Width = 50;
                cb.Label = "";
                cb.Name = "PKSeqTarget";
                cb.HeaderText = "Key +" ;
                cb.ToolTipText = "Key+: Indexing for Upsert and OData extractions.\r\nUpsert: Select columns for a unique key.\r\nLarge OData extractions: Select columns for an index as granular as possible and time ascending.";
                cb.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
             
                dgvFields.Columns.Insert(1, cb);

                var knTn = CurrentTreeNode;
                // The node name is the statement id; a non-numeric name throws and lands in the
                // catch below.
                int stmId = int.Parse(knTn.Name);
                string comboValue = string.Empty;
   

                // MountDesignData also fills keysOrder from the stored key positions while it
                // builds the rows.
                dgvFields.DataSource = DSDesign.MountDesignData(stmId, keysOrder);

                // The binding handler is detached while rows are rewritten below and reattached
                // after the loop.
                dgvFields.DataBindingComplete -= dgvFields_DataBindingComplete;
                foreach (DataGridViewRow row in dgvFields.Rows)
                {
                    // For a statement with no column list, a row matched in sourceTargetlist gets
                    // a bold name, and takes the mapping's PK when its own is 0, the mapping's
                    // expression when its own is blank, and the mapping's type into dwCol when
                    // that type is set.
                    if(Default.dicStatement[stmId].vStamentColumnsList.Count <= 0)
                    {
                        var indexColumnSourceMap = sourceTargetlist.FindIndex(s => Default.DSLowerUnBracket(s.fieldName) == Default.DSLowerUnBracket(row.Cells["fieldCol"].Value.ToString()));

                        if (indexColumnSourceMap >= 0)
                        {
                            row.Cells["fieldCol"].Style = new DataGridViewCellStyle { Font = new Font(dgvFields.Font, FontStyle.Bold) };

                            if (row.Cells["PK"].Value.ToString() == "0")
                            {
                                row.Cells["PK"].Value = sourceTargetlist[indexColumnSourceMap].isPk;
                            }

                            if (row.Cells["xpressCol"].Value.ToString().Trim() == "")
                            {
                                row.Cells["xpressCol"].Value = sourceTargetlist[indexColumnSourceMap].xpress;
                            }

                            if (!string.IsNullOrEmpty(sourceTargetlist[indexColumnSourceMap].columnType.Trim()))
                            {
                                row.Cells["dwCol"].Value = sourceTargetlist[indexColumnSourceMap].columnType.ToLower();
                            }
                        }
                    }

                    string comboValueType = string.Empty;
                    string fieldNameDic = Default.DSUnBracket(CurrentTreeNode.Name + "_" + row.Cells["fieldCol"].Value.ToString(), false);
                    // Rows not yet edited take the dwCol value with fromUserChange false, so no
                    // prompt appears. When an edit is stored but the combo is still empty, as on
                    // every fresh open, the stored value is replaced by dwCol.
                    if (!editedTypeColumns.ContainsKey(fieldNameDic) || row.Cells["typeCol"].Value == null)
                    {
                        comboValueType = RecoverOriginalValueFromDW(row);
                        InsertValueInCombobox(comboValueType, row);
                        if (editedTypeColumns.ContainsKey(fieldNameDic))
                        {
                            editedTypeColumns[fieldNameDic] = comboValueType;
                        }
                    }
                }
                dgvFields.DataBindingComplete += dgvFields_DataBindingComplete;


                lResale.Text = Default.sInterface_footnote.ToString().Trim();


            }//try
            catch (Exception ex)
            {
                MessageBox.Show("[DS ERROR: 0235] An unexpected behavior happened! Contact support@vendor.example for assistance." + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Default.DSUtilLog("DS Error [ 4300,4413]" + ex.Message, Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, true);
            }
        }

        
        /// <summary>
        /// Records or replaces the typed value for a column key; Confirm later prefers it over
        /// dwCol.
        /// </summary>
        private void MarkEditedRow(string currentComboValue, string fieldName)
        {
            if (editedTypeColumns.ContainsKey(fieldName))
            {
                editedTypeColumns[fieldName] = currentComboValue;
            }
            else
            {
                editedTypeColumns.Add(fieldName, currentComboValue);
            }
        }

        /// <summary>
        /// Only an error in the first cell of the first row is cancelled here; other cells leave
        /// the event arguments unchanged.
        /// </summary>
        private void dgvFields_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            if (e.ColumnIndex == 0 && e.RowIndex == 0)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Adjust a cell in columns editing showing in data grid view.
        /// </summary>
        private void dgvFields_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            //Referencing the ComboBox Column 
            if (e.Control is ComboBox)
            {
                ComboBox cmb = e.Control as ComboBox;
                
                cmb.FormattingEnabled = true;
                // DropDown style lets the user type a type that is not listed, such as
                // varchar(120); ComboBox_LostFocus validates it.
                cmb.DropDownStyle = ComboBoxStyle.DropDown;



                // The grid reuses its editing control across cells, so the handler is removed
                // before being added to keep exactly one subscription.
                cmb.LostFocus -= new EventHandler(ComboBox_LostFocus);
                cmb.LostFocus += new EventHandler(ComboBox_LostFocus);

                //saving data from last cell edited
                cmb.Name = dgvFields.CurrentCell.RowIndex.ToString();
            }
        }
        /// <summary>
        /// A list membership test on the base name passed in, e.g. varchar for varchar(120).
        /// </summary>
        private bool ValidateTypeColumn(string value, string fieldName)
        {
            var typeAccept = RENBELIXSqlServerMetaData.columntypesSqlServer.Contains(value);

            return typeAccept;
        }

        /// <summary>
        /// The row comes from the index stored in the combo's Name by
        /// dgvFields_EditingControlShowing. A valid base type is recorded in editedTypeColumns with
        /// its full text and pushed into the cell with fromUserChange true, which can prompt to
        /// rewrite the expression; an invalid one only shows a message and records nothing.
        /// </summary>
        private void ComboBox_LostFocus(object sender, EventArgs e)
        {
            try
            {

                // Detached so the cell changes below do not re-run the binding handler; reattached
                // afterwards.
                dgvFields.DataBindingComplete -= dgvFields_DataBindingComplete;

                ComboBox comboBox = sender as ComboBox;
                string currentComboValue = comboBox.Text;
                // Only the text before the first '(' is validated, so varchar(abc) passes as
                // varchar.
                string[] comboValueType = comboBox.Text.Split('(');

                DataGridViewRow gridRow = dgvFields.Rows[int.Parse(comboBox.Name)];
                string fieldName = gridRow.Cells["fieldCol"].Value.ToString();
                string fieldNameDic = Default.DSUnBracket(CurrentTreeNode.Name + "_" + fieldName, false);

                if (ValidateTypeColumn(comboValueType[0], fieldName))
                {
                    MarkEditedRow(currentComboValue, fieldNameDic);
                
                    InsertValueInCombobox(currentComboValue, gridRow, true);
                }
                else
                {
                    MessageBox.Show("Invalid data type.", "ETL Plus - Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }


                dgvFields.DataBindingComplete += dgvFields_DataBindingComplete;
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("DS ERL - ComboBox_LostFocus [{0}]",DSToolkit.LineNumber(266)), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, true);
            }
        }
 
        /// <summary>
        /// Handles clicks on the two checkbox columns; header clicks (row -1) are ignored. The
        /// handler unsubscribes itself while working so no nested click is handled, and it
        /// resubscribes after the try even when an error was logged.
        /// </summary>
        private void dgvFields_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                dgvFields.CellContentClick -= dgvFields_CellContentClick;

                DataGridView dgv_filter = (DataGridView)sender;
                try
                {
                    DataGridViewRow row= dgv_filter.Rows[e.RowIndex];
                    string fieldNameSelected = row.Cells["fieldCol"].FormattedValue.ToString();

                    string fieldNameDic = Default.DSUnBracket(CurrentTreeNode.Name + "_" + fieldNameSelected, false);

                    if (e.ColumnIndex == dgvFields.Columns["IsInvCol"].Index)
                    {


                        // EndEdit commits the click so Value holds the new state, "1" or "0" for
                        // IsInvCol.
                        dgv_filter.EndEdit();
                        DataGridViewCheckBoxCell chkCell = (DataGridViewCheckBoxCell)row.Cells[e.ColumnIndex];

                        // Snapshot stored in dicSourceTarget the first time this column key is
                        // clicked; later clicks only update isVMax.
                        SourceTargetNew se = new SourceTargetNew();
                        se.fieldName = fieldNameSelected;
                        se.columnType = row.Cells["typeCol"].FormattedValue.ToString();
                        se.isPk = row.Cells["PK"].FormattedValue.ToString();
                        se.xpress = row.Cells["xpressCol"].FormattedValue.ToString();
                        se.isVMax = row.Cells["IsInvCol"].Value.ToString();
                        se.isPkDw = row.Cells["PKSeqTarget"].Value.ToString();

                        if (se.isVMax == "1")
                        {

                            // With size max, dwCol stays as it is and the expression becomes
                            // CAST([field] AS varchar(max)); unchecking records 0 and leaves type
                            // and expression unchanged.
                            SetComboToVarchar(row, "max", true);
                        }

                        if (dicSourceTarget.ContainsKey(fieldNameDic))
                        {
                            dicSourceTarget[fieldNameDic].isVMax = se.isVMax;
                        }
                        else
                        {
                            dicSourceTarget.Add(fieldNameDic, se);
                        }
                    }
                    else if (e.ColumnIndex == dgvFields.Columns["PKSeqTarget"].Index)
                    {

                        dgv_filter.EndEdit();
                        CustomCheckBoxCell chkCell = (CustomCheckBoxCell)row.Cells[e.ColumnIndex];


                        SourceTargetNew se = new SourceTargetNew();
                        se.fieldName = fieldNameSelected;
                        se.columnType = row.Cells["typeCol"].FormattedValue.ToString();
                        se.isPk = row.Cells["PK"].FormattedValue.ToString();
                        se.xpress = row.Cells["xpressCol"].FormattedValue.ToString();
                        se.isVMax = row.Cells["IsInvCol"].Value.ToString();
                        se.isPkDw = row.Cells["PKSeqTarget"].Value.ToString();

                        // The cell value is a bool, so its string form is True when checked; a
                        // varchar(max) target then prompts, and Cancel clears the box again.
                        if (se.isPkDw == "True")
                        {
                            VerifyVarcharMaxType(row, chkCell);

                           
                        }



                        // Existing entries only get isPkDw updated.
                        if (dicSourceTarget.ContainsKey(fieldNameDic))
                        {
                            dicSourceTarget[fieldNameDic].isPkDw = se.isPkDw;
                        }
                        else
                        {
                            dicSourceTarget.Add(fieldNameDic, se);
                        }

                        //temp solution for update the key Sequence
                        int keyPosition = 0;
                        // Checking appends after the last position, starting at 1 in an empty
                        // list; unchecking removes the position held in the label and renumbers
                        // the rest. Example: {1:A,2:B,3:C}, unchecking B removes 2 and renumbering
                        // gives {1:A,2:C}, with C's label now 2. A box cleared by the varchar(max)
                        // prompt takes the else branch, and removing a position not in the list,
                        // such as label 0, changes nothing.
                        if ((bool)chkCell.Value == true)
                        {
                            keyPosition = keysOrder.Count > 0 ? keysOrder.Last().Key + 1 : 1;

                            keysOrder.Add(keyPosition, fieldNameSelected);
                        }
                        else
                        {
                            keyPosition = keysOrder.Count > 0 ? keysOrder.Last().Key - 1 : 0;

                            keysOrder.Remove(int.Parse(chkCell.Label));

                            RearrangePKTargetKeys(chkCell);
                        }
                        chkCell.Label = (bool)chkCell.Value == true ? keyPosition.ToString() : "0";

                        // Refresh repaints labels that RearrangePKTargetKeys changed on other
                        // rows.
                        dgvFields.Refresh();

                    }
                }
                catch (Exception ex)
                {
                    Default.DSUtilLog(string.Format("DS Error [371,{0}]", DSToolkit.LineNumber(350)), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, true);
                }
                dgvFields.CellContentClick += dgvFields_CellContentClick;
            }
        }

        /// <summary>
        /// Renumbers keysOrder to 1..n in its current order, then writes each listed column's new
        /// position into its Key + label; rows whose name is not in the list keep their labels.
        /// </summary>
        private void RearrangePKTargetKeys(CustomCheckBoxCell cbxCell)
        {
            int count = keysOrder.Count;
            SortedList<int, string> newOrder=new SortedList<int, string>();
            if (count > 0)
            {
                for (int i = 1; i <= count; i++)
                {
                    // keysOrder[keysOrder.Keys[i-1]] reads the i-th name in position order, so
                    // order is kept while gaps close.
                    newOrder.Add(i, keysOrder[keysOrder.Keys[i-1]]);
                }
                keysOrder = newOrder;
            }

            foreach (DataGridViewRow dgvR in dgvFields.Rows)
            {

                var cell = (CustomCheckBoxCell)dgvR.Cells[cbxCell.ColumnIndex];
                var fieldName = dgvR.Cells["fieldCol"].Value.ToString();
                var index = keysOrder.IndexOfValue(fieldName);
                if(index >= 0)
                {
                    cell.Label = keysOrder.Keys[index].ToString();
                }
            

            }
        }

        /// <summary>
        /// Keeps a Key + column off varchar(max): OK narrows dwCol to varchar(50) and writes
        /// CAST([field] AS varchar(50)) to the expression, while Cancel unchecks the box. The test
        /// is a substring match, so nvarchar(max) also triggers it.
        /// </summary>
        private void VerifyVarcharMaxType(DataGridViewRow row, DataGridViewCheckBoxCell cbxCell)
        {
            if (row.Cells["dwCol"].FormattedValue.ToString().ToLower().Contains("varchar(max)"))
            {
                if (MessageBox.Show("PK cannot use varchar(max). Format changed to varchar(50). We recommend reviewing the varchar size.", "Info for Column " + row.Cells["fieldCol"].FormattedValue?.ToString(), MessageBoxButtons.OKCancel) == DialogResult.OK)
                {
                    SetComboToVarchar(row, "50", true);
                }
                else
                {
                    cbxCell.Value = false;
                }
            }
        }

        /// <summary>
        /// Narrows dwCol only when a real size is given, so "max" leaves dwCol as it is, and then
        /// fills the combo from dwCol. The expression is replaced through
        /// SetXpressColumnToChar.
        /// </summary>
        private void SetComboToVarchar(DataGridViewRow row, string size, bool changeXpress = true)
        {
            try
            {
                // The binding handler is detached while dwCol, combo and expression change, and
                // reattached at the end.
                dgvFields.DataBindingComplete -= dgvFields_DataBindingComplete;
                if (size != "max")
                {
                    ((DataGridViewTextBoxCell)row.Cells["dwCol"]).Value = @"varchar(" + size + ")";
                }
                // InsertValueInCombobox runs with fromUserChange true and may prompt about the
                // expression; when changeXpress is set, the CAST written next replaces whatever it
                // left.
                InsertValueInCombobox(((DataGridViewTextBoxCell)row.Cells["dwCol"]).Value.ToString(), row, true);
                if (changeXpress)
                {
                     // The CAST for the given size is written into xpressCol.
                     ((DataGridViewTextBoxCell)row.Cells["xpressCol"]).Value = SetXpressColumnToChar(((DataGridViewTextBoxCell)row.Cells["fieldCol"]).Value.ToString(),size);
                }


                dgvFields.DataBindingComplete += dgvFields_DataBindingComplete;
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("DS ERL - SetComboToVarchar [435,{0}]", DSToolkit.LineNumber(413)), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, true);
            }
        }

        /// <summary>
        /// Adds the type to the row's combo cell and sets the T-SQL expression for the new type.
        /// </summary>
        private void InsertValueInCombobox(string currentValueType, DataGridViewRow row,bool fromUserChange=false)
        {
            
            // The value must be among the cell's items before it is assigned, so an unlisted type
            // is added first.
            if(((DataGridViewComboBoxCell)row.Cells["typeCol"]).Items.Contains(currentValueType) ==false)
                ((DataGridViewComboBoxCell)row.Cells["typeCol"]).Items.Add(currentValueType);

            string typeColumnAOrigin = currentValueType.ToLower();

            // typeColumnAOrigin ends up as the typeOrigin text, the normalised source type, e.g.
            // nvarchar.
            typeColumnAOrigin = ((DataGridViewTextBoxCell)row.Cells["typeOrigin"]).Value.ToString();


            ((DataGridViewComboBoxCell)row.Cells["typeCol"]).Value = currentValueType.ToLower();

            // Expressions are derived for every user change, and otherwise only when the new type
            // is exactly datetime, differs from the source type and the data source's
            // vDataSource_TypeID is 1; && binds tighter than ||.
            if (fromUserChange || currentValueType == "datetime" && currentValueType != typeColumnAOrigin && Default.dicDataSource[DsKeyNode].vDataSource_TypeID == 1)
            {
                var cell = row.Cells["xpressCol"];
                string valueC = ((DataGridViewTextBoxCell)cell).Value.ToString();
                // Splitting at '(' turns varchar(50) into varchar and 50), whose trailing
                // parenthesis is trimmed before use.
                string[] columnA = currentValueType.Split('(');
                var fieldName = ((DataGridViewTextBoxCell)row.Cells["fieldCol"]).Value.ToString();
                string xpressionValue = ((DataGridViewTextBoxCell)row.Cells["xpressCol"]).Value.ToString();


                // Sized types other than decimal, numeric, datetime2, time and datetimeoffset
                // become a CAST to varchar of that size. A size of "23" instead gives the
                // binary-to-text CONVERT.
                if (columnA.Length > 1 && columnA[0] != "decimal" && columnA[0] != "numeric" && columnA[0] != "datetime2" && columnA[0] != "time" && columnA[0] != "datetimeoffset")//decimal(18,0) does not need to be truncated
                {
                    // char(10) gives CAST([field] AS varchar(10)) and varbinary(max) gives
                    // CAST([field] AS varchar(max)).
                    xpressionValue = SetXpressColumnToChar(fieldName, columnA[1].TrimEnd(')'));
                }
                else
                {

                    // Unsized types and the excluded sized ones land here; decimal(18,2) gives
                    // TRY_CONVERT(decimal(18,2), ...) with the DSBracket name, since the full type
                    // text is used.
                    switch (columnA[0])
                    {
                        case "timestamp":
                            xpressionValue = "CONVERT(VARCHAR(23), CONVERT(BINARY(8),[" + fieldName + "]), 1)";
                            break;
                        case "date":
                            xpressionValue = "TRY_CONVERT(date, " + Default.DSBracket(fieldName) + ")";
                            break;
                        case "datetime":
                            xpressionValue = "TRY_CONVERT(datetime, " + Default.DSBracket(fieldName) + ")";
                            break;
                        case "real":
                        case "decimal":
                        case "numeric":
                        case "int":
                        case "float":
                            xpressionValue = "TRY_CONVERT("+currentValueType+", " + Default.DSBracket(fieldName) + ")";
                            break;
                        default:
                            // Passing "," makes SetXpressColumnToChar return an empty string, so
                            // datetime2(7), time(7), bit, xml and the other unlisted types get no
                            // expression.
                            xpressionValue =  SetXpressColumnToChar(fieldName,",");
                            break;
                    }
                    

                }
                // When the type differs from the source type, a user change writes the new
                // expression only if either expression is non-empty and the user answers Yes. When
                // the type equals the source type, a user change writes it at once if the cell is
                // empty or already equal, otherwise after a Yes.
                if (currentValueType != typeColumnAOrigin )//expressColumn set to default only if different from origin
                {

                    if ((!string.IsNullOrEmpty(xpressionValue) || !string.IsNullOrEmpty(valueC)) & fromUserChange == true //new condition for confirmation window
                        && MessageBox.Show("Changed data type from " + typeColumnAOrigin + " to " + currentValueType + ". Overwrite T-SQL to: " + xpressionValue + " Confirm ? (Recommended: Yes)", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        ((DataGridViewTextBoxCell)row.Cells["xpressCol"]).Value = xpressionValue;
                    }
                    

                }
                else if (fromUserChange && (string.IsNullOrEmpty(valueC) || valueC == xpressionValue
                    || MessageBox.Show("Overwrite T-SQL to: " + xpressionValue + " Confirm ?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)) {
                    ((DataGridViewTextBoxCell)row.Cells["xpressCol"]).Value = xpressionValue;
                }
                
                // The load-time datetime case writes the expression without asking, e.g.
                // TRY_CONVERT(datetime, ...) for a datetime target over a different source type.
                if(!fromUserChange && currentValueType == "datetime")
                {
                    ((DataGridViewTextBoxCell)row.Cells["xpressCol"]).Value = xpressionValue;
                }
            }

        }

        /// <summary>
        /// Returns the dwCol text: the target type as loaded, or as narrowed by SetComboToVarchar.
        /// </summary>
        private string RecoverOriginalValueFromDW(DataGridViewRow row)
        {

            return row.Cells["dwCol"].Value.ToString();
        }

        /// <summary>
        /// A size containing a comma gives an empty string, 23 gives the binary CONVERT, and
        /// anything else gives a CAST. Example: field Code with size 50 gives CAST([Code] AS
        /// varchar(50)); size 18,2 gives an empty string.
        /// </summary>
        private string SetXpressColumnToChar(string fieldName, string size)
        {
            string xpress = string.Empty;
            if (size.Contains(","))
            {
                xpress = string.Empty;
            }
            else if (size == "23")
            {
                xpress = "CONVERT(VARCHAR(" + size + "), CONVERT(BINARY(8),[" + fieldName + "]), 1)";
            }
            else
            {
                xpress = "CAST([" + fieldName + "] AS varchar(" + size + "))";
            }


            return xpress;
        }


        /// <summary>
        /// Writes every grid row to the tree node and to the statement's column objects, then
        /// closes. Tree and load-key reset use the statement under the node-name id; column
        /// objects, the summary and the PK list use the statement under its vStatement_ID.
        /// </summary>
        private void btnConfirmEdit_Click(object sender, EventArgs e)
        {
            try
            {
                string keyField;//Identifica  o campo chave
                StringBuilder stermcolLight = new StringBuilder();
                var knTn = CurrentTreeNode;
                int stmId = int.Parse(knTn.Name);
                string comboValue = string.Empty;
                bool isMetaFieldPK = false;
                bool meta_isPK = false;
                bool isVMax = false;
                bool isPK = false;
                Dictionary<string, string> columnsSelected = new Dictionary<string, string>();//colunas que serao alteradas de tipo
                int stmIdOrigin = Default.dicStatement[stmId].vStatement_ID;
                // The PK list is cleared here and rebuilt from keysOrder by SetPksList after the
                // loop.
                Default.dicStatement[stmId].vStatement_LoadPKColumns = "";



                string fieldNameDic = "";

                var sSelected = Default.dicStatement[stmId];
                string table_origin3 = DSStatement.GetOriginalTableFromStatement(sSelected);
                string schema_origin3 = !string.IsNullOrEmpty(sSelected.vStatement_DsSchemaName) ? sSelected.vStatement_DsSchemaName + "." : "";

                string tableNameSchema = schema_origin3 + sSelected.vStatement_DsTableName;


                List<DsField> dsFieldList;




                foreach (DataGridViewRow dgvR in dgvFields.Rows)
                {
                    //synch from created tables and TN

                    var cell = (CustomCheckBoxCell)dgvR.Cells["PKSeqTarget"];
                    Iconcode = IconCode_ColumnBase;

                    keyField = dgvR.Cells["fieldCol"].Value.ToString();//child node name -1

                    // isPK comes from the Src PK cell (any value but 0), isVMax from the VarChar
                    // box, and meta_isPK from the Key + box, where a value never set counts as
                    // unchecked.
                    isPK = ((DataGridViewTextBoxCell)dgvR.Cells["PK"]).Value != null && !((DataGridViewTextBoxCell)dgvR.Cells["PK"]).Value.ToString().Equals("0");//ORIGINAL CONFIGURATION OF METAPK
                    isVMax = ((DataGridViewCheckBoxCell)dgvR.Cells["IsInvCol"]).Value != null && ((DataGridViewCheckBoxCell)dgvR.Cells["IsInvCol"]).Value.ToString().Equals("1");
                    meta_isPK = (bool?)cell.Value == null ? false : (bool)cell.Value == true;
                    fieldNameDic = Default.DSUnBracket(CurrentTreeNode.Name + "_" + keyField, false);
                    //==============================================
                    //Checkpoint:to be created a PK on OriginDB
                    try
                    {


                        // The parent node's name is the metadata key; a field matched by
                        // unbracketed name supplies isMetaFieldPK, and any lookup failure is
                        // ignored.
                        if (Default.metadataObj.Count > 0 && Default.metadataObj[int.Parse(CurrentTreeNode.Parent.Name)].tables.Count >0)
                        {
                            dsFieldList = Default.metadataObj[int.Parse(CurrentTreeNode.Parent.Name)].tables[table_origin3].fields;
                            if (dsFieldList != null && dsFieldList.Count > 0)
                            {
                                var field = (DsField)dsFieldList
                                    .Find(f => Default.DSUnBracket(f.name,false) == Default.DSUnBracket(keyField,false))?.Clone();

                                if (field != null)
                                {
                                    isMetaFieldPK = field.isPk;
                                }
                            }
                        }
                    }
                    catch { }
                    // A row counts as designed when it has an expression, is a key of any kind, or
                    // has an edited type; only such rows enter the column summary.
                    if (!string.IsNullOrEmpty(((DataGridViewTextBoxCell)dgvR.Cells["xpressCol"]).Value.ToString()) | isMetaFieldPK | meta_isPK | isPK | editedTypeColumns.ContainsKey(fieldNameDic))
                    {
                        //combo corresponds to the new value
                        comboValue = editedTypeColumns.ContainsKey(fieldNameDic) ? editedTypeColumns[fieldNameDic] : RecoverOriginalValueFromDW(dgvR);

                        // The blank-type test comes first, so a Key + row that is also a source
                        // key with no type value still gets ColumnPKBs.
                        if (string.IsNullOrEmpty(comboValue) && (isPK | isMetaFieldPK))
                        {
                            Iconcode = IconCode_ColumnPKBs;
                        }
                        else if (meta_isPK)
                        {
                            Iconcode = IconCode_ColumnPKMd;

                        }
                        else
                        {
                            Iconcode = IconCode_ColumnModi;
                        }

                        SetTypeInTreeviewNode(CurrentTreeNode, keyField, comboValue, Iconcode);

                        // Summary entry layout is name|type|expression|source key|0|Key +, e.g.
                        // OrderId|int||1|0|1 for a source key also chosen as Key + with no
                        // expression.
                        string columnsKeyList = ((DataGridViewTextBoxCell)dgvR.Cells["fieldCol"]).Value.ToString().Trim() + "|"
                                                        + comboValue + "|"
                                                        + ((DataGridViewTextBoxCell)dgvR.Cells["xpressCol"]).Value.ToString().Trim() + "|"
                                                        + (isPK ? "1" : "0") + "|"
                                                        + "0" + "|"
                                                        + (meta_isPK ? "1" : "0");


                        // A column key is recorded once, so a repeated field name keeps its first
                        // entry.
                        if (!columnsSelected.ContainsKey(fieldNameDic))//Replicate to the ETL Plus Metadata
                            columnsSelected.Add(fieldNameDic, columnsKeyList);
                    }
                    else
                    {
                        //return the original value when typecol does not have an value in combo new type
                        comboValue = RecoverOriginalValueFromDW(dgvR);
                        // Untouched rows still get their tree text refreshed from dwCol with the
                        // base icon.
                        SetTypeInTreeviewNode(CurrentTreeNode, keyField, comboValue, Iconcode);
                    }


                    // The column object is matched by exact TargetColumnName against the grid's
                    // name; with no match nothing is written for that row.
                    DSStatementColumns c = Default.dicStatement[stmIdOrigin].vStamentColumnsList.FirstOrDefault(col => col.TargetColumnName == keyField);
                    if (c != null)
                    {
                        if (isVMax)
                        {
                            c.TempType = "varchar(max)";
                        }

                        // The source position is parsed from the PK cell and the target position
                        // from the Key + label set by the binding and click handlers.
                        c.SourcePKSequence = isPK ? int.Parse(((DataGridViewTextBoxCell)dgvR.Cells["PK"]).Value.ToString()) : 0;
                        c.TargetPKSequence = meta_isPK ? int.Parse(cell.Label) : 0;
                        c.TempForceVMax = isVMax;
                        c.TargetPK = meta_isPK;
                        c.TransformSQL = ((DataGridViewTextBoxCell)dgvR.Cells["xpressCol"]).Value.ToString().Trim();
                        c.TargetType = comboValue;
                    }
                    c = Default.dicStatement[stmIdOrigin].vStamentColumnsList.FirstOrDefault(col => col.TargetColumnName == keyField);
                }

                // Each entry ends with a semicolon, e.g. A|int||1|0|0;B|varchar(50)|CAST([B] AS
                // varchar(50))|0|0|1;.
                foreach (KeyValuePair<string, string> columnsSelect in columnsSelected)
                {
                    stermcolLight.Append(columnsSelect.Value + ";");
                }
                SetPksList(stmIdOrigin, keysOrder);



                // An empty summary leaves the existing vStatement_SourceTargetColumns unchanged.
                if (stermcolLight.Length > 0)
                {
                    Default.dicStatement[stmIdOrigin].vStatement_SourceTargetColumns = stermcolLight.ToString();
                }

                if (DSMain.IsStructuralModification(sSelected.vStatement_ID))
                {
                    DSMain.MakeStructuralModification(sSelected.vStatement_ID);
                }
                sSelected.Work_UI_IsEditing = true;
                Default.DSUtilLog(Default.savepvUser_UserName + ",Table Design saved: " + Default.WhatismySchemaName(Default.dicDataSource[Default.dicStatement[stmId].vStatement_DataSource_Key].vDataSource_Schema.Trim()) + "." + Default.dicStatement[stmId].vStatement_Name_Statement, "", Default.gAppCnstETLProdNam, Default.gAppCstiActionUserUICode, true, Default.gAppFlagDebugLevel_on, Default.gAppCnstCLActive, false);
                Close();
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("DS Error [ 4426,{0}] An unexpected behavior happened! Contact support@vendor.example for assistance.\r\n{1}", DSToolkit.LineNumber(622), ex.Message), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, true);
                // The Confirm button's DialogResult is Yes, which closes a modal form after the
                // click; resetting it to None keeps the dialog open after a logged failure.
                this.DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// Appends each key column in ascending position order, then stores the list without its
        /// trailing comma, e.g. {1:A,2:C} gives A,C.
        /// </summary>
        private void SetPksList(int stmId, SortedList<int, string> keysOrder)
        {
            //Loading the PK list, used in upserts
            foreach (KeyValuePair<int,string> keyPair in keysOrder)
            {
                tPK = tPK + keyPair.Value + ",";
            }
            Default.dicStatement[stmId].vStatement_LoadPKColumns = tPK.TrimEnd(',');
            tPK = tPK.TrimEnd(',');
        }

        private void btnCancelEdit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens this dialog's help page through Process.Start.
        /// </summary>
        private void bhelp_Click(object sender, EventArgs e)
        {
            var url = @"https://help.vendor.example/wiki/spaces/DS/pages/1637023747/ETL+Design+Page";
            var pi = new System.Diagnostics.ProcessStartInfo(url); ; Process.Start(pi);

        }

   
        /// <summary>
        /// Sets up Key + cells that have no value yet: checked when PKTarget is not 0, label equal
        /// to PKTarget, and the edit1 icon or a blank 1x1 bitmap. Cells already set are left alone,
        /// and nothing happens while the grid has no current row.
        /// </summary>
        private void dgvFields_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            if (dgvFields.CurrentRow != null)
            {
               
                foreach (DataGridViewRow row in dgvFields.Rows)
                {
                    if(((DataGridViewCheckBoxCell)row.Cells["PKSeqTarget"]).Value == null)
                    {
                        bool v = ((DataGridViewTextBoxCell)row.Cells["PKTarget"]).Value.ToString() != "0";
                        ((DataGridViewCheckBoxCell)row.Cells["PKSeqTarget"]).Value = v;
                        ((CustomCheckBoxCell)row.Cells["PKSeqTarget"]).Label = ((DataGridViewTextBoxCell)row.Cells["PKTarget"]).Value.ToString();

                        ((CustomCheckBoxCell)row.Cells["PKSeqTarget"]).Icon = v == false ? new Bitmap(1, 1) : Resources.edit1; 
                    }
                }
            }



        }

        /// <summary>
        /// Every column, including Key + inserted in Load, is made non-sortable, so header clicks
        /// never reorder rows.
        /// </summary>
        private void dgvFields_ColumnAdded(object sender, DataGridViewColumnEventArgs e)
        {
            e.Column.SortMode = DataGridViewColumnSortMode.NotSortable;
        }

        private void panel1_Paint(object sender, PaintEventArgs e)
        {

        }

        private void dgvFields_ColumnSortModeChanged(object sender, DataGridViewColumnEventArgs e)
        {

        }
    }
}
