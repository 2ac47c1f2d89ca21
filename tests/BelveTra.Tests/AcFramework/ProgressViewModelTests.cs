/*
 * Checks that ProgressViewModel raises PropertyChanged for each text it accepts, ignores a null
 * status and still raises for an empty comment.
 */
using System.Collections.Generic;
using Tallenex.ProgressBar;
using Xunit;

namespace BelveTra.Tests.AcFramework
{
    public class ProgressViewModelTests
    {
        [Fact]
        public void TextsNotifyTheViewAndNullKeepsThePreviousText()
        {
            var vm = new ProgressViewModel("Work");
            var changed = new List<string>();
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            vm.StatusMessage = "1 of 3";
            // Null is expected to keep "1 of 3" and raise no event.
            vm.StatusMessage = null;
            vm.CommentsMessage = "";

            Assert.Equal("1 of 3", vm.StatusMessage);
            Assert.Equal(new[] { "StatusMessage", "CommentsMessage" }, changed);
        }
    }
}
