/*
 * Defines the exception that the PDF editing layer throws, which carries a PdfEdtError code that
 * ErrorDetail exposes. Every constructor hands off to the four-argument one. That constructor
 * builds the message from the code, module and detail, passes any inner exception to Exception
 * unchanged and stores the code.
 */
using System;

namespace TELDANEX.Raku2.Core.PdfLib
{
    /// <summary>
    /// Rk2PdfEdit が通知する例外
    /// </summary>
    /// <remarks>PdfEdtError の数値は Rk2PdfLibExe.exe の終了コードとしても使う (順序を変えないこと)</remarks>
    public class Rk2PdfEditException : Exception
    {
        public enum PdfEdtError
        {
            /// <summary>
            /// Values are implicit and count from 0, so None is 0, RunTime is 1 and
            /// CannotProcessPasswordPDF is 27.
            /// </summary>
            None,
            RunTime,
            UnInitialize,
            DiffThread,
            NotOpen,
            HasOpened,
            NotExist,
            CanNotOpen,
            FileOpen,
            UnSupportPDF,
            UnSupportedFormat,
            UnSupportedFormatAndContinue,
            InvalidPage,
            InvalidParameter,
            FewListItem,
            FailedTempDir,
            FailedConfigFile,
            FailedOutputPDF,
            FailedOcrProcess,
            FailedA3B4Devide,
            FailedLandscapeToPortrait,
            FailedGenExportOrBitmapImage,
            NoPgdPlugin,
            NotImplemented,
            Unexpected,
            DiskNotEnough,
            ProhibitedPrintOutPDF,
            CannotProcessPasswordPDF,

            // 旧名称 (JpgMaker)
            PdfEdtErrorResource = UnSupportPDF,
            PdfEdtErrorFormat = CanNotOpen,
            /// <summary>
            /// A member written after this alias without an explicit value would take RunTime plus
            /// one, that is 2, the same number as UnInitialize.
            /// </summary>
            PdfEdtErrorParam = RunTime,
        }

        private readonly PdfEdtError m_ErrorDetail;

        public Rk2PdfEditException(PdfEdtError error)
            : this(null, error, null, null)
        {
        }

        public Rk2PdfEditException(Exception innerException, PdfEdtError error)
            : this(innerException, error, null, null)
        {
        }

        public Rk2PdfEditException(PdfEdtError error, string module, string detail)
            : this(null, error, module, detail)
        {
        }

        public Rk2PdfEditException(Exception innerException, PdfEdtError error, string module, string detail)
            : base(CreateMessage(error, module, detail), innerException)
        {
            m_ErrorDetail = error;
        }

        /// <summary>エラーの種類</summary>
        public PdfEdtError ErrorDetail
        {
            get { return m_ErrorDetail; }
        }

        private static string CreateMessage(PdfEdtError error, string module, string detail)
        {
            // The code appears by its enum name; for 1, 7 and 9, which also carry the old alias
            // names, Enum does not fix which of the two names is printed. Example: NotExist with
            // module "Open" and detail "a.pdf" gives "Rk2PdfEdit error: NotExist (Open a.pdf)"; a
            // detail given without a module is dropped.
            string message = "Rk2PdfEdit error: " + error;
            if (!string.IsNullOrEmpty(module))
            {
                message += " (" + module + (string.IsNullOrEmpty(detail) ? "" : " " + detail) + ")";
            }
            return message;
        }
    }
}
