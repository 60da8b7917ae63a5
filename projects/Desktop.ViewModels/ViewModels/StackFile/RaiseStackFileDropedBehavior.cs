/*
 * Attached to a view element, it forwards items dropped on that element to the element's
 * DataContext when it implements IDropStackFileDataReceivable. On a drop it reads the data under
 * the last format offered; a List<DataObject> is treated as a multi-item drag whose entries are
 * handed to the receiver one by one until the receiver refuses one, while anything else falls back
 * to the Windows file-drop data. The subscription is made in OnAttached and removed in
 * OnDetaching.
 */
using _selmeTro.Common.Wpf.DragAndDrop;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Desktop.ViewModels.StackFile
{
    /// <summary>
    /// スタックファイルドロップ時データの受け取りを行うビヘイビアクラス
    /// </summary>
    public class RaiseStackFileDropedBehavior : Behavior<FrameworkElement>
    {
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RaiseStackFileDropedBehavior()
            :
            base()
        {
            
        }

        /// <summary>
        /// アタッチ時処理
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            base.AssociatedObject.Drop += new DragEventHandler(AssociatedObject_Drop);
        }

        /// <summary>
        /// デタッチ時処理
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            // A new delegate over the same method and instance compares equal to the one added, so
            // this removes the subscription.
            base.AssociatedObject.Drop -= new DragEventHandler(AssociatedObject_Drop);
        }

        /// <summary>
        /// ドロップ時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AssociatedObject_Drop(object sender, DragEventArgs e)
        {
            // The sender is the element this behavior is attached to, so its DataContext is the
            // view model that decides whether drops are accepted.
            FrameworkElement viewObject = (FrameworkElement) sender;

            // 受け取り可能ではない
            if (!(viewObject.DataContext is IDropStackFileDataReceivable))
            {
                return;
            }
            IDropStackFileDataReceivable reciever = (IDropStackFileDataReceivable) viewObject.DataContext;

            // 最後のフォーマットに格納されている格納データを取得する
            string[] format = e.Data.GetFormats();
            // A drop that offers no formats is ignored.
            if(format.Length<=0)
            {
                return;
            }

            object data;
            data = e.Data.GetData(format[format.Length - 1]) as List<DataObject>;
            if (data is List<DataObject>)
            {
                // 複数ドラッグ時ドラッグ要素を一つにまとめる
                List<DataObject> dataList = e.Data.GetData(format[format.Length - 1]) as List<DataObject>;
                dataList.Distinct();

                // Reads entries from index 1 up; each visited entry's payload is taken from its
                // own last format, and the walk stops at the first entry the receiver rejects.
                for (int i = 1; i < dataList.Count; i++)
                {
                    // 複数ドラッグ時、格納データが存在しない場合があるので判定を行う
                    string[] formatList = dataList[i].GetFormats();
                    if (formatList.Length <= 0)
                    {
                        continue;
                    }

                    object dataObj = dataList[i].GetData(formatList[formatList.Length - 1]);
                    // A dragged view element is passed as its DataContext, a raw IDragDropDataItem
                    // is passed as is, and other payload types are skipped.
                    if (dataObj is FrameworkElement)
                    {
                        if (!reciever.RecieveDroppedStackFileData(((FrameworkElement) dataObj).DataContext))
                        {
                            break;
                        }
                    }
                    else if (dataObj is IDragDropDataItem)
                    {
                        if (!reciever.RecieveDroppedStackFileData(dataObj))
                        {
                            break;
                        }
                    }
                }
            }
            else if (data == null)
            {
                // Since data came from an as-cast, this branch runs whenever the last format did
                // not hold a List<DataObject>; the FileDrop payload, a string array of paths or
                // null, goes to the receiver and its return value is ignored.
                data = e.Data.GetData(DataFormats.FileDrop);
                reciever.RecieveDroppedStackFileData(data);
            }
        }
    }
}
