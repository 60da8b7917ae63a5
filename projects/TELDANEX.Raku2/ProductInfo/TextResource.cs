namespace TELDANEX.Raku2.ProductInfo
{
    /// <summary>
    /// 製品情報 (Rk2ProductType) が表示する文字列
    /// </summary>
    internal static class TextResource
    {
        /// <summary>楽々スマートの製品名 (メッセージの見出し)</summary>
        public const string PRODUCT_NAME_RAKU2SMART = "Raku2 Smart";
        /// <summary>MagicDesktop の製品名 (メッセージの見出し)</summary>
        public const string PRODUCT_NAME_MAGICDESKTOP = "MagicDesktop";
        /// <summary>ユーザ登録WEB画面を開く前の確認</summary>
        public const string MSG_ONLINEUPDATE = "オンラインでユーザー登録を行います。ユーザー登録のWebページを開きますか？";
    }
}
