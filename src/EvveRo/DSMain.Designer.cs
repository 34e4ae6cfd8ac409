using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EvveRo.Properties;
using EvveRo.RENBELIX.Model;

namespace EvveRo
{
    public partial class DSMain
    {
        /// <summary>
        /// Lays out every control DSMain*.cs declares: a top bar, the source tree (left), the
        /// warehouse table tree (middle), the statement editor and load type (right), the log and
        /// preview grid over the trees, the progress panel and a footer. Controls the code declares
        /// but never uses are created hidden.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            toolTipBtn = new ToolTip(components);
            TreeviewImageList = new ImageList(components) { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
            tProcessExecutionNotification = new Timer(components) { Interval = 1000 };
            tProcessExecutionNotification.Tick += tProcessExecutionNotification_Tick;
            tNotificationandAccessControl = new Timer(components) { Interval = 2000 };
            tNotificationandAccessControl.Tick += tNotificationandAccessControl_Tick;
            MenuTargetTable = new ContextMenuStrip(components) { Name = "MenuTargetTable" };
            MenuDataSource = new ContextMenuStrip(components) { Name = "MenuDataSource" };
            MenuDsBtnAdd = new ContextMenuStrip(components) { Name = "MenuDsBtnAdd" };
            MenuDsBtnChange = new ContextMenuStrip(components) { Name = "MenuDsBtnChange" };
            MenuPath = new ContextMenuStrip(components) { Name = "MenuPath" };
            PreviewShow = new DataGridView();
            ((ISupportInitialize)PreviewShow).BeginInit();
            ReportLines = new NumericUpDown();
            ((ISupportInitialize)ReportLines).BeginInit();
            SuspendLayout();

            // Top bar
            Put(this, panel1 = new Panel(), "panel1", "", 0, 0, 1280, 50).Dock = DockStyle.Top;
            Put(panel1, pictureBox1 = new PictureBox(), "pictureBox1", "", 4, 4, 42, 42).Image = Resources.Splash;
            pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
            Put(panel1, lTitle = new Label(), "lTitle", "", 50, 4, 420, 20);
            Put(panel1, lDWDisplay = new Label(), "lDWDisplay", "", 50, 26, 330, 20);
            Put(panel1, llPreviewMode = new Label(), "llPreviewMode", "", 385, 26, 200, 20);
            Put(panel1, bSaveall = new Button(), "bSaveall", "Save all", 590, 10, 70, 30).Click += bSaveall_Click;
            Put(panel1, bOpenDSJob = new Button(), "bOpenDSJob", "Jobs", 665, 10, 60, 30).Click += bOpenDSJob_Click;
            bOpenDSJob.Move += bOpenDSJob_Move;
            Put(panel1, bLog = new Button(), "bLog", "Log", 730, 10, 55, 30).Click += bLog_Click;
            Put(panel1, bSettings = new Button(), "bSettings", "Settings", 790, 10, 70, 30).Click += bSettings_Click;
            Put(panel1, bPath = new Button(), "bPath", "Path", 865, 10, 55, 30).Click += button2_Click;
            bPath.ContextMenuStrip = MenuPath;
            Put(panel1, bhelp = new Button(), "bhelp", "Help", 925, 10, 55, 30).Click += bhelp_Click;
            Put(panel1, bInfo = new Button(), "bInfo", "Info", 985, 10, 50, 30).Visible = false;
            Put(panel1, bAbout = new Button(), "bAbout", "About", 1040, 10, 55, 30).Visible = false;
            Put(panel1, bBack = new Button(), "bBack", "Back", 1100, 10, 70, 30).Click += button1_Click;
            bBack.Visible = false;
            Put(panel1, Form_Close = new Button(), "Form_Close", "Close", 1175, 10, 70, 30).Click += Form_Close_Click;

            // Footer
            Put(this, FootPanel = new TableLayoutPanel(), "FootPanel", "", 0, 738, 1280, 22).Dock = DockStyle.Bottom;
            FootPanel.ColumnCount = 4;
            foreach (var w in new float[] { 30, 40, 15, 15 }) FootPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, w));
            foreach (var l in new[] { lResale = new Label { Name = "lResale" }, lNotification = new Label { Name = "lNotification" }, lVersion = new Label { Name = "lVersion" }, lVersion2 = new Label { Name = "lVersion2" } })
            { l.Dock = DockStyle.Fill; FootPanel.Controls.Add(l); }

