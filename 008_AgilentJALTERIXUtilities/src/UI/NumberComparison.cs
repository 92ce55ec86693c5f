using System;

namespace Agilent.JALTERIX.Utilities.UI
{
  /// <summary>
  /// Comparison operators available for numeric comparisons
  /// </summary>
  public enum NumberComparison
  {
    /// <summary>
    /// ==
    /// </summary>
    Equal = 0,
    /// <summary>
    /// &gt;=
    /// </summary>
    EqualOrGreater = 1,
    /// <summary>
    /// &lt;=
    /// </summary>
    EqualOrLess = 2,
    /// <summary>
    /// &gt;
    /// </summary>
    Greater = 3,
    /// <summary>
    /// &lt;
    /// </summary>
    Less = 4
  }
}
