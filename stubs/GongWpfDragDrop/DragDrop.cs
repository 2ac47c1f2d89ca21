// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): the attached properties that make an
// items control a drag source or drop target with a drop handler, and the default handler, which
// moves or inserts the dragged item at the drop position of the target list.
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropInfo
    {
        object Data { get; }
        IEnumerable TargetCollection { get; }
        int InsertIndex { get; }
        DragDropEffects Effects { get; set; }
    }

    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    public class DefaultDropHandler : IDropTarget
    {
        /// <summary>
        /// A drop is allowed on a target list that can take items.
        /// </summary>
        public virtual void DragOver(IDropInfo dropInfo)
        {
            dropInfo.Effects = dropInfo.TargetCollection is IList list && !list.IsReadOnly ? DragDropEffects.Move : DragDropEffects.None;
        }

        /// <summary>
        /// Puts the dragged item at the drop position; an item already in the list is moved there.
        /// </summary>
        public virtual void Drop(IDropInfo dropInfo)
        {
            if (!(dropInfo?.TargetCollection is IList list) || list.IsReadOnly || dropInfo.Data == null)
            {
                return;
            }
            int index = dropInfo.InsertIndex;
            int old = list.IndexOf(dropInfo.Data);
            if (old >= 0)
            {
                list.RemoveAt(old);
                if (old < index) index--;
            }
            if (index < 0 || index > list.Count) index = list.Count;
            list.Insert(index, dropInfo.Data);
        }
    }

    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false));

        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false));

        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null));

        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);
        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);
        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);
        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);
        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);
        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);
    }
}
