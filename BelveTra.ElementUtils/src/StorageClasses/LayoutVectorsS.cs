namespace BelveTra.ElementUtils.StorageClasses
{
    using Autodesk.Revit.DB;

    /// <summary>
    /// Store vectors of corresponding side of Layout and Ref. planes.
    /// </summary>
    public class LayoutVectorsS
    {
        #region Propertes

        /// <summary>
        /// Vector along Layout plane - started from side.
        /// </summary>
        public XYZPoint LRV { get; set; }

        /// <summary>
        /// Vector from layout plane to reference plane - started from side.
        /// </summary>
        public XYZPoint BTV { get; set; }

        /// <summary>
        /// Normal vector directed to Layout plane - started from side.
        /// </summary>
        public XYZPoint NV { get; set; }

        #endregion Propertes

        #region ctors

        /// <summary>
        /// Leaves all three vectors null.
        /// </summary>
        public LayoutVectorsS()
        {
        }

        /// <summary>
        /// All three vectors must be non-null, since each is wrapped at once.
        /// </summary>
        public LayoutVectorsS(XYZ lr, XYZ bt, XYZ n)
        {
            this.LRV = new XYZPoint(lr);
            this.BTV = new XYZPoint(bt);
            this.NV = new XYZPoint(n);
        }

        #endregion ctors
    }
}
