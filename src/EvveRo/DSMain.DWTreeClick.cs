/*
 * Handles mouse clicks on the tables tree by building a DSDesign context from the clicked node,
 * the primary-key box and the query text, and sharing the query text and source-tables tree
 * through static members. When the resolved node sits at level 1 and parsing is enabled, it awaits
 * recovery of that table's source columns, expands the clicked node from the statement and
 * reselects it. Every click ends by expanding the selected node, and any exception is logged.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using EvveRo.RENBELIX.Model;
namespace EvveRo
{
  public partial class DSMain : Form
  {
    private static bool ignoreDlClick = false;
    private static readonly int Iconcode_Database = 0;
    private static readonly int Iconcode_DS_Table = 1;
    private static readonly int IconCode_ColumnBase = 2;
    private static readonly int IconCode_ColumnModi = 6;
    private static readonly int IconCode_ColumnPKBs = 7;
    private static readonly int IconCode_ColumnPKMd = 8;
    private static readonly int IconCode_DSDW = 11;
    private static readonly int IconCode_CSV = 15;
    private static readonly int IconCode_XLS = 16;
    private static readonly int IconCode_GooSht = 17;
    private static readonly int IconCode_Access = 18;
    private static readonly int IconCode_MySql = 19;
    private static readonly int IconCode_Odata = 20;
    private static readonly int IconCode_Odbc = 21;
    private static readonly int IconCode_Ora = 22;
    private static readonly int IconCode_Postg = 23;
    private static readonly int IconCode_ZDWs = 24;
    private static readonly int IconCode_PostGs = 25;
    private static readonly int IconCode_OrAs = 26;
    private static readonly int IconCode_OdatAs = 27;
    private static readonly int IconCode_OdbCs = 28;
    private static readonly int IconCode_MySqLs = 29;
    private static readonly int IconCode_AccesSs = 30;
    private static readonly int IconCode_MsSSvs = 31;
    private static readonly int IconCode_GooShTs = 32;
    private static readonly int IconCode_XLSs = 33;
    private static readonly int IconCode_CSVs = 34;
    private static readonly int IconCode_tablefreeze = 36;
    private static readonly int IconCode_replace = 37;
    private static readonly int IconCode_upsert = 38;
    private static readonly int IconCode_append = 39;
    private static readonly int IconCode_allEdit = 40;
    private static readonly int IconCode_appendEdit = 41;
    private static readonly int IconCode_replaceEdit = 42;
    private static readonly int IconCode_upsertEdit = 43;
    private static readonly int IconCode_Refresh = 44;
    private static readonly Dictionary<string, string> editedTypeColumns = new Dictionary<string, string>();

    private async void DWTablesNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
    {
      try
      {
        DSDesign dsDesign = new DSDesign();
        // Setup failures here are swallowed so the handler still runs;
        // CurrentTreeNode then stays as DSDesign left it and the level check below decides whether
        // to load columns.
        try
        {
          dsDesign.tPK = this.tPK.Text;
          // A level-1 click uses its own node, a level-2 click resolves to its level-1 parent, and
          // a level-0 click yields a null parent, so no columns load.
          dsDesign.CurrentTreeNode = e.Node.Level == 1 ? e.Node : e.Node.Parent;
        }
        catch
        {
        }
        // These are static members, so every DSDesign instance sees the values set by the latest
        // click.
        DSDesign.tQueryProp = this.TQuery.Text;
        DSDesign.SourceTableForDW = this.tvwSourceTables;
        // Re-evaluated on every click: the indicator shows only when LlControl is 3 and the key
        // text is empty.
        this.PKRequired.Visible = this.LlControl == 3 && string.IsNullOrEmpty(dsDesign.tPK);
        if (dsDesign.CurrentTreeNode != null && dsDesign.CurrentTreeNode.Level == 1)
        {
          // The node Name must hold an integer table id; a non-numeric name makes int.Parse throw,
          // and the outer catch logs it.
          int dwTableId = int.Parse(dsDesign.CurrentTreeNode.Name);
          if (this.IsParse)
          {
            // Awaited so the expansion below runs only after the column recovery has completed.
            await DSMain.RecoverDwSourceColumn(dwTableId);
            // The clicked node is kept and reselected after the expansion, so the final Expand
            // call acts on it.
            TreeNode node = e.Node;
            this.ExpandTableDWfromStatement(e.Node, dsDesign.keysOrder);
            this.tvwDWTables.SelectedNode = node;
          }
        }
        // Runs for every click; the null-conditional makes it a no-op when nothing is selected.
        this.tvwDWTables.SelectedNode?.Expand();
      }
      catch (Exception ex)
      {
        // The handler is async void, so an exception left uncaught would be rethrown on the UI
        // synchronization context; logging here keeps such failures inside the handler.
        Default.DSUtilLog(string.Format("DS Error [5345,{0}] An unexpected behavior happened! Contact support@vendor.example for assistance.", (object) DSToolkit.LineNumber(3976)), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, false, Default.gAppFlagDebugLevel_on, false, true);
      }
    }
  }
}
