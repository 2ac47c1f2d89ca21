namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    /// <summary>
    /// A node of the top profile on its right side; Number is its index among the right nodes.
    /// </summary>
    public class TopRightProfileNode : TopProfileNode
    {
        public TopRightProfileNode()
        {
        }

        /// <summary>
        /// Each call makes a fresh GUID as the UID.
        /// </summary>
        public TopRightProfileNode(double dlr, int number)
        {
            DLR = dlr;
            Number = number;
            UID = System.Guid.NewGuid().ToString();
        }
    }
}
