/*
 * Declares an empty internal class, NamespaceDoc, in this namespace, with no members.
 */
namespace selmeTro.Common.Wpf.Interactivities
{
    class NamespaceDoc
    {
    }
}
