/*
 * Checks two static services. TaskExecutor runs a task at once unless a modeless executor is
 * registered under the given name. ConfigurableWindowSettings saves a window's position, size and
 * expanded state to a file and reads them back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using BelveTra.Common.Excecutors.AppDomainBasedStatic;
using BelveTra.Common.UI;
using BelveTra.Utilities.AppDomainUtils;
using Xunit;

namespace BelveTra.Tests.Common
{
    public class ExecutorAndWindowSettingsTests
    {
        [Fact]
        public void TaskGoesToTheRegisteredModelessExecutorElseRunsAtOnce()
        {
            // Registrations are held statically, so a fresh GUID name keeps this test from meeting
            // an executor set by another test.
            string name = Guid.NewGuid().ToString();
            var queue = new List<Action>();
            int runs = 0;

            TaskExecutor.ExecuteTaskModalOrModless(() => runs++, name);
            Assert.Equal(1, runs);

            TaskExecutor.SetModellesTaskExecutor(queue.Add, name);
            // With an executor registered, the task is only queued, so runs stays at 1 until the
            // queue is drained.
            TaskExecutor.ExecuteTaskModalOrModless(() => runs++, name);
            Assert.Equal(1, runs);
            queue.ForEach(task => task());
            Assert.Equal(2, runs);
        }

        [Fact]
        public void WindowSettingsAreSavedAndReadBackAndMissingOnesGiveNull()
        {
            string file = Guid.NewGuid().ToString("N") + ".xml";
            // A random file name guarantees no settings exist yet, so Get gives null.
            Assert.Null(ConfigurableWindowSettings.Get(file));
            try
            {
                new ConfigurableWindowSettings { WindowLocation = new Point(10, 20), WindowSize = new Size(300, 200), IsExpanded = true }.Pesisit(file);
                var read = ConfigurableWindowSettings.Get(file);
                Assert.Equal(new Point(10, 20), read.WindowLocation);
                Assert.Equal(new Size(300, 200), read.WindowSize);
                Assert.True(read.IsExpanded);
            }
            finally
            {
                // Pesisit writes into the Tool Settings folder under application data, so the file
                // is deleted from there.
                File.Delete(Path.Combine(ApplicationData.GetFolderInApplicationDataAndToolFolder("Tool Settings"), file));
            }
        }
    }
}
