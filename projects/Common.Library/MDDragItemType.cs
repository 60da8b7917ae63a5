namespace Common.Library
{
    /// <summary>
    /// Aliases declared at the end reuse existing values, so members keep their order-based values
    /// 0 to 8. A switch cannot list both an alias and its target.
    /// </summary>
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
        File,

        /// <summary>
        /// PDFViewer
        /// </summary>
        PDFViewer,

        // 呼び出し側の別名
        J05_Typeナンバー = Group,
        MDGroup = SNSGroup,
        STACKFILE = StackFile,
        Element = StackFile,
        MEMO_PAD_CONTAINER = MemoPAD,
        Memopad = MemoPAD,
        Memo = MemoPAD,
        Txt = MemoPAD,
        IMAGE_VIEWER_CONTAINER = ImageViewer,
        ItemTypeTreeFolder = ImageViewer,
        Image = ImageViewer,
        Img = ImageViewer,
        Material = ImageViewer,
        FILE = File,
        FILE_CONTAINER = File,
        Movie = File,
        PDF = PDFViewer,
        Pdf = PDFViewer,
    }
}
