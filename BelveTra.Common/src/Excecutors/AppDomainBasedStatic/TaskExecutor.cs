using System;

namespace BelveTra.Common.Excecutors.AppDomainBasedStatic
{
    /// <summary>
    /// Keeps, per name, the executor a modeless window registered in the application domain
    /// (e.g. a queue emptied in Revit's Idling handler, where the API may be used), so that code in
    /// any assembly can hand tasks to it.
    /// </summary>
    public static class TaskExecutor
    {
        public static void SetModellesTaskExecutor(Action<Action> taskExecutor, string modelessDomainName)
        {
            AppDomain.CurrentDomain.SetData(modelessDomainName, taskExecutor);
        }

        /// <summary>
        /// The executor registered under the name, or null.
        /// </summary>
        public static Action<Action> GetModellesTaskExecutor(string modelessDomainName)
        {
            return string.IsNullOrEmpty(modelessDomainName) ? null : AppDomain.CurrentDomain.GetData(modelessDomainName) as Action<Action>;
        }

        /// <summary>
        /// Hands the task to the executor registered under the name; with none (modal use) the task
        /// runs at once.
        /// </summary>
        public static void ExecuteTaskModalOrModless(Action task, string modelessDomainName = "BelveTra.Revit.Extentions.Modeless_Task_Executor")
        {
            var executor = GetModellesTaskExecutor(modelessDomainName);
            if (executor != null)
                executor(task);
            else
                task();
        }
    }
}
