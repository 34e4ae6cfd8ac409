/*
 * A button that, when clicked, opens DSAgentConfig modally over its own form for the key in
 * CurrentDatasourceKey, which the form must set first; the dialog is disposed when it closes.
 */
using System;
using System.Windows.Forms;
using EvveRo.GALVAZA.Settings;

namespace EvveRo.RENBELIX.CustomControls
{
    /// <summary>Opens the agent choice (DSAgentConfig) of the source the form edits.</summary>
    public class AgentConfigButton : Button
    {
        public int CurrentDatasourceKey { get; set; }

        public AgentConfigButton()
        {
            Image = Properties.Resources.source_refreshagent;
            new ToolTip().SetToolTip(this, "Agent that refreshes this source");
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            using (var agentConfig = new DSAgentConfig(CurrentDatasourceKey))
                agentConfig.ShowDialog(FindForm());
        }
    }
}
