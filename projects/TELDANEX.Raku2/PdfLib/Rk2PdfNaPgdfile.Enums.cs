/*
 * Adds to the partial class Rk2PdfNaPgdfile the named constants written into pgd_file.dll
 * parameter fields, each enum covering the values of one field.
 */
using System;

namespace TELDANEX.Raku2.Core.PdfLib
{
    // pgd_file.dll の定数 (Rk2PdfNaPgdfile.cs に無い列挙)
    internal partial class Rk2PdfNaPgdfile
    {
        /// <summary>SAVE_FILE.mode : 新規保存 / ページ追加</summary>
        public enum SAVE_MODE
        {
            MODE_NEW = 0,
            MODE_PAGE_ADD = 1,
        }

        /// <summary>FILE_INFO.z_mode : 変倍の指定方法</summary>
        public enum eZmode
        {
            eZmode_RATIO = 1,
        }

        /// <summary>SAVE_FILE.mode : 保存元バッファ</summary>
        public enum eBufferType
        {
            MEM_1_TO_FILE = 1,
        }

        /// <summary>SAVE_FILE.over_write : 上書き方法</summary>
        public enum eOverWriteMode
        {
            ONE_PAGE_OVERWRITE = 1,
        }

        /// <summary>SEQ_INFO.save_seq : 保存順</summary>
        public enum eFileType
        {
            SAVE_AS_IS_ORDER = 0,
        }

        /// <summary>MARGE_DEVIDE.mode / position : 分割・結合の指定</summary>
        public enum eFunctionDefinition
        {
            /// <summary>
            /// Three names share 0, so a 0 means division, left or left-right only by the field it
            /// is written to, and ToString of 0 may print any of those names.
            /// </summary>
            DIV_MODE = 0,
            MARGE_MODE = 1,
            DIV_POSITION_LEFT = 0,
            MARGE_POSITION_LEFT_RIGHT = 0,
        }

        /// <summary>FILE_INFO.z_mode : 解像度の扱い</summary>
        public enum eResolutionValue
        {
            FIXED_RATIO = 1,
        }
    }
}
