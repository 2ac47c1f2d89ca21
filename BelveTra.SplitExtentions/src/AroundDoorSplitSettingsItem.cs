/*
 * Stores one group of settings: six numeric values, a From/To pair and a split type. Each property
 * reads and writes its own private backing field, with no validation, derived values or change
 * notification. The properties can therefore be set in any order.
 */
namespace BelveTra.SplitExtentions
{
    public class AroundDoorSplitSettingsItem
    {
        private double _from;
        /// <summary>
        /// From and To are stored as given. Nothing checks that From is not greater than To or that
        /// either value is non-negative.
        /// </summary>
        public double From
        {
            get => _from;
            set => _from = value;
        }
        private double _to;
        public double To
        {
            get => _to;
            set => _to = value;
        }
        private double _minHeightAbove;
        public double MinHeightAbove
        {
            get => _minHeightAbove;
            set => _minHeightAbove = value;
        }
        /// <summary>
        /// SplitType starts as ByWidth, while every double field starts at 0 until it is assigned.
        /// </summary>
        private Enums.AroundDoorSplitType _splitType = Enums.AroundDoorSplitType.ByWidth;
        public Enums.AroundDoorSplitType SplitType
        {
            get => _splitType;
            set => _splitType = value;
        }
        private double _verticalGap;
        public double VerticalGap
        {
            get => _verticalGap;
            set => _verticalGap = value;
        }
        private double _horizontalGap;
        public double HorizontalGap
        {
            get => _horizontalGap;
            set => _horizontalGap = value;
        }
        private double _topSideOffsetSupport;
        public double TopSideOffsetSupport
        {
            get => _topSideOffsetSupport;
            set => _topSideOffsetSupport = value;
        }

        private double _topSupportHeight;
        public double TopSupportHeight
        {
            get => _topSupportHeight;
            set => _topSupportHeight = value;
        }
    }
}
