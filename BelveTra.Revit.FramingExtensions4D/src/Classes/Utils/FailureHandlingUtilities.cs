using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class FailureHandlingUtilities
    {
        /// <summary>
        /// Hands the failures of the transaction to the preprocessor when it is committed.
        /// </summary>
        public static void SetFailureHandling(ref Transaction transaction, IFailuresPreprocessor preprocessor)
        {
            var options = transaction.GetFailureHandlingOptions();
            options.SetFailuresPreprocessor(preprocessor);
            transaction.SetFailureHandlingOptions(options);
        }
    }
}
