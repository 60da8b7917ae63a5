/*
 * Progress event data for PDF generation, held in public fields: the page total, pages done, a
 * status, a conversion type and a Canceled flag.
 */
using System;

namespace TELDANEX.Raku2.Core.PdfLib
{
    public class Rk2PdfProgressEventArgs : EventArgs
    {
        public enum EventStatus
        {
            /// <summary>
            /// StartGenerate and StartConvert both have the value 1, so they compare equal and
            /// cannot both be used as switch cases.
            /// </summary>
            StartGenerate = 1,
            StartConvert = 1,
            EndConvert = 2,
            NotifyPageCount = 3,
            StartOCR = 4,
            EndOCR = 5,
            EndGenerate = 6,
        }

        public enum ConverType
        {
            ImageWriter = 1,
            DirectConvert,
        }

        public int PageTotal;
        public int PageDoned;
        public EventStatus Status;
        public ConverType TypeProc;

        public bool Canceled;
    }
}
