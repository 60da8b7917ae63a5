// Stand-in for the Extended WPF Toolkit 1.x RichTextBox (not served by NuGet): Program uses only what it inherits from WPF's RichTextBox.
namespace Microsoft.Windows.Controls
{
    /// <summary>The toolkit's RichTextBox; Program reaches only the members of System.Windows.Controls.RichTextBox.</summary>
    public class RichTextBox : System.Windows.Controls.RichTextBox
    {
    }
}
