using System;
using System.ComponentModel;
using System.Configuration;

namespace Infra.Resource
{
    /// <summary>
    /// Reads the program's appSettings (app.config): SettingString gives the raw text, or null when
    /// the key is absent; Setting&lt;T&gt; converts it to T, or gives default(T) when absent.
    /// </summary>
    public static class AppSettings
    {
        public static string SettingString(string chave)
        {
            return ConfigurationManager.AppSettings[chave];
        }

        public static T Setting<T>(string chave)
        {
            var valor = SettingString(chave);
            if (string.IsNullOrWhiteSpace(valor))
                return default(T);

            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(valor.Trim());
        }
    }
}