            // Progress panel over a backdrop
            Put(this, PProcessing = new Panel(), "PProcessing", "", 440, 200, 400, 260).BorderStyle = BorderStyle.FixedSingle;
            PProcessing.Visible = false;
            Put(PProcessing, ImgTimer = new PictureBox(), "ImgTimer", "", 8, 8, 32, 32).Image = Resources.Splash;
            ImgTimer.SizeMode = PictureBoxSizeMode.Zoom;
            Put(PProcessing, lblProcessing = new Label(), "lblProcessing", "Processing...", 48, 8, 340, 18);
            Put(PProcessing, Entity_Name = new Label(), "Entity_Name", "", 48, 28, 340, 18);
            Put(PProcessing, pBatch = new Label(), "pBatch", "Step", 8, 50, 40, 18);
            Put(PProcessing, lStep = new Label(), "lStep", "", 50, 50, 80, 18);
            Put(PProcessing, lPercnt = new Label(), "lPercnt", "", 135, 50, 80, 18);
            Put(PProcessing, lStarted = new Label(), "lStarted", "", 8, 70, 380, 18);
            Put(PProcessing, DisplayLog = new Label(), "DisplayLog", "", 8, 92, 380, 125);
            Put(PProcessing, btnCancel = new Button(), "btnCancel", "Cancel", 310, 222, 80, 28).Click += btnCancel_Click;
            Put(this, pback = new Panel(), "pback", "", 0, 50, 1280, 688).Visible = false;

            // Source tree (left)
            Put(this, panel7 = new Panel(), "panel7", "", 0, 50, 300, 688);
            Put(panel7, lSourceObjects = new Label(), "lSourceObjects", "Sources", 5, 4, 120, 18);
            Put(panel7, bSearch = new Button(), "bSearch", "", 268, 0, 26, 24).Image = Resources.misc_search;
            bSearch.Click += bSearch_Click;
            Put(panel7, tSearch = new TextBox(), "tSearch", "", 130, 1, 135, 22).KeyDown += tSearch_KeyDown;
            tSearch.Visible = false;
            Put(panel7, pBtsDSource = new Panel(), "pBtsDSource", "", 5, 26, 290, 32).MouseMove += ShowTootTipInDisabledButton;
            Put(pBtsDSource, bDsAdd = new Button(), "bDsAdd", "Add", 0, 2, 46, 28).Click += bDsAdd_Click;
            Put(pBtsDSource, bDsDelete = new Button(), "bDsDelete", "Del", 48, 2, 46, 28).Click += bDsDelete_Click;
            Put(pBtsDSource, bDsRefresh = new Button(), "bDsRefresh", "Refr.", 96, 2, 46, 28).Click += bDsRefresh_Click;
            Put(pBtsDSource, bDsProperties = new Button(), "bDsProperties", "Prop.", 144, 2, 46, 28).Click += bDsProperties_Click;
            Put(pBtsDSource, bDsAddTable = new Button(), "bDsAddTable", "Table", 192, 2, 46, 28).Click += bDsAddTable_Click;
            Put(pBtsDSource, bDsChange = new Button(), "bDsChange", "Type", 240, 2, 46, 28).Click += bDsChange_Click;
            Put(panel7, tvwSourceTables = new TreeView(), "tvwSourceTables", "", 5, 62, 290, 620).ImageList = TreeviewImageList;
            tvwSourceTables.HideSelection = false;
            tvwSourceTables.ShowNodeToolTips = true;
            tvwSourceTables.ContextMenuStrip = MenuDataSource;
            tvwSourceTables.NodeMouseClick += tvwSourceTables_NodeMouseClick;
            tvwSourceTables.KeyDown += tvwSourceTables_KeyDown;

