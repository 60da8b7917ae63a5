/*
 * Caps the memo RichTextBox at a configured character count and image count, blocks Space and
 * Return, and suppresses the context menu. The limits are read once from the EntityConfig global
 * on attach. Keystrokes are filtered in PreviewKeyDown and KeyDown, and Ctrl+V overflow is handled
 * by trimming the clipboard text. TextChanged trims any remaining text overflow at the caret. When
 * images exceed the limit, it reloads a snapshot taken by BackupUndoData through delayTimer and
 * shows dialog W00019. MaterialVisibility gates TextChanged handling and drops or rebinds the
 * cached box and document.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interactivity;
using Common.Library;
using log4net;
using selmeTro.Common.Wpf.Input;
using _selmeTro.Common.Wpf.Utility;
using _selmeTro.Common.Wpf.Manager;
namespace Desktop.Views.Behaviors
{
    /// <summary>
    /// メモ帳の最大文字数、最大画像枚数チェック制御
    /// </summary>
    public class RichTextBoxMaxCheckBehavior : Behavior<Microsoft.Windows.Controls.RichTextBox>
    {
      private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      /// <summary>
      /// Defaults to Collapsed, so TextChangedHandler does nothing until this becomes Visible.
      /// </summary>
      public static readonly DependencyProperty MaterialVisibilityProperty =
      DependencyProperty.Register("MaterialVisibility", typeof(Visibility), typeof(RichTextBoxMaxCheckBehavior), new PropertyMetadata(Visibility.Collapsed,OnMaterialVisibilityChanged));
      
      /// <summary>
      /// イベント解除管理
      /// </summary>
      private EventSweep esweep = new EventSweep();
      /// <summary>
      /// These are cached from AssociatedObject. They are null while MaterialVisibility is
      /// Collapsed and after detaching or unloading.
      /// </summary>
      private Microsoft.Windows.Controls.RichTextBox richtextbox;
      private FlowDocument document;
      /// <summary>
      /// Copied from EntityConfig once in OnAttached; later config changes are not seen by this
      /// instance.
      /// </summary>
      private int memopadTextMax;
      private int memopadImageCountMax;
      /// <summary>
      /// XamlPackage snapshot of the document, used to undo an image-count overflow; null when no
      /// snapshot is held.
      /// </summary>
      private MemoryStream undoDocument = null;
      private ImeChecker imeChecker = new ImeChecker();
      /// <summary>
      /// Ctrl state recorded by PreviewKeyDownHandler for the allowed-shortcut and paste checks.
      /// </summary>
      private bool leftCtrlKey = false;
      private bool rightCtrlKey = false;
      /// <summary>
      /// Runs BackupUndoData, the work registered in OnAttached; PreviewKeyDownHandler calls
      /// Delayed on it for each key it lets through.
      /// </summary>
      private DelayTimer delayTimer = new DelayTimer();
      /// <summary>
      /// Set when Ctrl+V clipboard text was trimmed; the next processed TextChanged clears both the
      /// clipboard and this flag.
      /// </summary>
      private bool isExceedLimit = false;
      /// <summary>
      /// Mirrors MaterialVisibility for TextChangedHandler and is updated at the end of the
      /// visibility callback.
      /// </summary>
      private Visibility materialVisibility = Visibility.Collapsed;

      public Visibility MaterialVisibility
      {
        get { return (Visibility)GetValue(MaterialVisibilityProperty); }
        set { SetValue(MaterialVisibilityProperty, value); }
      }


      /// <summary>
      /// 設定
      /// </summary>
      protected override void OnAttached()
      {
        base.OnAttached();
        
        //Ver4.0
        EntityConfig entity = (EntityConfig)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CLASS_ENTITY_CONFIG);
        
        this.richtextbox = this.AssociatedObject;
        this.document = this.AssociatedObject.Document;
        // Both limits come from the config read above; a missing CLASS_ENTITY_CONFIG value would
        // fail here on attach.
        this.memopadTextMax = entity.MemopadMax;
        this.memopadImageCountMax = entity.MemopadImageMax;

        //from バインディング対応により対応方法変更
        esweep.EntryEventListener(this.AssociatedObject, "Unloaded", new RoutedEventHandler(this.UnloadedHandler));

        //テキスト変更時
        esweep.EntryEventListener(this.AssociatedObject, "TextChanged", new TextChangedEventHandler(this.TextChangedHandler));
        esweep.EntryEventListener(this.AssociatedObject, "KeyDown", new KeyEventHandler(this.KeyDownHandler));
        // Ver2.1 プレビューキーダウン
        esweep.EntryEventListener(this.AssociatedObject, "PreviewKeyDown", new KeyEventHandler(this.PreviewKeyDownHandler));

        //Undoコンテキストメニューの非表示
        this.richtextbox.ContextMenu = new System.Windows.Controls.ContextMenu();
        // An empty ContextMenu combined with a handled ContextMenuOpening means no menu opens,
        // including its Undo entry.
        esweep.EntryEventListener(this.AssociatedObject, "ContextMenuOpening", new ContextMenuEventHandler(this.ContextMenuOpeningHandler));

        //IMEチェック
        this.imeChecker.AddCheck(this.AssociatedObject);

        //最初のUndoデータを用意
        this.delayTimer.EntryWork(100, () =>
        {
          // The first snapshot is taken 100 ms after attach; later ones follow key presses through
          // delayTimer.Delayed.
          this.BackupUndoData();
        });
      }

      /// <summary>
      /// 切り離し
      /// </summary>
      protected override void OnDetaching()
      {
        base.OnDetaching();
        esweep.LeaveEventListener(); // イベント解除
        this.esweep = null;
        this.imeChecker.RemoveCheck(this.AssociatedObject);
        this.delayTimer.Dispose();

        if (this.undoDocument != null)
        {
          this.undoDocument.Close();
          this.undoDocument.Dispose();
          this.undoDocument = null;
        }

        this.richtextbox = null;
        this.document = null;
      }

      /// <summary>
      /// アンロードハンドラ
      /// </summary>
      private void UnloadedHandler(object sender, RoutedEventArgs e)
      {
        esweep.LeaveEventListener(); // イベント解除
        this.esweep = null;
        this.imeChecker.RemoveCheck(this.AssociatedObject);
        this.delayTimer.Dispose();

        if (this.undoDocument != null)
        {
          this.undoDocument.Close();
          this.undoDocument.Dispose();
          this.undoDocument = null;
        }

        this.richtextbox = null;
        this.document = null;
      }

      /// <summary>
      /// テキスト変更ハンドラ
      /// </summary>
      private void TextChangedHandler(object sender, TextChangedEventArgs e)
      {
        //表示中でない場合は処理しない
        if(Visibility.Visible != this.materialVisibility)
        {
          return;
        }

        // Changes made while the IME is composing are skipped, so partly composed text is neither
        // trimmed nor counted.
        if (e.Changes.Count > 0 && !this.imeChecker.IsImeInput)
        {
          //最大文字数が超えている場合、超えている分を削除
          TextRange use = new TextRange(this.document.ContentStart, this.document.ContentEnd);
          // Length is measured over the whole document's text, as both key handlers also do.
          string occurred = use.Text;

          //ペーストデータが多すぎるとき
          if (occurred.Length > this.memopadTextMax)
          {
            RichTextBoxMaxCheckBehavior.logger.Debug("ペーストデータの制限");

            int index = 0;
            // DeleteTextInRun(-1) removes one character before the caret and returns how many it
            // removed. While it removes nothing, the caret moves by --index, an offset that grows
            // by one each pass relative to the already moved caret, and deletion is retried. The
            // loop ends once a character is deleted or the offset leaves the document and returns
            // null.
            while (this.richtextbox.CaretPosition.DeleteTextInRun(-1) == 0)
            {
              TextPointer cp = this.richtextbox.CaretPosition.GetPositionAtOffset(--index);
              if (cp == null)
              {
                break;
              }
              this.richtextbox.CaretPosition = cp;
            }
          }

          //Ver4.0 画像が上限を超えているか
          int count = _selmeTro.Common.Wpf.Utility.FlowDocumentUtility.ImageCount(this.document);
          if (count > this.memopadImageCountMax)
          {
              RichTextBoxMaxCheckBehavior.logger.Debug("画像数オーバーチェック");

              //バックアップから取り出して元に戻す
              use = new TextRange(this.document.ContentStart, this.document.ContentEnd);
              // With no snapshot held, the extra images stay in the document and only the dialog
              // is shown.
              if (this.undoDocument != null)
              {
                  use.Load(this.undoDocument, DataFormats.XamlPackage);
              }

              // Dialog W00019 receives the image limit as its single parameter; its callback only
              // logs the OK press.
              string[] param = new string[] { memopadImageCountMax.ToString() };
              MDCommonDialog.ShowDialog("W00019"
                  , MDCommonDialog.DialogButtonType.OK
                  , (result) => //ダイアログ結果返却コールバック
                  {
                      RichTextBoxMaxCheckBehavior.logger.Info("OP:OKボタン押下 [W00019]");

                  }
                  , param
                  );
          }

          //Undoデータ保持を止める
          if (this.undoDocument != null)
          {
            // The snapshot is discarded after every change that passes the visibility and IME
            // checks. A later image overflow is undone only if BackupUndoData has run again since
            // then.
            this.undoDocument.Close();
            this.undoDocument.Dispose();
            this.undoDocument = null;
          }

          //クリップボードはここでクリアする
          if (isExceedLimit)
          {
            // After the trimmed paste lands, the clipboard no longer holds the shortened text.
            Clipboard.Clear();
            this.isExceedLimit = false;
          }
        }

      }

      /// <summary>
      /// キーダウンハンドラ
      /// </summary>
      private void KeyDownHandler(object sender, KeyEventArgs e)
      {

        //最大文字数、Ver2.1 改行・スペース禁止
        TextRange use = new TextRange(this.document.ContentStart, this.document.ContentEnd);
        string occurred = use.Text;
        // Space and Return are blocked at any length. Every other key that reaches KeyDown is
        // blocked once the length reaches the limit; for example, with a limit of 200 and 200
        // characters, all of them are handled.
        if (occurred.Length >= this.memopadTextMax || e.Key == Key.Space || e.Key == Key.Return)
        {
          e.Handled = true;
        }
      }

      /// <summary>
      /// Undoデータのバックアップ保持
      /// </summary>
      /// <remarks>最大文字数が超えている場合の、超えている分のキャンセルを実現</remarks>
      private void BackupUndoData()
      {

        //まずは前のundo保持データを解放
        if (this.undoDocument != null)
        {
          // Any earlier snapshot is released before a new stream replaces it.
          this.undoDocument.Close();
          this.undoDocument.Dispose();
          this.undoDocument = null;
        }

        //テキスト変更よりも、常に古い状態を保持しておけばいい
        this.undoDocument = _selmeTro.Common.Wpf.Utility.FlowDocumentUtility.GetFlowDocumentStream(this.document);
        // The stream is rewound so a later TextRange.Load reads the snapshot from its start.
        this.undoDocument.Seek(0, SeekOrigin.Begin);
      }

      /// <summary>
      /// プレビューキーダウンハンドラ
      /// </summary>
      private void PreviewKeyDownHandler(object sender, KeyEventArgs e)
      {
        // Ctrl state is read from Keyboard and also set from the pressed key itself, covering the
        // case where the event is the Ctrl press.
        this.leftCtrlKey = Keyboard.IsKeyDown(Key.LeftCtrl);
        this.rightCtrlKey = Keyboard.IsKeyDown(Key.RightCtrl);

        if (e.Key == Key.LeftCtrl)
        {
          this.leftCtrlKey = true;
        }

        if (e.Key == Key.RightCtrl)
        {
          this.rightCtrlKey = true;
        }

        //注意：使用不可のキーは禁止
        if (e.Key != Key.Right &&
          e.Key != Key.Left &&
          e.Key != Key.Back &&
          e.Key != Key.LeftShift &&
          e.Key != Key.RightShift &&
          e.Key != Key.Up &&
          e.Key != Key.Down &&
          e.Key != Key.Home &&
          e.Key != Key.End &&
          e.Key != Key.Delete &&
          e.Key != Key.LeftCtrl && // Ver2.04 修正
          e.Key != Key.RightCtrl) // Ver2.04 修正
        {
          // Ver2.04 入力が許可されているコマンドなら処理しない
          if (e.Key == Key.A || e.Key == Key.C ||
            e.Key == Key.L || e.Key == Key.E ||
            e.Key == Key.R || e.Key == Key.B ||
            e.Key == Key.I || e.Key == Key.U)
          {
            if (this.leftCtrlKey || this.rightCtrlKey)
            {
              return;
            }
          }

          // １．文字数が最大文字数に達しているにも関わらず、
          // タイピング/ペースト（Ctrl+V）等でテキストが入力された
          TextRange use = new TextRange(this.document.ContentStart, this.document.ContentEnd);
          string occurred = use.Text;

          //1.
          if (occurred.Length >= this.memopadTextMax)
          {
            // At or over the limit, the key is handled and returns before delayTimer.Delayed.
            e.Handled = true;
            return;
          }

          //2. ペースト防止
          if (e.Key == Key.V)
          {
            if (this.leftCtrlKey || this.rightCtrlKey)
            {
              //クリップボードからペーストできる文字数の絞込み
              String item = System.Windows.Clipboard.GetText();
              // For example, with a limit of 100, a 90-character document and 25 clipboard
              // characters, 25 + 90 >= 100, so the clipboard becomes its first 10 characters and
              // isExceedLimit is set. With 5 clipboard characters, 95 < 100 and the clipboard is
              // left unchanged.
              if (item.Length + occurred.Length >= this.memopadTextMax)
              {
                this.isExceedLimit = true;
                String limit = item.Substring(0, this.memopadTextMax - occurred.Length);
                System.Windows.Clipboard.SetText(limit);
              }
            }
          }
        }

        // Each key that is neither handled nor returned as an allowed Ctrl shortcut restarts the
        // delayed snapshot here.
        this.delayTimer.Delayed();
        return;
      }

      /// <summary>
      /// コンテキストメニューの抑止
      /// </summary>
      void ContextMenuOpeningHandler(object sender, ContextMenuEventArgs e)
      {
        e.Handled = true;
      }

      /// <summary>
      /// マテリアルの可視性が変わった時のコールバック
      /// </summary>
      private static void OnMaterialVisibilityChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
      {
        RichTextBoxMaxCheckBehavior me = (RichTextBoxMaxCheckBehavior)obj;
        me.OnMaterialVisibilityChanged((Visibility)e.NewValue);
      }
      private void OnMaterialVisibilityChanged(Visibility visibility)
      {
        // Collapsed drops the snapshot and the cached references. Any other value, including
        // Hidden, rebinds to AssociatedObject and its Document, but TextChangedHandler still acts
        // only when the value is Visible.
        if (Visibility.Collapsed == visibility)
        {
          if (this.undoDocument != null)
          {
            this.undoDocument.Close();
            this.undoDocument.Dispose();
            this.undoDocument = null;
          }

          this.richtextbox = null;
          this.document = null;
        }
        else
        {
          this.richtextbox = this.AssociatedObject;

          if (this.richtextbox != null)
          {
            this.document = this.richtextbox.Document;
          }
        }

        this.materialVisibility = visibility;
      }
  }
 }
