// Stand-in for the Facebook C# SDK 5.x FacebookMediaObject (not served by NuGet): only the members Program calls.
namespace Facebook
{
    /// <summary>A file sent as a multipart part of a FacebookClient POST.</summary>
    public class FacebookMediaObject
    {
        private byte[] value;

        public string FileName { get; set; }

        public string ContentType { get; set; }

        public FacebookMediaObject SetValue(byte[] value)
        {
            this.value = value;
            return this;
        }

        internal byte[] GetValue()
        {
            return value;
        }
    }
}
