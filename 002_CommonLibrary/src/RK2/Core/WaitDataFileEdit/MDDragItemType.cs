namespace Common.Library
{
    public enum MDDragItemType
    {
        /// <summary>
        /// ドラッグ中ではない
        /// </summary>
        None,

        /// <summary>
        /// グループ
        /// </summary>
        Group,

        /// <summary>
        ///SNSグループ
        /// </summary>
        SNSGroup,

        /// <summary>
        /// StackFile
        /// </summary>
        StackFileDummy,

        /// <summary>
        /// StackFile
        /// </summary>
        StackFile,

        /// <summary>
        /// MemoPAD
        /// </summary>
        MemoPAD,

        ImageViewer,

        /// <summary>
        /// 取り込んだファイル(ドラッグ操作で取り出し中のみ反応)
        /// </summary>
        File
    }
}
