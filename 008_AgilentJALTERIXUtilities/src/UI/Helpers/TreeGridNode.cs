using System.Windows.Forms;

namespace Agilent.JALTERIX.Utilities.UI.Helpers
{
  /// <summary>
  /// a node of a tree grid: one row of the grid
  /// </summary>
  public class TreeGridNode : DataGridViewRow
  {
    /// <summary>
    /// index of the row that shows this node
    /// </summary>
    public int RowIndex
    {
      get { return Index; }
    }
  }
}
