namespace BelveTra.Wpf.UI.Interfaces
{
  /// <summary>
  /// A window's view model that names the help page of its view; the chrome's help button sends it.
  /// </summary>
  public interface ITooltipVM
  {
    string ViewId { get; }
  }
}
