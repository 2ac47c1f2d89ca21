/*
 * Holds the field name, value and caption that a tree node stands for, plus a display style, and
 * copies that style onto a TreeNode. The constructors differ only in how the style is set: black
 * text, a given color on a fresh style, or an existing style object adopted as is.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify3.Classes
{
    /// <summary>
    /// The TreeNode tag which tracks the field/value/caption for a given tree
    /// used for sorting/filtering a DataSet
    /// </summary>
    public class TreeViewTag
    {
        public string FieldName;
        public object FieldValue;
        public string Caption;
        public string NodeName;
        public TreeViewNodeStyle Style = new TreeViewNodeStyle();

        public TreeViewTag()
        { }

        public TreeViewTag(string fieldName, object fieldValue, string caption=null )
        {
            FieldName = fieldName;
            FieldValue = fieldValue;
            Caption = caption;
            Style.TextColor = Color.Black;
        }

        public TreeViewTag(string fieldName, object fieldValue, string caption, Color color)
        {
            FieldName = fieldName;
            FieldValue = fieldValue;
            Caption = caption;
            Style.TextColor = color;
        }

        public TreeViewTag(string fieldName, object fieldValue, string caption, TreeViewNodeStyle nodeStyle)
        {
            FieldName = fieldName;
            FieldValue = fieldValue;
            Caption = caption;
            // The passed style is shared by reference, so later changes to it show up in every tag
            // holding it.
            Style = nodeStyle;
        }

        public void ApplyStyleToNode(TreeNode node)
        {
            if( node != null )
            {
                // If the node is not yet in a TreeView, node.TreeView is null and the bold font
                // throws; the catch then leaves only the color applied.
                try
                {
                    node.ForeColor = Style.TextColor;
                    if( Style.Bold )
                    {
                        node.NodeFont = new Font(node.TreeView.Font, FontStyle.Bold);
                        //this is a hack to force a refresh of the node
                        node.Text = node.Text;
                    }
                }
                catch { } 
            }
        }
    }
}
