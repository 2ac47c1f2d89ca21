/*
 * Holds one bool in a mutable object, false unless the constructor sets it.
 */
namespace BelveTra.Utilities.StorageClasses
{
    public class BooleanValue
    {
        public bool Value = false;

        public BooleanValue()
            :base()
        {}

        public BooleanValue(bool value)
            : base()
        { Value = value; } 
    }
}
