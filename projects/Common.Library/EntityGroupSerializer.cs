/*
 * Binds the generic EntitySerializer to XmlGrouperoot, the list of group records, with no added
 * behavior.
 */
namespace Common.Library
{
    public class EntityGroupSerializer : EntitySerializer<XmlGrouperoot>
    {
        public EntityGroupSerializer()
            : base()
        {

        }
    }
}
