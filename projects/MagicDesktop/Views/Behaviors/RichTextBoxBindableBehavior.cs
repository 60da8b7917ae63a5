/*
 * Binds a rich text editor's content and state to view-model properties. Content arrives in one of
 * two ways. A XAML stream set on DocumentStream replaces the editor's FlowDocument; an RTF file
 * named by DocumentRtfFilename is read once at attach into the current selection. Either way, the
 * editor's document is published through BindableDocument. After attach, SelectionRange follows
 * the selection, and edits made outside IME composition, or right after Ctrl shortcuts, call
 * Delayed on the timer whose work re-publishes the document with IsUserInput raised. Unloaded and
 * detach release the listeners, remove the IME check, dispose the timer and null the bound
 * properties.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.IO;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Input;

namespace Desktop.Views.Behaviors
{
	/// <summary>
	/// Describe the behavior for binding the RichTextBox properties
	/// </summary>
	public class RichTextBoxBindableBehavior : System.Windows.Interactivity.Behavior<Microsoft.Windows.Controls.RichTextBox>
	{
		/// <summary>
		/// log4net logger
		/// </summary>
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region フィールド

		/// <summary>
		/// Holds the Selection.Changed, TextChanged and PreviewKeyDown registrations, kept apart
		/// from esweepUnload so a new stream can re-register them without touching the Unloaded
		/// hook.
		/// </summary>
		_selmeTro.Common.Wpf.Utility.EventSweep esweep = new _selmeTro.Common.Wpf.Utility.EventSweep();
		_selmeTro.Common.Wpf.Utility.EventSweep esweepUnload = new _selmeTro.Common.Wpf.Utility.EventSweep();
		/// <summary>
		/// Tracks IME composition on the editor; TextChangedHandler schedules nothing while
		/// IsImeInput is true.
		/// </summary>
		selmeTro.Common.Wpf.Input.ImeChecker imeChecker = new selmeTro.Common.Wpf.Input.ImeChecker();
		/// <summary>
		/// Carries the publish work registered in OnAttached; TextChangedHandler calls Delayed on
		/// it, and it is disposed on Unloaded or detach.
		/// </summary>
		_selmeTro.Common.Wpf.Utility.DelayTimer delayTimer = new _selmeTro.Common.Wpf.Utility.DelayTimer();

		#endregion

        #region DependancyPropery

		/// <summary>
		/// SelectionChangedHandler and OnDocumentStreamChanged write the editor's Selection here;
		/// the change callback is empty, so the value only flows out to bindings.
		/// </summary>
		public static readonly DependencyProperty SelectionRangeProperty =
			DependencyProperty.Register( 
                                    "SelectionRange", typeof( object ), typeof( RichTextBoxBindableBehavior ), 
									new UIPropertyMetadata( null, OnSelectionRangeChanged ) );

		public TextSelection SelectionRange 
		{
			get 
			{ 
				return ( TextSelection )GetValue( SelectionRangeProperty ); 
			}
			set 
			{ 
				SetValue( SelectionRangeProperty, value );
			}
		} 



		public static readonly DependencyProperty TextLengthProperty =
			DependencyProperty.Register( 
                                 "TextLength", typeof( int ), typeof( RichTextBoxBindableBehavior ), 
								 new UIPropertyMetadata( 0 ) );



		public static readonly DependencyProperty ImageCountProperty =
			DependencyProperty.Register( 
                                 "ImageCount", typeof( int ), typeof( RichTextBoxBindableBehavior ), 
								 new UIPropertyMetadata( 0 ) );




		/// <summary>
		/// Output of the behavior: set after a stream load, at attach when an RTF file was given,
		/// and by the delayed publish.
		/// </summary>
		public static readonly DependencyProperty BindableDocumentProperty =
			DependencyProperty.Register( 
                                 "BindableDocument", typeof( FlowDocument ), typeof( RichTextBoxBindableBehavior ),
								 new PropertyMetadata( null, OnBindableDocumentChanged ) );

		public FlowDocument BindableDocument
		{
			get
			{
				return ( FlowDocument )GetValue( BindableDocumentProperty );
			}
			set
			{
				SetValue( BindableDocumentProperty, value );
			}
		}

		/// <summary>
		/// A non-null stream replaces the editor's document; null clears its blocks and
		/// BindableDocument.
		/// </summary>
		public static readonly DependencyProperty DocumentStreamProperty =
			DependencyProperty.Register( 
                                 "DocumentStream", typeof( System.IO.Stream ), typeof( RichTextBoxBindableBehavior ),
								 new PropertyMetadata( null, OnDocumentStreamChanged ) );

		public System.IO.Stream DocumentStream
		{
			get
			{
				return ( System.IO.Stream )GetValue( DocumentStreamProperty );
			}
			set
			{
				SetValue( DocumentStreamProperty, value );
			}
		}

		/// <summary>
		/// Read only in OnAttached, which then sets it back to null; its change callback is empty,
		/// so later assignments load nothing.
		/// </summary>
		public static readonly DependencyProperty DocumentRtfFilenameProperty =
			DependencyProperty.Register( 
                                 "DocumentRtfFilename", typeof( string ), typeof( RichTextBoxBindableBehavior ),
								 new PropertyMetadata( null, OnDocumentRtfFilenameChanged ) );

		public string DocumentRtfFilename
		{
			get
			{
				return ( string )GetValue( DocumentRtfFilenameProperty );
			}
			set
			{
				SetValue( DocumentRtfFilenameProperty, value );
			}
		}

		/// <summary>
		/// True only while the delayed work in OnAttached runs UpdateFlowDocumentBinding; no other
		/// code here sets it true.
		/// </summary>
		public static readonly DependencyProperty IsUserInputProperty =
			DependencyProperty.Register(
								 "IsUserInput", typeof( Boolean ), typeof( RichTextBoxBindableBehavior ),
								 new PropertyMetadata( false, OnIsUserInputChanged ) );
		public bool IsUserInput
		{
			get
			{
				return ( Boolean )GetValue( IsUserInputProperty );
			}
			set
			{
				SetValue( IsUserInputProperty, value );
			}
		}


		/// <summary>
		/// Starts false at attach and turns true after a stream load with no RTF file pending, or
		/// after an RTF file is read at attach.
		/// </summary>
		public static readonly DependencyProperty IsLoadCompletedProperty =
			DependencyProperty.Register(
								 "IsLoadCompleted", typeof( Boolean ), typeof( RichTextBoxBindableBehavior ),
								 new PropertyMetadata( false, OnIsLoadCompletedChanged ) );
		public bool IsLoadCompleted
		{
			get
			{
				return ( Boolean )GetValue( IsLoadCompletedProperty );
			}
			set
			{
				SetValue( IsLoadCompletedProperty, value );
			}
		}

		#endregion

        #region オーバーライド メソッド

		/// <summary>
		/// 振る舞いアタッチ時の初期化
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();

			// ローカルフラグ初期化
			this.IsLoadCompleted = false;
			this.IsUserInput = false;

			// RTF文章の設定をデフォルト値に設定
			this.SetDocumentStream( this.DocumentStream );
			// Runs after the stream load, so the RTF text goes into the selection of whichever
			// document is now in place.
			this.SetRtfDocument( this.DocumentRtfFilename );

			// イベントリスナー登録
			this.esweepUnload.EntryEventListener( this.AssociatedObject, "Unloaded", new RoutedEventHandler( this.UnloadedHandler ) );
			// Text listeners are registered after the initial loads, so those loads never reach
			// TextChangedHandler.
			this.TextChangeEntryEventListener();

			// IME入力制御
			this.imeChecker.AddCheck( this.AssociatedObject );

			// Binding時は初期ロード完了フラグを先に立てる
			if( DocumentRtfFilename != null )
			{
				// Forced true here because SetDocumentStream left it false while the file name was
				// still set.
				this.IsLoadCompleted = true;
				this.BindableDocument = this.AssociatedObject.Document;
				// With the name cleared, a later stream load through SetDocumentStream sets
				// IsLoadCompleted true.
				this.DocumentRtfFilename = null;
			}

			// リスナー登録後に、1度だけ文章を流し込む
			this.delayTimer.EntryWork( 500, () =>
			{
				// finally lowers the flag even if UpdateFlowDocumentBinding throws, so it is true
				// only during the publish.
				try
				{
					this.IsUserInput = true;
					this.UpdateFlowDocumentBinding();
				}
				finally
				{
					this.IsUserInput = false;
				}
			});
		}

		/// <summary>
		/// 振る舞いデタッチ時の後処理
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();

			this.esweep.LeaveEventListener();
			this.esweep = null;
			this.esweepUnload.LeaveEventListener();
			this.esweepUnload = null;

			this.imeChecker.RemoveCheck( this.AssociatedObject );
			this.delayTimer.Dispose();

			this.SelectionRange		= null;
			this.BindableDocument	= null;
			// If a stream was set, this change runs OnDocumentStreamChanged while AssociatedObject
			// is still set, which clears the editor's blocks.
			this.DocumentStream		= null;
			this.DocumentRtfFilename= null;
		}

		/// <summary>
		/// アタッチされているオブジェクトのUnloadedイベントハンドラ
		/// </summary>
		private void UnloadedHandler( object sender, RoutedEventArgs e )
		{
			// Same teardown as OnDetaching, run when the editor leaves the visual tree.
			this.esweep.LeaveEventListener();
			this.esweep = null;
			this.esweepUnload.LeaveEventListener();
			this.esweepUnload = null;

			this.imeChecker.RemoveCheck( this.AssociatedObject );
			this.delayTimer.Dispose();

			this.SelectionRange		= null;
			this.BindableDocument	= null;
			this.DocumentStream		= null;
			this.DocumentRtfFilename= null;
		}


		#endregion

        #region ハンドラメソッド

		/// <summary>
		/// 選択範囲変更イベントコールバック
		/// </summary>
		private static void OnSelectionRangeChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
		{
		}

		// テキスト選択が変更された時
		private void SelectionChangedHandler( object sender, System.EventArgs e )
		{
			this.SelectionRange = this.AssociatedObject.Selection;
		}

		// FlowDocumentが代入された時
		private static void OnBindableDocumentChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e )
		{
			RichTextBoxBindableBehavior behavior = ( RichTextBoxBindableBehavior )obj;
			behavior.OnBindableDocumentChanged( e.NewValue as FlowDocument );

		}


		/// <summary>
		/// IOストリーム（XAML形式）の読み込み
		/// </summary>
		/// <param name="oldStream"></param>
		/// <param name="newStream"></param>
		private void OnDocumentStreamChanged( System.IO.Stream oldStream, System.IO.Stream newStream )
		{
			// A stream set before attach is not applied here; OnAttached applies it through
			// SetDocumentStream.
			if( this.AssociatedObject == null )
			{
				return;
			}

			if( newStream == null )
			{
				// esweep is null after Unloaded or detach. Otherwise, the text listeners come off
				// before the blocks are cleared, and they stay off until a non-null stream
				// re-registers them.
				if( null != this.esweep )
				{
					this.esweep.LeaveEventListener();
				}

				this.AssociatedObject.Document.Blocks.Clear();
				this.BindableDocument = null;
				return;
			}

			this.SetDocumentStream( newStream );

			// XAMLストリームを読み込んだあとにTextChangedとSelectionChangedのイベントリスナーを登録しないとRTF復元不具合とSelectionRangeの評価ができない
			this.TextChangeEntryEventListener();
			this.SelectionRange = this.AssociatedObject.Selection;
		}

		/// <summary>
		/// テキスト入力イベントリスナーの再登録
		/// </summary>
		private void TextChangeEntryEventListener()
		{
			// Calls LeaveEventListener before registering because this runs at attach and after
			// every stream load; once esweep is null nothing is registered.
			if( null != this.esweep )
			{
				this.esweep.LeaveEventListener();

				// Selection is read anew on each call, so Changed is hooked on the selection of
				// the current document.
				this.esweep.EntryEventListener( this.AssociatedObject.Selection, "Changed", new EventHandler( this.SelectionChangedHandler ) );
				this.esweep.EntryEventListener( this.AssociatedObject, "TextChanged", new TextChangedEventHandler( this.TextChangedHandler ) );
				this.esweep.EntryEventListener( this.AssociatedObject, "PreviewKeyDown", new KeyEventHandler( this.PreviewKeyDownHandler ) );
			}
		}

		/// <summary>
		/// XAMLストリーム形式のドキュメントを設定
		/// </summary>
		/// <param name="stream"></param>
		private void SetDocumentStream( System.IO.Stream stream )
		{
			if( stream != null )
			{
				// Replaces the whole document instead of loading into the existing one.
				this.AssociatedObject.Document = _selmeTro.Common.Wpf.Utility.FlowDocumentUtility.GetFlowDocument( stream );
				// E.g. a stream given at attach while DocumentRtfFilename is non-null yields false
				// here, and OnAttached sets it true after the RTF load.
				this.IsLoadCompleted = this.DocumentRtfFilename == null ? true : false;
				this.BindableDocument = this.AssociatedObject.Document;
			}
		}

        /// <summary>
        /// RTFファイルをリッチテキストボックスに読み込み（初期値設定）
        /// </summary>
		/// <param name="filename"></param>
		private void SetRtfDocument( string filename )
		{
			// A null filename loads nothing and leaves IsLoadCompleted unchanged.
			if( filename != null )
			{
				try
				{
					// Opened for reading with read sharing and a 4096-byte buffer; the using block
					// closes it after the load.
					using( FileStream savestream = Common.Library.IOHelper.OpenFileStream( filename, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, false ) )
					{
						// Loading through Selection puts the RTF content in place of the selected
						// range, or at the caret when nothing is selected.
						this.AssociatedObject.Selection.Load( savestream, System.Windows.DataFormats.Rtf );

						// Reached only when Load did not throw, so the file name is posted only
						// after a successful load.
						_selmeTro.Common.Wpf.Manager.CommunicationProxy.Instance.PostMessage( Common.Library.CommunicationKeyEnum.VIEW_PIN_JUST_NOW_MEMO, filename );
					}
				}
				catch( Exception ex )
				{
					logger.Error( "SetRtfDocument失敗 : " + ex.Message );
					// On any open or load failure, the message is logged and dialog E00011 is
					// shown with the file name as its argument; the editor keeps its previous
					// content.
					Common.Library.MDCommonDialog.ShowDialog( "E00011", Common.Library.MDCommonDialog.DialogButtonType.OK, ( result )=>
					{
						logger.Info( "OP:OKボタン押下 [E00011]" );
					}, filename );
				}
			}
		}

		/// <summary>
		/// FlowDocumentが入力された時
		/// </summary>
		/// <param name="document"></param>
		private void OnBindableDocumentChanged( System.Windows.Documents.FlowDocument document )
		{
		}

		/// <summary>
		/// IOストリームが入力された時
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="e"></param>
		private static void OnDocumentStreamChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e )
		{
			RichTextBoxBindableBehavior behavior = ( RichTextBoxBindableBehavior )obj;
			behavior.OnDocumentStreamChanged( e.OldValue as System.IO.Stream, e.NewValue as System.IO.Stream );
		}

		/// <summary>
		/// RTFファイルパスが入力された時
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="e"></param>
		private static void OnDocumentRtfFilenameChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e )
		{
		}

		/// <summary>
		/// ユーザが入力した時
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="e"></param>
		private static void OnIsUserInputChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e )
		{
		}

		/// <summary>
		/// 初期ベースが読み込まれた時
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="e"></param>
		private static void OnIsLoadCompletedChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e )
		{
		}

		// キー入力を拾えるようにする
		private bool leftCtrlKey = false;
		private bool rightCtrlKey = false;
		private bool combinationKey = false;
		private void PreviewKeyDownHandler( object sender, KeyEventArgs e )
		{
			if( e.Key == Key.LeftCtrl )
			{
				this.leftCtrlKey = true;
			}
			if( e.Key == Key.RightCtrl )
			{
				this.rightCtrlKey = true;
			}

			if( e.Key == Key.L || e.Key == Key.E || e.Key == Key.R || e.Key == Key.B || e.Key == Key.I || e.Key == Key.U )
			{
				if( this.leftCtrlKey || this.rightCtrlKey )
				{
					this.combinationKey = true;
					return;
				}
			}

			// Any other key clears the flag, so it covers only the keystroke right after a
			// shortcut.
			this.combinationKey = false;
		}


		/// <summary>
		/// テキスト変更イベントハンドラ
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TextChangedHandler( object sender, TextChangedEventArgs e )
		{
			// IME入力時は待機する
			if( 0 < e.Changes.Count || this.combinationKey )
			{
				// While IME composition is in progress, no publish is scheduled.
				if( !this.imeChecker.IsImeInput)
				{
					this.delayTimer.Delayed();
				}
			}
		}

		#endregion

		#region プライベート メソッド

		/// <summary>
		/// FlowDocumentのバインド更新
		/// </summary>
		private void UpdateFlowDocumentBinding()
		{
            FlowDocument src = this.AssociatedObject.Document;
			logger.Debug( "FlowDocumentバインディング更新" );
			// Assigns the live FlowDocument itself; if it is already the bound value, no property
			// change fires and bindings see no update.
			this.BindableDocument = src;
		}
 		#endregion
	}
}
