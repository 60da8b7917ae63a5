/*
 * Makes the attached element accept drops and passes the dropped data to its DataContext, but only
 * when that DataContext implements IDropDataReceivable. The Drop handler walks every format on the
 * drag data. For a SerializableList format, it forwards each non-FrameworkElement payload held in
 * the inner DataObjects. For a file drop, it loads the first file as a bitmap if its extension is
 * BMP, JPG, JPEG or PNG, reloads it narrower if it exceeds the configured width, and forwards it.
 * Handlers are registered through esweep on attach and released on Unloaded or on detach.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using _selmeTro.Common.Wpf.DragAndDrop;
using _selmeTro.Common.Wpf.Utility;
using selmeTro.Common.Library.Utility;
using _selmeTro.Common.Wpf.Manager;
using Common.Library;
using System.Collections.Generic;

namespace Desktop.Views.Behaviors
{
	/// <summary>
	/// 汎用的なドロップ可能動作
	/// </summary>
	public class DropControlBehavior : System.Windows.Interactivity.Behavior<FrameworkElement>
	{
		/// <summary>
		/// log4net logger
		/// </summary>
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );
		
		#region メンバー変数

		/// <summary>
		/// イベント抹消
		/// </summary>
		private EventSweep esweep = new EventSweep();

		#endregion

		#region コンストラクタ
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public DropControlBehavior()
		{
		}
		#endregion

		#region オーバーライドメソッド

		/// <summary>
		/// 振る舞いアタッチ時の初期化
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();
			this.esweep.EntryEventListener( this.AssociatedObject, "PreviewDragOver", new DragEventHandler( this.AssociatedObject_PreviewDragOver ) );
			this.esweep.EntryEventListener( this.AssociatedObject, "Drop", new DragEventHandler( this.AssociatedObject_Drop ) );
			// Hooking Unloaded tears the registrations down when the element leaves the tree, even
			// if the behavior is never detached.
			this.esweep.EntryEventListener( this.AssociatedObject, "Unloaded", new RoutedEventHandler( this.UnloadedHandler ) );
		}

		/// <summary>
		/// 振る舞いデタッチ時の後処理
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();

			// Releases the PreviewDragOver, Drop and Unloaded registrations made in OnAttached.
			esweep.LeaveEventListener();
			esweep = null;
		}
		#endregion

		#region ハンドラー
		/// <summary>
		/// アタッチされているオブジェクトのUnloadedイベントハンドラ
		/// </summary>
		private void UnloadedHandler( object sender, RoutedEventArgs e )
		{
			esweep.LeaveEventListener();
			esweep = null;
		}

		/// <summary>
		/// プレビュードラッグイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void AssociatedObject_PreviewDragOver( object sender, DragEventArgs e )
		{
			// Marking the preview handled keeps the element and its children from processing the
			// drag-over themselves.
			e.Handled = true;
		}

		/// <summary>
		/// ドロップ完了イベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void AssociatedObject_Drop( object sender, DragEventArgs e )
		{
            // Set first so the drop is consumed even without a receiver; each later
            // RecieveDroppedData result overwrites it, so the last call decides the final value.
            e.Handled = true;

            // ドロップ受け取りインターフェースを実装していなければ、ここで返却
            IDropDataReceivable receiver = this.AssociatedObject.DataContext as IDropDataReceivable;
            // Without an IDropDataReceivable DataContext the drop is swallowed and nothing is
            // forwarded.
            if (receiver == null) return;

            // ドラッグ可能コントロールを明示的に指定してドラッグさせて、かつデータにバインドコントロールがある場合
            string[] formats = e.Data.GetFormats();
            foreach (string format in formats)
            {
                // IndexOf returning 0 is a prefix test, so any format name that begins with this
                // text matches; the comparison is culture-sensitive.
                if (format.IndexOf("Infrastracture.Library.Collections.SerializableList") == 0)
                {
                    object o = e.Data.GetData(format);
                    // Only a List<DataObject> payload is used; any other object stored under this
                    // format is ignored.
                    if (o is List<DataObject>)
                    {
                        List<DataObject> _lo = o as List<DataObject>;

                        foreach (DataObject d in _lo)
                        {
                            string[] o_f = d.GetFormats();
                            // The payload is read from the last format each inner DataObject
                            // reports.
                            object _o = d.GetData(o_f[o_f.Length - 1]);            // 自身コントロール装着コントロール情報

                            // Windowのメニューを投げると型エラーになるのでドロップさせない
                            if (!(_o is FrameworkElement))
                            {
                                // Every qualifying payload is forwarded in turn, so one drop can
                                // call the receiver several times.
                                e.Handled = receiver.RecieveDroppedData(_o);
                            }
                        }
                    }
                }

                // ファイルのドラッグアンドドロップであればファイル名(フルパス)を送信
                if (format.Equals(DataFormats.FileDrop))
                {
                    // FileDrop data is an array of full paths, and only files[0] is examined; the
                    // other files of a multi-file drop are not forwarded.
                    string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                    // The configuration supplies only MemopadImageSizeMax for the width check
                    // below.
                    EntityConfig entityConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CONFIG) as EntityConfig;

                    // 画像ファイルのみ抜粋->JPEG、BMP、PNGのみドロップ可能とする
                    try
                    {
                        // targetDirectory holds the upper-cased extension, e.g. "photo.Jpg" gives
                        // ".JPG"; invariant culture keeps the upper-casing independent of the
                        // user's locale.
                        string targetDirectory = System.IO.Path.GetExtension(files[0]).ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                        // continue moves on to the next format, so e.g. a ".GIF" drop is dropped
                        // silently without touching the receiver.
                        if (targetDirectory != ".BMP" && targetDirectory != ".JPG" && targetDirectory != ".JPEG" && targetDirectory != ".PNG") continue;

                        // ドロップされた画像が指定サイズより大きい場合には縮小する
                        BitmapImage image = ImageUtility.LoadBitmapImage(files[0], BitmapCacheOption.OnLoad, -1, -1);
                        // Freezing makes the bitmap read-only so it can be handed across threads.
                        image.Freeze();
                        // The first load with -1, -1 is used to read PixelWidth; when that exceeds
                        // MemopadImageSizeMax, e.g. 1200 against 800, the file is loaded again
                        // with 800 as the width argument.
                        if (image.PixelWidth > entityConfig.MemopadImageSizeMax)
                        {
                            image = ImageUtility.LoadBitmapImage(files[0], BitmapCacheOption.OnLoad, entityConfig.MemopadImageSizeMax, -1);
                            image.Freeze();
                        }

                        // イメージを受け渡す
                        e.Handled = receiver.RecieveDroppedData(image);
                    }
                    catch (Exception)
                    {
                        // Any failure in loading or in the receiver, including a missing
                        // configuration object, is logged as a warning and the loop goes on with
                        // the next format.
                        logger.Warn("画像化できないファイルがドロップされました。");
                    }
                }
            }
		}
		#endregion

	}
}
