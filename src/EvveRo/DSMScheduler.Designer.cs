using System.Drawing;
using System.Windows.Forms;

namespace EvveRo
{
    partial class DSMScheduler
    {
        private System.ComponentModel.IContainer components = null;

        public DSMScheduler()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTipBtn = new ToolTip(this.components);
            this.tProcessing = new Timer(this.components) { Interval = 1000 };
            this.cmsSteps = new ContextMenuStrip(this.components);
            this.Tableau = new ToolStripMenuItem("Add Tableau Extract Refresh");
            this.Script = new ToolStripMenuItem("Add Cloud Script");
            this.Command_Line = new ToolStripMenuItem("Add Command Line");
            this.ExportCSV = new ToolStripMenuItem("Add Download to CSV");
            this.cmsSteps.Items.AddRange(new ToolStripItem[] { this.Tableau, this.Script, this.Command_Line, this.ExportCSV });

            // pback: the whole window; PProcessing covers the job area during a run.
            this.pback = new Panel { Dock = DockStyle.Fill };
            this.PProcessing = new Panel { Location = new Point(0, 0), Size = new Size(900, 470), Visible = false };
            this.Entity_Name = new Label { Location = new Point(16, 16), Size = new Size(860, 40), Font = new Font("Segoe UI", 11F, FontStyle.Bold) };
            this.llPreviewMode = new Label { Location = new Point(16, 60), Size = new Size(860, 20) };
            this.lStarted = new Label { Location = new Point(16, 84), Size = new Size(860, 20) };
            this.lStep = new Label { Location = new Point(16, 108), Size = new Size(120, 20) };
            this.lPercnt = new Label { Location = new Point(140, 108), Size = new Size(120, 20) };
            this.DisplayLog = new Label { Location = new Point(16, 136), Size = new Size(860, 320) };
            this.PProcessing.Controls.AddRange(new Control[] { this.Entity_Name, this.llPreviewMode, this.lStarted, this.lStep, this.lPercnt, this.DisplayLog });

            // pAddItens: new Tableau / script / command line / CSV step, over the step list.
            this.pAddItens = new Panel { Location = new Point(450, 180), Size = new Size(440, 284), BorderStyle = BorderStyle.FixedSingle, Visible = false };
            this.lTitleScript = new Label { Location = new Point(8, 6), Size = new Size(420, 20), Font = new Font("Segoe UI", 10F, FontStyle.Bold) };
            this.lSubTitleScript = new Label { Location = new Point(8, 28), Size = new Size(420, 56) };
            this.lScriptName = new Label { Location = new Point(8, 92), Size = new Size(160, 20), Text = "Name:" };
            this.tTableauDS = new TextBox { Location = new Point(170, 90), Size = new Size(256, 20) };
            this.lScriptProject = new Label { Location = new Point(8, 120), Size = new Size(160, 20), Text = "Project:" };
            this.tProject_Name = new TextBox { Location = new Point(170, 118), Size = new Size(256, 20) };
            this.cTablename = new ComboBox { Location = new Point(170, 118), Size = new Size(256, 21), DropDownStyle = ComboBoxStyle.DropDownList, Visible = false };
            this.lScriptPProject = new Label { Location = new Point(8, 148), Size = new Size(160, 20), Text = "Parent Project:" };
            this.tProjectParent = new TextBox { Location = new Point(170, 146), Size = new Size(256, 20) };
            this.lScriptStart = new Label { Location = new Point(8, 176), Size = new Size(160, 20), Text = "Start at:" };
            this.tProjectStart = new TextBox { Location = new Point(170, 174), Size = new Size(256, 20) };
            this.TableauURL = new LinkLabel { Location = new Point(170, 202), Size = new Size(256, 20), Text = "Tableau site URL" };
            this.button2 = new Button { Location = new Point(346, 248), Size = new Size(80, 26), Text = "Cancel" };
            this.bAddItem = new Button { Location = new Point(258, 248), Size = new Size(80, 26), Text = "Add" };
            this.pAddItens.Controls.AddRange(new Control[] { this.lTitleScript, this.lSubTitleScript, this.lScriptName, this.tTableauDS, this.lScriptProject, this.cTablename,
                this.tProject_Name, this.lScriptPProject, this.tProjectParent, this.lScriptStart, this.tProjectStart, this.TableauURL, this.bAddItem, this.button2 });

