/*
 * Shows an OpenFileDialog configured from an OpeningFileMultiSelectionMessage and writes the
 * selected paths, or null, back as the message response.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Livet.Behaviors.Messaging;
using Livet.Messaging;
using Microsoft.Win32;

namespace Common.Library.Extension
{
    public class OpenMultiFileDialogInteractionMessageAction : InteractionMessageAction<DependencyObject>
    {
        protected override void InvokeAction(InteractionMessage message)
        {
            // Messages of any other type are ignored and get no response.
            var m = message as OpeningFileMultiSelectionMessage;

            if(m == null)
                return;

            var dialog = new OpenFileDialog()
            {
                AddExtension = m.AddExtension,
                Filter = m.Filter,
                Title = m.Title,
                Multiselect = m.MultiSelect
            };
            var result = dialog.ShowDialog();
            // ShowDialog returns a nullable bool. Only true counts as a choice; false or no value,
            // as on cancel, yields a null Response rather than an empty list.
            if(result.HasValue && result.Value)
                m.Response = new List<string>(dialog.FileNames);
            else
                m.Response = null;
        }
    }
}