            // Warehouse table tree (middle)
            Put(this, panel8 = new Panel(), "panel8", "", 305, 50, 300, 688);
            Put(panel8, lTargetObjects = new Label(), "lTargetObjects", "Data warehouse tables", 5, 4, 285, 18);
            Put(panel8, pBtsTable = new Panel(), "pBtsTable", "", 5, 26, 290, 32).MouseMove += ShowTootTipInDisabledButton;
            Put(pBtsTable, b_Add = new Button(), "b_Add", "Add", 0, 2, 35, 28).Click += addTableToolStripMenuItem_Click;
            Put(pBtsTable, b_Duplicate = new Button(), "b_Duplicate", "Dup", 36, 2, 35, 28).Click += Duplicate_Click;
            Put(pBtsTable, b_Rename = new Button(), "b_Rename", "Ren", 72, 2, 35, 28).Click += Rename_Click;
            Put(pBtsTable, b_Preview = new Button(), "b_Preview", "Prev", 108, 2, 35, 28).Click += Preview_Click;
            Put(pBtsTable, b_Upload = new Button(), "b_Upload", "Load", 144, 2, 35, 28).Click += b_Upload_Click;
            Put(pBtsTable, b_Delete = new Button(), "b_Delete", "Del", 180, 2, 35, 28).Click += bDelete_Click;
            Put(pBtsTable, b_Design = new Button(), "b_Design", "Dsg", 216, 2, 35, 28).Click += Design_Click;
            Put(pBtsTable, bMoreIcons = new Button(), "bMoreIcons", "...", 252, 2, 35, 28).Click += bMoreIcons_Click;
            Put(panel8, tvwDWTables = new TreeView(), "tvwDWTables", "", 5, 62, 290, 620).ImageList = TreeviewImageList;
            tvwDWTables.HideSelection = false;
            tvwDWTables.ShowNodeToolTips = true;
            tvwDWTables.ContextMenuStrip = MenuTargetTable;
            tvwDWTables.NodeMouseClick += tvwDWTables_NodeMouseClick;
            tvwDWTables.NodeMouseDoubleClick += DWTablesNodeMouseClick;
            // The shortcuts: the form and the table tree run Form2_KeyDown, the source tree passes its Ctrl keys on.
            tvwDWTables.KeyDown += Form2_KeyDown;

            // Log, statistics and preview, shown over the trees
            Put(this, Ptblprev = new Panel(), "Ptblprev", "", 0, 50, 1280, 688).Visible = false;
            Put(Ptblprev, ltblprev = new Label(), "ltblprev", "", 5, 6, 300, 18);
            Put(Ptblprev, fLogType = new FlowLayoutPanel(), "fLogType", "", 310, 0, 220, 28).Visible = false;
            fLogType.Controls.Add(rLogStats = new RadioButton { Name = "rLogStats", Text = "ETL log", Checked = true, Width = 100 });
            fLogType.Controls.Add(rLogSummary = new RadioButton { Name = "rLogSummary", Text = "Table stats", Width = 100 });
            Put(Ptblprev, lRowsRetrieved = new Label(), "lRowsRetrieved", "Rows", 540, 6, 40, 18).Visible = false;
            Put(Ptblprev, ReportLines, "ReportLines", "", 580, 3, 80, 22).Visible = false;
            ReportLines.Maximum = 100000; ReportLines.Minimum = 1; ReportLines.Value = 200;
            Put(Ptblprev, bRefresh = new Button(), "bRefresh", "Refresh", 665, 1, 70, 26).Click += bLog_Click;
            bRefresh.Visible = false;
            Put(Ptblprev, Debugmode = new ComboBox(), "Debugmode", "", 745, 3, 60, 22).DropDownStyle = ComboBoxStyle.DropDownList;
            Debugmode.Items.AddRange(new object[] { "0", "1", "2", "3", "4" });
            Debugmode.SelectedIndexChanged += Debugmode_SelectedIndexChanged;
            Put(Ptblprev, lSetDebug = new Label(), "lSetDebug", "", 810, 6, 460, 18);
            Put(Ptblprev, PreviewShow, "PreviewShow", "", 5, 32, 1270, 650).Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            PreviewShow.AllowUserToAddRows = PreviewShow.AllowUserToDeleteRows = false;
            PreviewShow.ReadOnly = true;

