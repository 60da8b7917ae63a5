/*
 * Static registry that fans drag positions out to listeners. Receivers register with
 * AddReceivable, and each UpdatePosition call forwards the cursor point, ghost point and dragged
 * item to every registered receiver in registration order.
 */
namespace _selmeTro.Common.Wpf.DragAndDrop
{
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>
    /// ドラック座標受取人
    /// マウス座標の基点の取得をココに集約しますよろしくー。
    /// </summary>
    public static class DragPositionReceiver
    {
        /// <summary>Receivable List</summary>
        private static List<IDragPositionChangedReceivable> receivableList = new List<IDragPositionChangedReceivable>();

        /// <summary>Add Receivable</summary>
        public static void AddReceivable(IDragPositionChangedReceivable receivable)
        {
            // No duplicate check: a receiver added twice gets each update twice.
            receivableList.Add(receivable);
        }

        /// <summary>Remove Receivable</summary>
        public static void RemoveReceivable(IDragPositionChangedReceivable receivable)
        {
            // Removes the first matching entry only; an unregistered receiver is ignored.
            receivableList.Remove(receivable);
        }

        /// <summary>Update Position</summary>
        public static void UpdatePosition(Point cursorPosition,Point ghostPosition , object dragItem)
        {
            // Receivers must not add or remove receivers inside their callback, since changing a
            // List during foreach throws InvalidOperationException.
            foreach (var receivable in receivableList)
            {
                receivable.UpdatePosition(cursorPosition, ghostPosition , dragItem);
            }
        }
    }
}