            // BatchEnabled: job list, Windows task panel, step trees and schedule options.
            this.BatchEnabled = new Panel { Location = new Point(0, 0), Size = new Size(900, 470) };
            this.BatchList = new DataGridView
            {
                Location = new Point(8, 8), Size = new Size(430, 406), AllowUserToAddRows = false, AllowUserToDeleteRows = false, ReadOnly = true,
                MultiSelect = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            this.BatchList.Columns.Add("Name_Job", "Job");
            this.BatchList.Columns.Add("JobType", "Type");
            this.BatchList.Columns.Add("DeviceName", "Device");
            this.BatchList.Columns.Add("Frequency_BgTime", "Start time");
            this.BatchList.Columns.Add("NextDateTimeStart", "Next start");
            this.pWts = new Panel { Location = new Point(8, 284), Size = new Size(430, 180), BorderStyle = BorderStyle.FixedSingle, Visible = false };
            this.label6 = new Label { Location = new Point(8, 8), Size = new Size(410, 20), Text = "Dropdown:" };
            this.cAgentControl = new ComboBox { Location = new Point(8, 32), Size = new Size(410, 21), DropDownStyle = ComboBoxStyle.DropDownList };
            this.lWinUser = new Label { Location = new Point(8, 66), Size = new Size(120, 20), Text = "Windows user:" };
            this.tWinUser = new TextBox { Location = new Point(130, 64), Size = new Size(288, 20) };
            this.lWinPass = new Label { Location = new Point(8, 94), Size = new Size(120, 20), Text = "Password:" };
            this.tWinPass = new TextBox { Location = new Point(130, 92), Size = new Size(288, 20), UseSystemPasswordChar = true };
            this.bSaveWTS = new Button { Location = new Point(250, 140), Size = new Size(80, 26), Text = "Apply" };
            this.bBackWTS = new Button { Location = new Point(338, 140), Size = new Size(80, 26), Text = "Back" };
            this.pWts.Controls.AddRange(new Control[] { this.label6, this.cAgentControl, this.lWinUser, this.tWinUser, this.lWinPass, this.tWinPass, this.bSaveWTS, this.bBackWTS });

            this.panel3 = new Panel { Location = new Point(450, 0), Size = new Size(450, 470) };
            this.CtrlTVRoot = new TreeView { Location = new Point(0, 8), Size = new Size(200, 160), CheckBoxes = true, HideSelection = false };
            this.CtrlTVRoot.Nodes.Add(new TreeNode("Data Warehouse Tables") { Tag = "1" });
            this.CtrlTVRoot.Nodes.Add(new TreeNode("Tableau Extract Refresh") { Tag = "2" });
            this.CtrlTVRoot.Nodes.Add(new TreeNode("Cloud Script") { Tag = "3" });
            this.CtrlTVRoot.Nodes.Add(new TreeNode("Command Line") { Tag = "4" });
            this.CtrlTVRoot.Nodes.Add(new TreeNode("Download to CSV") { Tag = "5" });
            this.label34 = new Label { Location = new Point(210, 8), Size = new Size(230, 18), Text = "Load type:" };
            this.fLoadType = new GroupBox { Location = new Point(210, 26), Size = new Size(230, 86) };
            this.radioButton1 = new RadioButton { Location = new Point(8, 14), Size = new Size(210, 20), Text = "As designed", Checked = true };
            this.radioButton2 = new RadioButton { Location = new Point(8, 36), Size = new Size(210, 20), Text = "Full load" };
            this.radioButton3 = new RadioButton { Location = new Point(8, 58), Size = new Size(210, 20), Text = "Replace instead of upsert" };
            this.fLoadType.Controls.AddRange(new Control[] { this.radioButton1, this.radioButton2, this.radioButton3 });
            this.lBeginDate = new Label { Location = new Point(210, 120), Size = new Size(80, 20), Text = "Begin date:" };
            this.dateTimePicker1 = new DateTimePicker { Location = new Point(290, 118), Size = new Size(150, 20), Format = DateTimePickerFormat.Short };
            this.Repeat_task = new CheckBox { Location = new Point(210, 146), Size = new Size(156, 20), Text = "Repeat every (min):" };
            this.nRecurEvery = new NumericUpDown { Location = new Point(370, 146), Size = new Size(70, 20), Minimum = 1, Maximum = 1440, Value = 60, Enabled = false };
            this.pCtrlTVLine = new Panel { Location = new Point(0, 174), Size = new Size(440, 2), BackColor = Color.Gray, Visible = false };
            this.CtrlTVNodes = new TreeView { Location = new Point(0, 180), Size = new Size(440, 234), CheckBoxes = true, ShowNodeToolTips = true, HideSelection = false, ContextMenuStrip = this.cmsSteps };
            this.lblState = new Label { Location = new Point(0, 418), Size = new Size(440, 20), Visible = false };
            this.CtrlTVToolTips = new Label { Location = new Point(0, 440), Size = new Size(440, 20), Visible = false };
            this.panel3.Controls.AddRange(new Control[] { this.CtrlTVRoot, this.label34, this.fLoadType, this.lBeginDate, this.dateTimePicker1, this.Repeat_task, this.nRecurEvery,
                this.pCtrlTVLine, this.CtrlTVNodes, this.lblState, this.CtrlTVToolTips });
            this.BatchEnabled.Controls.AddRange(new Control[] { this.pWts, this.BatchList, this.panel3 });

            // pCtrl: job buttons; btnCancel sits over bSaveonly while a run shows (ShowLoading).
            this.pCtrl = new Panel { Location = new Point(0, 470), Size = new Size(900, 90), Dock = DockStyle.Bottom };
            this.bAdd1 = new Button { Location = new Point(8, 10), Size = new Size(90, 28), Text = "Add" };
            this.bDuplicata = new Button { Location = new Point(104, 10), Size = new Size(90, 28), Text = "Duplicate" };
            this.bDelete = new Button { Location = new Point(200, 10), Size = new Size(90, 28), Text = "Delete" };
            this.bCreateShortcut = new Button { Location = new Point(296, 10), Size = new Size(120, 28), Text = "Desktop shortcut" };
            this.bWTS = new Button { Location = new Point(8, 48), Size = new Size(186, 28), Text = "Agent / Windows Task" };
            this.CtrlBtRun = new Button { Location = new Point(450, 10), Size = new Size(80, 28), Text = "Run", Enabled = false };
            this.CtrlBtCopy = new Button { Location = new Point(536, 10), Size = new Size(80, 28), Text = "Copy", Enabled = false };
            this.CtrlBtDel = new Button { Location = new Point(622, 10), Size = new Size(80, 28), Text = "Remove", Enabled = false };
            this.bSaveonly = new Button { Location = new Point(790, 48), Size = new Size(100, 28), Text = "Save" };
            this.btnCancel = new Button { Location = new Point(782, 47), Size = new Size(102, 32), Text = "Cancel", Visible = false };
            this.pCtrl.Controls.AddRange(new Control[] { this.btnCancel, this.bAdd1, this.bDuplicata, this.bDelete, this.bCreateShortcut, this.bWTS,
                this.CtrlBtRun, this.CtrlBtCopy, this.CtrlBtDel, this.bSaveonly });

            this.pback.Controls.AddRange(new Control[] { this.PProcessing, this.pAddItens, this.BatchEnabled });

            // Events
            this.Tableau.Click += new System.EventHandler(this.Tableau_Click);
            this.Script.Click += new System.EventHandler(this.Script_Click);
            this.Command_Line.Click += new System.EventHandler(this.Command_Line_Click);
            this.ExportCSV.Click += new System.EventHandler(this.ExportCSV_Click);
            this.button2.Click += new System.EventHandler(this.button2_Click);
            this.bAddItem.Click += new System.EventHandler(this.bAddItem_Click);
            this.bAdd1.Click += new System.EventHandler(this.bAdd1_Click);
            this.bDuplicata.Click += new System.EventHandler(this.bDuplicata_Click);
            this.bDelete.Click += new System.EventHandler(this.bDelete_Click);
            this.bWTS.Click += new System.EventHandler(this.button2_Click_1);
            this.bSaveWTS.Click += new System.EventHandler(this.bSaveWTS_Click);
            this.bBackWTS.Click += new System.EventHandler(this.bBackWTS_Click);
            this.bCreateShortcut.Click += new System.EventHandler(this.bCreatShot_Click);
            this.bSaveonly.Click += new System.EventHandler(this.DSDWCommitEntitySchedule);
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.tProcessing.Tick += new System.EventHandler(this.tProcessing_Tick);
            this.BatchList.RowHeightChanged += new DataGridViewRowEventHandler(this.BatchList_RowHeightChanged);
            this.BatchList.SelectionChanged += new System.EventHandler(this.BatchList_SelectionChanged);
            this.CtrlTVRoot.AfterCheck += new TreeViewEventHandler(this.CtrlTVRoot_AfterCheck);
            this.CtrlTVRoot.AfterSelect += new TreeViewEventHandler(this.CtrlTVRoot_AfterSelect);
            this.CtrlTVRoot.MouseMove += new MouseEventHandler(this.CtrlTVRoot_MouseMove);
            this.CtrlTVNodes.AfterCheck += new TreeViewEventHandler(this.CtrlTVNodes_AfterCheck);
            this.CtrlTVNodes.MouseUp += new MouseEventHandler(this.CtrlTVNodes_MouseUp);
            this.CtrlTVNodes.MouseDown += new MouseEventHandler(this.CtrlTVNodes_MouseDown);
            this.CtrlTVNodes.MouseClick += new MouseEventHandler(this.CtrlTVNodes_MouseClick);
            this.CtrlTVNodes.MouseHover += new System.EventHandler(this.CtrlTVNodes_MouseHover);
            this.CtrlTVNodes.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.CtrlTVNodes_NodeMouseClick);
            this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            this.radioButton3.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            this.Repeat_task.CheckedChanged += new System.EventHandler(this.Repeat_task_CheckedChanged);
            this.nRecurEvery.ValueChanged += new System.EventHandler(this.Repeat_task_CheckedChanged);
            this.dateTimePicker1.ValueChanged += new System.EventHandler(this.dateTimePicker1_ValueChanged_1);
            this.pCtrl.MouseMove += new MouseEventHandler(this.pCtrl_MouseMove);
            this.pWts.MouseMove += new MouseEventHandler(this.pWts_MouseMove);
            this.panel3.MouseMove += new MouseEventHandler(this.panel3_MouseMove);

