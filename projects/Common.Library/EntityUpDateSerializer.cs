/*
 * Sets up a serializer for EntityUpDate whose write delay comes from the application config and
 * whose data path is the folder of the running assembly.
 */
using System;
using _selmeTro.Common.Wpf.Manager;
using System.Reflection;
using System.IO;

namespace Common.Library
{
    public class EntityUpDateSerializer : EntitySerializer<EntityUpDate>
    {
        public EntityUpDateSerializer(long delayWriteTime)
        {
            try
            {
                EntityConfig config = (EntityConfig)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.APPLICATION_CONFIG);
                if (null != config)
                {
                    this.DelayWriteTime = config.DelayWriteTime;
                }
                else
                {
                    // When no config is registered, the delay falls back to 300.
                    this.DelayWriteTime = 300;
                }
            }
            catch (Exception ex)
            {
                string tmp = ex.Message;
            }


            // The trailing backslash lets file names be appended directly.
            this.ProgramDataPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";
        }
    }
}
