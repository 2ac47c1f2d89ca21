/*
 * Holds the counts of in-place rows to build from the bottom and from the top, both of which start
 * at zero.
 */
using BelveTra.ElementUtils.ReflectionUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
  public class BuildInPlaceRows
  {
    private int _numberOfRowsFromBottom = 0;
    private int _numberOfRowsFromTop = 0;
    private bool _addLastRow = true;
    
    public BuildInPlaceRows()
    {
    }

    /// <summary>
    /// Copy constructor that lets ReflectionUtils.CloneObject fill this instance from fromObject.
    /// </summary>
    public BuildInPlaceRows(BuildInPlaceRows fromObject)
    {
      ReflectionUtils.CloneObject(this, fromObject);
    }

    public int NumberOfRowsFromBottom
    {
      get => _numberOfRowsFromBottom;
      set => _numberOfRowsFromBottom = value;
    }

    public int NumberOfRowsFromTop
    {
      get => _numberOfRowsFromTop;
      set => _numberOfRowsFromTop = value;
    }
  }
}
