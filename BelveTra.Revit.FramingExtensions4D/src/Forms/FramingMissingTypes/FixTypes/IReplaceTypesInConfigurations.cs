using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingMissingTypes.FixTypes
{
    /// <summary>
    /// Replaces a missing type by the chosen one in a set of saved configurations and saves them.
    /// </summary>
    public interface IReplaceTypesInConfigurations
    {
        void TypeIsChangingFromTo(string fromUid, string toUid);

        void TypeIsChangingFromTo(SerializedType from, ITypeUIDAndUpdate to);

        void PersistChanges();
    }
}
