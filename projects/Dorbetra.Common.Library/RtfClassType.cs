namespace Dorbetra.Common.Library 
{
    /// <summary>
    /// リッチテキストボックスのクラスの種類
    /// </summary>
    public enum RtfClassType
    {
        /// <summary>
        /// With no explicit values, RichTextBox is 0 and ExRichTextBox is 1.
        /// </summary>
        RichTextBox,            //WPF RichTextBoxを装着
        ExRichTextBox,          //ExRichTextBoxを装着
    }
}
