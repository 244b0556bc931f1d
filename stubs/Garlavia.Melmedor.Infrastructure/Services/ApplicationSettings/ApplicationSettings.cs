// Stand-in for the host program's application settings store (Garlavia.Melmedor.Infrastructure); not the real one.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;

namespace Garlavia.Melmedor.Infrastructure.Services.ApplicationSettings
{
    /// <summary>
    /// Settings kept in memory and saved as "key=value" lines in Settings.txt in the application
    /// folder, which is read when the store is made.
    /// </summary>
    [Export(typeof(IApplicationSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ApplicationSettings : IApplicationSettings
    {
        private readonly Dictionary<string, string> _settings = new Dictionary<string, string>();
        private readonly string _fileName;

        public ApplicationSettings()
        {
            _fileName = Path.Combine(DefaultSettings.GetApplicationFolder(), "Settings.txt");

            // The host's own option, off until the user turns it on.
            _settings["AutoExportEnabled"] = Convert.ToString(false);

            if (File.Exists(_fileName))
            {
                foreach (var line in File.ReadAllLines(_fileName))
                {
                    var separator = line.IndexOf('=');
                    if (separator > 0)
                    {
                        _settings[line.Substring(0, separator)] = line.Substring(separator + 1);
                    }
                }
            }
        }

        public string this[string key]
        {
            get
            {
                lock (_settings)
                {
                    string value;
                    return _settings.TryGetValue(key, out value) ? value : null;
                }
            }
            set
            {
                lock (_settings)
                {
                    _settings[key] = value ?? string.Empty;
                }
            }
        }

        public bool SettingExists(string key)
        {
            lock (_settings)
            {
                return _settings.ContainsKey(key);
            }
        }

        public void SaveSettings()
        {
            string[] lines;
            lock (_settings)
            {
                lines = _settings.Select(s => s.Key + "=" + s.Value.Replace("\r", string.Empty).Replace("\n", string.Empty)).ToArray();
            }

            Directory.CreateDirectory(Path.GetDirectoryName(_fileName));
            File.WriteAllLines(_fileName, lines);
        }
    }
}
