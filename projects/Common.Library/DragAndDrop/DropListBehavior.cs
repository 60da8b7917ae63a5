/*
 * Listens for Drop on the associated FrameworkElement. When the element's DataContext implements
 * IDropListReceivable, it passes that object a List<DataObject> taken from the drop data. The
 * handler is registered through an EventSweep on attach and removed through it on detach.
 */
namespace _selmeTro.Common.Wpf.DragAndDrop
{
    using System.Collections.Generic;
    using System.Windows;
    using _selmeTro.Common.Wpf.Utility;

    /// <summary>
    /// ドロップされたドラッグリスト（DragDropBehavior が運ぶ DataObject のリスト）を DataContext の IDropListReceivable に渡す
    /// </summary>
    public class DropListBehavior : System.Windows.Interactivity.Behavior<FrameworkElement>
    {
        /// <summary>
        /// イベント抹消
        /// </summary>
        private EventSweep esweep = new EventSweep();

        /// <summary>
        /// 振る舞いアタッチ時の初期化（同じ要素の DropControlBehavior が処理済みにしても受け取る）
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            // The final true subscribes even to drops that another handler has already marked
            // handled.
            this.esweep.EntryEventListener(this.AssociatedObject, UIElement.DropEvent, new DragEventHandler(this.AssociatedObject_Drop), true);
        }

        /// <summary>
        /// 振る舞いデタッチ時の後処理
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.esweep.LeaveEventListener();
        }

        /// <summary>
        /// ドロップ完了イベント：最後のフォーマットに格納されたリストを、ドロップ先の要素を sender として渡す
        /// </summary>
        private void AssociatedObject_Drop(object sender, DragEventArgs e)
        {
            IDropListReceivable receiver = this.AssociatedObject.DataContext as IDropListReceivable;
            // Only the last format reported by GetFormats is read. If that format does not hold a
            // List<DataObject>, the drop is ignored.
            string[] formats = e.Data.GetFormats();
            if (receiver == null || formats.Length == 0)
            {
                return;
            }

            List<DataObject> droppedList = e.Data.GetData(formats[formats.Length - 1]) as List<DataObject>;
            if (droppedList != null)
            {
                // The receiver gets the associated element, not the event's original sender, as
                // its sender argument, together with the raw DragEventArgs.
                receiver.RecieveDroppedList(droppedList, this.AssociatedObject, e);
            }
        }
    }
}
