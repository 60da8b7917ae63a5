/*
 * Two shared read-only integers, each set to 1, named version and patch.
 */
namespace Dorbetra.Common.Library.Entity
{
    public class XmlVersion
    {
        public static readonly int VALID_VERSION = 1;
        public static readonly int VALID_PATCH = 1;
    }
}
