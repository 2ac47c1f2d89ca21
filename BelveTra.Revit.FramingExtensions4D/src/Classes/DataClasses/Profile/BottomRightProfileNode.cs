namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    /// <summary>
    /// A node of the bottom profile on its right side; Number is its index among the right nodes.
    /// </summary>
    public class BottomRightProfileNode : BottomProfileNode
    {
        public BottomRightProfileNode()
        {
        }

        /// <summary>
        /// Each call makes a fresh GUID as the UID.
        /// </summary>
        public BottomRightProfileNode(double dlr, int number)
        {
            DLR = dlr;
            Number = number;
            UID = System.Guid.NewGuid().ToString();
        }
    }
}
