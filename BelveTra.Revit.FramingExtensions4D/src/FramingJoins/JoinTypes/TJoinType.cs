namespace BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes
{
    /// <summary>
    /// Layout of the studs where a wall meets another in a T-join; TJoinTypeUtilities reads it out of the member names.
    /// </summary>
    public enum TJoinType
    {
        T0Y0X0Z,
        T0Y0X0ZMetal,
        T0Y1XSA,
        T1YC0X0Z,
        T1YEL1XSA,
        T1YELC1XSA0ZMetal,
        T1YER1XSA,
        T1YERC1XSA0ZMetal,
        T2Y0XS0Y0Z,
        T2YAT1XSA,
        T2YE0X0Y0Z,
        T2YE0X0Y0ZMetal,
        T2YE1XSA,
        T2YE1XSAMetal,
        T2YE2XSA,
        T2YEC0X0Y0ZMetal,
        T2YELR1XSA,
        T2YP0X1ZB,
        T2YS0X0Z0Metal,
        T2YSD1XSA,
        T2YSD1XSAB,
        T2YSDB0XSAMetal,
        T2YSDB1XSAMetal,
        _CustomJoin
    }
}
