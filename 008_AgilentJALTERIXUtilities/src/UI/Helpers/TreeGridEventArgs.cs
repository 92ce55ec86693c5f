using System;

namespace Agilent.JALTERIX.Utilities.UI.Helpers
{
  /// <summary>
  /// event args of a node that has collapsed
  /// </summary>
  public class CollapsedEventArgs : EventArgs { }
  /// <summary>
  /// event args of a node that starts to collapse
  /// </summary>
  public class CollapsingEventArgs : EventArgs { }
  /// <summary>
  /// event args of a node that has expanded
  /// </summary>
  public class ExpandedEventArgs : EventArgs { }
  /// <summary>
  /// event args of a node that starts to expand
  /// </summary>
  public class ExpandingEventArgs : EventArgs { }
}
