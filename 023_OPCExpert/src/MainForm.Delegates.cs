/*
 * Declares delegate signatures and the eFocused enumeration as nested members of MainForm.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Resources.Modals;
using CommonInterfaces.Modals;

namespace OPCExpert
{
public partial class MainForm : Form
{
    #region BEGIN - Public delegate instantiations
    public delegate void delvoidstringCustomProgressBar(string s, CustomProgressBar c);
    public delegate void delvoidstringCustomProgressBarListTrend(string s, CustomProgressBar c, List<TrendValue> t);
    public delegate void delvoidvoid();
    #endregion
    #region BEGIN - Public enumerations
    /// <summary>
    /// Names the three panes that can hold focus: the left tree, the item list view and the right
    /// tree.
    /// </summary>
    public enum eFocused
    {
        LeftTree,
        ItemListView,
        RightTree
    }
    #endregion
}
}