            // Statement editor (right)
            Put(this, lCentral = new Label(), "lCentral", "Statement", 610, 54, 200, 18);
            Put(this, bParse = new Button(), "bParse", "", 1180, 52, 40, 24).Image = Resources.ParseON_c;
            bParse.Click += bParse_Click;
            Put(this, bSave = new Button(), "bSave", "Confirm", 1224, 52, 52, 24).Click += bSave_Click;
            Put(this, tQname = new TextBox(), "tQname", "", 610, 78, 300, 22);
            Put(this, lSchemaname = new Label(), "lSchemaname", "", 915, 81, 360, 18);
            Put(this, TQuery = new RichTextBox(), "TQuery", "", 610, 104, 666, 340).KeyDown += TQuery_KeyDown;
            TQuery.TextChanged += TQuery_TextChanged;
            Put(this, PLoadType = new Panel(), "PLoadType", "", 610, 450, 666, 284).BorderStyle = BorderStyle.FixedSingle;
            Put(PLoadType, lLTHeader = new Label(), "lLTHeader", "Load type", 5, 4, 150, 18);
            Put(PLoadType, panel10 = new Panel(), "panel10", "", 440, 0, 220, 24);
            Put(panel10, QlStatementType_Table = new RadioButton(), "QlStatementType_Table", "Table", 0, 2, 100, 20).Checked = true;
            Put(panel10, QlStatementType_View = new RadioButton(), "QlStatementType_View", "View", 105, 2, 100, 20);
            Put(PLoadType, pLtype = new Panel(), "pLtype", "", 5, 26, 655, 252);
            Put(pLtype, pLTControls = new Panel(), "pLTControls", "", 0, 0, 160, 110);
            Put(pLTControls, rLTRPC = new RadioButton(), "rLTRPC", "Replace all", 0, 0, 155, 22);
            Put(pLTControls, rLTRWC = new RadioButton(), "rLTRWC", "Replace from date", 0, 26, 155, 22);
            Put(pLTControls, rLTUPD = new RadioButton(), "rLTUPD", "Upsert", 0, 52, 155, 22);
            Put(pLTControls, rLTAPP = new RadioButton(), "rLTAPP", "Append", 0, 78, 155, 22);
            foreach (var r in new[] { rLTRPC, rLTRWC, rLTUPD, rLTAPP }) r.CheckedChanged += rLoadType_CheckedChanged;
            Put(pLtype, lLTDesc = new Label(), "lLTDesc", "", 165, 0, 485, 40);
            Put(pLtype, pLoadtypeM = new Panel(), "pLoadtypeM", "", 165, 44, 485, 200);
            Put(pLoadtypeM, lField = new Label(), "lField", "Update date column", 0, 4, 140, 18);
            Put(pLoadtypeM, cUpdatedate = new ComboBox(), "cUpdatedate", "", 145, 0, 330, 22).DropDownStyle = ComboBoxStyle.DropDownList;
            Put(pLoadtypeM, lOperator = new Label(), "lOperator", ">=", 0, 32, 30, 18);
            Put(pLoadtypeM, lValue = new Label(), "lValue", "Value", 35, 32, 100, 18);
            Put(pLoadtypeM, cOptionValue = new ComboBox(), "cOptionValue", "", 145, 28, 330, 22).Leave += cOptionValue_Leave;
            cOptionValue.ValueMemberChanged += cOptionValue_ValueMemberChanged;
            cOptionValue.Validated += cOptionValue_Validated;
            cOptionValue.KeyPress += cOptionValue_KeyPress;
            Put(pLoadtypeM, lLTSort = new Label(), "lLTSort", "Primary key", 0, 62, 140, 18);
            Put(pLoadtypeM, tPK = new Label(), "tPK", "", 145, 62, 290, 18);
            Put(pLoadtypeM, tEditPK = new Button(), "tEditPK", "...", 440, 58, 35, 24).Click += Design_Click;
            tEditPK.Visible = false;
            Put(pLoadtypeM, PKRequired = new Label(), "PKRequired", "A primary key is required for Upsert.", 145, 84, 330, 18).ForeColor = Color.DarkRed;
            PKRequired.Visible = false;

