using BelveTra.Geometry;

using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    public static class DetailsUpdaterUtils
    {
        /// <summary>
        /// Falls back step by step and never throws: FaceNormal is the default, replaced by
        /// ComputeNormal when that succeeds, then by the transformed vector when a transform is
        /// given and useTransform is true. Returns null only if reading FaceNormal itself fails.
        /// </summary>
        public static XYZ GetNormal(PlanarFace f, Transform t, bool useTransform = true)
        {
            try
            {
                var norm = f.FaceNormal;

                // The face origin's X and Y are passed as UV parameters, so this samples the
                // normal at that parameter pair; if the call throws, FaceNormal is kept.
                try { norm = f.ComputeNormal(new UV(f.Origin.X, f.Origin.Y)); }
                catch { }

                // OfVector applies rotation only, without translation, so the result stays a
                // direction. A null transform leaves the normal in face coordinates.
                if (t != null && useTransform)
                    try { norm = t.OfVector(norm); }
                    catch { }
                return norm;
            }
            catch { return null; }
        }
    }

    /// <summary>
    /// Holds one found intersection point and a flag telling the caller whether an element already
    /// created at this position must be kept.
    /// </summary>
    public class InersectionResult
    {
        public XYZ Point;

        /// <summary>
        /// Для плины назад пришла нормаль, по которой была определена уже занятость позиции. Мы не можем ее установить объектом ProjectAssemblyIsBusy.DontDeleteElementCreatedInThisPositionByOpeningProtectionBoxes,
        /// так как нужно удалить элемент, созданный в этой же призиции плиной защитной зоны, обхинания открытия, в то время как элемент, по верхней нормали которого была найдена занятость
        /// должен остаться
        /// </summary>
        public bool DoNotDeleteElementCreatedInThisPositionByOpeningProtectionBoxes;
        public InersectionResult(XYZ point, bool doNotDeleteElementCreatedInThisPositionByOpeningProtectionBoxes)
        {
            this.Point = point;
            this.DoNotDeleteElementCreatedInThisPositionByOpeningProtectionBoxes = doNotDeleteElementCreatedInThisPositionByOpeningProtectionBoxes;
        }
    }
}
