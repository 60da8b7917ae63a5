using Common.Library;

namespace ApplicationResource
{
    public class ResourceConfig
    {
        private const string CONFIGFILENAME = "MagicDesktop.config";

        private EntityConfig config;
        public EntityConfig Config
        {
            get { return config; }
            set { config = value; }
        }

        private EntityConfigSerializer seri;

        /// <summary>
        /// Constructs with defaults and then tries to load the config file, so a missing or
        /// unreadable file still leaves Config usable.
        /// </summary>
        public ResourceConfig()
        {
            config = new EntityConfig();
            seri = new EntityConfigSerializer();

            // If reading fails, whatever was put in the out value is discarded and the defaults
            // are written out, so the next start finds a readable file.
            if (!seri.Deserialize(out config, CONFIGFILENAME))
            {
                config = new EntityConfig();
                seri.Serialize(config, CONFIGFILENAME);
            }
        }
    }
}
