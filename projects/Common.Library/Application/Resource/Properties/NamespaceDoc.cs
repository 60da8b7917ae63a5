/*
 * An empty class that only gives this namespace a type.
 */
namespace _Application.Resource.Properties
{
    class NamespaceDoc
    {
    }
}
