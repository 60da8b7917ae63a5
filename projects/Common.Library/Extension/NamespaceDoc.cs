/*
 * Empty class placed in this namespace, with no members.
 */
namespace Common.Library.Extension
{
    class NamespaceDoc
    {
    }
}