            // Declared by the form's code without any use: created hidden.
            foreach (Control c in new Control[] { label1 = new Label(), label15 = new Label(), label16 = new Label(), label17 = new Label(), label18 = new Label(),
                label19 = new Label(), label20 = new Label(), label21 = new Label(), button3 = new Button(), button4 = new Button(), button9 = new Button(),
                button10 = new Button(), button11 = new Button(), button12 = new Button(), button13 = new Button(), BRefreshNw = new Button(),
                comboBox4 = new ComboBox(), comboBox5 = new ComboBox(), ControlLoadTypeLS = new ComboBox(), textBox1 = new TextBox(), textBox3 = new TextBox(),
                teditname = new TextBox(), listBox2 = new ListBox(), pictureBox2 = new PictureBox(), pictureBox3 = new PictureBox(), pictureBox4 = new PictureBox(),
                treeView1 = new TreeView(), checkBox1 = new CheckBox(), checkBox2 = new CheckBox(), lResale2 = new Label() })
            { c.Visible = false; Controls.Add(c); }
            BRefreshNw.Image = Resources.list_refresh;

            // Table menu (warehouse tree)
            var t = MenuTargetTable.Items;
            Item(t, Add = new ToolStripMenuItem(), "Add", "Add table", addTableToolStripMenuItem_Click);
            Item(t, Preview = new ToolStripMenuItem(), "Preview", "Preview (Ctrl+P)", Preview_Click);
            Item(t, Upload_Now = new ToolStripMenuItem(), "Upload_Now", "Upload now (Ctrl+L)", b_Upload_Click);
            Item(t, Design = new ToolStripMenuItem(), "Design", "Design (Ctrl+D)", Design_Click);
            Item(t, Save_edit = new ToolStripMenuItem(), "Save_edit", "Confirm (Ctrl+O)", bSave_Click);
            Item(t, Rename = new ToolStripMenuItem(), "Rename", "Rename (F2)", Rename_Click);
            Item(t, Duplicate = new ToolStripMenuItem(), "Duplicate", "Duplicate (Ctrl+2)", Duplicate_Click);
            Item(t, Delete = new ToolStripMenuItem(), "Delete", "Delete (Ctrl+Del)", bDelete_Click);
            Item(t, Show_Columns = new ToolStripMenuItem(), "Show_Columns", "Show columns", Show_Columns_Click);
            Item(t, ShowAllColumns = new ToolStripMenuItem(), "ShowAllColumns", "Load all columns", ShowAllColumns_Click);
            Item(t, Download2CSV = new ToolStripMenuItem(), "Download2CSV", "Download to CSV", Download2CSV_Click);
            Item(t, FreezerTable1 = new ToolStripMenuItem(), "FreezerTable1", "Freeze / unfreeze", FreezerTable1_Click);
            Item(t, Collapse = new ToolStripMenuItem(), "Collapse", "Collapse all", Collapse_Click).Image = Resources.target_collapse;
            Item(t, Expand = new ToolStripMenuItem(), "Expand", "Expand all", Expand_Click).Image = Resources.target_expand;
            var m = Item(t, MoreAction = new ToolStripMenuItem(), "MoreAction", "More").DropDownItems;
            Item(m, showColumns2 = new ToolStripMenuItem(), "showColumns2", "Show columns", Show_Columns_Click);
            Item(m, loadAllColumns2 = new ToolStripMenuItem(), "loadAllColumns2", "Load all columns", ShowAllColumns_Click);
            Item(m, collapseAll2 = new ToolStripMenuItem(), "collapseAll2", "Collapse all", Collapse_Click);
            Item(m, expandAll2 = new ToolStripMenuItem(), "expandAll2", "Expand all", Expand_Click);
            Item(m, downloadToCSV2 = new ToolStripMenuItem(), "downloadToCSV2", "Download to CSV", Download2CSV_Click);
            Item(m, createTable2 = new ToolStripMenuItem(), "createTable2", "Create table (upload)", b_Upload_Click);
            Item(m, FreezerTable2 = new ToolStripMenuItem(), "FreezerTable2", "Freeze / unfreeze", FreezerTable1_Click);

