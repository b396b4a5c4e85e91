using System;
using System.Configuration;

namespace Belrevel.Lobby.Core
{
    /// <summary>
    /// The lobby's volumes, on the scale of the controls that set them, read from the appSettings
    /// of the program's .config and written back there by SaveToConfig.
    /// </summary>
    public static class SettingConfigurations
    {
        public static double MusicVolume { get; set; } = Read("MusicVolume");

        public static double SoundVolume { get; set; } = Read("SoundVolume");

        private static double Read(string key)
        {
            double value;
            return double.TryParse(ConfigurationManager.AppSettings[key], out value) ? value : 1;
        }

        /// <summary>
        /// Sets the key in the section (appSettings) of the program's .config file and reloads it.
        /// </summary>
        public static void SaveToConfig(string section, string key, string value)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var settings = ((AppSettingsSection)config.GetSection(section)).Settings;
            if (settings[key] == null)
            {
                settings.Add(key, value);
            }
            else
            {
                settings[key].Value = value;
            }
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection(section);
        }
    }
}
