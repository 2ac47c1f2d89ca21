/*
 * Pairs a stored DataStorage-and-entity record with the value decoded from it, so callers can work
 * with the data and still reach the storage element that holds it. The constructor sets both
 * parts, and the properties can replace either.
 */
using BelveTra.ElementUtils.PersistanceUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.HipValley
{
    public class DataStorageAndEntityAndValue<T>
    {
        private DataStorageAndEntity _dataStorageAndEntity;
        private T _value;

        public DataStorageAndEntity StorageAndEntity
        {
            get { return _dataStorageAndEntity; }
            set { _dataStorageAndEntity = value; }
        }

        public T Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public DataStorageAndEntityAndValue(DataStorageAndEntity dataStorageAndEntity, T value)
        {
            this._dataStorageAndEntity = dataStorageAndEntity;
            _value = value;
        }
    }
}
