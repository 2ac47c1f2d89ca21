namespace BelveTra.Revit.FramingExtensions4D.FramingJoins
{
    /// <summary>
    /// Layout of the studs at a frame end; FrameEndTypeUtils reads the stud counts and sides out of the member names.
    /// </summary>
    public enum FrameEndType
    {
        _0Y0X,
        _0Y0X0Z,
        _0Y0XMetal,
        _1Y0X,
        _1Y0XMetal,
        _1Y0XV,
        _1Y1XA,
        _1Y1XA1Y,
        _1Y1XAHECMetal,
        _1Y1XAMetal,
        _1Y1XEA,
        _1Y1XR,
        _1Y1YB1Y0X,
        _1Y1YECMetal,
        _1Y1YEMetal,
        _1Y2XS,
        _1Y2XSMetal,
        _1YSD0X,
        _2Y0X,
        _2Y1XA,
        _2YS0YMetal,
        _2YS1YEMetal,
        _2YSD0X,
        _2YSD0XMetal,
        _2YSD0XSpecial,
        _2YSD1XEA,
        _2YSDD0XSpecial,
        _2YSDDD0XSpecial,
        _3YSD0X,
        _3YSDD0X,
        _4YSDD0X,
        _CustomJoin
    }
}
