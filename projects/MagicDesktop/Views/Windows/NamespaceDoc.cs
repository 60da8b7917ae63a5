/*
 * Declares an empty class, with no members, in the Desktop.Views.Windows namespace.
 */
namespace Desktop.Views.Windows
{
    class NamespaceDoc
    {
    }
}
