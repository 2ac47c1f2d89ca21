/*
 * Window that edits a DetailOnVerticalConfig and runs Revit work for it through a static task
 * queue. Buttons add actions to the queue. The Revit Idling handler registered in the constructor
 * takes out and runs at most one action each time it fires, within the Revit API context. Closing
 * the window saves the config and removes the Idling handler.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details.AdditionalDetails
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Serialization;
    using BelveTra.ElementExtentions;
    using BelveTra.ElementUtils.SelectionFilter;
    using BelveTra.Revit.FramingExtensions4D.Classes.Library;
    using BelveTra.Revit.FramingExtensions4D.Forms;
    using BelveTra.Utilities.AppDomainUtils;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;

    public partial class DetailsOnVerticalFace : System.Windows.Window
    {
        [XmlIgnore]
        private WPF_DOC_HACk _docHolder;

        public UIDocument uiDoc;
        public DetailOnVerticalConfig C;

        /// <summary>
        /// The queue is static, so all open instances share it. Enqueue and dequeue both lock on
        /// it.
        /// </summary>
        private static Queue<System.Action> _tasks = new Queue<System.Action>();

        public static Queue<System.Action> Tasks { get => _tasks; set => _tasks = value; }

        public static void EnqueueTask(System.Action task)
        {
            lock (_tasks)
            {
                _tasks.Enqueue(task);
            }
        }
        
        public WPF_DOC_HACk DocHolder { get => _docHolder; set => _docHolder = value; }

        public DetailsOnVerticalFace(UIDocument uiDoc)
        {
            this.uiDoc = uiDoc;
            // Loads the saved settings, or the defaults, and binds the window to them.
            C = DetailOnVerticalConfig.Load(uiDoc);

            _docHolder = new WPF_DOC_HACk();
            _docHolder.ProjectDocument = uiDoc.Document;
            DataContext = C;
            InitializeComponent();
            uiDoc.Application.Idling += revitApp_Idling;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The window is hidden while the user picks in the model. SelectAndInsert shows it again
        /// when it finishes.
        /// </summary>
        private void buttonSelect_Click(object sender, RoutedEventArgs e)
        {
            EnqueueTask(() => AdditionalDetailsService.SelectAndInsert(this));
            Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// The task runs while the lock is held, so EnqueueTask calls wait until it ends.
        /// Exceptions from a task are swallowed, and the task is gone from the queue by then.
        /// </summary>
        void revitApp_Idling(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs e)
        {
            try
            {
                lock (_tasks)
                {
                    if (_tasks.Count > 0)
                    {
                        var task = _tasks.Dequeue();
                        task();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Saves the settings before unhooking Idling. Actions still in the queue are not run after
        /// that.
        /// </summary>
        private void DetailsOnVerticalFaceForm_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                C.Persist();
                uiDoc.Application.Idling -= revitApp_Idling;
            }
            catch { }
        }
    }
}
