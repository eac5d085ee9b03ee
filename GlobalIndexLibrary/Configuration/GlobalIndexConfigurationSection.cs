using System.Configuration;

namespace GlobalIndex.Library.Configuration
{
    /// <summary>
    /// The config section "globalIndex": the index folder that writer and searcher open, and how many
    /// log entries each pooled item loads.
    /// </summary>
    public class GlobalIndexConfigurationSection : ConfigurationSection
    {
        public static GlobalIndexConfigurationSection Current => (GlobalIndexConfigurationSection)ConfigurationManager.GetSection("globalIndex");

        [ConfigurationProperty("indexFolder", IsRequired = true)]
        public string IndexFolder => (string)this["indexFolder"];

        [ConfigurationProperty("numberOfLogsToLoad", DefaultValue = 250)]
        public int NumberOfLogsToLoad => (int)this["numberOfLogsToLoad"];
    }
}
