/*
 * Lets a view model drive formatting in a rich text box through Livet messaging. When a
 * RitchTextBoxActionMessage arrives, its EditType picks one of WPF's EditingCommands, which is
 * executed against the control held in Target. Other message types, and edit types without a case,
 * do nothing.
 */
using System.Windows;
using Microsoft.Windows.Controls;
using Desktop.ViewModels.Windows;
using System.Windows.Documents;

namespace Desktop.Views.Windows
{
	/// <summary>
	/// 外部からテキストボックスに深く作用させるビヘイビア
	/// </summary>
	public class RitchTextBoxInteractionMessageAction : Livet.Behaviors.Messaging.InteractionMessageAction<FrameworkElement>
    {
		#region DependencyProperties
		public static readonly DependencyProperty TargetProperty =
			DependencyProperty.Register( "Target", typeof( object ), typeof( RitchTextBoxInteractionMessageAction ),
			new UIPropertyMetadata( null, OnTargetChanged ) );


		public object Target {
			get {
				return this.GetValue( TargetProperty );
			}

			set {
				this.SetValue( TargetProperty, value );
			}
		}

		#endregion

		/// <summary>
		/// メッセージ送信オブジェクトが持つメッセージを受け取った時に呼び出されます
		/// </summary>
		/// <param name="message"></param>
		protected override void InvokeAction( Livet.Messaging.InteractionMessage message )
		{
			// メッセージの強制キャスト
			RitchTextBoxActionMessage m = message as RitchTextBoxActionMessage;
			if( m != null )
			{
				// Target is expected to be the editor; the cast yields null for any other object.
				var rtb = this.Target as RichTextBox;

				// The Toggle commands flip bold, italic or underline on the current selection, so
				// sending the same type twice undoes it; the font size commands step the size up
				// or down.
				switch( m.EditType )
				{
					case RitchTextBoxEditTypeEnum.IncreaseFontSize:
						EditingCommands.IncreaseFontSize.Execute( null, rtb );
						break;
					case RitchTextBoxEditTypeEnum.DecreaseFontSize:
						EditingCommands.DecreaseFontSize.Execute( null, rtb );
						break;
					case RitchTextBoxEditTypeEnum.TextBold:
						EditingCommands.ToggleBold.Execute( null, rtb );
						break;
					case RitchTextBoxEditTypeEnum.TextItalic:
						EditingCommands.ToggleItalic.Execute( null, rtb );
						break;
					case RitchTextBoxEditTypeEnum.TextUnderline:
						EditingCommands.ToggleUnderline.Execute( null, rtb );
						break;
				}
			}
		}

		private static void OnTargetChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
		{
		}
    }
}
