/*
 * Shows a crop/resize adorner over an image in the RichTextBox when the selection covers it. The
 * adorner is removed when the selection empties, the window deactivates, the material hides, a
 * material drag starts or a hide message arrives. A selection change is queued once at background
 * priority to UpdateSelectionProperties, which calls SetAdorner. SetAdorner finds the image
 * through CheckImage and the container searches, then picks the adorner mode from the image's
 * rendered size. resizingAdorner and isSelected are set only by SetAdorner and cleared only by
 * RemoveAdorner.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using Common.Library.Resize;
using log4net;
using System.Windows.Interactivity;
using System.Windows.Controls;
using _selmeTro.Common.Wpf.Utility;
using _selmeTro.Common.Wpf.Manager;
using CommonLib = Common.Library;
namespace Desktop.Views.Behaviors
{
  public class PictureTrimmingBehavior : Behavior<Microsoft.Windows.Controls.RichTextBox>
  {
    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// True while an UpdateSelectionProperties call is queued on the dispatcher; further selection
    /// changes are ignored until it runs, so a burst of changes yields one adorner update.
    /// </summary>
    private bool updateSelectionPropertiesPending;
    /// <summary>
    /// The adorner currently added to the AssociatedObject's adorner layer, or null; RemoveAdorner
    /// disposes it and resets this to null.
    /// </summary>
    private RitchTextResizingAdorner resizingAdorner;
    /// <summary>
    /// True only while an adorner is shown, so an emptied selection calls RemoveAdorner only when
    /// there is something to remove.
    /// </summary>
    private bool isSelected;
    /// <summary>
    /// Defaults to Collapsed. Leaving Visible drops the adorner and the selection listener;
    /// becoming Visible registers the listener again.
    /// </summary>
    public static readonly DependencyProperty MaterialVisibilityProperty =
    DependencyProperty.Register("MaterialVisibility", typeof(Visibility), typeof(PictureTrimmingBehavior), new PropertyMetadata(Visibility.Collapsed, OnMaterialVisibilityChanged));
    /// <summary>
    /// Only a true-to-false change matters: deactivating the window removes the adorner, while
    /// activating it does nothing.
    /// </summary>
    public static readonly DependencyProperty WindowActiveProperty =
    DependencyProperty.Register("WindowActive", typeof(bool), typeof(PictureTrimmingBehavior), new PropertyMetadata(false, OnWindowActiveChanged));
    /// <summary>
    /// esweep holds the Selection.Changed subscription; esweepUnload holds the Unloaded
    /// subscription and is handed to both attribute Construction calls.
    /// </summary>
    private EventSweep esweep = new EventSweep();
    private EventSweep esweepUnload = new EventSweep();

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public PictureTrimmingBehavior()
    {
      // Both Construction calls receive this behavior and esweepUnload, the same sweep that
      // OnDetaching and UnloadedHandler leave and then set to null.
      CommunicationProxyAttribute.Construction(this, this.esweepUnload);
      GlobalVariableManagerAttribute.Construction(this, this.esweepUnload);
    }

    public Visibility MaterialVisibility
    {
      get { return (Visibility)GetValue(MaterialVisibilityProperty); }
      set { SetValue(MaterialVisibilityProperty, value); }
    }

    public bool WindowActive
    {
      get { return (bool)GetValue(WindowActiveProperty); }
      set { SetValue(WindowActiveProperty, value); }
    }

    /// <summary>
    /// 画像の調整アドーナ非表示依頼
    /// </summary>
    [CommunicationProxy(CommonLib.CommunicationKeyEnum.PICTURE_RESIZE_ADORNER_HIDE_REQUEST)]
    public void PictureResizeAdonerHideHandler(object sender, MessageReceiveEventArgs e)
    {
      PictureTrimmingBehavior.logger.Info(this.ToString() + "：CommunicationKeyEnum.PICTURE_RESIZE_ADORNER_HIDE_REQUEST受信");
      this.RemoveAdorner();
    }

    /// <summary>
    /// マテリアルの移動状態が変わった時のコールバック
    /// </summary>
    [GlobalVariableManagerAttribute(CommonLib.GlobalVariableKeyEnum.MATERIAL_DRAGGING)]
    public void MaterialDraggingHandler(object sender, PropertyChangeEventArgs e)
    {
      // e.Latest is the new MATERIAL_DRAGGING value. The adorner is removed when a drag starts,
      // and the end of a drag does not restore it until the selection changes again.
      if ((bool)e.Latest)
      {
        this.RemoveAdorner();
      }
    }

    /// <summary>
    /// 設定
    /// </summary>
    protected override void OnAttached()
    {
      base.OnAttached();

      // Unloaded goes through esweepUnload rather than esweep, so re-registering the selection
      // listener later does not touch it.
      this.esweepUnload.EntryEventListener(this.AssociatedObject, "Unloaded", new RoutedEventHandler(this.UnloadedHandler));

      this.TextChangeEntryEventListener();
    }



    /// <summary>
    /// 切り離し
    /// </summary>
    protected override void OnDetaching()
    {
      base.OnDetaching();

      //adorner削除
      this.RemoveAdorner();

      this.esweep.LeaveEventListener();
      this.esweep = null;
      this.esweepUnload.LeaveEventListener();
      this.esweepUnload = null;

    }

    /// <summary>
    /// アンロードハンドラ
    /// </summary>
    private void UnloadedHandler(object sender, RoutedEventArgs e)
    {

      //adorner削除
      this.RemoveAdorner();

      this.esweep.LeaveEventListener();
      this.esweep = null;
      this.esweepUnload.LeaveEventListener();
      this.esweepUnload = null;
    }

    private void TextChangeEntryEventListener()
    {
      // esweep is left before entering, so repeated calls, such as the immediate and delayed ones
      // in OnMaterialVisibilityChanged, do not stack Selection.Changed handlers.
      this.esweep.LeaveEventListener();
      this.esweep.EntryEventListener(this.AssociatedObject.Selection, "Changed", new EventHandler(this.OnRichTextBox_SelectionChanged));
    }

    /// <summary>
    /// マテリアルの可視性が変わった時のコールバック
    /// </summary>
    private static void OnMaterialVisibilityChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      Visibility oldV = (Visibility)e.OldValue;
      Visibility newV = (Visibility)e.NewValue;
      PictureTrimmingBehavior me = (PictureTrimmingBehavior)obj;

      // 詳細設計5040-7
      if (Visibility.Visible == oldV && Visibility.Visible != newV)
      {
        me.RemoveAdorner();
        me.esweep.LeaveEventListener();
      }

      // With an AssociatedObject present, the listener is registered twice: once right away and
      // again 100 ms later through TimerUtility.DelayAction. The later call replaces the earlier
      // subscription.
      if (Visibility.Visible != oldV && Visibility.Visible == newV)
      {
        // ビヘイビアをアタッチするのは、リッチテキストのIsVisibleがtrueになる前に行われる。
        // （通常のアタッチタイミングより遅延させる必要がある）
        // ※具体的には、リッチテキストのLoadedハンドラで行われるため、ここではイベント設定の前にさらに100ミリ秒遅延をさせている。
        // 画像編集ビヘが動かないバグ
        if (me.AssociatedObject != null)
        {
          //Ver4.0
          TimerUtility.DelayAction(100, () =>
          {
            me.TextChangeEntryEventListener();
          });
        }

        if (me.AssociatedObject != null)
        {
          me.TextChangeEntryEventListener();
        }
      }

    }

    private static void OnWindowActiveChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      bool oldValue = (bool)e.OldValue;
      bool newValue = (bool)e.NewValue;

      if (oldValue && !newValue)
      {
        PictureTrimmingBehavior me = (PictureTrimmingBehavior)obj;
        me.RemoveAdorner();
      }
    }

    private void RemoveAdorner()
    {
      // Nothing changes unless both the adorner layer and resizingAdorner exist; if the layer is
      // missing, isSelected also keeps its value.
      AdornerLayer al = AdornerLayer.GetAdornerLayer(this.AssociatedObject);
      if (al != null && this.resizingAdorner != null)
      {
        al.Remove(this.resizingAdorner);
        // The adorner is hidden and disposed after it leaves the layer. isSelected is then
        // cleared, so an empty selection does not try to remove it a second time.
        this.resizingAdorner.Visibility = Visibility.Hidden;
        this.resizingAdorner.Dispose();
        this.resizingAdorner = null;
        this.isSelected = false;
      }
    }

    private void OnRichTextBox_SelectionChanged(object sender, EventArgs e)
    {
      // 画像調整ビヘイビアも存在すれば操作上問題でてしまうため
      if (!this.updateSelectionPropertiesPending)
      {
        Microsoft.Windows.Controls.RichTextBox rt = this.AssociatedObject;
        // A non-empty selection queues one background update, and the pending flag is set right
        // after queuing. An empty selection removes the adorner only if one is shown.
        if (!rt.Selection.IsEmpty)
        {
          // Background priority runs the update after higher-priority dispatcher work, such as
          // input and layout, has been processed.
          Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(this.UpdateSelectionProperties), null);
          this.updateSelectionPropertiesPending = true;
        }
        else
        {
          // Ver5.1.2 5070-3
          if (this.isSelected)
          {
            this.RemoveAdorner();
          }
        }
      }
    }


    private object UpdateSelectionProperties(object arg)
    {
      try
      {
        // The finally clears the pending flag even if SetAdorner throws, so later selection
        // changes can still queue an update.
        this.SetAdorner();
      }
      finally
      {
        this.updateSelectionPropertiesPending = false;
      }

      return null;
    }

    /// <summary>
    /// 切り取り矩形のセット
    /// </summary>
    private void SetAdorner()
    {
      //アドーナセット前に選択範囲を特定しておく
      TextPointer start = this.AssociatedObject.Selection.Start;

      // The layer is fetched before RemoveAdorner runs. Any existing adorner is removed first, so
      // at most one adorner from this behavior is in the layer.
      AdornerLayer al = AdornerLayer.GetAdornerLayer(this.AssociatedObject);
      this.RemoveAdorner();

      Image img = this.CheckImage(start);
      // A 200×60 image meets 150×50 and gets the adorner with false as its third argument. A
      // 100×100 image fails width 150 but meets 45×45 and gets true, the mode the note below ties
      // to a 1:1 ratio. A 200×40 image fails both height tests, so no adorner is added and
      // isSelected stays false.
      if (img != null)
      {
        //W150以上×H50以上
        if (img.ActualWidth >= 150.0d && img.ActualHeight >= 50.0d)
        {
          //画像をストレッチした状態にしておく（そうしないと画像の元サイズを切り取りできてしまう）
          img.Stretch = Stretch.Fill;
          //画像のみ切り取り調整するマークを表示
          this.resizingAdorner = new RitchTextResizingAdorner(img, this.AssociatedObject, false);
          this.resizingAdorner.IsClipEnabled = true;
          al.Add(this.resizingAdorner);
          // isSelected becomes true only when an adorner has actually been added to the layer.
          this.isSelected = true;
        }
        //W45以上×H45以上
        else if (img.ActualWidth >= 45.0d && img.ActualHeight >= 45.0d)
        {
          //画像をストレッチした状態にしておく（そうしないと画像の元サイズを切り取りできてしまう）
          img.Stretch = Stretch.Fill;
          //1:1の比率合わせの調整
          this.resizingAdorner = new RitchTextResizingAdorner(img, this.AssociatedObject, true);
          this.resizingAdorner.IsClipEnabled = true;
          al.Add(this.resizingAdorner);
          this.isSelected = true;
        }
      }
    }

    /// <summary>
    /// 画像の有無チェック
    /// </summary>
    private Image CheckImage(TextPointer position)
    {
      UIElement img = null;
      Image imgtemp = null;

      InlineUIContainer ins = this.GetInlineUIContainer(position);
      // An inline container counts only when its ContentStart lies inside the current selection.
      // GetInlineUIContainer may return a different container from the same paragraph, and this
      // test rejects it.
      if (ins != null && ins.Child != null && this.AssociatedObject.Selection.Contains(ins.ContentStart))
      {
        img = ins.Child;
        // A container whose child is not an Image yields null, and the block fallback is then
        // tried.
        if (img != null && img is Image)
        {
          imgtemp = (Image)img;
        }
      }

      if (imgtemp == null)
      {
        // The block fallback has no selection test; it applies only when position sits directly
        // inside a BlockUIContainer.
        BlockUIContainer b = this.GetBlockUIContainer(position);
        if (b != null && b.Child != null)
        {
          img = b.Child;
          if (img != null && img is Image)
          {
            imgtemp = (Image)img;
          }
        }
      }

      return imgtemp;
    }

    /// <summary>
    /// インラインUIコンテナの取得
    /// </summary>
    private InlineUIContainer GetInlineUIContainer(TextPointer position)
    {
      return this.GetAncestorInline(position, typeof(InlineUIContainer));
    }

    private InlineUIContainer GetAncestorInline(TextPointer position, Type ancestorType)
    {

      // pase the pointer for element of the specific type
      InlineUIContainer v = null;
      // The position's parent decides the search. A Paragraph parent scans its whole inline list.
      // An Inline parent that has a following sibling scans all its siblings from the first.
      // Anything else, including an Inline that is last in its collection, gives null.
      Paragraph paragraphParent = position.Parent as Paragraph;
      Inline inlineParent = position.Parent as Inline;

      if (paragraphParent != null && paragraphParent.Inlines != null)
      {
        // The first InlineUIContainer found wins, searching nested Spans depth-first, so it need
        // not be the container at position.
        foreach (Inline inline in paragraphParent.Inlines)
        {
          if (inline is InlineUIContainer)
          {
            v = inline as InlineUIContainer;
          }
          else
          {
            // Inlines that are not Spans, such as a Run, become null through as and contribute
            // nothing.
            v = this.GetInlineUICont(inline as Span);
          }

          if (v != null)
          {
            break;
          }
        }
      }
      else if (inlineParent != null && inlineParent.NextInline != null)
      {
        v = this.GetInlineFromCollection(inlineParent.SiblingInlines);
      }


      return v;
    }

    /// <summary>
    /// 再帰処理でインラインUIコンテナ取得
    /// </summary>
    private InlineUIContainer GetInlineUICont(Span parent)
    {
      InlineUIContainer v = null;

      if (parent != null)
      {
        // Depth-first: a direct InlineUIContainer child is returned at once; otherwise each Span
        // child is searched before the next sibling.
        foreach (Inline inline in parent.Inlines)
        {
          if (inline is InlineUIContainer)
          {
            v = (InlineUIContainer)inline;
            return v;
          }

          v = this.GetInlineUICont(inline as Span);
          if (v != null)
          {
            break;
          }
        }
      }
      return v;
    }

    private InlineUIContainer GetInlineFromCollection(InlineCollection collection)
    {
      InlineUIContainer v = null;
      foreach (Inline inline in collection)
      {
        // Same rule as the paragraph scan: take a direct container, otherwise recurse into a Span,
        // and stop at the first hit.
        v = inline as InlineUIContainer;
        if (v == null)
        { // recursion
          v = this.GetInlineUICont(inline as Span);
        }

        if (v != null)
        {
          break;
        }
      }

      return v;
    }

    /// <summary>
    /// ブロックUIコンテナの取得
    /// </summary>
    private BlockUIContainer GetBlockUIContainer(TextPointer position)
    {
      // Only a direct BlockUIContainer parent is recognized; any other parent gives null.
      BlockUIContainer v = position.Parent as BlockUIContainer;

      return v;
    }
  }
}
