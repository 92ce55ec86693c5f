namespace Agilent.JALTERIX.Utilities.UI
{
  /// <summary>
  /// Kind of replacement item to show (number or text)
  /// </summary>
  public enum TextOrNumberReplacementItemToShow
  {
    /// <summary>
    /// numeric replacement
    /// </summary>
    Number = 0,
    /// <summary>
    /// text replacement
    /// </summary>
    Text = 1
  }
}
