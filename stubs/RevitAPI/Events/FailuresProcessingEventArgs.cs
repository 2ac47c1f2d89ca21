// Stand-in for the Revit host (RevitAPI): the arguments of the application's FailuresProcessing event, raised
// when a transaction with posted failures commits; a handler reads the failures and sets the result.
using System;

namespace Autodesk.Revit.DB.Events
{
    public class FailuresProcessingEventArgs : EventArgs
    {
        private readonly FailuresAccessor _failuresAccessor;
        private FailureProcessingResult _result = FailureProcessingResult.Continue;
        public FailuresProcessingEventArgs(FailuresAccessor failuresAccessor) { _failuresAccessor = failuresAccessor; }
        public FailuresAccessor GetFailuresAccessor() => _failuresAccessor;
        public void SetProcessingResult(FailureProcessingResult result) => _result = result;
        public FailureProcessingResult GetProcessingResult() => _result;
    }
}
