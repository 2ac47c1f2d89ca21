/*
 * Holds bindable text note placement settings: the position relative to the dimension line, an
 * offset, and two switches that choose between creating text notes and creating tags. Turning
 * either switch on turns the other off, but both may be off. The underline flag is computed from
 * the position type and is not serialized. Defaults are CenterToLine, offset 0, text notes on and
 * tags off.
 */
using BelveTra.Revit.WPFStyles.Base;
using System.Xml.Serialization;

namespace BelveTra.WorkshopDrawings.TextNote
{
    public class TextNoteGeneralSettingsBase : BindableBase
    {
        double _offset = 0;

        public TextNoteGeneralSettingsBase()
        {
        }

        TextNotePosition _textNotePositionType = TextNotePosition.CenterToLine;
        public TextNotePosition TextNotePositionType
        {
            get { return _textNotePositionType; }
            set 
            { 
                // IsTextNoteUnderlined is computed from this value, so its change must be
                // announced here as well, or bindings to it would go stale.
                SetProperty(ref _textNotePositionType, value);
                OnPropertyChanged("IsTextNoteUnderlined");
            }
        }

        bool _createTextNotes = true;
        public bool CreateTextNotes
        {
            get { return _createTextNotes; }
            set
            {
                SetProperty(ref _createTextNotes, value);
                //only one can be selected
                if (value == true)
                {
                    // Clearing CreateTags runs its setter with false, which skips its own
                    // exclusivity branch, so the two setters do not call each other in a loop.
                    if (CreateTags == true)
                    {
                        CreateTags = false;
                    }
                }
            }
        }

        public double Offset
        {
            get { return _offset; }
            set { SetProperty(ref _offset, value); }
        }

        bool _createTags;
        public bool CreateTags
        {
            get { return _createTags; }
            set
            {
                SetProperty(ref _createTags, value);
                //only one can be selected
                if (value == true)
                {
                    if (CreateTextNotes == true)
                    {
                        CreateTextNotes = false;
                    }
                }
            }
        }

        /// <summary>
        /// This is true only for AboveLine. It has no setter, and XmlIgnore keeps it out of the
        /// saved settings.
        /// </summary>
        [XmlIgnore]
        public bool IsTextNoteUnderlined
        {
            get
            {
                return TextNotePositionType == TextNotePosition.AboveLine;
            }
        }
    }
}
