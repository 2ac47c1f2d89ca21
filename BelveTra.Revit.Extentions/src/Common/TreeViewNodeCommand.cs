/*
 * Serializable carrier pairing a TreeViewNodeCommandType with an untyped value; the constructor
 * copies the ref argument's current value and never writes back to it.
 */
namespace BelveTra.Revit.Extentions.Common {
    [System.Serializable()]
    public class TreeViewNodeCommand {
        public TreeViewNodeCommandType Type;
        public object                  Value;

        public TreeViewNodeCommand(TreeViewNodeCommandType oType,
                                   ref object              oValue) {
            Type  = oType;
            Value = oValue;
        }

        public TreeViewNodeCommand() { }
    }
}
