using System.Configuration;

namespace meltaVia
{
    /// <summary>Reads and writes the program's appSettings (the language of its texts).</summary>
    public class ChangeLanguage
    {
        /// <summary>
        /// Returns null when the key is absent from appSettings.
        /// </summary>
        public string GetLangConfig(string key)
        {
            // Read from the file each time: a setting saved by UpdateConfig counts at once.
            KeyValueConfigurationElement setting = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings[key];
            return setting == null ? null : setting.Value;
        }

        /// <summary>
        /// Adds the key when absent, otherwise overwrites its value. RefreshSection makes
        /// ConfigurationManager.AppSettings read the saved value.
        /// </summary>
        public void UpdateConfig(string key, string value)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (config.AppSettings.Settings[key] == null)
            {
                config.AppSettings.Settings.Add(key, value);
            }
            else
            {
                config.AppSettings.Settings[key].Value = value;
            }
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
