// Stand-in for the Revit host (RevitAPI): the Autodesk.Revit.Exceptions the host throws and callers catch.
namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException() { }
        public ApplicationException(string message) : base(message) { }
    }
    /// <summary>
    /// Here this and InvalidOperationException derive from their System namesakes; in Revit both
    /// derive from its own ApplicationException.
    /// </summary>
    public class ArgumentException : System.ArgumentException
    {
        public ArgumentException() { }
        public ArgumentException(string message) : base(message) { }
    }
    public class ArgumentsInconsistentException : ArgumentException
    {
        public ArgumentsInconsistentException(string message) : base(message) { }
    }
    public class InvalidOperationException : System.InvalidOperationException
    {
        public InvalidOperationException() { }
        public InvalidOperationException(string message) : base(message) { }
    }
    public class InternalException : ApplicationException
    {
        public InternalException(string message) : base(message) { }
    }
    public class OperationCanceledException : System.OperationCanceledException
    {
        public OperationCanceledException() { }
        public OperationCanceledException(string message) : base(message) { }
    }
}
