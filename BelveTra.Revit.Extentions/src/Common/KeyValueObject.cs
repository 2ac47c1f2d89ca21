/*
 * Mutable pair of a string key and an untyped value, whose public fields can be set directly or
 * through the constructor.
 */
namespace BelveTra.Revit.Extentions.Common {
    public class KeyValueObject {
        public string Key;
        public object Value;
        public KeyValueObject() { }
        public KeyValueObject(string Key, object Value) {
            this.Key = Key;
            this.Value = Value;
        }
    }



}
