/*
 * Reads and writes appSettings in the running program's own .config file, reopening it from disk
 * on every call instead of keeping one Configuration object.
 */
using System;
using System.Configuration;

namespace CommonUtils.Managers
{
    /// <summary>
    /// 程序配置文件 appSettings 读写
    /// </summary>
    public static class ConfigManager
    {
        /// <summary>
        /// 每次重新打开配置文件，以读到 Set 写入的值
        /// </summary>
        private static Configuration Open()
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            // ConfigurationUserLevel.None edits the application's file itself, not a per-user
            // file.
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }

        /// <summary>
        /// 读取配置，不存在返回 null
        /// </summary>
        public static string Read(string key)
        {
            // Settings[key] gives null for a missing key, so ?. turns that into a null result
            // instead of an exception.
            return Open().AppSettings.Settings[key]?.Value;
        }

        /// <summary>
        /// 写入配置并保存
        /// </summary>
        public static void Set(string key, string value)
        {
            var config = Open();
            if (config.AppSettings.Settings[key] == null)
                config.AppSettings.Settings.Add(key, value);
            else
                config.AppSettings.Settings[key].Value = value;
            config.Save(ConfigurationSaveMode.Modified);
            // Makes ConfigurationManager.AppSettings reread the saved section, for code in this
            // process that reads it directly.
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