            // Source menu (source tree): Add holds the source kinds
            var d = MenuDataSource.Items;
            var a = Item(d, addToolStripMenuItem = new ToolStripMenuItem(), "addToolStripMenuItem", "Add source").DropDownItems;
            Item(d, addTableToolStripMenuItem = new ToolStripMenuItem(), "addTableToolStripMenuItem", "Add table", addTableToolStripMenuItem_Click);
            Item(d, refreshToolStripMenuItem = new ToolStripMenuItem(), "refreshToolStripMenuItem", "Refresh (F5)", bDsRefresh_Click);
            Item(d, propertiesToolStripMenuItem = new ToolStripMenuItem(), "propertiesToolStripMenuItem", "Properties (Ctrl+I)", bDsProperties_Click);
            Item(d, deleteToolStripMenuItem = new ToolStripMenuItem(), "deleteToolStripMenuItem", "Delete", bDsDelete_Click);
            SourceKinds(a, AddDataSource_Click, "BMSSQLServer BODBC BOData BMSExcel Btext BMS_Access BPostgres BGSheet BMYSQL BOracle", BMSSQLServer = new ToolStripMenuItem(), BODBC = new ToolStripMenuItem(), BOData = new ToolStripMenuItem(),
                BMSExcel = new ToolStripMenuItem(), Btext = new ToolStripMenuItem(), BMS_Access = new ToolStripMenuItem(), BPostgres = new ToolStripMenuItem(),
                BGSheet = new ToolStripMenuItem(), BMYSQL = new ToolStripMenuItem(), BOracle = new ToolStripMenuItem());
            SourceKinds(MenuDsBtnAdd.Items, AddDataSource_Click, "AMS_SQL_Server AODBC AOData AMS_Excel AText AMS_Access APostgres AGSheet AMYSQL AOracle", AMS_SQL_Server = new ToolStripMenuItem(), AODBC = new ToolStripMenuItem(), AOData = new ToolStripMenuItem(),
                AMS_Excel = new ToolStripMenuItem(), AText = new ToolStripMenuItem(), AMS_Access = new ToolStripMenuItem(), APostgres = new ToolStripMenuItem(),
                AGSheet = new ToolStripMenuItem(), AMYSQL = new ToolStripMenuItem(), AOracle = new ToolStripMenuItem());
            SourceKinds(MenuDsBtnChange.Items, ChangeDataSource_Click, "MMS_SQL_Server MODBC MOData MMS_Excel MText MMS_Access MPostgres MGSheet mySQLToolStripMenuItem1 oracleToolStripMenuItem1", MMS_SQL_Server = new ToolStripMenuItem(), MODBC = new ToolStripMenuItem(), MOData = new ToolStripMenuItem(),
                MMS_Excel = new ToolStripMenuItem(), MText = new ToolStripMenuItem(), MMS_Access = new ToolStripMenuItem(), MPostgres = new ToolStripMenuItem(),
                MGSheet = new ToolStripMenuItem(), mySQLToolStripMenuItem1 = new ToolStripMenuItem(), oracleToolStripMenuItem1 = new ToolStripMenuItem());
            Item(MenuPath.Items, PathApp = new ToolStripMenuItem(), "PathApp", "Program folder", PathApp_Click);
            Item(MenuPath.Items, PathWork = new ToolStripMenuItem(), "PathWork", "Work folder", PathWork_Click);

