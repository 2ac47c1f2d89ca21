// Stand-in for the Revit host (RevitAPIUI): built-in commands an add-in may post to the session.
namespace Autodesk.Revit.UI
{
    public enum PostableCommand { LoadFamilies, TransferProjectStandards, TypeProperties }

    public class RevitCommandId
    {
        public PostableCommand Command { get; }

        private RevitCommandId(PostableCommand command) { Command = command; }

        public static RevitCommandId LookupPostableCommandId(PostableCommand command) => new RevitCommandId(command);
    }

    public partial class UIApplication
    {
        /// <summary>Commands posted and not yet run by the host, in posting order.</summary>
        public System.Collections.Generic.List<RevitCommandId> PostedCommands { get; } = new System.Collections.Generic.List<RevitCommandId>();

        /// <summary>A command can be posted while a document is open and no other command waits.</summary>
        public bool CanPostCommand(RevitCommandId commandId) => commandId != null && ActiveUIDocument != null && PostedCommands.Count == 0;

        public void PostCommand(RevitCommandId commandId) => PostedCommands.Add(commandId);
    }
}
