/*
 * Declares an empty internal class in Common.Library with no members.
 */
namespace Common.Library
{
    class NamespaceDoc{}
}
