/*
 * Tracks, in one flag shared by every element passed to AddCheck, whether IME composition is in
 * progress. A composition start sets the flag. An update with empty composition text clears it,
 * and the final PreviewTextInput clears it too. IsImeInput is therefore true from the start of a
 * composition until it is committed or emptied. RemoveCheck must be given the same element to
 * detach the three handlers.
 */
using System.Windows;
using System.Windows.Input;

namespace selmeTro.Common.Wpf.Input
{
    /// <summary>
    /// IMEチェックツール
    /// </summary>
    public class ImeChecker
    {
        public ImeChecker()
        {
            IsImeInput = false;
        }

        /// <summary>
        /// IMEインプットかどうか
        /// </summary>
        public bool IsImeInput { get; set; }

        /// <summary>
        /// イベントハンドラを追加
        /// </summary>
        /// <param name="element">イベントハンドラを追加する要素</param>
        public void AddCheck(DependencyObject element)
        {
            // Preview events tunnel, so these handlers see input aimed at the element or its
            // descendants before the target's own handlers run.
            TextCompositionManager.AddPreviewTextInputHandler(element, this.OnPreviewTextInput);
            TextCompositionManager.AddPreviewTextInputStartHandler(element, this.OnPreviewTextInputStart);
            TextCompositionManager.AddPreviewTextInputUpdateHandler(element, this.OnPreviewTextInputUpdate);
        }

        /// <summary>
        /// イベントハンドラを削除
        /// </summary>
        /// <param name="element">イベントハンドラを削除する要素</param>
        public void RemoveCheck(DependencyObject element)
        {
            // Method-group delegates for the same method on the same instance compare equal, so
            // these removals match the handlers that AddCheck added.
            TextCompositionManager.RemovePreviewTextInputHandler(element, this.OnPreviewTextInput);
            TextCompositionManager.RemovePreviewTextInputStartHandler(element, this.OnPreviewTextInputStart);
            TextCompositionManager.RemovePreviewTextInputUpdateHandler(element, this.OnPreviewTextInputUpdate);
        }

        /// <summary>
        /// PreviewTextInputイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベント引数</param>
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            this.IsImeInput = false;
        }

        /// <summary>
        /// PreviewTextInputStartイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベント引数</param>
        private void OnPreviewTextInputStart(object sender, TextCompositionEventArgs e)
        {
            this.IsImeInput = true;
        }

        /// <summary>
        /// PreviewTextInputUpdateイベントハンドラ
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベント引数</param>
        private void OnPreviewTextInputUpdate(object sender, TextCompositionEventArgs e)
        {
            // An empty composition text happens, for example, when every composed character has
            // been deleted.
            if (e.TextComposition.CompositionText.Length == 0)
            {
                // 変換中でない場合はfalse
                this.IsImeInput = false;
            }
        }
    }
}
