/*
 * Lets the items of a WPF ListBox be dragged by mouse or touch, optionally with an adorner "ghost"
 * that carries the pressed item and the other draggable items along with it.
 * OnItemContainerGenerated hooks each item container when it loads. A press records the pressed
 * element, its start point and the input device, then hooks move, release and QueryContinueDrag
 * handlers on that element. The first move past the system drag distance gathers the dragged
 * containers into children, packs them into DataObjects and calls DragDrop.DoDragDrop, which does
 * not return until the drag ends; while it runs, QueryContinueDrag moves the ghost or the element
 * and, on release, writes final Canvas positions, and the ListBox Drop handler does the same in
 * SelfDrop mode. The fields dragItem, dragGhost, triggerElement, children and isTouchDragging
 * carry state between these handlers, and the release handlers and teardown paths reset them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Infrastracture.Library.Collections;
using _selmeTro.Common.Library.DragAndDrop;
using _selmeTro.Common.Library.Interactivities;
using selmeTro.Common.Library.Utility;
using _selmeTro.Common.Wpf.Utility;

namespace _selmeTro.Common.Wpf.DragAndDrop
{
    /// <summary>
    /// Attaches to a ListBox as a Behavior; through IItemContainerAwareBehavior it is told about
    /// each generated item container, and only containers reported that way get the per-item drag
    /// handlers.
    /// </summary>
    public class DragDropBehavior : System.Windows.Interactivity.Behavior<ListBox>, IItemContainerAwareBehavior
    {
        #region DependencyProperty

        /// <summary>
        /// ドラッグ中にドラッグゴーストを使うかどうか
        /// </summary>
        public bool UseDragGhost
        {
            get { return (bool)base.GetValue(UseDragGhostProperty); }
            set { base.SetValue(UseDragGhostProperty, value); }
        }
        /// <summary>
        /// Defaults to false. Its change callback is empty, so the value is only read when a drag
        /// starts or during QueryContinueDrag and Drop, and a change takes effect on the next drag.
        /// </summary>
        public static readonly DependencyProperty UseDragGhostProperty =
            DependencyProperty.Register(
            "UseDragGhost",
            typeof(bool),
            typeof(DragDropBehavior),
            new PropertyMetadata(false, OnUseDragGhostChanged));

        /// <summary>
        /// ドラッグゴーストを描画するレイヤー
        ///    ※ドラッグゴーストを使用すると動的に要素へルートイベントを追加する性質上、パフォーマンス的に不利なので、DragLayerプロパティに描画レイヤーを渡しゴーストの使用回避しても良い
        /// </summary>
        public UIElement DragLayer
        {
            get { return (UIElement)base.GetValue(DragLayerProperty); }
            set { base.SetValue(DragLayerProperty, value); }
        }
        /// <summary>
        /// Defaults to null, in which case the ghost is added to the adorner layer of the ListBox
        /// itself. The in-drag tracking in QueryContinueDrag computes cursor and ghost positions
        /// relative to this element.
        /// </summary>
        public static readonly DependencyProperty DragLayerProperty =
            DependencyProperty.Register(
            "DragLayer",
            typeof(UIElement),
            typeof(DragDropBehavior),
            new PropertyMetadata(null, OnDragLayerChanged));

        /// <summary>
        /// スタックイン時の輪郭線更新タイプ
        /// </summary>
        public UpdatePositionType UpdatePositionMode
        {
            get { return (UpdatePositionType)base.GetValue(UpdatePositionModeProperty); }
            set { base.SetValue(UpdatePositionModeProperty, value); }
        }
        /// <summary>
        /// Defaults to QueryContinueDrag. The value picks where final Canvas positions are written
        /// when the drag ends: QueryContinueDrag writes them on release, SelfDrop leaves it to the
        /// ListBox Drop handler, and any other value writes none in either place.
        /// </summary>
        public static readonly DependencyProperty UpdatePositionModeProperty =
            DependencyProperty.Register(
            "UpdatePositionMode",
            typeof(UpdatePositionType),
            typeof(DragDropBehavior),
            new PropertyMetadata(UpdatePositionType.QueryContinueDrag, OnUpdatePositionModeChanged));
        
        /// <summary>
        /// ドラッグ準備時の動作方法
        /// </summary>
        public ManualDragStartType UseManualDragStart
        {
            get { return (ManualDragStartType)base.GetValue(UseManualDragStartProperty); }
            set { base.SetValue(UseManualDragStartProperty, value); }
        }
        /// <summary>
        /// Defaults to None. Any other value also makes both move handlers skip the minimum drag
        /// distance test, so the drag starts on the first move after a press.
        /// </summary>
        public static readonly DependencyProperty UseManualDragStartProperty =
            DependencyProperty.Register(
            "UseManualDragStart",
            typeof(ManualDragStartType),
            typeof(DragDropBehavior),
            new PropertyMetadata(ManualDragStartType.None, OnUseManualDragStartChanged));

        /// <summary>
        /// ドラッグ準備時の処理メソッド
        /// </summary>
        /// <param name="obj">自身(Behaviorがアタッチされたコントロールではないので注意</param>
        /// <param name="e"></param>
        private static void OnUseManualDragStartChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Replays a press followed by a move on the last pressed element, reusing the device
            // stored at that press, so that setting this property starts a drag on an element
            // already under the pointer. It does nothing when no element has been pressed since
            // the last release or teardown, because dragItem is then null.
            DragDropBehavior _this = obj as DragDropBehavior;
            ManualDragStartType useManualDragStartType = (ManualDragStartType)e.NewValue;

            if (_this.dragItem == null)
            {
                return;
            }

            if (useManualDragStartType == ManualDragStartType.MouseButton)
            {
                // The synthetic events carry timestamp 0 and go straight to the handlers. Since
                // the new mode is not None, the move handler skips the distance test, but
                // MouseEventArgs reads LeftButton from the mouse device, so the drag still only
                // starts if the button is really down.
                _this.Child_PreviewMouseLeftButtonDown(_this.dragItem, new MouseButtonEventArgs(_this.device as MouseDevice, 0, MouseButton.Left));
                _this.Child_PreviewMouseMove(_this.dragItem, new MouseEventArgs(_this.device as MouseDevice, 0));
            }
            else if (useManualDragStartType == ManualDragStartType.Touch)
            {
                // The current touch point is read before Child_TouchDown runs, and the same point
                // is fed to the move logic, so the start position and the move position are equal
                // and only the non-None mode lets the drag start.
                Point touchPosition = (_this.device as TouchDevice).GetTouchPoint(_this.dragItem).Position;
                _this.Child_TouchDown(_this.dragItem, new TouchEventArgs(_this.device as TouchDevice, 0));
                _this.PreviewTouchMove(_this.dragItem, touchPosition);
            }
        }

        #endregion

        /// <summary>
        /// Backing field for IsDragging; it is written only through the property setter.
        /// </summary>
        private bool isDragging = false;

        /// <summary>
        /// ドラッグ中かどうか
        /// 変更時は各要素のデータへドラッグ状態を通知する
        /// </summary>
        public bool IsDragging
        {
            get { return this.isDragging; }
            // The loop sits outside the change test, so every call notifies the data items again,
            // even when the value does not change.
            private set
            {
                if (this.isDragging != value)
                {
                    this.isDragging = value;
                }

                // Only realized containers are reached: ContainerFromItem returns null for items
                // with no generated container, and those items are not told about the drag state.
                foreach (var item in this.AssociatedObject.Items)
                {
                    UIElement container = this.AssociatedObject.ItemContainerGenerator.ContainerFromItem(item) as UIElement;
                    IDragDropDataItem data = null;
                    FrameworkElement containerElement = container as FrameworkElement;
                    if (containerElement != null && containerElement.DataContext is IDragDropDataItem)
                    {
                        data = containerElement.DataContext as IDragDropDataItem;
                        data.IsDraging = value;
                    }
                }
            }
        }

        /// <summary>
        /// ListBoxのコンテナが生成された
        /// 主にListBoxItemかContentPresenterが通知される
        /// </summary>
        /// <param name="itemContainer"></param>
        public void OnItemContainerGenerated(FrameworkElement itemContainer)
        {
            // Called once for each generated container; a null container is ignored.
            if (itemContainer == null)
            {
                return;
            }

            //自身が使われる度に動的ユニバーサルイベント登録
            itemContainer.Loaded += (se, ea) =>
            {
                // Passing true for handledEventsToo lets TouchDown and MouseLeftButtonDown reach
                // the behavior even after an element inside the container has marked them handled,
                // for example during ListBoxItem selection.
                itemContainer.AddHandler(UIElement.TouchDownEvent, new EventHandler<TouchEventArgs>(Child_TouchDown), true);
                itemContainer.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(Child_PreviewMouseLeftButtonDown), true);
                itemContainer.PreviewDragEnter += new DragEventHandler(Child_PreviewDragEnter);
                itemContainer.PreviewDragLeave += new DragEventHandler(Child_PreviewDragLeave);
                itemContainer.PreviewDragOver += new DragEventHandler(Child_PreviewDragOver);
                itemContainer.GiveFeedback += new GiveFeedbackEventHandler(Child_GiveFeedback);
            };

            itemContainer.Unloaded += (se, ea) =>
            {
                // A new delegate instance removes the earlier subscription because delegates with
                // the same target and method compare equal.
                itemContainer.RemoveHandler(UIElement.TouchDownEvent, new EventHandler<TouchEventArgs>(Child_TouchDown));
                itemContainer.RemoveHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(Child_PreviewMouseLeftButtonDown));
                itemContainer.PreviewDragEnter -= new DragEventHandler(Child_PreviewDragEnter);
                itemContainer.PreviewDragLeave -= new DragEventHandler(Child_PreviewDragLeave);
                itemContainer.PreviewDragOver -= new DragEventHandler(Child_PreviewDragOver);
                itemContainer.GiveFeedback -= new GiveFeedbackEventHandler(Child_GiveFeedback);
            };
        }
        
        /// <summary>
        /// Holds the Drop and Unloaded subscriptions on the ListBox, registered by event name in
        /// OnAttached and released by LeaveEventListener; it is set to null after release.
        /// </summary>
        EventSweep esweep = new EventSweep();

        /// <summary>
        /// Attached処理
        /// </summary>
        protected override void OnAttached()
        {
            // Drop drives the SelfDrop position update and Unloaded runs the same teardown as
            // detaching.
            base.OnAttached();
            esweep.EntryEventListener(AssociatedObject, "Drop", new DragEventHandler(AssociatedObject_Drop));
            esweep.EntryEventListener(AssociatedObject, "Unloaded", new RoutedEventHandler(UnloadedHandler));
        }

        /// <summary>
        /// Detaching処理
        /// </summary>
        protected override void OnDetaching()
        {
            // Teardown order matters: listeners on the ListBox go first, then per-container
            // handlers, then the per-drag fields, so no handler runs against half-cleared state.
            base.OnDetaching();
            esweep.LeaveEventListener();
            esweep = null;
            ItemHandlerDispose();
            dragItem = null;
            device = null;
            dragGhost = null;
            triggerElement = null;
            children.Clear();
            children.TrimExcess();
        }

        /// <summary>
        /// Runs the same teardown as OnDetaching when the ListBox unloads, although the behavior
        /// itself stays attached.
        /// </summary>
        private void UnloadedHandler(object sender, RoutedEventArgs e)
        {
            esweep.LeaveEventListener();
            esweep = null;
            ItemHandlerDispose();
            dragItem = null;
            device = null;
            dragGhost = null;
            triggerElement = null;
            children.Clear();
            children.TrimExcess();
        }

        /// <summary>
        /// Removes the per-container handlers from realized containers only; items without a
        /// container are skipped because ContainerFromItem returns null for them.
        /// </summary>
        private void ItemHandlerDispose()
        {
            foreach (var item in AssociatedObject.Items)
            {
                UIElement container = this.AssociatedObject.ItemContainerGenerator.ContainerFromItem(item) as UIElement;

                if (container != null)
                {
                    container.RemoveHandler(UIElement.TouchDownEvent, new EventHandler<TouchEventArgs>(Child_TouchDown));
                    container.RemoveHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(Child_PreviewMouseLeftButtonDown));
                    container.PreviewDragEnter -= new DragEventHandler(Child_PreviewDragEnter);
                    container.PreviewDragLeave -= new DragEventHandler(Child_PreviewDragLeave);
                    container.PreviewDragOver -= new DragEventHandler(Child_PreviewDragOver);
                    container.GiveFeedback -= new GiveFeedbackEventHandler(Child_GiveFeedback);
                }
            }
        }

        /// <summary>
        /// Empty, as are the two callbacks below; the properties are read directly when needed.
        /// </summary>
        private static void OnUseDragGhostChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnDragLayerChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnUpdatePositionModeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        private void AssociatedObject_Drop(object sender, DragEventArgs e)
        {
            // Only SelfDrop mode moves items here; in the other modes QueryContinueDrag has
            // already done the work or none is wanted.
            if (this.UpdatePositionMode != UpdatePositionType.SelfDrop)
            {
                return;
            }

            // With a ghost, Drop is raised while DoDragDrop is still running in the move handler,
            // so dragGhost, triggerElement and children still describe the current drag.
            if (this.triggerElement != null)
            {
                if (this.UseDragGhost && this.dragGhost != null)
                {
                    //ドラッグ先の要素がIStackInEnableならStackInする
                    if (this.triggerElement.DataContext is ICompositionAwareDragDropDataItem)
                    {
                        // A drop strictly inside a stacked-in or in-viewer item's Width and Height
                        // is marked handled and nothing moves. Example: Width 100, Height 80, drop
                        // at (30, 20) gives 30 > 0, 70 > 0, 20 > 0, 60 > 0, so it returns. If
                        // Width or Height is NaN the test is false and the move goes on. This
                        // return also skips clearing triggerElement.
                        ICompositionAwareDragDropDataItem compositionDropDataObj = this.triggerElement.DataContext as ICompositionAwareDragDropDataItem;
                        if (compositionDropDataObj.IsStackIn || compositionDropDataObj.IsInViewer)
                        {
                            Point dragDropEndPoint = e.GetPosition(this.triggerElement);
                            if (dragDropEndPoint.X > 0 && (this.triggerElement.Width - dragDropEndPoint.X) > 0)
                            {
                                if (dragDropEndPoint.Y > 0 && (this.triggerElement.Height - dragDropEndPoint.Y) > 0)
                                {
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                    }

                    //ドラッグ元座標からドラッグ先のユーザ操作を判定するとどの要素でも座標が０となる場合がある。
                    //それの判定。
                    Point dragpoint = this.dragGhost.TranslatePoint(new Point(), this.triggerElement);

                    //各要素の座標を更新
                    this.children.Remove(this.triggerElement);
                    // Moving the dragged element to the front means it is repositioned and
                    // notified before any other element in children.
                    this.children.Insert(0, this.triggerElement);
                    foreach (FrameworkElement c in this.children)
                    {
                        double cleft = Canvas.GetLeft(c);
                        double ctop = Canvas.GetTop(c);

                        Point dragelementpoint;
                        if(!(ReferenceEquals(c, this.triggerElement)))
                        {
                            // The translated point is replaced at once, so both branches give the
                            // same sum. Example: ghost offset (40, -10) and Canvas.Left 100,
                            // Canvas.Top 50 gives (140, 40).
                            dragelementpoint = c.TranslatePoint(new Point(), this.triggerElement);
                            dragelementpoint.X = dragpoint.X + cleft;
                            dragelementpoint.Y = dragpoint.Y + ctop;
                        }
                        else
                        {
                            dragelementpoint = dragpoint;
                            dragelementpoint.X = dragelementpoint.X + cleft;
                            dragelementpoint.Y = dragelementpoint.Y + ctop;
                        }

                        // When both coordinates are exactly -2, isTouchDragging is set and the
                        // loop stops, so this element and any after it are neither moved nor
                        // notified.
                        if(dragelementpoint.X == -2
                            && dragelementpoint.Y == -2)
                        {
                            this.isTouchDragging = true;
                            break;
                        }
                        // Canvas.SetLeft and Canvas.SetTop only change layout when the container's
                        // parent panel is a Canvas.
                        Canvas.SetLeft(c, dragpoint.X + cleft);
                        Canvas.SetTop(c, dragpoint.Y + ctop);
                        
                        //ドラッグ終了処理の実行
                        if (c.DataContext is IDragDropDataItem)
                        {
                            IDragDropDataItem dropdataObj = null;
                            dropdataObj = c.DataContext as IDragDropDataItem;
                            // Each moved element's data item gets ExecuteDropped, the dragged one
                            // first because of the reordering above.
                            dropdataObj.ExecuteDropped();
                        }
                        // Reset after each processed element, so a loop that finishes leaves
                        // isTouchDragging false.
                        this.isTouchDragging = false;
                    }
                }
            }
            // Reached on every path except the handled early return above.
            this.triggerElement = null;
        }

        /// <summary>
        /// Element that received the current press; set on press, cleared on release, touch up and
        /// ghost teardown.
        /// </summary>
        FrameworkElement dragItem = null;
        /// <summary>
        /// Press point relative to dragItem; used for the drag distance test and, without a ghost,
        /// as the grab offset when the element follows the cursor.
        /// </summary>
        Point dragStartPosition = new Point(0, 0);
        /// <summary>
        /// MouseDevice or TouchDevice of the last press, kept so OnUseManualDragStartChanged can
        /// replay the press.
        /// </summary>
        object device = null;
        /// <summary>
        /// Non-null only from adorner creation until its removal after DoDragDrop returns.
        /// </summary>
        DragAdorner dragGhost = null;
        /// <summary>
        /// Element whose move handler last ran; Drop and the code after DoDragDrop read it, and
        /// release handlers clear it.
        /// </summary>
        FrameworkElement triggerElement = null;
        /// <summary>
        /// Containers moved with the drag, always including the dragged container itself, in item
        /// order.
        /// </summary>
        List<UIElement> children = new List<UIElement>();

        /// <summary>
        /// タッチダウンによるドラッグ開始処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TouchDown(object sender, Point touchPoint)
        {
            // Records the press even when the drag is then refused, so a later move can still
            // compare against it.
            this.dragItem = sender as FrameworkElement;
            this.dragStartPosition = touchPoint;

            //子要素のドラッグのトリガーならば当アイテムを選択状態にする
            var listBoxItem = sender as ListBoxItem;
            if (listBoxItem != null)
            {
                // Selection happens before the CanDrag tests, so an item that cannot be dragged is
                // still selected by a touch.
                listBoxItem.IsSelected = true;
            }

            //IDragDropItemの場合はドラッグ可能ならばドラッグ開始処理
            {
                IDragDropItem draggable = sender as IDragDropItem;
                // Refuses the drag when either the element or its DataContext reports CanDrag
                // false; in that case no move or release handlers are added.
                if (draggable != null && draggable.CanDrag == false)
                {
                    return;
                }
            }

            //IDragDropDataItemの場合はドラッグ可能ならばドラッグ開始処理
            FrameworkElement frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                IDragDropDataItem draggableDataItem = frameworkElement.DataContext as IDragDropDataItem;
                if (draggableDataItem != null && draggableDataItem.CanDrag == false)
                {
                    return;
                }
            }

            if (this.dragItem != null)
            {
                // Touch move and up use handledEventsToo so inner controls cannot hide them;
                // QueryContinueDrag is added for the DoDragDrop loop that a move may start.
                this.dragItem.AddHandler(UIElement.PreviewTouchMoveEvent, new EventHandler<TouchEventArgs>(Child_PreviewTouchMove), true);
                this.dragItem.QueryContinueDrag += new QueryContinueDragEventHandler(Child_QueryContinueDrag);
                this.dragItem.AddHandler(UIElement.TouchUpEvent, new EventHandler<TouchEventArgs>(Child_TouchUp), true);
            }
        }

        /// <summary>
        /// タッチダウン処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Child_TouchDown(object sender, TouchEventArgs e)
        {
            //マルチタッチの場合はドラッグ操作はしない
            FrameworkElement frameworkElement = sender as FrameworkElement;
            // With more than one touch over the element the gesture is left alone: no device, flag
            // or press is recorded.
            if (frameworkElement != null)
            {
                if (frameworkElement.TouchesOver.Count() > 1)
                {
                    return;
                }
            }

            // isTouchDragging must be true before the first move, since Child_PreviewTouchMove
            // treats false as a release.
            this.device = e.TouchDevice;
            this.isTouchDragging = true;
            // The touch point is taken relative to the element, matching what the move handler
            // compares against.
            TouchDown(sender, e.TouchDevice.GetTouchPoint(sender as FrameworkElement).Position);
        }

        /// <summary>
        /// タッチムーブによるドラッグ処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PreviewTouchMove(object sender, Point touchPoint)
        {
            // Both casts throw if the sender is not a FrameworkElement. The sender becomes
            // triggerElement for use after DoDragDrop and in Drop.
            UIElement dragItemTemp = (UIElement)sender;
            this.triggerElement = (FrameworkElement)sender;
            // children is rebuilt on every move. The dragged container is always added; another
            // container is added only when the dragged element's data is an IDragDropMultiDataItem
            // with IsSelected true and the other item's data has CanDrag true and is not stacked
            // in. Example: A dragged and selected, B draggable, C stacked in, D not draggable
            // gives [A, B].
            this.children.Clear();
            foreach (var item in base.AssociatedObject.Items)
            {
                UIElement container = this.AssociatedObject.ItemContainerGenerator.ContainerFromItem(item) as UIElement;
                IDragDropDataItem data = null;
                FrameworkElement containerElement = container as FrameworkElement;
                if (containerElement != null)
                {
                    data = containerElement.DataContext as IDragDropDataItem;
                }

                if (ReferenceEquals(dragItemTemp, container))
                {
                    this.children.Add(container);
                    continue;
                }
                if (dragItemTemp is FrameworkElement)
                {
                    var dataitem = ((FrameworkElement)dragItemTemp).DataContext as IDragDropMultiDataItem;
                    if(dataitem != null)
                    if (dataitem.IsSelected)
                    {
                        if (data != null)
                        {
                            if (data.CanDrag)
                            {
                                if (data is ICompositionAwareDragDropDataItem)
                                {
                                    if (((ICompositionAwareDragDropDataItem)data).IsStackIn)
                                    {
                                        continue;
                                    }
                                }
                                children.Add(container);
                            }
                        }
                    }
                }
            }

            // A drag starts only when none is in progress and the moving element is the one that
            // was pressed.
            if (this.dragGhost == null)
            {
                if (this.dragItem == dragItemTemp)
                {
                    Point touchPositionTemp = touchPoint;
                    // Example: if the system minimum is 4 in both directions and the touch went
                    // from (10, 10) to (13, 16), the vertical change 6 exceeds it and the drag
                    // starts.
                    if (Math.Abs(touchPositionTemp.X - this.dragStartPosition.X) > SystemParameters.MinimumHorizontalDragDistance
                        || Math.Abs(touchPositionTemp.Y - this.dragStartPosition.Y) > SystemParameters.MinimumVerticalDragDistance
                        || this.UseManualDragStart != ManualDragStartType.None)
                    {
                        if (this.UseDragGhost)
                        {
                            UIElement dragLayer = null;
                            if (this.DragLayer != null)
                            {
                                dragLayer = this.DragLayer;
                            }
                            else
                            {
                                dragLayer = base.AssociatedObject;
                            }

                            // The ghost is placed in the adorner layer above DragLayer if set,
                            // otherwise above the ListBox.
                            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(dragLayer);

                            //ドラッグされている要素からゴーストを生成する。
                            try
                            {
                                // The ghost is built from the layer, the dragged element, all
                                // children and the touch point, with opacity fixed at 0.5 on this
                                // path. On failure, dragItem is cleared before
                                // DragDropEndProcessing, so that call only resets IsDragging
                                // before the wrapped exception is thrown.
                                this.dragGhost = new DragAdorner(dragLayer, dragItemTemp, children, 0.5, touchPositionTemp);
                            }
                            catch (InvalidOperationException ex)
                            {
                                this.dragGhost = null;
                                this.dragItem = null;
                                this.children.Clear();
                                this.children.TrimExcess();
                                DragDropEndProcessing();
                                throw new DragDropInvalidOperationException("DragDropでInvalidOperationExceptionが発生しました。", ex);
                            }
                            adornerLayer.Add(this.dragGhost);

                            //ドラッグでコピー扱いになる対象をシリアライズしてデータに持たせる
                            foreach (UIElement container in this.children)
                            {
                                // The real containers are hidden and made hit-test invisible while
                                // the ghost stands in for them; they are restored after DoDragDrop
                                // returns or fails.
                                container.Opacity = 0;
                                container.IsHitTestVisible = false;
                            }

                            // The payload order is: whatever the trigger's data inserts, then the
                            // dragged element itself, then the data item behind each container in
                            // children. triggerElement was set to the sender at the start of this
                            // method, so the insert comes from the dragged element's own
                            // DataContext. A receiver has to read the list in this order.
                            var serializableList = new SerializableList<DataObject>();

                            // ドラッグ先ハンドル
                            if (this.triggerElement != null)
                            {
                                if (this.triggerElement.DataContext is IInsertDataIntoSerializableList)
                                {
                                    IInsertDataIntoSerializableList insert;
                                    insert = this.triggerElement.DataContext as IInsertDataIntoSerializableList;
                                    insert.InsertData(serializableList);
                                }
                            }

                            // 自分自身
                            Type dragItemSelfType = dragItemTemp.GetType();
                            DataObject dragItemSelf = new DataObject(dragItemSelfType, dragItemTemp);
                            serializableList.Add(dragItemSelf);

                            // 他の要素
                            foreach (UIElement child in children)
                            {
                                // children includes the dragged container, so its data item is
                                // sent as well as the element itself.
                                object dragObject = base.AssociatedObject.ItemContainerGenerator.ItemFromContainer(child);
                                Type dragObjectType = dragObject.GetType();
                                DataObject data = new DataObject(dragObjectType, dragObject);

                                serializableList.Add(data);
                            }

                            this.IsDragging = true;
                            DragDropEffects allowedEffects = DragDropEffects.Copy | DragDropEffects.Move;
                            try
                            {
                                //ドラッグ操作開始
                                //対象をシリアライズして渡す
                                //ドラッグ操作側でデシリアライズして受け取る
                                DragDrop.DoDragDrop(dragItemTemp, serializableList, allowedEffects);
                            }
                            catch (SerializationException ex)
                            {
                                {
                                    // On a serialization failure the ghost is removed and the
                                    // containers are restored before rethrowing; triggerElement is
                                    // left set on this touch path.
                                    adornerLayer.Remove(this.dragGhost);
                                    this.dragGhost = null;
                                    this.dragItem = null;
                                    foreach (UIElement container in children)
                                    {
                                        container.Opacity = 1;
                                        container.IsHitTestVisible = true;
                                    }
                                }
                                this.children.Clear();
                                this.children.TrimExcess();
                                DragDropEndProcessing();
                                throw new DragDropSerializationException("DragDropでシリアライズ失敗しました。", ex);
                            }

                            //ドロップ対象要素にドロップ終了処理を呼ぶ
                            {
                                // triggerElement may have been cleared during DoDragDrop, by the
                                // Drop handler or by a touch up, in which case
                                // ExecuteDoDragDropped is not called.
                                if (this.triggerElement != null)
                                {
                                    if (this.triggerElement.DataContext is IDragDropDataItem)
                                    {
                                        IDragDropDataItem dragDropDataObj = this.triggerElement.DataContext as IDragDropDataItem;
                                        dragDropDataObj.ExecuteDoDragDropped();
                                    }
                                }
                            }

                            //ドラッグゴーストを破棄する。
                            adornerLayer.Remove(this.dragGhost);
                            // Unlike the mouse path, triggerElement is not cleared here; the next
                            // touch up or Drop clears it.
                            this.dragGhost = null;
                            this.dragItem = null;
                            foreach (UIElement container in this.children)
                            {
                                container.Opacity = 1;
                                container.IsHitTestVisible = true;
                            }
                            this.children.Clear();
                            this.children.TrimExcess();

                        }
                        else
                        {
                            // Without a ghost the payload is a plain list of the UI elements
                            // themselves (not their data items), only Move is allowed, and the
                            // containers stay visible. IsDragging stays true after this call until
                            // a release handler or QueryContinueDrag resets it.
                            List<DataObject> serializableList = new List<DataObject>();

                            // 自分自身
                            Type dragItemSelfType = dragItemTemp.GetType();
                            DataObject dragItemSelf = new DataObject(dragItemSelfType, dragItemTemp);
                            serializableList.Add(dragItemSelf);

                            // 他の要素
                            foreach (UIElement child in this.children)
                            {
                                Type childrenType = child.GetType();
                                DataObject childrenData = new DataObject(childrenType, child);
                                serializableList.Add(childrenData);
                            }

                            this.IsDragging = true;
                            DragDrop.DoDragDrop(dragItemTemp, serializableList, DragDropEffects.Move);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// タッチムーブによるドラッグ処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Child_PreviewTouchMove(object sender, TouchEventArgs e)
        {
            //Win8Tabletの端末判定を行いprevewtouchwmoveが高速に動く処理をスキップする
            if (EnvironmentUtility.IsWindows8())
            {
                // Thinning applies only when EnvironmentUtility.IsWindows8() returns true. Trace
                // with mabikiCount 20: call 1 runs, calls 2 to 20 return, call 21 runs and resets
                // the counter to 0, call 22 runs as the new 1, so two of every 21 moves after the
                // first are processed.
                this.win8TouchMoveCounter++;
                if (this.win8TouchMoveCounter != 1)
                {
                    if (this.win8TouchMoveCounter <= mabikiCount)
                    {
                        return;
                    }
                }
                if (this.win8TouchMoveCounter != 1)
                {
                    this.win8TouchMoveCounter = 0;
                }
            }

            //ドラッグ中でなければ、ドラッグ抜け処理
            if (!this.isTouchDragging)
            {
                // A move after the touch drag has ended is treated as a release, which unhooks the
                // move handler.
                Child_TouchUp(sender, e);
                return;
            }

            //スタックイン要素がなくなったらドラッグ抜け
            //スタックインでリストコントロールの要素が入れ替り、ドラッグ要素が再生成されるとドラッグ操作が継続できないので一度ドラッグを抜け再開する。
            //※ただ再開後にタッチしている位置からドラッグ元の座標との差で一瞬差が生まれるが仕方ない。
            if (this.dragItem == null)
            {
                // When dragItem has been cleared mid-gesture, the gesture is restarted in place:
                // the touch up logic unhooks and clears, TouchDown re-records and re-hooks from
                // the current point, and isTouchDragging is set again because the touch up cleared
                // it.
                Child_TouchUp(sender, e);
                TouchDown(sender, e.GetTouchPoint(sender as FrameworkElement).Position);
                this.isTouchDragging = true;
                return;
            }

            // Otherwise the move is processed with the touch point relative to the element.
            PreviewTouchMove(sender, e.TouchDevice.GetTouchPoint(sender as FrameworkElement).Position);
        }

        /// <summary>
        /// マウスダウンによるドラッグ開始処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Child_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //ドラッグ操作開始の可否チェックの為、ポインタ情報を渡だめプロパティにキャッシュする
            this.device = e.MouseDevice;
            // The start point is taken relative to the pressed element itself, the same frame the
            // move handler uses.
            this.dragItem = sender as FrameworkElement;
            this.dragStartPosition = e.GetPosition(this.dragItem);

            //子要素のドラッグのトリガーならば当アイテムを選択状態にする
            FrameworkElement dragItemFrameworkElement = sender as FrameworkElement;
            // The DataContext is read without a null test on the sender. The item is selected
            // unless its DataContext is an IDragDropItemActiveControl with ActiveCanceller true.
            IDragDropItemActiveControl dragItemActiveControl = dragItemFrameworkElement.DataContext as IDragDropItemActiveControl;
            ListBoxItem listBoxItem = sender as ListBoxItem;
            if (listBoxItem != null)
            {
                if (dragItemActiveControl != null)
                {
                    if (dragItemActiveControl.ActiveCanceller == false)
                    {
                        listBoxItem.IsSelected = true;
                    }
                }
                else
                {
                    listBoxItem.IsSelected = true;
                }
            }

            //IDragDropItemの場合はドラッグ可能ならばドラッグ開始処理
            {
                IDragDropItem draggable = sender as IDragDropItem;
                // Refuses the drag when either the element or its DataContext reports CanDrag
                // false; the selection above has already happened.
                if (draggable != null && draggable.CanDrag == false)
                {
                    return;
                }
            }

            //IDragDropDataItemの場合はドラッグ可能ならばドラッグ開始処理
            FrameworkElement frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                IDragDropDataItem draggableDataItem = frameworkElement.DataContext as IDragDropDataItem;
                if (draggableDataItem != null && draggableDataItem.CanDrag == false)
                {
                    return;
                }
            }

            //ドラッグ開始操作ハンドラ追加
            //フォールトトレランス
            if (this.dragItem != null)
            {
                // Each accepted press adds one more subscription of each handler; the release
                // paths and QueryContinueDrag remove them. The button-up handler uses
                // handledEventsToo so it runs even when an inner control handles the release.
                this.dragItem.PreviewMouseMove += new MouseEventHandler(Child_PreviewMouseMove);
                this.dragItem.QueryContinueDrag += new QueryContinueDragEventHandler(Child_QueryContinueDrag);
                this.dragItem.AddHandler(UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(Child_PreviewMouseLeftButtonUp), true);
            }
        }

        /// <summary>
        /// Number of consecutive touch moves skipped on Windows 8 between processed ones; see
        /// Child_PreviewTouchMove.
        /// </summary>
        private const int mabikiCount = 20;

        /// <summary>
        /// True from a single-finger touch down until touch up; the SelfDrop loop in the Drop
        /// handler also writes it.
        /// </summary>
        private bool isTouchDragging = false;

        /// <summary>
        /// Counts touch moves for the Windows 8 thinning; reset to 0 after a processed batch and on
        /// touch up.
        /// </summary>
        private int win8TouchMoveCounter = 0;

        /// <summary>
        /// マウスムーブによるドラッグ処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Child_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Same gathering as the touch path: the dragged container always, plus every
            // draggable, non-stacked container when the dragged item's data is selected.
            UIElement dragItemTemp = (UIElement)sender;
            this.triggerElement = (FrameworkElement)sender;
            this.children.Clear();
            foreach (var item in this.AssociatedObject.Items)
            {
                UIElement container = this.AssociatedObject.ItemContainerGenerator.ContainerFromItem(item) as UIElement;
                IDragDropDataItem data = null;
                FrameworkElement containerElement = container as FrameworkElement;
                if(containerElement != null)
                {
                    data = containerElement.DataContext as IDragDropDataItem;
                }

                if(ReferenceEquals(dragItemTemp, container))
                {
                    this.children.Add(container);
                    continue;
                }
                if (dragItemTemp is FrameworkElement)
                {
                    var dataitem = ((FrameworkElement)dragItemTemp).DataContext as IDragDropMultiDataItem;
                    if (dataitem != null)
                        if (dataitem.IsSelected)
                        {
                            if (data != null)
                            {
                                if (data.CanDrag)
                                {
                                    if (data is ICompositionAwareDragDropDataItem)
                                    {
                                        if (((ICompositionAwareDragDropDataItem)data).IsStackIn)
                                        {
                                            continue;
                                        }
                                    }
                                    children.Add(container);
                                }
                            }
                        }
                }
            }

            // The drag only starts while the left button is down; a move with the button up is
            // handled in the released branch below.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (this.dragGhost == null)
                {
                    if (this.dragItem == dragItemTemp)
                    {
                        Point mouseTemp = e.GetPosition(dragItemTemp);
                        if (Math.Abs(mouseTemp.X - this.dragStartPosition.X) > SystemParameters.MinimumHorizontalDragDistance
                            || Math.Abs(mouseTemp.Y - this.dragStartPosition.Y) > SystemParameters.MinimumVerticalDragDistance
                            || this.UseManualDragStart != ManualDragStartType.None)
                        {
                            if (this.UseDragGhost)
                            {
                                UIElement dragLayer = null;
                                if (this.DragLayer != null)
                                {
                                    dragLayer = this.DragLayer;
                                }
                                else
                                {
                                    dragLayer = base.AssociatedObject;
                                }

                                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(dragLayer);


                                //ドラッグされている要素からゴーストを生成する。
                                try
                                {
                                    // The ghost fades as more items are dragged, capped at 50.
                                    // Examples: 1 item gives 0.5 - 0.008 = 0.492, 10 gives 0.42,
                                    // 50 or more gives 0.1.
                                    int adCount = this.children.Count > 50 ? 50 : this.children.Count;
                                    double ad = 0.5 - (0.008 * adCount);
                                    this.dragGhost = new DragAdorner(dragLayer, dragItemTemp, children, ad, mouseTemp);
                                }
                                catch (InvalidOperationException ex)
                                {
                                    this.dragGhost = null;
                                    this.dragItem = null;
                                    this.children.Clear();
                                    this.children.TrimExcess();
                                    DragDropEndProcessing();
                                    throw new DragDropInvalidOperationException("DragDropでInvalidOperationExceptionが発生しました。", ex);
                                }
                                // The ghost is shown before the containers are hidden, so the
                                // items stay visible throughout.
                                adornerLayer.Add(this.dragGhost);

                                //ドラッグでコピー扱いになる対象をシリアライズしてデータに持たせる
                                foreach (UIElement container in this.children)
                                {
                                    container.Opacity = 0;
                                    container.IsHitTestVisible = false;
                                }

                                var serializableList = new SerializableList<DataObject>();

                                // ドラッグ先ハンドル
                                if (this.triggerElement != null)
                                {
                                    if (this.triggerElement.DataContext is IInsertDataIntoSerializableList)
                                    {
                                        IInsertDataIntoSerializableList insert;
                                        insert = this.triggerElement.DataContext as IInsertDataIntoSerializableList;
                                        insert.InsertData(serializableList);
                                    }
                                }

                                // 自分自身
                                Type dragItemType = dragItemTemp.GetType();
                                // This local named dragItem shadows the field within this block;
                                // the field is still reached as this.dragItem.
                                DataObject dragItem = new DataObject(dragItemType, dragItemTemp);
                                serializableList.Add(dragItem);

                                // 他の要素
                                foreach (UIElement child in children)
                                {
                                    object dragObject = base.AssociatedObject.ItemContainerGenerator.ItemFromContainer(child);
                                    Type dragObjectType = dragObject.GetType();
                                    DataObject data = new DataObject(dragObjectType, dragObject);
                                    serializableList.Add(data);
                                }

                                this.IsDragging = true;
                                DragDropEffects allowedEffects = DragDropEffects.Copy | DragDropEffects.Move;
                                try
                                {
                                    //ドラッグ操作開始
                                    //対象をシリアライズして渡す
                                    //ドラッグ操作側でデシリアライズして受け取る
                                    DragDrop.DoDragDrop(dragItemTemp, serializableList, allowedEffects);
                                }
                                catch (SerializationException ex)
                                {
                                    {
                                        // Unlike the touch path, triggerElement is cleared here
                                        // too, so the next drag starts from a fully reset state.
                                        adornerLayer.Remove(this.dragGhost);
                                        this.dragGhost = null;
                                        this.dragItem = null;
                                        this.triggerElement = null;
                                        foreach (UIElement container in this.children)
                                        {
                                            container.Opacity = 1;
                                            container.IsHitTestVisible = true;
                                        }
                                    }
                                    this.children.Clear();
                                    this.children.TrimExcess();
                                    DragDropEndProcessing();
                                    throw new DragDropSerializationException("DragDropでシリアライズ失敗しました。", ex);
                                }


                                //ドロップターゲット要素のドロップ終了処理メソッド呼出し
                                {
                                    // In SelfDrop mode the Drop handler clears triggerElement
                                    // unless it marked the drop handled, so ExecuteDoDragDropped
                                    // runs only when Drop did not run or returned early.
                                    if (this.triggerElement != null)
                                    {
                                        if (this.triggerElement.DataContext is IDragDropDataItem)
                                        {
                                            IDragDropDataItem dragDropDataObj = this.triggerElement.DataContext as IDragDropDataItem;
                                            dragDropDataObj.ExecuteDoDragDropped();
                                        }
                                    }
                                }

                                //ドラッグゴーストを破棄する。
                                adornerLayer.Remove(this.dragGhost);
                                // All per-drag state is cleared here, which also means the Drop
                                // handler will find no trigger element if it runs later.
                                this.dragGhost = null;
                                this.dragItem = null;
                                this.triggerElement = null;
                                foreach (UIElement container in this.children)
                                {
                                    container.Opacity = 1;
                                    container.IsHitTestVisible = true;
                                }
                                this.children.Clear();
                                this.children.TrimExcess();
                            }
                            else
                            {
                                // Same ghost-less payload as the touch path: the elements
                                // themselves, Move only, and IsDragging left true.
                                List<DataObject> serializableList = new List<DataObject>();

                                // 自分自身
                                Type dragItemType = dragItemTemp.GetType();
                                DataObject dragItem = new DataObject(dragItemType, dragItemTemp);
                                serializableList.Add(dragItem);

                                // 他の要素
                                foreach (UIElement child in children)
                                {
                                    Type childrenType = child.GetType();
                                    DataObject childrenData = new DataObject(childrenType, child);
                                    serializableList.Add(childrenData);
                                }

                                this.IsDragging = true;
                                DragDrop.DoDragDrop(dragItemTemp, serializableList, DragDropEffects.Move);
                            }
                        }
                    }
                }
            }
            else if (e.LeftButton == MouseButtonState.Released)
            {
                // A move with the button already up means the release happened where the up
                // handler did not see it, so the press handlers are unhooked here and the pressed
                // item's data gets ExecuteDropping(null). dragItem is not cleared on this path.
                UIElement dragItemSelfTemp = sender as UIElement;
                if(dragItemSelfTemp != null)
                {
                    dragItemSelfTemp.PreviewMouseMove -= new MouseEventHandler(Child_PreviewMouseMove);
                    dragItemSelfTemp.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(Child_PreviewMouseLeftButtonUp);
                    dragItemSelfTemp.QueryContinueDrag -= new QueryContinueDragEventHandler(Child_QueryContinueDrag);
                }

                if(this.dragItem != null)
                {
                    if(this.dragItem.DataContext is IDragDropDataItem)
                    {
                        IDragDropDataItem dragDropDataObj = this.dragItem.DataContext as IDragDropDataItem;
                        dragDropDataObj.ExecuteDropping(null);
                    }
                }
            }
        }
        
        /// <summary>
        /// ドラッグ実行後のドラッグ操作情報のクリーン
        /// </summary>
        void DragDropEndProcessing()
        {
            // Callers in this file clear dragItem first, so in those calls only the IsDragging
            // reset takes effect. Only the mouse handlers are removed; touch handlers are left in
            // place.
            this.IsDragging = false;
            if (this.dragItem != null)
            {
                this.dragItem.PreviewMouseMove -= new MouseEventHandler(Child_PreviewMouseMove);
                this.dragItem.QueryContinueDrag -= new QueryContinueDragEventHandler(Child_QueryContinueDrag);
                this.dragItem.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(Child_PreviewMouseLeftButtonUp);
            }
        }

        /// <summary>
        /// 継続ドラッグ処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            //Native DragAndDropの場合
            //操作の区切りを判定してドラッグゴーストの移動に充てる
            if (e.KeyStates == DragDropKeyStates.None
                || e.EscapePressed == true
                || e.KeyStates == DragDropKeyStates.ShiftKey
                || e.KeyStates == DragDropKeyStates.ControlKey
                || e.KeyStates == DragDropKeyStates.AltKey)
            {
                // The tests use exact equality. KeyStates None means no button or key is held, and
                // ShiftKey, ControlKey or AltKey alone mean that one key with no button, so
                // releasing the button while holding Shift ends the drag, but left button plus
                // Shift goes to the tracking branch. e.Action is never set, so WPF's default drop
                // or cancel decision still applies.
                this.IsDragging = false;

                //ドロップ対象要素にドロップ終了処理を呼ぶ
                FrameworkElement frameworkElement = sender as FrameworkElement;
                if (frameworkElement != null)
                {
                    IDragDropDataItem dropDataObj = null;
                    if (frameworkElement.DataContext is IDragDropDataItem)
                    {
                        dropDataObj = frameworkElement.DataContext as IDragDropDataItem;
                        // keepEffects carries the last GiveFeedback effects into the data item, or
                        // DragDropEffects.None if no feedback has arrived yet.
                        dropDataObj.ExecuteDropping(this.keepEffects);
                    }
                }

                //ドラッグ操作終了
                UIElement dragItemTemp = sender as UIElement;
                if (dragItemTemp != null)
                {
                    // Only the mouse handlers are removed here; the touch handlers stay until
                    // touch up.
                    dragItemTemp.PreviewMouseMove -= new MouseEventHandler(Child_PreviewMouseMove);
                    dragItemTemp.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(Child_PreviewMouseLeftButtonUp);
                    dragItemTemp.QueryContinueDrag -= new QueryContinueDragEventHandler(Child_QueryContinueDrag);

                    // Runs while DoDragDrop is still in progress, so dragGhost is still set, and
                    // writes each child's final Canvas position. Unlike the Drop handler, it adds
                    // each element's translated offset and calls no ExecuteDropped.
                    if (this.UpdatePositionMode == UpdatePositionType.QueryContinueDrag)
                    {
                        FrameworkElement dragItemElement = sender as FrameworkElement;
                        if (dragItemElement != null)
                        {
                            if (this.UseDragGhost && this.dragGhost != null)
                            {
                                Point dragpoint = this.dragGhost.TranslatePoint(new Point(), dragItemElement);

                                foreach (FrameworkElement c in this.children)
                                {
                                    Point dragelementpoint;
                                    if(!(ReferenceEquals(c, dragItemElement)))
                                    {
                                        // Example: ghost offset (30, 20), a child at (50, 0)
                                        // relative to the dragged element with Canvas.Left 200 and
                                        // Canvas.Top 100 gives (280, 120); the dragged element
                                        // itself with Canvas.Left 120 and Canvas.Top 40 gives
                                        // (150, 60).
                                        dragelementpoint = c.TranslatePoint(new Point(), dragItemElement);
                                        dragelementpoint.X = dragelementpoint.X + dragpoint.X  + Canvas.GetLeft(c);
                                        dragelementpoint.Y = dragelementpoint.Y + dragpoint.Y  + Canvas.GetTop(c);
                                    }
                                    else
                                    {
                                        dragelementpoint = dragpoint;
                                        dragelementpoint.X = dragelementpoint.X + Canvas.GetLeft(c);
                                        dragelementpoint.Y = dragelementpoint.Y + Canvas.GetTop(c);
                                    }
                                    Canvas.SetLeft(c, dragelementpoint.X);
                                    Canvas.SetTop(c, dragelementpoint.Y);
                                }
                            }
                            return;
                        }
                    }
                    else if (this.UpdatePositionMode == UpdatePositionType.SelfDrop)
                    {
                        return;
                    }
                }

                // In SelfDrop mode, or with no ghost, nothing is moved here.
                return;
            }
            //Wpf独自のDragAndDropの場合
            else
            {
                // Tracking branch, reached while a mouse button is still held: the ghost or the
                // element follows the cursor on every QueryContinueDrag.
                if (this.UseDragGhost && this.dragGhost != null)
                {
                    //WPFの座標はDPI加味したDPを使用するのでDIPへ変換
                    Matrix matrixTemp = PresentationSource.FromVisual(this.AssociatedObject).CompositionTarget.TransformFromDevice;
                    Point nowPosition = CursorInfo.GetNowPosition(this.DragLayer);
                    nowPosition.X *= matrixTemp.M11;
                    nowPosition.Y *= matrixTemp.M22;

                    // Round-trips the layer's origin through screen coordinates, giving its origin
                    // in layer coordinates, which is subtracted from the cursor to get the ghost
                    // offsets.
                    Point dragpoint = this.DragLayer.PointFromScreen(this.DragLayer.PointToScreen(new Point(0, 0)));
                    this.dragGhost.LeftOffset = nowPosition.X - dragpoint.X;
                    this.dragGhost.TopOffset = nowPosition.Y - dragpoint.Y;

                    // The ghost's top-left corner in layer coordinates is reported together with
                    // the cursor and the dragged element's DataContext.
                    Point dragTriggerPoint = this.DragLayer.PointFromScreen(this.dragGhost.PointToScreen(new Point(0, 0)));

                    DragPositionReceiver.UpdatePosition(nowPosition, dragTriggerPoint, ((FrameworkElement)sender).DataContext);
                }
                else
                {
                    // Without a ghost, the dragged element itself follows the cursor. The value
                    // from CursorInfo.GetNowPosition is not DPI-scaled in this branch.
                    UIElement dragItemTemp = sender as UIElement;
                    if (dragItemTemp != null)
                    {
                        //ドラッグゴーストがない場合は、マウス位置に直接ドラッグ対象要素のみ移動する
                        Point nowPosition = CursorInfo.GetNowPosition(this.DragLayer);

                        Point dragpoint = this.DragLayer.PointFromScreen(this.DragLayer.PointToScreen(new Point(0, 0)));
                        // The grab offset keeps the pressed point under the cursor. Example:
                        // cursor (300, 200), layer origin (0, 0), press at (20, 10) gives
                        // Canvas.Left 280 and Canvas.Top 190.
                        Point newdragpoint = new Point(nowPosition.X - dragpoint.X - this.dragStartPosition.X, nowPosition.Y - dragpoint.Y - this.dragStartPosition.Y);
                        Canvas.SetLeft(dragItemTemp, newdragpoint.X);
                        Canvas.SetTop(dragItemTemp, newdragpoint.Y);
                        DragPositionReceiver.UpdatePosition(nowPosition, new Point(), ((FrameworkElement)sender).DataContext);
                    }
                }
            }

        }

        /// <summary>
        /// ドラッグ中のイベントへ対応
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Child_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Registered per press on the dragged element and removed by the release paths.
            QueryContinueDrag(sender, e);
        }

        /// <summary>
        /// Last effects reported by GiveFeedback; read when QueryContinueDrag ends the drag.
        /// </summary>
        DragDropEffects keepEffects;

        /// <summary>
        /// ドラッグ中のイベントへ対応
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Child_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            //Effectを終了時にキャッシュして、自分自身がスタックインした時に
            //ドロップ先プロパティのNativeDragDropEffectsへなげる
            keepEffects = e.Effects;
        }

        /// <summary>
        /// ドラッグ準備中のマウスボタンを離したイベントへ対応
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Child_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends a mouse press. The element gets its own OnPreviewMouseLeftButtonUp first, then
            // the press handlers are unhooked, the pressed item's data gets ExecuteDropping(null),
            // and the per-drag state is cleared.
            IDragDropItem IDragDropItem = sender as IDragDropItem;
            if(IDragDropItem != null)
            {
                IDragDropItem.OnPreviewMouseLeftButtonUp(e);
            }

            // The cast throws if the sender is not a UIElement.
            UIElement dragItemTemp = (UIElement)sender;
            dragItemTemp.PreviewMouseMove -= new MouseEventHandler(Child_PreviewMouseMove);
            dragItemTemp.QueryContinueDrag -= new QueryContinueDragEventHandler(Child_QueryContinueDrag);
            dragItemTemp.RemoveHandler(UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(Child_PreviewMouseLeftButtonUp));
            if (this.dragItem != null)
            {
                if (this.dragItem.DataContext is IDragDropDataItem)
                {
                    IDragDropDataItem dragDropDataObj = this.dragItem.DataContext as IDragDropDataItem;
                    dragDropDataObj.ExecuteDropping(null);
                }
            }

            this.triggerElement = null;
            this.dragItem = null;

            // IsDragging is set false, and every realized item is told, even when no drag ever
            // started.
            this.IsDragging = false;
        }

        /// <summary>
        /// ドラッグ終了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Child_TouchUp(object sender, TouchEventArgs e)
        {
            // Ends a touch gesture: resets the Windows 8 move counter, removes the touch handlers
            // added in TouchDown, and clears the per-drag state. Unlike the mouse release, it
            // calls no ExecuteDropping.
            this.win8TouchMoveCounter = 0;
            UIElement dragItemTemp = (UIElement)sender;
            dragItemTemp.RemoveHandler(UIElement.PreviewTouchMoveEvent, new EventHandler<TouchEventArgs>(Child_PreviewTouchMove));
            dragItemTemp.QueryContinueDrag -= new QueryContinueDragEventHandler(Child_QueryContinueDrag);
            dragItemTemp.RemoveHandler(UIElement.TouchUpEvent, new EventHandler<TouchEventArgs>(Child_TouchUp));

            this.triggerElement = null;
            this.dragItem = null;

            this.IsDragging = false;
            // Cleared last, so a later touch move on this element takes the release path.
            this.isTouchDragging = false;
        }

        /// <summary>
        /// ドラッグ要素が要素上に滞在したときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Child_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Only forwards to a container that implements IDragDropItem. Effects and Handled are
            // left as the container sets them.
            IDragDropItem dragdrop = sender as IDragDropItem;
            if (dragdrop != null)
            {
                dragdrop.OnPreviewDragOver(e);
            }
        }

        /// <summary>
        /// ドラッグ要素が要素から離れたときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Child_PreviewDragLeave(object sender, DragEventArgs e)
        {
            // Same forwarding as drag over, for the container the drag leaves.
            IDragDropItem dragdrop = sender as IDragDropItem;
            if (dragdrop != null)
            {
                dragdrop.OnPreviewDragLeave(e);
            }
        }

        /// <summary>
        /// ドラッグ要素が要素に進入するイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Child_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // Same forwarding as drag over, for the container the drag enters.
            IDragDropItem dragdrop = sender as IDragDropItem;
            if (dragdrop != null)
            {
                dragdrop.OnPreviewDragEnter(e);
            }
        }
    }
}
