namespace _selmeTro.Common.Wpf.DragAndDrop
{
    /// <summary>座標更新ポジションタイプ</summary>
    public enum UpdatePositionType
    {
        /// <summary>受取人を掛けてる中などのポジション更新QueryContinueDragで受けるタイプ</summary>
        QueryContinueDrag,

        /// <summary>受取人自身がキャッチして受け取るタイプ</summary>
        SelfDrop,

        /// <summary>マニュアルに飛指定したときの座標を受け取る場合のもの</summary>
        Manual
    }
}
