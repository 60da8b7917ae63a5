/*
 * Shows desktop windows as list items: each generated WindowContainer binds selection, Canvas
 * position and size two-way, and visibility one-way, to its WindowContainerViewModel. The panel
 * keeps its own list of those containers. Selecting one activates its view model, brings it to the
 * front by renumbering every view model's ZIndex in AdjustZIndex, and adds a resize adorner.
 * Unselecting, or pressing the empty ScrollViewer background, removes adorners. The activeElement
 * field, shared by load, unload, removal and AdjustZIndex, decides whether renumbering runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

using log4net;

using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.DragAndDrop;
using Common.Library;
using Common.Library.Resize;
using Common.Library.Controls;
using Desktop.ViewModels;
using Desktop.ViewModels.Windows;
using Desktop.ViewModels.StackFile;
using _selmeTro.Common.Wpf.Utility;

namespace Desktop.Views.Windows
{
    /// <summary>
    /// WindowDesktopPanelクラス。ウィンドウ表示領域を制御する
    /// </summary>
    internal class WindowDesktopPanel : MDListBox<WindowContainer>
    {
        /// <summary>
        /// ロガー
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        ////////////////////////////////////////////////////////////////////////
        public static readonly DependencyProperty LayoutRootProperty =
            DependencyProperty.Register(
            "LayoutRoot",
            typeof(object),
            typeof(WindowDesktopPanel),
            new PropertyMetadata(null, new PropertyChangedCallback(OnLayoutRootChanged))
            );

        /// <summary>
        /// Expected to hold an ObservableCollection&lt;WindowContainerViewModel&gt;;
        /// WindowContainer_Selected and AdjustZIndex cast it to that type and iterate it, so any
        /// other value makes them throw.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceUniverseProperty =
            DependencyProperty.Register(
            "ItemsSourceUniverse",
            typeof(object),
            typeof(WindowDesktopPanel),
            new PropertyMetadata(null, new PropertyChangedCallback(OnItemsSourceUniverseChanged))
            );

        ////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// シゥィークリック領域。マウスクリックなどでウィンドウ選択の場合は
        /// ここをサブスクライブする
        /// </summary>
        private EventSweep esweep = new EventSweep();

        /// <summary>
        /// 現在アクティブとなっている要素
        /// </summary>
        private UIElement activeElement;

        /// <summary>
        /// 操作対象になっているContainerのリスト
        /// </summary>
        private List<WindowContainer> containers = new List<WindowContainer>();

        ////////////////////////////////////////////////////////////////////////
        public WindowDesktopPanel()
        {
            // The panel never takes keyboard focus or draws a focus rectangle; WindowContainer
            // does the same for each item.
            this.FocusVisualStyle = null;
            this.Focusable = false;
            this.IsTabStop = false;

            // All six panel-level handlers are held by esweep and released together in
            // ApplicationPanel_Unloaded.
            esweep.EntryEventListener(
                this, "MouseLeftButtonDown",
                new MouseButtonEventHandler(ApplicationPanel_MouseLeftButtonDown));
            esweep.EntryEventListener(
                this, "TouchDown",
                new EventHandler<TouchEventArgs>(ApplicationPanel_TouchDown));
            esweep.EntryEventListener(
                this, "Unloaded",
                new RoutedEventHandler(ApplicationPanel_Unloaded));
            esweep.EntryEventListener(
                this, "Drop",
                new DragEventHandler(WindowDesktopPanel_Drop));
            esweep.EntryEventListener(
                this, "SizeChanged",
                new SizeChangedEventHandler(WindowDesktopPanel_SizeChangedEventHandler)
                );
            esweep.EntryEventListener(
                this, "DataContextChanged",
                new DependencyPropertyChangedEventHandler(WindowDesktopPanel_DataContextChanged));
        }

        /// <summary>
        /// DataContext（MainWindowViewModel）が後から設定されたときもレイアウトルートを渡す
        /// </summary>
        private void WindowDesktopPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Resends the current LayoutRoot with a null old value. OnLayoutRootChanged does
            // nothing while DataContext is not yet a MainWindowViewModel, so this covers
            // LayoutRoot being set before the DataContext.
            OnLayoutRootChanged(this, new DependencyPropertyChangedEventArgs(LayoutRootProperty, null, this.LayoutRoot));
        }

        public object LayoutRoot
        {
            get
            {
                return GetValue(WindowDesktopPanel.LayoutRootProperty);
            }
            set
            {
                SetValue(WindowDesktopPanel.LayoutRootProperty, value);
            }
        }
        public object ItemsSourceUniverse
        {
            get
            {
                return GetValue(WindowDesktopPanel.ItemsSourceUniverseProperty);
            }
            set
            {
                SetValue(WindowDesktopPanel.ItemsSourceUniverseProperty, value);
            }
        }
        private static void OnItemsSourceUniverseChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Iitemが登録されたときに呼ばれる
        /// </summary>
        /// <param name="itemContainer">Itemのコンテナ</param>
        protected override void InitializeItemContainerOverride(WindowContainer itemContainer)
        {
            // コンテナを保持
            containers.Add(itemContainer);
            // 選択状態・位置・サイズをビューモデルと結ぶ（ドラッグでの移動、リサイズが EntityExport で保存される）
            itemContainer.SetBinding(ListBoxItem.IsSelectedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay });
            itemContainer.SetBinding(Canvas.LeftProperty, new Binding("X") { Mode = BindingMode.TwoWay });
            itemContainer.SetBinding(Canvas.TopProperty, new Binding("Y") { Mode = BindingMode.TwoWay });
            itemContainer.SetBinding(FrameworkElement.WidthProperty, new Binding("Width") { Mode = BindingMode.TwoWay });
            itemContainer.SetBinding(FrameworkElement.HeightProperty, new Binding("Height") { Mode = BindingMode.TwoWay });
            // 非表示の素材（最小化・スタックイン・グループ・表示上限）はコンテナごと隠し、下のウィンドウへのクリックを妨げない
            itemContainer.SetBinding(UIElement.VisibilityProperty, new Binding("DesktopContainerVisibility"));

            // Per-container handlers go on the container's own EventSweep, so removal or unload
            // can release exactly this container's listeners.
            itemContainer.EventSweep.EntryEventListener(
                itemContainer, "Loaded",
                new RoutedEventHandler(WindowContainer_Loaded));
            itemContainer.EventSweep.EntryEventListener(
                itemContainer, "Unloaded",
                new RoutedEventHandler(WindowContainer_Unloaded));
            itemContainer.EventSweep.EntryEventListener(
                itemContainer, "Selected",
                new RoutedEventHandler(WindowContainer_Selected));
            itemContainer.EventSweep.EntryEventListener(
                itemContainer, "Unselected",
                new RoutedEventHandler(WindowContainer_Unselected));
            itemContainer.EventSweep.EntryEventListener(
                itemContainer, "IsVisibleChanged",
                new DependencyPropertyChangedEventHandler(WindowContainer_IsVisibleChanged));
            itemContainer.EventSweep.EntryEventListener(
                itemContainer, UIElement.MouseLeftButtonDownEvent,
                new MouseButtonEventHandler(Container_MouseLeftButtonDown), handledEventsToo: true);
            itemContainer.EventSweep.EntryEventListener(
                itemContainer, UIElement.TouchDownEvent,
                new EventHandler<TouchEventArgs>(Container_TouchDown), handledEventsToo: true);
        }

        /// <summary>
        /// Itemの登録が解除されたとき呼ばれる
        /// </summary>
        /// <param name="itemContainer"></param>
        protected override void UnInitializeItemContainerOverride(WindowContainer itemContainer)
        {
            // Releases every listener registered for this container, Loaded and Unloaded included,
            // before its view model is told the view is gone.
            itemContainer.EventSweep.LeaveEventListener();

            // IsViewLoaded is set true in WindowContainer_Loaded; clearing it here keeps the flag
            // in step when the item leaves the panel.
            if (itemContainer.DataContext is WindowContainerViewModel)
            {
                (itemContainer.DataContext as WindowContainerViewModel).IsViewLoaded = false;
            }

            // 削除対象がActiveになっている場合
            if (activeElement == (UIElement)itemContainer)
            {
                containers.Remove((WindowContainer)activeElement);
                // With activeElement cleared, the next AdjustZIndex never treats a removed
                // container as the current active one and always renumbers.
                activeElement = null;
            }

            // コンテナを削除
            containers.Remove(itemContainer);
            // TrimExcess shrinks the list's capacity back toward its count after the removal.
            containers.TrimExcess();
        }

        /// <summary>
        /// 可視性が変わったとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowContainer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only selected containers need work here, since an unselected one carries no adorner.
            WindowContainer element = (WindowContainer)sender;

            //通常、非表示時はIsSelectedがFalseになる。
            //ただし、IsSelectedがTrueでVisibilityを変更する場合は、Adner表示のみ反映させれば良い
            if (element.IsSelected)
            {
                // e.NewValue is the new IsVisible value: true re-adds the resize adorner that was
                // removed when the selected window was hidden, and false removes it.
                if ((bool)e.NewValue)
                {
                    AddAdorner(element);
                }
                else
                {
                    RemoveAdorner(element);
                }
            }
        }

        /// <summary>
        /// サイズが変更されたら、その情報をセットしておく
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowDesktopPanel_SizeChangedEventHandler(object sender, SizeChangedEventArgs e)
        {
            // Stores the panel's actual rendered size, not the size carried in the event args,
            // under a global key readable through GlobalVariableManager.
            var size = new Size(this.ActualWidth, this.ActualHeight);
            GlobalVariableManager.Instance.SetValue(
                GlobalVariableKeyEnum.DESKTOP_INTRERNAL_SIZE_KEY, size);
        }

        /// <summary>
        /// ドロップが起こったらZIndexを再定義する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowDesktopPanel_Drop(object sender, DragEventArgs e)
        {
            // The last format of the drag data is taken as the payload; only a List<DataObject>
            // payload is processed, and any other drop leaves ZIndex untouched.
            string[] formats = e.Data.GetFormats();
            if (formats.Length > 0)
            {
                object me = e.Data.GetData(formats[formats.Length - 1]);
                if (me is List<DataObject>)
                {
                    // metmp is the same payload as me, fetched again with a cast.
                    List<DataObject> metmp = e.Data.GetData(formats[formats.Length - 1]) as List<DataObject>;
                    // Scanning starts at index 1, so the first DataObject in the list is never
                    // examined.
                    for (int i = 1; i < metmp.Count; i++)
                    {
                        string[] srcformat = metmp[i].GetFormats();
                        if (srcformat.Length > 0)
                        {
                            object src = metmp[i].GetData(srcformat[srcformat.Length - 1]);
                            // リストが複数あるかつ非選択の物だったら対象外とする
                            IDragDropMultiDataItem dst = src as IDragDropMultiDataItem;
                            // An entry passes when it is not a multi-item, when the list has at
                            // most two entries, or when it is selected; with four entries, an
                            // unselected multi-item at index 2 is skipped.
                            if (dst == null || metmp.Count <= 2 || dst.IsSelected == true)
                            {
                                //もし、スタックからドロップしたら再度ZIndex再定義する。
                                if (src is WindowContainerViewModel &&
                                    (src as WindowContainerViewModel).IsStackIn)
                                {
                                    // Only stacked-in windows whose IsDrop is still false are
                                    // reordered; ContainerFromItem returns null for items without
                                    // a generated container, and the type check below then skips
                                    // them.
                                    if (src is IDropStackFileWindow && (src as IDropStackFileWindow).IsDrop == false)
                                    {
                                        DependencyObject container = base.ItemContainerGenerator.ContainerFromItem(src);
                                        if (container is WindowContainer)
                                        {
                                            var parent = container as WindowContainer;
                                            //Wordウィンドウなどは焦点が移ったことを判断が出来ないので強制的にZIndexを再設定する
                                            AdjustZIndex(parent);
                                            //再設定する際、ドロップ時にZIndexがおかしくなるので強制的にソートする
                                            //この時必ず、ZIndexの再定義が行われるのでその際使用するイベントを発行する
                                            WindowContainerViewModel context = parent.DataContext as WindowContainerViewModel;
                                            if (context != null)
                                            {
                                                // Called after AdjustZIndex, so the view model sees
                                                // the renumbered ZIndex values.
                                                context.DoResortManually();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void WindowContainer_Loaded(object sender, RoutedEventArgs e)
        {
            var element = sender as WindowContainer;
            // The view model is looked up through the generator rather than DataContext; it must
            // be a WindowContainerViewModel with an Entity, or the next lines throw.
            var context = base.ItemContainerGenerator.ItemFromContainer(element) as WindowContainerViewModel;
            // 保持されたArrangeを再びコンテナに適用する
            Canvas.SetLeft(element, context.Entity.DisplayArrange.X);
            Canvas.SetTop(element, context.Entity.DisplayArrange.Y);

            // Marks the view as present; UnInitializeItemContainerOverride sets it back to false.
            context.IsViewLoaded = true;
            // 「初期表示」時に「前情報」で選択の切替状態になることはあり得ない・・・
            if (context.IsFirstShowing == true)
            {
                // Setting IsSelected raises WindowContainer_Selected, which activates this window,
                // renumbers ZIndex and adds the adorner; the next line then applies context.ZIndex
                // to the container.
                element.IsSelected = true;
                // アクティブに設定してみる
                Panel.SetZIndex(element, context.ZIndex);
                // recalculate
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.RECALCULATE_WINDOW_MAX_ZINDEX_KEY);
                // Once the flag is cleared, later loads of the same view model restore the stored
                // Entity.ZIndex instead of selecting it again.
                context.IsFirstShowing = false;
            }
            else
            {
                // Later loads restore the persisted ZIndex without selecting or renumbering
                // anything.
                Panel.SetZIndex(element, context.Entity.ZIndex);
            }

            // アクティブにする
            activeElement = this;
        }
        private void WindowContainer_Unloaded(object sender, RoutedEventArgs e)
        {
            WindowContainer element = (WindowContainer)sender;
            // Mirrors UnInitializeItemContainerOverride for a container leaving the visual tree.
            // Removing an element already absent from containers does nothing, so both paths may
            // run for one container.
            element.EventSweep.LeaveEventListener();

            // 削除対象がActiveになっている場合
            if (activeElement == element)
            {
                containers.Remove((WindowContainer)activeElement);
                activeElement = null;
            }

            // コンテナを削除
            containers.Remove(element);
            containers.TrimExcess();
        }

        private void WindowContainer_Selected(object sender, RoutedEventArgs e)
        {
            // Every other entry in ItemsSourceUniverse, matched by Id, loses IsActivated, so
            // within that collection only this view model stays active.
            WindowContainerViewModel element = ((WindowContainer)sender).DataContext as WindowContainerViewModel;
            // Activeフラグを変更
            foreach (WindowContainerViewModel context in this.ItemsSourceUniverse as ObservableCollection<WindowContainerViewModel>)
            {
                if (element.Id != context.Id)
                {
                    context.IsActivated = false;
                }
            }
            element.IsActivated = true;
            // AdjustZIndex brings this container to the front unless it is already activeElement
            // or its view model cancels activation.
            AdjustZIndex(sender as WindowContainer);

            FrameworkElement targetEl = sender as FrameworkElement;
            // The adorner is added here and removed again in WindowContainer_Unselected.
            AddAdorner(targetEl);

            if (element != null)
            {
                element.DoResortManually();
            }
        }

        private void WindowContainer_Unselected(object sender, RoutedEventArgs e)
        {
            FrameworkElement targetEl = sender as FrameworkElement;
            RemoveAdorner(targetEl);
        }

        /// <summary>
        /// 操作対象消去領域　マウスダウン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Container_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// 操作対象消去領域　タッチダウン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Container_TouchDown(object sender, TouchEventArgs e)
        {
        }

        /// <summary>
        /// Resize用Adornerを設定する
        /// </summary>
        /// <param name="element"></param>
        private void AddAdorner(FrameworkElement element)
        {
            // ResizableであればResize用のAdornerを設定する
            if (element.DataContext is IResizable)
            {
                // Only resizable view models with CanSizeChange true get the adorner; an element
                // outside any adorner decorator has no layer and is left without one.
                IResizable tmp = (IResizable)element.DataContext;
                if (tmp.CanSizeChange)
                {
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
                    if (layer == null)
                    {
                        return;
                    }

                    ResizeAdorner resizeAdorner = new ResizeAdorner(element);
                    // IsEnabled follows CanSizeChange one-way, so the handles become disabled if
                    // resizing is switched off while the window stays selected.
                    Binding bind = new Binding("CanSizeChange");
                    bind.Source = element.DataContext;
                    bind.Mode = BindingMode.OneWay;

                    resizeAdorner.SetBinding(FrameworkElement.IsEnabledProperty, bind);

                    // The global SIZE_MIN_KEY value must hold a Size, and the DataContext must
                    // also implement IMDDragItem; otherwise these casts throw.
                    Size size = (Size)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.SIZE_MIN_KEY);
                    resizeAdorner.MinSize = size;
                    resizeAdorner.ItemType = ((IMDDragItem)element.DataContext).ItemType;
                    resizeAdorner.Construct();
                    // Construct runs after MinSize and ItemType are set and before the adorner
                    // joins the layer.
                    layer.Add(resizeAdorner);
                }
            }
        }
        /// <summary>
        /// 指定要素から　アドレーナを削除する
        /// </summary>
        /// <param name="element"></param>
        private void RemoveAdorner(FrameworkElement element)
        {
            if (element != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
                if (layer != null)
                {
                    // Every adorner on the element is removed, not only ResizeAdorner instances,
                    // and each one's IsEnabled binding is cleared after removal.
                    Adorner[] adorners = layer.GetAdorners(element);
                    if (adorners != null)
                    {
                        foreach (Adorner target in adorners)
                        {
                            if (target != null)
                            {
                                layer.Remove(target);
                                BindingOperations.ClearBinding(target, FrameworkElement.IsEnabledProperty);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 子要素のアドレーナをすべて削除する
        /// </summary>
        private void RemoveChildrenAdorner()
        {
            foreach (object number in base.Items)
            {
                // Items without a generated container yield null here and are skipped.
                object temp = base.ItemContainerGenerator.ContainerFromItem(number);
                FrameworkElement control = temp as FrameworkElement;
                if (control != null)
                {
                    RemoveAdorner(control);
                }
            }
        }


        /// <summary>
        ///  指定要素をみて前面にあるか確認し、前面にあったら値を再計算を行わせる
        /// </summary>
        /// <param name="targetElement"></param>
        private void AdjustZIndex(WindowContainer targetElement)
        {
            // 必要なプロパティ取得
            if (targetElement.DataContext == null)
            {
                // Without a DataContext nothing can be ordered, and activeElement keeps its old
                // value.
                return;
            }

            // 前回のAcitveElementを保持
            UIElement beforeActiveElement = this.activeElement;
            // AcitiveElementを変更しておく
            activeElement = targetElement;
            // Selecting the element that is already active skips the whole renumbering.
            if (beforeActiveElement == activeElement)
            {
                return;
            }

            // When the view model sets ActiveCanceller, activeElement is rolled back, so the next
            // call still compares against the old active element, and no ZIndex changes.
            if (targetElement.DataContext is IDragDropItemActiveControl &&
                (targetElement.DataContext as IDragDropItemActiveControl).ActiveCanceller == true)
            {
                //CanvasSetZIndexクリッパー
                this.activeElement = beforeActiveElement;
                return;
            }

            EntityConfig config = GlobalVariableManager.Instance.GetValue(
                    (GlobalVariableKeyEnum.ENTITY_CONFIG_KEY)) as EntityConfig;
            // The value stored under ENTITY_CONFIG_KEY must be an EntityConfig; its MaterialMax
            // becomes the active window's temporary ZIndex.
            int MaterialMax = config.MaterialMax;

            // activeElementの値を変更しておく、アクティブを付けることで最前面になる
            WindowContainerViewModel element;
            element = ((FrameworkElement)activeElement).DataContext as WindowContainerViewModel;
            if (element == null)
            {
                return;
            }
            // MaterialMax places the active view model last after sorting, provided it exceeds
            // every other ZIndex.
            element.ZIndex = MaterialMax;

            // ソートした結果を再セットする
            List<WindowContainerViewModel> models =
                new List<WindowContainerViewModel>(
                this.ItemsSourceUniverse as ObservableCollection<WindowContainerViewModel>);
            // The list is sorted ascending by ZIndex and then renumbered from 0. For example, A=0,
            // B=5 and C=2 with B made active become A=0, C=1 and B=2.
            models.Sort((WindowContainerViewModel x, WindowContainerViewModel y) =>
            {
                int px = x.ZIndex;
                int py = y.ZIndex;
                return px.CompareTo(py);
            }
            );
            int localOriginal = 0;
            int targetIndex;

            foreach (var content in models)
            {
                // Containers are matched by DataContext; a view model without a container still
                // gets its new ZIndex, and only the Panel.ZIndex update is skipped.
                targetIndex = containers.FindIndex(o => o.DataContext == content);
                // ZIndex再定義を行う
                content.ZIndex = localOriginal;
                if (targetIndex != -1)
                {
                    Panel.SetZIndex(containers[targetIndex], localOriginal);
                }
                localOriginal++;
            }

            // recalculate
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.RECALCULATE_WINDOW_MAX_ZINDEX_KEY);
        }

        /// <summary>
        /// どっか空クリックされたときにAdorner解除する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ApplicationPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // An original source of ScrollViewer means the press hit the panel background rather
            // than a window, so the adorners of every generated item are removed.
            if (e.OriginalSource is ScrollViewer)
            {
                RemoveChildrenAdorner();
            }
        }
        /// <summary>
        /// どっか空クリックされたときにAdorner解除する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ApplicationPanel_TouchDown(object sender, TouchEventArgs e)
        {
            // Touch counterpart of the mouse handler, using the same background test.
            if (e.OriginalSource is ScrollViewer)
            {
                RemoveChildrenAdorner();
            }
        }

        /// <summary>
        /// アンロード時にはリスナを解除する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ApplicationPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            // Releases every panel-level handler registered in the constructor, this one included.
            esweep.LeaveEventListener();
        }

        /////////////////////////////////////////////////////////////////////////
        //
        private int Gcd(int a, int b)
        {
            if (a < b)
            {
                return (Gcd(b, a));
            }
            int r;
            do
            {
                r = a % b;
                a = b;
                b = r;
            }
            while (r != 0);
            return (a);
        }

        /////////////////////////////////////////////////////////////////////////
        private static void OnLayoutRootChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Only forwards LayoutRoot into MainWindowViewModel.LayoutRoot. With any other
            // DataContext the value stays on the panel until WindowDesktopPanel_DataContextChanged
            // resends it.
            WindowDesktopPanel panel = obj as WindowDesktopPanel;
            var mainWindowViewModel = panel.DataContext as MainWindowViewModel;
            if (mainWindowViewModel != null)
            {
                mainWindowViewModel.LayoutRoot = e.NewValue;
            }
        }

    }


    /// <summary>
    /// WindowContainerクラス.ドラッグアンドドロップで使われることを目的にして作られたクラス
    /// </summary>
    public class WindowContainer : ListBoxItem
    {
        /// <summary>
        /// ロガー
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 寿命管理クラス。Weak構造のイベント監視用ラッパークラス
        /// </summary>
        private EventSweep esweep = new EventSweep();
        /// <summary>
        /// Exposed so WindowDesktopPanel can register and release this container's listeners on the
        /// container's own sweep.
        /// </summary>
        public EventSweep EventSweep
        {
            get { return esweep; }
        }

        /// <summary>
        /// WindowContainerのコンストラクタ
        /// </summary>
        public WindowContainer()
        {
            // Items never take keyboard focus or draw a focus rectangle, matching the panel.
            this.FocusVisualStyle = null;
            this.Focusable = false;
            this.IsTabStop = false;
        }
    }

}
