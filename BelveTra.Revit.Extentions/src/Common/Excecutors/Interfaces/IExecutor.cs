namespace BelveTra.Revit.Extentions.Common.Excecutors.Interfaces
{
    /// <summary>Runs tasks where the host allows (at once, or queued for a modeless window).</summary>
    public interface IExecutor<T>
    {
        void Execute(T task);
    }
}
