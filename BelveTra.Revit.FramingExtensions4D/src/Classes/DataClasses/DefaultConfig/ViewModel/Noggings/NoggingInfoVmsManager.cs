/*
 * Keeps the nogging block view models of one tree node and passes rule-parameter operations to
 * each of them, swallowing any exception. It also serves as the drag-and-drop handler for the
 * tree. After a drop, it writes the tree's order into each view model's OrderNumber, rebuilds the
 * view-model list in that order, re-sorts the matching configuration or frame manager lists by the
 * same number, and renumbers the view models from 1. SetTreeNode must run before any drop, because
 * the resort steps read the stored tree node, config and frame.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using DragDrop = GongSolutions.Wpf.DragDrop.DragDrop;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
  public class NoggingInfoVmsManager : DefaultDropHandler
  {
    private NameIRuleParameterProviderExtended _treeNodeData;
    private DefaultFrameInfo _defaultsFrameInfo;
    private TotalFrame _frame;
    /// <summary>
    /// ResortViewModel assigns a new collection to this field, so any holder of the previous
    /// instance keeps that instance and its old order.
    /// </summary>
    public ObservableCollection<NoggingBlockVm> ViewModels = new ObservableCollection<NoggingBlockVm>();

    public NoggingInfoVmsManager()
    {
    }

    public void Add(NoggingBlockVm noggingVmModel)
    {
      ViewModels.Add(noggingVmModel);
    }

    public void CreateRuleParameters(Document doc, string lengthFormat, BeamTypesCahce beamCache, ConfigurationType ct, StructuralMaterialType mt)
    {
      try
      {
        ViewModels.ForEachExt(x => x.CreateRuleParameters(doc, lengthFormat, beamCache, ct, mt));
      }
      catch
      {
        // ignored
      }
    }

    public void UpdateFromRuleParameters(Document doc)
    {
      try
      {
        ViewModels.ForEachExt(x => x.UpdateFromRuleParameters(doc));
      }
      catch
      {
        // ignored
      }
    }

    public void RaisePropertyChanged(string propertyName)
    {
      try
      {
        foreach (NoggingBlockVm vm in ViewModels)
        {
          // vm?. skips null entries. Only view models that own a parameter named propertyName are
          // notified.
          RuleParameterExtended p = vm?.RuleParameters.FindParameter(propertyName);
          if (p != null)
            vm.PropertyChangedMy(p, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
      }
      catch
      {
        // ignored
      }
    }

    public void SetNoggings(Document doc, BeamTypesCahce beamCache, ConfigurationType ct, StructuralMaterialType mt)
    {
      try
      {
        // Rebuilds every block's rule parameters with an empty length format, then raises
        // insertNoggings_Rule so that listeners on that parameter refresh.
        CreateRuleParameters(doc, "", beamCache, ct, mt);
        RaisePropertyChanged("insertNoggings_Rule");
      }
      catch
      {
        // ignored
      }
    }

    public void ExecuteOnRuleParameters(Action<NoggingBlockVm> actionToExecute)
    {
      try
      {
        ViewModels.ForEachExt(actionToExecute);
      }
      catch
      {
        // ignored
      }
    }

    /// <summary>
    /// Switches drag source and drop target on or off, then registers this manager as drop handler.
    /// As a result, this manager is the handler after the call whether enable is true or false.
    /// </summary>
    public void EnableDisableDragDropOrdering222(UIElement tree, bool enable)
    {
      EnableDisableDragDropOrdering(tree, enable);
      
      DragDrop.SetDropHandler(tree, this);
    }

    void OnDrop(object sender, DragEventArgs e)
    {
      ResortViewModel();
      ResortConfig();
      ReIndex();
    }

    /// <summary>
    /// When disabling, the tree's handler is reset to a plain DefaultDropHandler.
    /// </summary>
    public static void EnableDisableDragDropOrdering(UIElement tree, bool enable)
    {
      DragDrop.SetIsDragSource(tree, enable);
      DragDrop.SetIsDropTarget(tree, enable);
      if (!enable)
      {
        DragDrop.SetDropHandler(tree, new DefaultDropHandler());
      }
    }

    /// <summary>
    /// base.Drop carries out the library's default move first. The next three steps must run in
    /// this order: ResortConfig sorts by the OrderNumber values that ResortViewModel writes, and
    /// ReIndex numbers the list that has just been rebuilt.
    /// </summary>
    public override void Drop(IDropInfo dropInfo)
    {
      base.Drop(dropInfo);
      ResortViewModel();
      ResortConfig();
      ReIndex();
    }

    /// <summary>
    /// Numbers the view models 1, 2, 3 and so on through SetIndex, in current list order.
    /// </summary>
    private void ReIndex()
    {
      try
      {
        var indexer = 1;
        foreach (var vm in ViewModels)
        {
          vm.SetIndex(indexer++);
        }
      }
      catch
      {
        // ignored
      }
    }

    /// <summary>
    /// Each provider's position in _treeNodeData.RuleParamProvider, counted from 1, becomes the
    /// OrderNumber of the view model that is the same object. For example, providers [B, A] give B
    /// order 1 and A order 2, so the list becomes B, A. A provider with no matching view model
    /// still advances the counter.
    /// </summary>
    private void ResortViewModel()
    {
      try
      {
        var i = 1;
        foreach (IRuleParameterExtendedProvider provider in _treeNodeData.RuleParamProvider)
        {
          for (var j = 0; j < ViewModels.Count; j++)
          {
            if (ViewModels[j] == provider)
            {
              if (ViewModels[j].NoggingSettings != null)
              {
                ViewModels[j].NoggingSettings.OrderNumber = i;
              }

              break;
            }
          }

          i++;
        }

        // If any view model has null NoggingSettings this line throws, and the catch leaves
        // ViewModels unsorted.
        ViewModels = new ObservableCollection<NoggingBlockVm>(ViewModels.OrderBy(x => x.NoggingSettings.OrderNumber));
        return;
      }
      catch
      {
        // ignored
      }
    }

    /// <summary>
    /// Each overload stores the tree node plus one source, either the config or the frame, and
    /// leaves the other field untouched.
    /// </summary>
    public void SetTreeNode(NameIRuleParameterProviderExtended treeNodeData, DefaultFrameInfo defaultsFrameInfo)
    {
      _treeNodeData = treeNodeData;
      this._defaultsFrameInfo = defaultsFrameInfo;
    }

    public void SetTreeNode(NameIRuleParameterProviderExtended treeNodeData, TotalFrame frame)
    {
      _treeNodeData = treeNodeData;
      this._frame = frame;
    }

    private void ResortConfig()
    {
      try
      {
        // Horizontal nogging lists are re-sorted only when the node's TAG is Nogging, while the
        // vertical lists below are re-sorted on every call. Either source is skipped while it is
        // null.
        if (_treeNodeData.TAG == "Nogging")
        {
          if (_defaultsFrameInfo != null)
          {
            _defaultsFrameInfo.NoggingsConfiguration.Noggings = 
              _defaultsFrameInfo.NoggingsConfiguration.Noggings
                .OrderBy(x => x.OrderNumber).ToList();
          }
          if (_frame != null)
          {
            _frame.NoggingManagers.Managers =
              _frame.NoggingManagers.Managers.OrderBy(x => x.Settings.OrderNumber).ToList();
          }
        }

        if (_defaultsFrameInfo != null)
        {
          _defaultsFrameInfo.VerticalNoggingsConfiguration.Noggings =
            _defaultsFrameInfo.VerticalNoggingsConfiguration.Noggings
              .OrderBy(x => x.OrderNumber).ToList();
        }
        if (_frame != null)
        {
          _frame.VerticalNoggingManagers.Managers =
            _frame.VerticalNoggingManagers.Managers.OrderBy(x => x.Settings.OrderNumber).ToList();
        }
      }
      catch
      {
      }
    }
  }
}
