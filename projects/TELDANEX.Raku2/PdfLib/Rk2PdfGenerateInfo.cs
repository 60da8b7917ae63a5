/*
 * Collects the options for generating a PDF: colour reading, resolution, OCR and its languages,
 * deskew, A3/B4 division, landscape rotation and target type. It also holds results that only code
 * in the same assembly can set: the page total, the generated type, and the original creator and
 * producer. Apart from TargetPdfType, every setter stores its value without checks.
 */
using System;
using System.Collections.Generic;

namespace TELDANEX.Raku2.Core.PdfLib
{
    public class Rk2PdfGenerateInfo
    {
        /// <summary>
        /// The languages are numbered 0 to 11, and NON = -1 lies outside that range. Any stored
        /// setting refers to these numbers, so reordering or renumbering members changes what it
        /// means.
        /// </summary>
        public enum Rk2PdfOcrLanguage
        {
            OcrLangLocal = 0,
            OcrLangEnglishAmerican = 1,
            OcrLangFrench = 2,
            OcrLangGerman = 3,
            OcrLangItalian = 4,
            OcrLangSpanish = 5,
            OcrLangRussian = 6,
            OcrLangPortugueseBrazilian = 7,
            OcrLangChineseSimplified = 8,
            OcrLangChineseTraditional = 9,
            OcrLangKorean = 10,
            OcrLangJapanese = 11,
            NON = -1
        }

        /// <summary>
        /// Defaults are target and generated type 1, colour reading on, resolution 200, OCR off and
        /// OCR turning on. Deskew, division, turned division and landscape rotation start false,
        /// and TotalPage starts at 0.
        /// </summary>
        int m_TargetPdfType = 1;
        private bool m_IsReadColor = true;
        private int m_Resolution = 200;
        private bool m_IsProcOCR = false;
        /// <summary>
        /// This stays null until assigned, so readers of OcrLanguages must handle null as well as
        /// an empty list.
        /// </summary>
        private List<Rk2PdfOcrLanguage> m_OcrLanguages;
        private bool m_IsTurnOCR = true;
        private bool m_IsDeskewOCR;
        private bool m_IsDivideA3B4;
        private bool m_IsTurnDivideA3B4;
        private bool m_IsRotate90IfLandscape;
        private int m_TotalPage;
        private int m_GeneratedPdfType = 1;
        private string m_OriginalCreator = "";
        private string m_OriginalProducer = "";

        public int TargetPdfType
        {
            get
            {
                return m_TargetPdfType;
            }

            // Only 1 or 2 is accepted. Any other value is silently ignored and the previous type
            // remains; for example, setting 3 after 2 leaves 2.
            set
            {
                if ((1 <= value)
                                        && (value <= 2))
                {
                    m_TargetPdfType = value;
                };
            }
        }

        #region フレンドリ プロパティ
        public bool IsReadColor
        {
            get
            {
                return m_IsReadColor;
            }

            set {
                m_IsReadColor = value;
            }
        }

        public int Resolution
        {
            get {
                return m_Resolution;
            }

            set {
                m_Resolution = value;
            }
        }

        public bool IsProcOCR
        {
            get {
                return m_IsProcOCR;
            }

            set {
                m_IsProcOCR = value;
            }
        }

        public List<Rk2PdfOcrLanguage> OcrLanguages
        {
            get {
                return m_OcrLanguages;
            }

            set {
                m_OcrLanguages = value;
            }
        }

        public bool IsTurnOCR
        {
            get {
                return m_IsTurnOCR;
            }

            set {
                m_IsTurnOCR = value;
            }
        }

        public bool IsDeskewOCR
        {
            get {
                return m_IsDeskewOCR;
            }

            set {
                m_IsDeskewOCR = value;
            }
        }

        public bool IsDivideA3B4
        {
            get {
                return m_IsDivideA3B4;
            }

            set {
                m_IsDivideA3B4 = value;
            }
        }

        public bool IsTurnDivideA3B4
        {
            get {
                return m_IsTurnDivideA3B4;
            }

            set {
                m_IsTurnDivideA3B4 = value;
            }
        }

        public bool IsRotate90IfLandscape
        {
            get {
                return m_IsRotate90IfLandscape;
            }

            set {
                m_IsRotate90IfLandscape = value;
            }
        }

        public int TotalPage {
            get {
                return m_TotalPage;
            }

            // The setter is internal, so TotalPage, GeneratedPdfType, OriginalCreator and
            // OriginalProducer can be written only inside this assembly. Outside callers see them
            // as read-only results.
            internal set {
                m_TotalPage = value;
            }
        }
        #endregion

        #region フレンドリ プロパティ
        public int GeneratedPdfType
        {
            get
            {
                return m_GeneratedPdfType;
            }

            internal set {
                m_GeneratedPdfType = value;
            }
        }

        public string OriginalCreator
        {
            get
            {
                return m_OriginalCreator;
            }

            internal set {
                m_OriginalCreator = value;
            }
        }

        public string OriginalProducer
        {
            get
            {
                return m_OriginalProducer;
            }

            internal set {
                m_OriginalProducer = value;
            }
        }
        #endregion

        /// <summary>
        /// These auto-properties have no initializer, so Creator and Producer start as null.
        /// OriginalCreator and OriginalProducer, by contrast, start as empty strings.
        /// </summary>
        public String Creator
        {
            get;
            set;
        }

        public String Producer
        {
            get;
            set;
        }

    }
}
