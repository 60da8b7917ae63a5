/*
 * Empty internal class with no members and no behavior.
 */
using Desktop.ViewModels.Windows;

namespace Desktop.ViewModels.StackFile
{
    internal class NamespaceDoc
    {
    }
}
