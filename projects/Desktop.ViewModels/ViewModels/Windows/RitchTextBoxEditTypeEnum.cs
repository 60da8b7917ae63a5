using Desktop.Models;
using Desktop.Models.Windows;
using Livet;
using Livet.Commands;
using Microsoft.Win32;

namespace Desktop.ViewModels.Windows
{
    /// <summary>
    /// リッチテキストボックスの編集処理の種類。
    /// </summary>
    public enum RitchTextBoxEditTypeEnum
    {
        /// <summary>
        /// 文字のサイズを増やす
        /// </summary>
        IncreaseFontSize,

        /// <summary>
        /// 文字のサイズを減らす
        /// </summary>
        DecreaseFontSize,

        /// <summary>
        /// 文字色を変更する。
        /// </summary>
        FontColor,

        /// <summary>
        /// 文字を太字にする。
        /// </summary>
        ToggleBold,

        /// <summary>
        /// 文字を斜体にする。
        /// </summary>
        ToggleItalic,
        
        /// <summary>
        /// 文字に下線を引く。
        /// </summary>
        ToggleUnderline,

        /// <summary>
        /// フォント変更
        /// </summary>
        Font,

        /// <summary>
        /// These aliases share values with the Toggle members, so a switch cannot list both names,
        /// and ToString for that value may return either name.
        /// </summary>
        TextBold = ToggleBold,
        TextItalic = ToggleItalic,
        TextUnderline = ToggleUnderline,
    }
}
