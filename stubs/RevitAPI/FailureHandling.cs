// Stand-in for the Revit host (RevitAPI): a transaction's failure handling options, which name the
// preprocessor that Revit hands the warnings of the transaction to when it is committed.
namespace Autodesk.Revit.DB
{
    public interface IFailuresPreprocessor { }

    public class FailureHandlingOptions
    {
        internal FailureHandlingOptions() { }
        private IFailuresPreprocessor _preprocessor;
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { _preprocessor = preprocessor; return this; }
        public IFailuresPreprocessor GetFailuresPreprocessor() => _preprocessor;
    }
}
