namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple.PlacementDataCalculationStrategies {
    /// <summary>
    /// Works out the cripple placement for a cripple zone of the given length.
    /// </summary>
    public interface ICalculateCrippleData {
        CripplePlacementData CalculateTopCrippleData(double length);
    }
}
