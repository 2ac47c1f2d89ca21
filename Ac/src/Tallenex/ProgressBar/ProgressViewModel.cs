/*
 * Holds the three texts a progress window shows (title, status and comments) and raises
 * PropertyChanged after each accepted change so bound controls refresh. Each setter ignores null
 * and keeps the previous text. The title starts as "..." and the constructor assigns through the
 * Title setter, so a null title leaves that default in place.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Tallenex.ProgressBar
{
    public class ProgressViewModel : INotifyPropertyChanged
    {
        #region Properties
        public string Title
        {
            get { return _title; }
            set
            {
                // Because null is dropped without a notification, a setter cannot clear the text
                // to null, but an empty string is accepted and does clear it.
                if (value != null)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        public string StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                if (value != null)
                {
                    _statusMessage = value;
                    OnPropertyChanged("StatusMessage");
                }
            }
        }

        public string CommentsMessage
        {
            get { return _commentsMessage; }
            set
            {
                if (value != null)
                {
                    _commentsMessage = value;
                    OnPropertyChanged("CommentsMessage");
                }
            }
        }
        #endregion

        #region Ctors        
        public ProgressViewModel(string title)
        {
            Title = title;
        }        
        #endregion

        #region Fields

        private string _statusMessage;
        private string _commentsMessage;
        private string _title = "...";        

        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters pass explicit names, which take the place of the CallerMemberName default. A
        /// call with no argument reports the name of the calling member.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion        
    }
}
