/*
 * A join definition for trimmers that adds flags for extending into the sill or header, connecting
 * to the top plate and inserting extra studs. GetExtend chooses the sill or header flag by stud
 * type. ContainsOnlyTrimmerPosition checks whether every trimmer item in use has the given
 * position.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations
{
    public class CustomTrimmerConnection : CustomConnectionBase
    {
        private bool? _extendSill;
        private bool? _extendHeader;
        public bool ExtendSillAndHeaderIfAvailable;
        /// <summary>
        /// The getter depends only on ExtendSillAndHeaderIfAvailable; a value given to the setter
        /// is stored in _extendSill.
        /// </summary>
        public bool ExtendSill
        {
            get
            {
                if (ExtendSillAndHeaderIfAvailable)
                {
                    return true;
                }
                return false;
            }
            set
            {
                _extendSill = value;
            }
        }
        public bool ExtendHeader
        {
            get
            {
                if (ExtendSillAndHeaderIfAvailable)
                {
                    return true;
                }
                else
                {
                    // At this point the flag is false, so an unset header value becomes false and
                    // is then kept. A value set earlier is returned as it is.
                    _extendHeader ??= ExtendSillAndHeaderIfAvailable;
                    return (bool)_extendHeader;
                }
            }
            set
            {
                _extendHeader = value;
            }
        }

        public bool ConnectToTopPlateIfTrimmerToSupportHeaderJoinsWithEndPoints { get; set; } = true;

        public bool InsertSupportStudIfExtended;
        public bool InsertAdditionalStudIfExtended;

        public CustomTrimmerConnection()
        {

        }

        /// <summary>
        /// Sill studs read ExtendSill; every other stud type falls through to ExtendHeader.
        /// </summary>
        public bool GetExtend(StudType studType)
        {
            if (studType == StudType.SillStud)
            {
                return ExtendSill;
            }
            return ExtendHeader;
        }

        public bool ContainsOnlyTrimmerPosition(Frame.FrameElements.Opening.TrimmerType trimmerPosition)
        {
            try
            {
                // Only items that have trimmer data and a positive count are checked. If no item
                // qualifies, All returns true.
                return Definition.Items
                       .Where(item => item?.JoinItemDefinition?.TrimmerData != null && item.JoinItemDefinition.Count > 0)
                       .All(item => item.JoinItemDefinition.TrimmerData.TrimmerType == trimmerPosition);
            }
            catch
            {
            }
            // Reached only when the query throws, so a failure reads as false.
            return false;
        }
    }
}
