/*
 * Extension predicates that group FrameLayerType values into families of roles. IsFraming is the
 * widest group: Frame, Batting, both siding kinds, Nailer and WoodLog, plus the SecondaryFrame and
 * Paneling values that it takes from IsSecomdaryFrame.
 */
namespace BelveTra.Revit.FramingExtensions4D.Frame.Layers
{
  public static class FrameLayerTypeUtils
  {
    public static bool IsSheathing(this FrameLayerType flt)
    {
      return flt == FrameLayerType.Sheeting || flt == FrameLayerType.Sheeting2;
    }


    public static bool IsSiding(this FrameLayerType flt)
    {
      return flt == FrameLayerType.VerticalSiding || flt == FrameLayerType.Siding;
    }


    /// <summary>
    /// Not an extension method. Matches only SecondaryFrame, while IsSecomdaryFrame also accepts
    /// Paneling.
    /// </summary>
    public static bool IsSecomdaryFrameSingle(FrameLayerType flt)
    {
      return flt == FrameLayerType.SecondaryFrame;
    }


    public static bool IsSecomdaryFrame(this FrameLayerType flt)
    {
      return flt == FrameLayerType.SecondaryFrame || flt == FrameLayerType.Paneling;
    }


    public static bool IsPaneling(this FrameLayerType flt)
    {
      return flt == FrameLayerType.Paneling;
    }


    public static bool IsSheathingOrPaneling(this FrameLayerType flt)
    {
      return IsSheathing(flt) || IsPaneling(flt);
    }

    /// <summary>
    /// Returns false for INVALID, Sheeting, Sheeting2, OtherMaterial, NotSet and Standart.
    /// </summary>
    internal static bool IsFraming(this FrameLayerType flt)
    {

      switch (flt)
      {
        case FrameLayerType.Frame:
        case FrameLayerType.Batting:
        case FrameLayerType.Siding:
        case FrameLayerType.VerticalSiding:
        case FrameLayerType.Nailer:
        case FrameLayerType.WoodLog:
          return true;

        default:
          {
            return IsSecomdaryFrame(flt);
          }
      }

    }
  }
}
