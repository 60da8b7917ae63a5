namespace ApplicationResource
{
    /// <summary>
    /// ApplicationResource Namespace
    /// </summary>
    class NamespaceDoc
    {
    }
}

namespace _Application.Resource
{
    /// <summary>
    /// ApplicationResource Assembly
    /// </summary>
    class NamespaceDoc
    {
    }
}
