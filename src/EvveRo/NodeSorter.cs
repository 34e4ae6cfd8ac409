using System;
using System.Collections;
using System.Windows.Forms;

namespace EvveRo
{
    /// <summary>
    /// Orders the nodes of a TreeView by their text, ignoring case (TreeView.TreeViewNodeSorter).
    /// </summary>
    public class NodeSorter : IComparer
    {
        public int Compare(object x, object y)
        {
            return string.Compare((x as TreeNode)?.Text, (y as TreeNode)?.Text, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
