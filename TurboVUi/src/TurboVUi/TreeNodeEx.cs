/*
 * A TreeNode carrying one extra untyped object in its control field.
 */
using System.Windows.Forms;

namespace TurboVUi
{
    public class TreeNodeEx : TreeNode
    {
        public object control;       
    }
}
