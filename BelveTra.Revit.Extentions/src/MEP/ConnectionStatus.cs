namespace BelveTra.Revit.Extentions.MEP
{
    /// <summary>What a pipe leads to beyond its fitting.</summary>
    public enum ConnectionStatus
    {
        Empty,
        EndingFitting,
        ConnectedToClosingFitting,
        ConnectedToFittingWithRange,
        ConnectedToFittingWithDistribution
    }
}
