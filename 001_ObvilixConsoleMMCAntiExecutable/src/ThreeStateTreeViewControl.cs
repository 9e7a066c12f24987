using System.Windows.Forms;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Publisher tree of PublishersDlg and AddFilesPublishers: a check-box tree in which checking a
    /// node checks all its children, and a parent is checked only while all its children are.
    /// </summary>
    public class ThreeStateTreeViewControl : TreeView
    {
        private bool m_bUpdating;

        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            if (!m_bUpdating && e.Node != null)
            {
                m_bUpdating = true;
                try
                {
                    SetChildrenChecked(e.Node, e.Node.Checked);
                    UpdateParents(e.Node.Parent);
                }
                finally
                {
                    m_bUpdating = false;
                }
            }
            base.OnAfterCheck(e);
        }

        private static void SetChildrenChecked(TreeNode node, bool bChecked)
        {
            foreach (TreeNode child in node.Nodes)
            {
                child.Checked = bChecked;
                SetChildrenChecked(child, bChecked);
            }
        }

        private static void UpdateParents(TreeNode parent)
        {
            while (parent != null)
            {
                bool bAllChecked = true;
                foreach (TreeNode child in parent.Nodes)
                {
                    if (!child.Checked)
                    {
                        bAllChecked = false;
                        break;
                    }
                }
                parent.Checked = bAllChecked;
                parent = parent.Parent;
            }
        }
    }
}
