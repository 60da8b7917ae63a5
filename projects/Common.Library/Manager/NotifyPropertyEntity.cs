namespace _selmeTro.Common.Wpf.Manager
{
    using _selmeTro.Common.Wpf.DragAndDrop;
    using System;
    using System.Windows;

    /// <summary>
    /// 独自のKEYとエンティティを追加した変更通知設定
    /// </summary>
    public interface INotifyPropertyEntity : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>PropertyChangedEventArgsと独自キーではKEYで比較 独自KeyにはKEYで勢いで書いたけど深い意味はなかった</summary>
        Enum Key { get; set; }
    }
}