            foreach (var (c, tip) in new (Control, string)[] { (bSaveall, "Save all (Ctrl+S)"), (bOpenDSJob, "Jobs (Ctrl+J)"), (bLog, "Log (Ctrl+G)"),
                (bDsAdd, "Add a source"), (bDsDelete, "Delete the source"), (bDsRefresh, "Refresh the source's tables (F5)"), (bDsProperties, "Source properties (Ctrl+I)"),
                (bDsAddTable, "Add the selected table"), (bDsChange, "Change the source's kind"), (b_Add, "Add table"), (b_Duplicate, "Duplicate (Ctrl+2)"),
                (b_Rename, "Rename (F2)"), (b_Preview, "Preview (Ctrl+P)"), (b_Upload, "Upload now (Ctrl+L)"), (b_Delete, "Delete (Ctrl+Del)"),
                (b_Design, "Design (Ctrl+D)"), (bMoreIcons, "More"), (bParse, "Parse ON\r\nClick Confirm to parse and retain changes."), (bSearch, "Search (Ctrl+F)") })
                toolTipBtn.SetToolTip(c, tip);

            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1280, 760);
            Name = "DSMain";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "ETL Plus";
            Load += FQuery_Load;
            KeyDown += Form2_KeyDown;
            MouseLeave += DSMain_MouseLeave;
            Ptblprev.BringToFront();
            PProcessing.BringToFront();
            ((ISupportInitialize)PreviewShow).EndInit();
            ((ISupportInitialize)ReportLines).EndInit();
            ResumeLayout(false);
        }

        private static T Put<T>(Control parent, T c, string name, string text, int x, int y, int w, int h) where T : Control
        {
            c.Name = name;
            if (text.Length > 0) c.Text = text;
            c.SetBounds(x, y, w, h);
            parent.Controls.Add(c);
            return c;
        }

        private static ToolStripMenuItem Item(ToolStripItemCollection items, ToolStripMenuItem i, string name, string text, System.EventHandler click = null)
        {
            i.Name = name;
            i.Text = text;
            if (click != null) i.Click += click;
            items.Add(i);
            return i;
        }

        /// <summary>
        /// Fills one menu with the ten source kinds, in the order of DataSource_Type, naming the items
        /// from the space-separated names; each item's Tag holds its kind.
        /// </summary>
        private static void SourceKinds(ToolStripItemCollection items, System.EventHandler click, string names, params ToolStripMenuItem[] kinds)
        {
            string[] texts = { "MS SQL Server", "ODBC", "OData", "MS Excel", "Text (CSV)", "MS Access", "PostgreSQL", "Google Sheets", "MySQL", "Oracle" };
            DataSource_Type[] types = { DataSource_Type.MSSQL, DataSource_Type.ODBC, DataSource_Type.ODATA, DataSource_Type.EXCEL, DataSource_Type.CSV,
                DataSource_Type.ACCESS, DataSource_Type.POSTGRES, DataSource_Type.GSHEET, DataSource_Type.MYSQL, DataSource_Type.ORACLE };
            string[] itemNames = names.Split(' ');
            for (int i = 0; i < kinds.Length; i++)
            {
                Item(items, kinds[i], itemNames[i], texts[i], click).Tag = types[i];
            }
        }
    }
}
