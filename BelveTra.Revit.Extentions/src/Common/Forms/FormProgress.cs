using System;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Forms
{
    /// <summary>
    /// Класс формы прогресса.
    /// </summary>
    class FormProgress : Form
    {
        /// <summary>
        /// Замок.
        /// </summary>
        private static object thisLock = new object();

        /// <summary>
        /// Указатель делегата закрытия формы.
        /// </summary>
        public DelegateClose m_delegateClose;

        /// <summary>
        /// Указатель делегата инициализации прогресса.
        /// </summary>
        public DelegateProgressInit m_delegateProgressInit;

        /// <summary>
        /// Указатель делегата установки прогресса.
        /// </summary>
        public DelegateProgressNext m_delegateProgressNext;

        /// <summary>
        /// Указатель делегата установки режима маркера.
        /// </summary>
        public DelegateProgressMargue m_delegateProgressMargue;

        /// <summary>
        /// Указатель делегата статуса.
        /// </summary>
        public DelegateProgressStatus m_delegateProgressStatus;

        /// <summary>
        /// Указатель делегата комментария.
        /// </summary>
        public DelegateProgressComment m_delegateProgressComment;

        /// <summary>
        /// Делегат показа кнопки прерывания работы.
        /// </summary>
        public DelegateShowCancelButton m_delegateShowCancelButton;

        /// <summary>
        /// Делегат скрытия кнопки прерывания работы.
        /// </summary>
        public DelegateHideCancelButton m_delegateHideCancelButton;

        /// <summary>
        /// Метод для установки значений в контроллы на форме прогресса.
        /// </summary>
        /// <param name="maximum">Максимальное значение.</param>
        private void InternalProgressInit(int maximum)
        {
            Monitor.Enter(thisLock);
            ProgressBarProgress.Style = ProgressBarStyle.Continuous;
            ProgressBarProgress.Maximum = maximum;
            ProgressBarProgress.Value = 0;
            Monitor.Exit(thisLock);
        }

        /// <summary>
        /// Метод для установки значений следующего прогресса в контроллы на форме прогресса.
        /// </summary>
        private void InternalProgressNext()
        {
            Monitor.Enter(thisLock);
            // The value never passes Maximum. With Maximum 10, the eleventh call leaves the bar at
            // 10.
            if (ProgressBarProgress.Maximum > ProgressBarProgress.Value)
            {
                ProgressBarProgress.Value += 1;
            }
            Monitor.Exit(thisLock);
        }

        /// <summary>
        /// Метод для установки значений маркерного прогресса в контроллы на форме прогресса.
        /// </summary>
        private void InternalProgressMargue()
        {
            Monitor.Enter(thisLock);
            ProgressBarProgress.Style = ProgressBarStyle.Marquee;
            Monitor.Exit(thisLock);
        }

        /// <summary>
        /// Метод для установки значения статуса в контроллы на форме прогресса.
        /// </summary>
        /// <param name="text">Текст статуса.</param>
        private void InternalProgressStatus(string text)
        {
            Monitor.Enter(thisLock);
            LabelStatus.Text = text;
            Monitor.Exit(thisLock);
        }

        /// <summary>
        /// Метод для установки значения комментария в контроллы на форме прогресса.
        /// </summary>
        /// <param name="text">Текст комментария.</param>
        private void InternalProgressComment(string text)
        {
            Monitor.Enter(thisLock);
            LabelComment.Text = text;
            Monitor.Exit(thisLock);
        }

        /// <summary>
        /// Метод для закрытия формы прогресса.
        /// </summary>
        private void InternalClose()
        {
            Monitor.Enter(thisLock);
            Close();
            Dispose();
            Monitor.Exit(thisLock);
        }

        /// <summary>
        /// Метод для показа кнопки прерывания работы.
        /// </summary>
        private void InternalShowCancelButton()
        {
            Monitor.Enter(thisLock);
            this.buttonCancel.Visible = true;
            Monitor.Exit(thisLock);
        }

        /// <summary>
        /// Метод для скрытия кнопки прерывания работы.
        /// </summary>
        private void InternalHideCancelButton()
        {
            Monitor.Enter(thisLock);
            this.buttonCancel.Visible = false;
            Monitor.Exit(thisLock);
        }

        /// <summary>
        /// Заголовок формы (внутренний).
        /// </summary>
        private string m_FormTitle = "...";

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="Title">Заголовок формы.</param>
        public FormProgress(String Title)
        {
            Monitor.Enter(thisLock);
            //использует автогенерируемый код
            InitializeComponent();

            m_FormTitle = Title;
            this.Text = Title;

            LabelStatus.Text = "...";
            LabelComment.Text = "";

            // Для вызова из другого потока, определяем делегаты. Они обеспечивают потокобезопасный доступ.
            m_delegateClose = new DelegateClose(this.InternalClose);
            m_delegateProgressInit = new DelegateProgressInit(this.InternalProgressInit);
            m_delegateProgressNext = new DelegateProgressNext(this.InternalProgressNext);
            m_delegateProgressMargue = new DelegateProgressMargue(this.InternalProgressMargue);
            m_delegateProgressStatus = new DelegateProgressStatus(this.InternalProgressStatus);
            m_delegateProgressComment = new DelegateProgressComment(this.InternalProgressComment);
            m_delegateShowCancelButton = new DelegateShowCancelButton(this.InternalShowCancelButton);
            m_delegateHideCancelButton = new DelegateHideCancelButton(this.InternalHideCancelButton);
            // Localization is applied only at run time, not in the designer.
            if (!DesignMode)
            {
                Ac.Mui.Localization.SetControlsText(this);
            }

            Monitor.Exit(thisLock);
        }

        /// <summary>
        /// Событие завершения работы по требованию пользователя.
        /// </summary>
        public event EventTerminatedByUserEventHandler EventTerminatedByUser;
        public delegate void EventTerminatedByUserEventHandler();

        /// <summary>
        /// Обработчик события Load формы.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Данные о событии.</param>
        private void MuiProgressFormThreaded_Load(object sender, EventArgs e)
        {
            this.Text = m_FormTitle;
        }

        /// <summary>
        /// Обработчик события закрытия формы с блокировкой.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Данные о событии.</param>
        private void FormProgress_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Taking and releasing the lock makes closing wait until any control update already in
            // progress has finished.
            Monitor.Enter(thisLock);
            Monitor.Exit(thisLock);
        }

        /// <summary>
        /// Обработчик нажатия кнопки прерывания выполнения.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Данные о событии.</param>
        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            // Asks for confirmation first. On yes, the button is disabled so the event fires only
            // once per confirmation.
            if (System.Windows.Forms.MessageBox.Show(Ac.Mui.Localization.GetString("messageTerminateOperation"), Ac.Mui.Localization.GetString("messageBoxCaptionTerminate"), MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                this.buttonCancel.Text = Ac.Mui.Localization.GetString("buttonCancelling", "Cancelling");
                this.buttonCancel.Enabled = false;
                if (EventTerminatedByUser != null)
                {
                    EventTerminatedByUser();
                }
            }
        }

        // Форма переопределяет dispose для очистки списка компонент.
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        // Является обязательной для конструктора форм Windows Forms
        private System.ComponentModel.IContainer components;

        // Примечание: следующая процедура является обязательной для конструктора форм Windows Forms
        // Для ее изменения используйте конструктор форм Windows Form.  
        // Не изменяйте ее в редакторе исходного кода.
        internal System.Windows.Forms.Label LabelStatus;
        internal System.Windows.Forms.ProgressBar ProgressBarProgress;
        internal System.Windows.Forms.Label LabelComment;
        internal System.Windows.Forms.Button buttonCancel;
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.LabelStatus = new System.Windows.Forms.Label();
            this.ProgressBarProgress = new System.Windows.Forms.ProgressBar();
            this.LabelComment = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // LabelStatus
            // 
            this.LabelStatus.AutoSize = true;
            this.LabelStatus.Location = new System.Drawing.Point(12, 43);
            this.LabelStatus.Name = "LabelStatus";
            this.LabelStatus.Size = new System.Drawing.Size(63, 13);
            this.LabelStatus.TabIndex = 0;
            this.LabelStatus.Text = "LabelStatus";
            // 
            // ProgressBarProgress
            // 
            this.ProgressBarProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ProgressBarProgress.Location = new System.Drawing.Point(12, 61);
            this.ProgressBarProgress.Margin = new System.Windows.Forms.Padding(3, 5, 3, 5);
            this.ProgressBarProgress.Name = "ProgressBarProgress";
            this.ProgressBarProgress.Size = new System.Drawing.Size(368, 23);
            this.ProgressBarProgress.Step = 1;
            this.ProgressBarProgress.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.ProgressBarProgress.TabIndex = 2;
            // 
            // LabelComment
            // 
            this.LabelComment.AutoSize = true;
            this.LabelComment.ForeColor = System.Drawing.Color.DimGray;
            this.LabelComment.Location = new System.Drawing.Point(12, 89);
            this.LabelComment.Name = "LabelComment";
            this.LabelComment.Size = new System.Drawing.Size(77, 13);
            this.LabelComment.TabIndex = 7;
            this.LabelComment.Text = "LabelComment";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(305, 92);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Visible = false;
            this.buttonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // FormProgress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(392, 135);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.LabelComment);
            this.Controls.Add(this.LabelStatus);
            this.Controls.Add(this.ProgressBarProgress);
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Location = new System.Drawing.Point(300, 200);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormProgress";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Working...";
            this.ResumeLayout(false);
            this.PerformLayout();

        }



        public delegate void DelegateClose();
        public delegate void DelegateProgressInit(int maximum);
        public delegate void DelegateProgressNext();
        public delegate void DelegateProgressMargue();
        public delegate void DelegateProgressStatus(string text);
        public delegate void DelegateProgressComment(string text);
        public delegate void DelegateShowCancelButton();
        public delegate void DelegateHideCancelButton();
    }
}
