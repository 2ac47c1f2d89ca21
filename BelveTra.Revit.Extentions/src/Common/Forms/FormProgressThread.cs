using System;
using System.Threading;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Forms
{
    /// <summary>
    /// Класс формы прогресса с многопоточностью.
    /// </summary>
    class FormProgressThread
    {
        /// <summary>
        /// Экземпляр формы прогресса.
        /// </summary>
        private static FormProgress m_instance;

        /// <summary>
        /// Признак прерывания работы по требованию пользователя.
        /// </summary>
        public static bool TerminatedByUser = false;

        /// <summary>
        /// Метод обработки события прерывания работы пользователем.
        /// </summary>
        private static void ProgressTerminatedByUser()
        {
            TerminatedByUser = true;
        }

        /// <summary>
        /// Метод создания и показа формы прогресса в дополнительном потоке.
        /// </summary>
        private static void MyThreadFunc()
        {
            //Form class CodeBehind;
            m_instance = new FormProgress(m_Title);
            m_instance.EventTerminatedByUser += ProgressTerminatedByUser;
            // Reading Handle forces the window handle to be created before ShowDialog. Start waits
            // for it, because Invoke needs a handle.
            IntPtr newIntPtr1 = m_instance.Handle;

            //выполнить новый дополнительный поток Form
            m_instance.ShowDialog();
        }

        /// <summary>
        /// Заголовок формы прогресса (внутренний).
        /// </summary>
        private static string m_Title = "...";

        /// <summary>
        /// Признак установки маркера. False - установка маркера не требуется.
        /// </summary>
        private static bool m_ProgressMargue = true;

        /// <summary>
        /// Максимальное значение.
        /// </summary>
        private static int m_ProgressMaximum = 0;

        /// <summary>
        /// Метод запуска формы прогресса параллельно с основным потоком.
        /// </summary>
        /// <param name="Title">Заголовок формы прогресса.</param>
        public static void Start(String Title = null)
        {
            if (Title != null)
            {
                m_Title = Title;
            }

            //Подготовить для запуска Form CodeBehind;
            Thread t1 = new Thread(new ThreadStart(MyThreadFunc));
            t1.Start();
            //ждать завершения определения экземпляра CodeBehind
            while (m_instance == null)
            {
                Thread.Sleep(100);
            }
            //Ждать завершения создания дескриптора окна
            while (!m_instance.IsHandleCreated)
            {
                Thread.Sleep(100);
            }

            // Reset only after the form is ready, so a cancel flag from an earlier run does not
            // leak into this one.
            TerminatedByUser = false;
            if (m_ProgressMargue)
            {
                ProgressMargue();
            }
            else
            {
                ProgressInit(m_ProgressMaximum);
            }
        }

        /// <summary>
        /// Метод завершения показа формы прогресса.
        /// </summary>
        public static void Finish()
        {
            if (m_instance != null)
            {
                if (m_instance.IsHandleCreated)
                {
                    try
                    {
                        m_instance.Invoke(m_instance.m_delegateClose);
                    }

                    catch (Exception)
                    {}
                }
            }

            //Удаляем экземпляр класса CodeBehind
            m_instance = null;
            TerminatedByUser = false;
        }

        /// <summary>
        /// Метод инициализации формы прогресса с заданием максимального значения.
        /// </summary>
        /// <param name="maximum">Максимальное значение.</param>
        public static void ProgressInit(int maximum)
        {
            if (m_instance != null)
            {
                if (m_instance.IsHandleCreated)
                {
                    object[] arrayObject = new object[1];
                    arrayObject[0] = maximum;

                    try
                    {
                        m_instance.Invoke(m_instance.m_delegateProgressInit, arrayObject);
                    }

                    catch (Exception)
                    {}
                }
            }

            m_ProgressMargue = false;
            m_ProgressMaximum = maximum;
        }

        /// <summary>
        /// Метод увеличения количества итераций формы прогресса на 1 шаг.
        /// </summary>
        public static void ProgressNext()
        {
            if (m_instance != null)
            {
                if (m_instance.IsHandleCreated)
                {
                    try
                    {
                        m_instance.Invoke(m_instance.m_delegateProgressNext);
                    }

                    catch (Exception)
                    { }
                }
            }
        }

        /// <summary>
        /// Метод показа формы прогресса в неопределенном режиме.
        /// </summary>
        public static void ProgressMargue()
        {
            if (m_instance != null)
            {
                if (m_instance.IsHandleCreated)
                {
                    try
                    {
                        m_instance.Invoke(m_instance.m_delegateProgressMargue);
                    }

                    catch (Exception)
                    {}
                }
            }

            m_ProgressMargue = true;
        }

        /// <summary>
        /// Метод установки текста статуса формы прогресса.
        /// </summary>
        /// <param name="text">Текст статуса.</param>
        public static void ProgressStatus(string text)
        {
            if (m_instance != null)
            {
                if (m_instance.IsHandleCreated)
                {
                    object[] arrayObject = new object[1];
                    arrayObject[0] = text;

                    try
                    {
                        m_instance.Invoke(m_instance.m_delegateProgressStatus, arrayObject);
                    }

                    catch (Exception)
                    {}
                }
            }
        }

        /// <summary>
        /// Метод установки текста статуса формы прогресса.
        /// </summary>
        /// <param name="mlCode">Код локализации.</param>
        /// <param name="defaultText">Текст статуса.</param>
        public static void ProgressStatus(string mlCode, string defaultText)
        {
            if (m_instance != null)
            {
                if (m_instance.IsHandleCreated)
                {
                    object[] arrayObject = new object[1];
                    arrayObject[0] = defaultText;
                    m_instance.Invoke(m_instance.m_delegateProgressStatus, arrayObject);
                }
            }
        }

        /// <summary>
        /// Метод установки текста комментария формы прогресса.
        /// </summary>
        /// <param name="text">Текст комментария.</param>
        public static void ProgressComment(string text)
        {
            if (m_instance != null)
            {
                if (m_instance.IsHandleCreated)
                {
                    object[] arrayObject = new object[1];
                    arrayObject[0] = text;

                    try
                    {
                        m_instance.Invoke(m_instance.m_delegateProgressComment,arrayObject);
                    }

                    catch (Exception)
                    {}
                }
            }
        }

        /// <summary>
        /// Метод показа кнопки выхода из обработки итераций.
        /// </summary>
        public static void ShowCancelButton()
        {
            if (m_instance != null)
            {
                if (m_instance.IsHandleCreated)
                {
                    try
                    {
                        m_instance.Invoke(m_instance.m_delegateShowCancelButton);
                    }

                    catch (Exception)
                    {}
                }
            }
        }

        /// <summary>
        /// Метод скрытия кнопки выхода из обработки итераций.
        /// </summary>
        public static void HideCancelButton()
        {
            if (m_instance != null)
            {
                if (m_instance.IsHandleCreated)
                {
                    try
                    {
                        m_instance.Invoke(m_instance.m_delegateHideCancelButton);
                    }

                    catch (Exception)
                    {}
                }
            }
        }
    }
}
