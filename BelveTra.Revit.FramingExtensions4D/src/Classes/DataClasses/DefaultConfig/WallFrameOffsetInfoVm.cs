/*
 * Holds ten RuleParameterExtended values for wall frame offsets as a bindable view model. They
 * cover a left and a right offset, plus top and bottom offsets that each have a sloped variant and
 * an IsHorizontal flag for both the plain and the sloped one. Every property reads its backing
 * field directly and writes it through the base class's SetProperty. Nothing is filled in on
 * construction, so callers assign each parameter before use.
 */
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    public class WallFrameOffsetInfoVm : BindableBase
    {
        /// <summary>
        /// These fields are set only through their properties' setters and have no initial value,
        /// so each stays null until assigned.
        /// </summary>
        private RuleParameterExtended _rpLeftOffset;
        private RuleParameterExtended _rpRightOffset;
        private RuleParameterExtended _rpBottomOffset;
        private RuleParameterExtended _rpBottomSlopedOffset;
        private RuleParameterExtended _rpBottomOffsetIsHorizontal;
        private RuleParameterExtended _rpBottomSlopedOffsetIsHorizontal;
        private RuleParameterExtended _rpTopOffset;
        private RuleParameterExtended _rpTopSlopedOffset;
        private RuleParameterExtended _rpTopOffsetIsHorizontal;
        private RuleParameterExtended _rpTopSlopedOffsetIsHorizontal;

        /// <summary>
        /// The only constructor, which leaves all ten parameters null.
        /// </summary>
        public WallFrameOffsetInfoVm()
        {
        }

        public RuleParameterExtended RpLeftOffset
        {
            get => _rpLeftOffset;
            // Each setter passes its field by ref so SetProperty can replace the stored value
            // itself.
            set => SetProperty(ref _rpLeftOffset, value);
        }

        public RuleParameterExtended RpRightOffset
        {
            get => _rpRightOffset;
            set => SetProperty(ref _rpRightOffset, value);
        }

        public RuleParameterExtended RpBottomOffset
        {
            get => _rpBottomOffset;
            set => SetProperty(ref _rpBottomOffset, value);
        }

        public RuleParameterExtended RpBottomSlopedOffset
        {
            get => _rpBottomSlopedOffset;
            set => SetProperty(ref _rpBottomSlopedOffset, value);
        }

        public RuleParameterExtended RpBottomOffsetIsHorizontal
        {
            get => _rpBottomOffsetIsHorizontal;
            set => SetProperty(ref _rpBottomOffsetIsHorizontal, value);
        }

        public RuleParameterExtended RpBottomSlopedOffsetIsHorizontal
        {
            get => _rpBottomSlopedOffsetIsHorizontal;
            set => SetProperty(ref _rpBottomSlopedOffsetIsHorizontal, value);
        }

        public RuleParameterExtended RpTopOffset
        {
            get => _rpTopOffset;
            set => SetProperty(ref _rpTopOffset, value);
        }

        public RuleParameterExtended RpTopSlopedOffset
        {
            get => _rpTopSlopedOffset;
            set => SetProperty(ref _rpTopSlopedOffset, value);
        }

        public RuleParameterExtended RpTopOffsetIsHorizontal
        {
            get => _rpTopOffsetIsHorizontal;
            set => SetProperty(ref _rpTopOffsetIsHorizontal, value);
        }

        public RuleParameterExtended RpTopSlopedOffsetIsHorizontal
        {
            get => _rpTopSlopedOffsetIsHorizontal;
            set => SetProperty(ref _rpTopSlopedOffsetIsHorizontal, value);
        }
    }
}
