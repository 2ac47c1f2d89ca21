namespace BelveTra.Common.ValueChecking.Interfaces
{
    /// <summary>
    /// Checks a value typed by the user; <see cref="CheckMessage"/> tells what is wrong.
    /// </summary>
    public interface IValueCheckForObject
    {
        string CheckMessage { get; }

        bool CheckValue(object value);
    }
}
