using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging
{
    /// <summary>
    /// An array of single vertical noggings set "as stud spacing and offset" is laid out like the
    /// frame's studs: the first nogging at the studs' first spacing from the left side of the
    /// frame (plus the array's additional side offset), the others at the stud spacing. Other
    /// arrays keep their own offset and spacing.
    /// </summary>
    public class FirstNoggingSpacingAsStud
    {
        private readonly TotalFrame _frame;
        private readonly ArrayNoggings _array;
        private double _standardSpacing;

        public FirstNoggingSpacingAsStud(NoggingsManager nm, TotalFrame frame, Document doc, ArrayNoggings array, double spacing)
        {
            _frame = frame;
            _array = array;
            _standardSpacing = spacing;
        }

        public bool IsActive()
        {
            return _array?.AsStudSpacingAndOffset == true && _frame?.CommonWallFrameInfo != null;
        }

        /// <summary>
        /// The offset of the first nogging from the start of the array.
        /// </summary>
        public double RecalculateOffset(double offset)
        {
            if (!IsActive()) return offset;

            return _frame.CommonWallFrameInfo.DGL1 + _frame.GetSideOffset(FrameSide.Left) + offset;
        }

        public void SetStandardSpacing(double spacing)
        {
            _standardSpacing = spacing;
        }

        /// <summary>
        /// The step from the first row to the second; arrayOffset is the array's own offset, which
        /// the stud layout replaces.
        /// </summary>
        public double GetFirstSpacing(double arrayOffset)
        {
            return GetStandardSpacing();
        }

        public double GetStandardSpacing()
        {
            return IsActive() ? _frame.CommonWallFrameInfo.SPLM : _standardSpacing;
        }

        /// <summary>
        /// Called with the noggings of the first row once it is placed; the stud layout steps from
        /// the planned position, not from where the row was placed, so nothing is kept.
        /// </summary>
        public void FirstRowAdded(List<HorizontalFrameSegment> firstRow)
        {
        }

        /// <summary>
        /// In stud mode the array's own offset does not apply, only its additional side offset.
        /// </summary>
        public static double FixOffset(NoggingsManager nm, ArrayNoggings arrayNoggings, double offset)
        {
            return arrayNoggings?.AsStudSpacingAndOffset == true ? arrayNoggings.AttachToSideAdditionalOffset : offset;
        }
    }
}
