using System.Windows.Forms;

namespace Agilent.JALTERIX.Utilities.UI.Helpers
{
  /// <summary>
  /// action delegate to be fired when specific state of the object is reached (collapse/expand)
  /// </summary>
  /// <param name="sender">sender of the event i.e. object control firing the action</param>
  /// <param name="e">event args</param>
  public delegate void CollapsedEventHandler(object sender, CollapsedEventArgs e);
  /// <summary>
  /// action delegate to be fired when object starts its transition to specific state of the object is reached (collapse/expand)
  /// </summary>
  /// <param name="sender">sender of the event i.e. object control firing the action</param>
  /// <param name="e">event args</param>
  public delegate void CollapsingEventHandler(object sender, CollapsingEventArgs e);
  /// <summary>
  /// action delegate to be fired when specific state of the object is reached (collapse/expand)
  /// </summary>
  /// <param name="sender">sender of the event i.e. object control firing the action</param>
  /// <param name="e">event args</param>
  public delegate void ExpandedEventHandler(object sender, ExpandedEventArgs e);
  /// <summary>
  /// action delegate to be fired when object starts its transition to specific state of the object is reached (collapse/expand)
  /// </summary>
  /// <param name="sender">sender of the event i.e. object control firing the action</param>
  /// <param name="e">event args</param>
  public delegate void ExpandingEventHandler(object sender, ExpandingEventArgs e);
}
