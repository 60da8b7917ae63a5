using System.Windows;
using System.Windows.Interactivity;

namespace Common.Library
{
    /// <summary>
    /// メッセージを受けたとき、付いている要素の Visibility を設定するアクションです。
    /// レイヤーやパネルを開く・閉じるメッセージ（OpenPeopleLayer / ClosePanel など）に使います。
    /// </summary>
    public class VisibilityMessageAction : TriggerAction<UIElement>
    {
        /// <summary>
        /// 設定する Visibility
        /// </summary>
        public Visibility Visibility { get; set; }

        protected override void Invoke(object parameter)
        {
            // The parameter is ignored, so every trigger applies the same configured Visibility to
            // the attached element.
            this.AssociatedObject.Visibility = this.Visibility;
        }
    }
}
