using System.Configuration;

namespace meltaVia
{
    /// <summary>Reads and writes the program's appSettings (the language of its texts).</summary>
    public class ChangeLanguage
    {
        public string GetLangConfig(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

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
