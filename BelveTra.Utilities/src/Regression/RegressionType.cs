/*
 * Lists the three regression forms a caller can choose: linear, logarithmic, power.
 */
namespace BelveTra.Utilities.Regression
{
    public enum RegressionType
    {
        Linear,
        Logarithmic,
        Power,
    }
}
