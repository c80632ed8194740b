// Stand-in for the maker's Galsatec settings manager (outside code that can't be had): an in-memory store of named settings.
using System.Collections.Generic;
using Galsatec.DataRepository.Domain.Services.Entities.Config;

namespace Galsatec
{
    /// <summary>Named settings kept in memory for the life of the process; "cnfgClient" exists from the start.</summary>
    public static class SettingsManager
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<string, object> settings = new Dictionary<string, object>
        {
            { "cnfgClient", new ConfigClientSettings() }
        };

        /// <summary>The settings stored under name, or default(T) when there are none of that type.</summary>
        public static T GetSettings<T>(string name)
        {
            lock (sync)
            {
                object value;
                if (name != null && settings.TryGetValue(name, out value) && value is T)
                {
                    return (T)value;
                }
                return default(T);
            }
        }

        /// <summary>Stores settings under name, replacing what was there.</summary>
        public static void ApplySettings<T>(string name, T settings)
        {
            if (name == null)
            {
                throw new System.ArgumentNullException("name");
            }
            lock (sync)
            {
                SettingsManager.settings[name] = settings;
            }
        }
    }
}
