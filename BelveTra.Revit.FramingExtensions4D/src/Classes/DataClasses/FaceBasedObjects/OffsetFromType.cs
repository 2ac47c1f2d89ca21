namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects
{
    /// <summary>
    /// Reference from which a face-based object offset is measured.
    /// </summary>
    public enum OffsetFromType
    {
        FromLeft,
        FromRight,
        FromCenter,
        FromLeftAndRight,
        FromFrameLeft,
        FromFrameRight,
        FromExternalFlange,
        FromInternalFlange,
        FromClosedFace,
        FromOpenFace
    }
}
