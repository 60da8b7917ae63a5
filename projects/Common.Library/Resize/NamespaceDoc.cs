/*
 * Empty class placed in this namespace, with no members.
 */
namespace Common.Library.Resize
{
    class NamespaceDoc
    {
    }
}
