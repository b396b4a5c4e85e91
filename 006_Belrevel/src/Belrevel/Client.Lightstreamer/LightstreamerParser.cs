namespace Client.Lightstreamer
{
    /// <summary>
    /// Turns an adapter's field value into the JSON the handler reads. The adapters send JSON, or
    /// the Request adapter's "status==code==data" text, so the value is handed on as it is.
    /// </summary>
    public class LightstreamerParser
    {
        static readonly LightstreamerParser instance = new LightstreamerParser();

        public static LightstreamerParser GetInstance()
        {
            return instance;
        }

        public string deserializeData(string adapter, string field, string value)
        {
            return value;
        }
    }
}
