/*
 * Records one in-between position of a joined opening: a segment set, its join config and
 * placement flags. It offers two equality tests. Equals matches only the Left and Right item keys,
 * while IsEqualTo also requires equal flags and an equal Common key.
 */
#region Namespaces

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using System;

#endregion Namespaces

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.JoinedOpening
{
    public class InBetweenVerticalOpeningJoin : IEquatable<InBetweenVerticalOpeningJoin>
    {
        #region Public Fields

        private string _uid;

        #endregion Public Fields

        #region Public Properties

        public CommonVerticalSegmentsBetweenJoinedOpenings InBetween { get; set; }

        public JoinedOpeningConfig Config { get; set; }

        /// <summary>
        /// A new GUID string is created lazily on first read, so the value stays stable for the
        /// object's lifetime unless the setter replaces it.
        /// </summary>
        public string Uid
        {
            get
            {
                if (_uid == null)
                {
                    _uid = Guid.NewGuid().ToString();
                }
                return _uid;
            }
            set
            {
                _uid = value;
            }
        }

        public bool IsMostLeftInBetweenInJoinedOpening { get; set; }

        public bool IsMostRightInBetweenInJoinedOpening { get; set; }

        public bool InsertFromRight { get; set; }

        /// <summary>
        /// True only when insertion is from the right and this is not the leftmost in-between
        /// position.
        /// </summary>
        public bool IsFromRightReversable
        {
            get
            {
                return !IsMostLeftInBetweenInJoinedOpening && InsertFromRight;
            }
        }

        #endregion Public Properties

        #region Public Constructors

        public InBetweenVerticalOpeningJoin()
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Item keys are strings, so == compares them by value. A null other, InBetween or slot
        /// raises inside the try and yields false.
        /// </summary>
        public bool Equals(InBetweenVerticalOpeningJoin other)
        {
            try
            {
                return this.InBetween.Left.Item == other.InBetween.Left.Item && this.InBetween.Right.Item == other.InBetween.Right.Item;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Stricter than Equals: all three flags and all three item keys must match. Any null along
        /// the way also yields false.
        /// </summary>
        internal bool IsEqualTo(InBetweenVerticalOpeningJoin other)
        {
            try
            {
                if (this.IsMostLeftInBetweenInJoinedOpening == other.IsMostLeftInBetweenInJoinedOpening && this.IsMostRightInBetweenInJoinedOpening == other.IsMostRightInBetweenInJoinedOpening && this.InsertFromRight == other.InsertFromRight)
                {
                    if (this.InBetween.Left.Item == other.InBetween.Left.Item && this.InBetween.Common.Item == other.InBetween.Common.Item && this.InBetween.Right.Item == other.InBetween.Right.Item)
                    {
                        return true;
                    }
                }
            }
            catch { }

            return false;
        }

        #endregion Public Methods
    }
}
