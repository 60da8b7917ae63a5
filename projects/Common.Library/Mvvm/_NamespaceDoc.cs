/*
 * Declares an empty internal class, NamespaceDoc, in this namespace, with no members.
 */
namespace pelreFen.Common.Library.Mvvm
{
    class NamespaceDoc
    {
    }
}
