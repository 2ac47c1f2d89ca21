/*
 * Settings holder for diagonal noggings with a single placement type, which starts as None.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
  public class DiagonalNoggingSettings
  {
    private DiagonalNoggingPlacementType _placementType = DiagonalNoggingPlacementType.None;

    public DiagonalNoggingPlacementType PlacementType
    {
      get => _placementType;
      set => _placementType = value;
    }
  }
}
