using Autodesk.Revit.DB;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelveTra.Utilities;
using Ac.Mui;
using Autodesk.Revit.ApplicationServices;
using BelveTra.Revit.WPFStyles.Interfaces;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.CommonControls.UI.ItemsSelection
{
    /// <summary>
    /// Command bound to a combo box's loading that triggers on-demand filling of its elements.
    /// </summary>
    internal class CmbBoxLoadedCommand : ICommand
    {
        ComboBoxRevitVM _viewModel;

        public CmbBoxLoadedCommand(ComboBoxRevitVM viewModel)
        {
            _viewModel = viewModel;
        }

        /// <summary>
        /// Hooked to CommandManager.RequerySuggested, so WPF re-queries CanExecute by itself and no
        /// manual raise is needed.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _viewModel.CanBeLoaded;
        }

        /// <summary>
        /// The parameter must be the ComboBox, since a null or other type fails on DataContext.
        /// When its DataContext implements ICmbBoxRevit, loading goes to that controller's view
        /// model instead of the one given to the constructor.
        /// </summary>
        public void Execute(object parameter)
        {
            var cmbBox = (parameter as ComboBox);
            var wController = cmbBox.DataContext as ICmbBoxRevit;
            if (wController != null)
            {
                wController.ComboBoxRevitVMDataContext.ComboRevitElements_Loaded(parameter);
            }
            else
                _viewModel.ComboRevitElements_Loaded(parameter);
        }
    }

    

    /// <summary>
    /// Bindable entry for the element drop-down. Each setter goes through SetProperty so the bound
    /// view is notified.
    /// </summary>
    public class ComboBoxRevitItemModel: BindableBase
    {
        string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        string _familyName;
        public string FamilyName
        {
            get => _familyName;
            set => SetProperty(ref _familyName, value);
        }

        System.Windows.Media.ImageSource _image;
        public System.Windows.Media.ImageSource Image
        {
            get => _image;
            set => SetProperty(ref _image, value);
        }

        System.Windows.Media.ImageSource _imageSelected;
        public System.Windows.Media.ImageSource ImageSelected
        {
            get => _imageSelected;
            set => SetProperty(ref _imageSelected, value);
        }

        bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        string _typeUid;
        public string TypeUID
        {
            get => _typeUid;
            set => SetProperty(ref _typeUid, value);
        }

        int _elementId;
        public int ElementId
        {
            get => _elementId;
            set => SetProperty(ref _elementId, value);
        }
    }
}
