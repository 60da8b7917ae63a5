/*
 * Inserts an Image into the attached RichTextBox each time the InsertImage property gets a new
 * non-null value. The change callback wraps the image in a fresh paragraph and places it before
 * the paragraph holding the caret, or at the end of the document. Unloaded resets the property to
 * null, so a later assignment, even of the same image, counts as a change again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using _selmeTro.Common.Wpf.Utility;
using System.Windows.Media.Effects;
using Common.Library;

namespace Desktop.Views.Behaviors
{
	public class InsertImageItemBehavior : System.Windows.Interactivity.Behavior<Microsoft.Windows.Controls.RichTextBox>
	{
		#region DependencyProperties

		public static readonly DependencyProperty InsertImageProperty =
			DependencyProperty.Register( "InsertImage", typeof( Image ), typeof( InsertImageItemBehavior ),
			new PropertyMetadata( null, OnInsertImageChanged ) );

		public Image InsertImage
		{
			get
			{
				return ( Image )GetValue( InsertImageProperty );
			}

			set
			{
				SetValue( InsertImageProperty, value );
			}
		}

        /// <summary>
        /// 挿入画像の変更
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
		private static void OnInsertImageChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e )
		{
			// A change to null is ignored, which lets UnloadedHandler clear the property without
			// inserting anything.
			if( e.NewValue != null )
			{
				InsertImageItemBehavior behavior = (InsertImageItemBehavior)obj;
				behavior.Insert( e.NewValue as Image );
			}
		}
		#endregion

		#region メソッド

		private void Insert( Image img )
		{
			Paragraph p = EntityUtility.GetNewParagraph();
			try
			{
				// Any exception here, e.g. from an Image that already has a parent, is swallowed
				// by the empty catch.
				p.Inlines.Add( img );

				Block b = null;
				// CaretPosition.Paragraph is null when the caret is not inside a Paragraph; the
				// new paragraph then goes to the end of Blocks.
				if( null == (b = this.AssociatedObject.CaretPosition.Paragraph) )
				{
					this.AssociatedObject.Document.Blocks.Add( p );
				}
				else
				{
					// InsertBefore needs b to be a top-level block of Document.Blocks; a caret
					// paragraph nested deeper makes it throw into the catch.
					this.AssociatedObject.Document.Blocks.InsertBefore( b, p );
				}
			}
			catch
			{
			}
		}

		#endregion

		#region ハンドラ

		/// <summary>
		/// 振る舞いアタッチ時の初期化
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();
			this.esweep.EntryEventListener( this.AssociatedObject, "Unloaded", new RoutedEventHandler( this.UnloadedHandler ) );
		}

		/// <summary>
		/// 振る舞いデタッチ時の後処理
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();
			this.esweep.LeaveEventListener();
			this.esweep = null;
		}

		/// <summary>
		/// アタッチされているオブジェクトのUnloadedイベントハンドラ
		/// </summary>
		private void UnloadedHandler( object sender, RoutedEventArgs e )
		{
			esweep.LeaveEventListener();
			this.esweep = null;
			// Resetting to null makes the next assignment raise OnInsertImageChanged again.
			this.InsertImage = null;
		}
		#endregion

		#region プライベートメンバ変数

		EventSweep esweep = new EventSweep();

		#endregion

	}
}
