/*
 * Holds one connection setting group that a part-configuration form binds to and saves as XML, and
 * decides how a split position is given. A nonzero SplitAtStudPossition takes precedence, and
 * SplitWithOffsetFromEnd counts only when the stud number is 0.
 */
using BelveTra.Utilities;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM
{
    public class PartConnectionSettings : View.UiGroupCaption
    {
        public PartConnectionSettings()
            :base()            
        {

        }

        [XmlIgnore]
        public string DisplayName { get; set; } = "";

        public double PartExtension { get; set; } = new double();
        public int SplitAtStudPossition
        {
            get { return _splitAtStudPossition; }
            // Raises the change for IsSplitWithOffsetFromEndEnabled because that property is
            // computed from this value. For example, setting 2 makes it false, and setting 0 makes
            // it true again.
            set
            {
                _splitAtStudPossition = value;
                OnPropertyChanged("IsSplitWithOffsetFromEndEnabled");
            }
        }

        public double Gap { get; set; }
        public bool BuildInPlace { get; set; }        
        public bool ConnectToLinkedWall { get; set; }        
        public bool Excluded { get; set; }        
        public double SplitWithOffsetFromEnd { get; set; } = 0.0;

        private int _splitAtStudPossition = 0;

        public bool IsSplitWithOffsetFromEndEnabled
        {
            get
            {
                return !HasPreDefinedSplitPositionByStudNumber();
            }
        }

        public bool HasPreDefinedSplitPositionByStudNumberOrOffset()
        {
            return HasPreDefinedSplitPositionByStudNumber() || HasPreDefinedSplitPositionWithOffsetFromEnd();
        }

        public bool HasPreDefinedSplitPositionByStudNumber()
        {
            // Any nonzero value, negative ones included, counts as a stud-based split.
            return SplitAtStudPossition != 0;
        }

        public bool HasPreDefinedSplitPositionWithOffsetFromEnd()
        {
            // With stud 3 and offset 500 this is false, while the by-stud-or-offset check is true;
            // with stud 0 the result depends on IsMoreAndNotEqual(0.0) for the offset.
            return !HasPreDefinedSplitPositionByStudNumber() && SplitWithOffsetFromEnd.IsMoreAndNotEqual(0.0);
        }
    }
}
