/*
 * Declares the one member every configuration must expose: a settable Name.
 */
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Config
{
    public interface IConfiguration
    {
        string Name { get; set; }
    }
}
