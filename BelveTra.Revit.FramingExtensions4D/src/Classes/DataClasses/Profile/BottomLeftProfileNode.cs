namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    /// <summary>
    /// A node of the bottom profile on its left side; Number is its index among the left nodes.
    /// </summary>
    public class BottomLeftProfileNode : BottomProfileNode
    {
        public BottomLeftProfileNode()
        {
        }

        /// <summary>
        /// Each call makes a fresh GUID as the UID.
        /// </summary>
        public BottomLeftProfileNode(double dlr, int number)
        {
            DLR = dlr;
            Number = number;
            UID = System.Guid.NewGuid().ToString();
        }
    }
}
