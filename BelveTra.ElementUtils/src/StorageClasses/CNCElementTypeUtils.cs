/*
 * Groups CNCElementType values into two categories: stud and web count as studs, plate and chord
 * count as plates, and any other value makes both methods return false.
 */
namespace BelveTra.ElementUtils.StorageClasses
{
    public static class CNCElementTypeUtils
    {
        public static bool IsStud(CNCElementType elementType)
        {
            if (elementType == CNCElementType.stud || elementType == CNCElementType.web)
                return true;

            return false;
        }

        public static bool IsPlate(CNCElementType elementType)
        {
            if (elementType == CNCElementType.plate || elementType == CNCElementType.chord)
                return true;

            return false;
        }
    }
}
