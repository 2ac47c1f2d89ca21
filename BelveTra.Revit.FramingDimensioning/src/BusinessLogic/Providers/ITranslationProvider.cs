/*
 * Contract that turns a string key into a value typed only as object.
 */
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers
{
    public interface ITranslationProvider
    {
        object Translate(string key);
    }
}
