/*
 * Contract for showing messages and errors, and for asking a question whose answer comes back as a
 * bool.
 */
namespace BelveTra.Revit.FramingDimensioning.Common.Messaging
{
    public interface IMessenger
    {
        void ShowMessage(string text, string caption);
        void ShowError(string text, string caption);
        bool AskQuestion(string text, string caption);
    }
}
