/*
 * Code-behind for a progress window. Its texts come through a ProgressViewModel set as
 * DataContext, and the bar and cancel button are driven directly through the Internal methods.
 * Each of those methods takes one static lock shared by every ProgressView, so their bodies run
 * one at a time. The lock does not switch threads, so callers still have to reach the window on
 * its dispatcher thread, as WPF controls require. A confirmed Cancel click disables the button and
 * raises EventTerminatedByUser, and the running operation stops only if a handler of that event
 * stops it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Localization = Ac.Mui.Localization;

namespace Tallenex.ProgressBar
{
    /// <summary>
    /// Логика взаимодействия для progressview.xaml
    /// </summary>
    public partial class ProgressView : INotifyPropertyChanged
    {
        /// <summary>
        /// Аргументы события, которое срабатывает при попытке отмены
        /// </summary>
        public delegate void EventTerminatedByUserEventHandler();

        /// <summary>
        /// Событие, возникающее при попытке отмены выполнения текущей операции
        /// </summary>
        public event EventTerminatedByUserEventHandler EventTerminatedByUser;

        private ProgressViewModel _vm;

        /// <summary>
        /// Объект передачи данных для ProgressView
        /// </summary>
        public ProgressViewModel ProgressVm
        {
            get { return _vm; }
            set
            {
                // A null model is ignored, so passing null to the constructor leaves _vm null and
                // DataContext null.
                if (value != null)
                {
                    _vm = value;
                    OnPropertyChanged("ProgressVm");                    
                }
            }
        }

        /// <summary>
        /// Первый конструктор
        /// </summary>
        public ProgressView(ProgressViewModel vm)
        {
            InitializeComponent();
            ProgressVm = vm;
            // DataContext points at the model so the window's bindings read its properties, and
            // text changes made through ProgressVm reach the screen through PropertyChanged.
            DataContext = ProgressVm;
        }

        #region Helpers

        /// <summary>
        /// The lock is static, so one window's calls also wait on calls made to any other
        /// ProgressView.
        /// </summary>
        private static readonly object thisLock = new object();

        /// <summary>
        /// Закрывает ProgressView
        /// </summary>
        public void InternalClose()
        {
            lock (thisLock)
            {
                Close();
            }
        }

        /// <summary>
        /// Скрывает ProgressView
        /// </summary>
        public void InternalHide()
        {
            lock (thisLock)
            {
                Hide();
            }
        }

        /// <summary>
        /// Изменяет свойства ProgressBar
        /// </summary>
        public void InternalProgressInit(int maximum)
        {
            lock (thisLock)
            {
                // Init leaves indeterminate mode and restarts from zero. With maximum 10, ten
                // InternalProgressNext calls fill the bar.
                ProgressBarProgress.IsIndeterminate = false;
                ProgressBarProgress.Maximum = maximum;
                ProgressBarProgress.Value = 0;
            }
        }

        /// <summary>
        /// Изменяет на 1 свойство Value ProgressBar
        /// </summary>
        public void InternalProgressNext()
        {
            lock (thisLock)
            {
                // The value increases only while Value + 1 does not exceed Maximum. With Maximum
                // 10 and Value 10, the call does nothing and the bar stays full.
                if (ProgressBarProgress.Maximum >= ProgressBarProgress.Value + 1)
                {
                    ProgressBarProgress.Value++;
                }
            }
        }

        /// <summary>
        /// Присваивает свойству Value ProgressBar указанное значение
        /// </summary>
        /// <param name="value">Присваиваемое значение</param>
        public void InternalProgressValue(int value)
        {
            lock (thisLock)
            {
                // Only the upper bound is checked, so with Maximum 10 a value of 12 is ignored and
                // the old value stays. A negative value passes the check, and the ProgressBar
                // coerces it to its Minimum.
                if (ProgressBarProgress.Maximum >= value)
                {
                    ProgressBarProgress.Value = value;
                }
            }
        }

        /// <summary>
        /// Вводит ProgressBar в режим визуальной анимации
        /// </summary>
        public void InternalProgressMargue()
        {
            lock (thisLock)
            {
                // Maximum and Value are left untouched, so calling InternalProgressInit again is
                // what returns the bar to a determinate display.
                ProgressBarProgress.IsIndeterminate = true;
            }
        }

        /// <summary>
        /// Изменяет свойство Text tbStatus
        /// </summary>
        public void InternalProgressStatus(string text)
        {
            lock (thisLock)
            {
                // The model ignores null, so passing null here leaves the current text on screen.
                ProgressVm.StatusMessage = text;
            }
        }

        /// <summary>
        /// Изменяет свойство Text tbTitle
        /// </summary>
        public void InternalProgressTitle(string text)
        {
            lock (thisLock)
            {
                ProgressVm.Title = text;
            }
        }

        /// <summary>
        /// Изменяет свойство Text tbComments
        /// </summary>
        public void InternalProgressComment(string text)
        {
            lock (thisLock)
            {
                ProgressVm.CommentsMessage = text;
            }
        }

        /// <summary>
        /// Делает доступной кнопку Cancel, и сбрасывает её текстовое оформление
        /// на "по умолчанию"
        /// </summary>
        public void InternalResetCancelButton()
        {
            lock (thisLock)
            {
                // Reset restores the caption and enabled state changed by a confirmed cancel, but
                // leaves visibility as it was.
                ButtonCancel.Text = _captionCancel;
                ButtonCancelBorder.IsEnabled = true;
            }
        }

        /// <summary>
        /// Делает доступной для восприятия кнопку Cancel
        /// </summary>
        public void InternalShowCancelButton()
        {
            lock (thisLock)
            {
                ButtonCancel.Text = _captionCancel;
                ButtonCancelBorder.Visibility = Visibility.Visible;
                ButtonCancelBorder.IsEnabled = true;
            }

        }

        /// <summary>
        /// Делает кнопку Cancel невидимой для пользователя
        /// </summary>
        public void InternalHideCancelButton()
        {
            lock (thisLock)
            {
                ButtonCancel.Text = _captionCancel;
                // Hidden keeps the button's layout space. It is also re-enabled so a later
                // InternalShowCancelButton finds it usable.
                ButtonCancelBorder.Visibility = Visibility.Hidden;
                ButtonCancelBorder.IsEnabled = true;
            }

        }

        #endregion

        #region Controls

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from the dialog, the button updates or an EventTerminatedByUser
            // handler is swallowed here.
            try
            {
                // Only Yes continues. No leaves the button enabled with its caption unchanged.
                if (MessageBox.Show(
                    _captionCancelCurrentOperation, 
                    _captionCanceling, 
                    MessageBoxButton.YesNo, 
                    MessageBoxImage.Question
                ) == MessageBoxResult.Yes)
                {
                    // Disabling the button before raising the event stops a second click from
                    // asking again while handlers run. The handlers run synchronously on the UI
                    // thread.
                    ButtonCancel.Text = _captionButtonCanceling;
                    ButtonCancelBorder.IsEnabled = false;                    
                    EventTerminatedByUser?.Invoke();
                }
            }
            catch {}
        }

        #endregion

        #region Localization

        /// <summary>
        /// Field initializers look up the captions once per window, before the constructor body
        /// runs.
        /// </summary>
        private readonly string _captionCancel = Localization.GetString("captionCancel");
        private readonly string _captionCanceling = Localization.GetString("captionCanceling");
        private readonly string _captionButtonCanceling = Localization.GetString("captionButtonCanceling");
        private readonly string _captionCancelCurrentOperation = Localization.GetString("captionCancelCurrentOperation");

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(propertyName));
        }        

        #endregion

        private void ProgressView_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseLeftButtonDown(e);
                // DragMove throws when the left button is not pressed, and the empty catch below
                // absorbs that.
                DragMove();
            }
            catch {
            }
        }
    }            
}
