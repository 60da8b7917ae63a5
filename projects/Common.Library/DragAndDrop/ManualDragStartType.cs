/*
 * Lists how a manual drag starts: none, mouse button or touch.
 */
namespace _selmeTro.Common.Wpf.DragAndDrop
{
    /// <summary>マニュアルドラックスタートタイプ</summary>
    public enum ManualDragStartType
    {
        /// <summary>なし</summary>
        None,

        /// <summary>マウスボタン</summary>
        MouseButton,

        /// <summary>タッチ</summary>
        Touch,

        /// <summary>
        /// Alias with the same value as MouseButton, so a switch cannot list both as separate
        /// cases.
        /// </summary>
        MouseMove = MouseButton,

        TouchMove = Touch
    }
}
