/*
 * Keeps the vertical and horizontal sheet sizes and gives each a caption and an image suffix for
 * the tab that shows it. SheetDimensions can report width and length swapped after Flip(true)
 * without changing what is stored. AllowsDimensions accepts a piece that fits in either
 * orientation.
 */
using BelveTra.Utilities;
using System.Text;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.SheetingDimensions
{
    public class SheatingDimensions
    {
        public SheatingDimensions()
        {

        }
        /// <summary>
        /// Vertical settings
        /// </summary>
        public SheetDimensions Vertical
        {
            get { return vertical; }
            set { vertical = value; }
        }

        public SheetDimensions Horizontal
        {
            get { return horizontal; }
            set { horizontal = value; }
        }

        /// <summary>
        /// Vertical and Horizontal must both be non-null here, because their setters accept any
        /// value. For a part, the shorter caption key replaces the sheathing key assigned just
        /// before it.
        /// </summary>
        public void InitDisplayAttributes(bool isPart)
        {
            Horizontal.DisplayName = Ac.Mui.Localization.GetString("globalCaptionHorizontalSheating");
            if (isPart)
            {
                Horizontal.DisplayName = Ac.Mui.Localization.GetString("globalCaptionHorizontal");
            }
            

            // MouseMoveChangeImageTabBase.MouseEnter appends this as a suffix, giving for example
            // ..._2D_2.png. The empty secondary keeps the plain 3D image.
            Horizontal.DisplayImage = "2";

            Horizontal.DisplayImageSecondary = "";

            //Vertical settings
            Vertical.DisplayName = Ac.Mui.Localization.GetString("globalCaptionVerticalSheating");
            if (isPart)
            {
                Vertical.DisplayName = Ac.Mui.Localization.GetString("globalCaptionVertical");
            }


            Vertical.DisplayImage = "1";
            Vertical.DisplayImageSecondary = "";
        }

        private SheetDimensions vertical = new SheetDimensions();
        private SheetDimensions horizontal = new SheetDimensions();
    }

    /// <summary>
    /// A class that sets and gets sheating dimensions
    /// </summary>
    public class SheetDimensions : View.UiGroupCaption
    {
        public SheetDimensions()
        {

        }

        /// <summary>
        /// While flipped, the getter returns the stored length, but the setter always writes the
        /// stored width. So setting Width = 600 during a flip changes what Length returns.
        /// </summary>
        public double Width
        {
            get
            {
                if (dimensionsFliped)
                {
                    return length;
                }
                return width;
            }
            set
            {
                width = value;
            }
        }
        [XmlIgnore]
        public double Height { get; set; }
        public double Length
        {
            get
            {
                if (dimensionsFliped)
                {
                    return width;
                }
                return length;
            }
            set
            {
                length = value;
            }
        }

        /// <summary>
        /// Flips width and length values.
        /// </summary>
        internal void Flip(bool flip)
        {
            dimensionsFliped = flip;
        }

        /// <summary>
        /// Checks d1 against Length and d2 against Width, then tries the swapped pairing. With
        /// Length 2500 and Width 1250, a 1200 by 2400 piece fails the first test (2400 &gt; 1250)
        /// and passes the second. Because both pairings are tried, Flip never changes the answer.
        /// </summary>
        internal bool AllowsDimensions(double d1, double d2)
        {
            if (d1.IsLessOrEqual(Length))
            {
                if (d2.IsLessOrEqual(Width))
                {
                    return true;
                }
            }
            if (d1.IsLessOrEqual(Width))
            {
                if (d2.IsLessOrEqual(Length))
                {
                    return true;
                }
            }

            return false;
        }

        private double width = 0;
        private double length = 0;
        private bool dimensionsFliped = false;
    }
}
