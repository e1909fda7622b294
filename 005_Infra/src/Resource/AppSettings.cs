using System;
using System.Configuration;
using System.Globalization;

namespace Infra.Resource
{
    /// <summary>
    /// Values of the application's appSettings section.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>The setting as text; null when the key is missing.</summary>
        public static string SettingString(string chave)
        {
            return ConfigurationManager.AppSettings[chave];
        }

        /// <summary>The setting converted to T; T's default when the key is missing or empty.</summary>
        public static T Setting<T>(string chave)
        {
            var valor = ConfigurationManager.AppSettings[chave];
            if (string.IsNullOrWhiteSpace(valor))
                return default(T);
            return (T)Convert.ChangeType(valor, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
