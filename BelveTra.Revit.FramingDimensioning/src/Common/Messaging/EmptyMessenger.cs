/*
 * Silent messenger: messages and errors are dropped and every question is answered No, so callers
 * take their negative branch.
 */
namespace BelveTra.Revit.FramingDimensioning.Common.Messaging
{
    public class EmptyMessenger : IMessenger
    {
        public bool AskQuestion(string text, string caption)
        {
            return false;
        }

        public void ShowError(string text, string caption)
        {
            //Do nothing
        }

        public void ShowMessage(string text, string caption)
        {
            //Do nothing
        }
    }
}
