// Stand-in for the code-protection runtime (Slps.Engine): the call through which a protected method
// runs once its licence is granted. The stand-in holds no licence, so it never runs the method and
// refuses every call, saying so.
using System;

namespace Slps.Engine.Execution.Internal
{
    public static class ExecutionServices
    {
        public static object ExecuteMethod(object instance, string methodId, string licenceId, object[] arguments, object typeArguments, object returnValue)
        {
            throw new UnauthorizedAccessException("The protected method " + methodId + " of " + instance?.GetType().FullName +
                " is not run: the code-protection stand-in holds no licence.");
        }
    }
}
