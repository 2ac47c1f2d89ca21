namespace BelveTra.Revit.FramingDimensioning.Common.Factories
{
    public interface IFactory<T, THelper>
    {
        T Create(THelper helper);
    }

    /// <summary>
    /// Factory by three helpers; Create takes the second helper type first, as the strategy
    /// factories are called (view type, details, side).
    /// </summary>
    public interface IFactory<T, THelper1, THelper2, THelper3>
    {
        T Create(THelper2 helper2, THelper1 helper1, THelper3 helper3);
    }
}