            // DSMScheduler
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(900, 560);
            this.Controls.Add(this.pback);
            this.Controls.Add(this.pCtrl);
            this.Name = "DSMScheduler";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Job Scheduler";
            this.Load += new System.EventHandler(this.DSMScheduler_Load);
            this.MouseMove += new MouseEventHandler(this.DSMScheduler_MouseMove);
        }

        #endregion

        private ToolTip toolTipBtn;
        private Timer tProcessing;
        private ContextMenuStrip cmsSteps;
        private ToolStripMenuItem Tableau, Script, Command_Line, ExportCSV;
        private Panel pback, PProcessing, pAddItens, BatchEnabled, pWts, panel3, pCtrlTVLine, pCtrl;
        private Label Entity_Name, llPreviewMode, lStarted, lStep, lPercnt, DisplayLog;
        private Label lTitleScript, lSubTitleScript, lScriptName, lScriptProject, lScriptPProject, lScriptStart;
        private TextBox tTableauDS, tProject_Name, tProjectParent, tProjectStart, tWinUser, tWinPass;
        private ComboBox cTablename, cAgentControl;
        private LinkLabel TableauURL;
        private Button button2, bAddItem, bSaveWTS, bBackWTS, bAdd1, bDuplicata, bDelete, bCreateShortcut, bWTS, CtrlBtRun, CtrlBtCopy, CtrlBtDel, bSaveonly, btnCancel;
        private DataGridView BatchList;
        private Label label6, lWinUser, lWinPass, label34, lBeginDate, lblState, CtrlTVToolTips;
        private TreeView CtrlTVRoot, CtrlTVNodes;
        private GroupBox fLoadType;
        private RadioButton radioButton1, radioButton2, radioButton3;
        private DateTimePicker dateTimePicker1;
        private CheckBox Repeat_task;
        private NumericUpDown nRecurEvery;
    }
}
