using System;
using System.Collections.Generic;
using System.Xml;

namespace NGApplicationManager
{
    /// <summary>
    /// One user preference: its id, its name, the settings' default and the user's value.
    /// </summary>
    public class Preference
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Default { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The program's settings (appconfig.xml) and the user's preferences.
    /// </summary>
    public class AppSettings
    {
        private readonly XmlDocument _Settings = new XmlDocument();

        public Dictionary<string, Preference> Preferences { get; } = new Dictionary<string, Preference>();

        internal AppSettings(string settingsFile)
        {
            _Settings.Load(settingsFile);
            foreach (XmlElement node in _Settings.SelectNodes("/appconfig/settings/preferences/preference"))
            {
                Preference preference = new Preference
                {
                    Id = node.GetAttribute("id"),
                    Name = node.GetAttribute("name"),
                    Default = node.GetAttribute("default")
                };
                preference.Value = preference.Default;
                Preferences[preference.Id] = preference;
            }
        }

        /// <summary>
        /// The text of the settings node at xpath with its %VARIABLES% expanded; null when there
        /// is no such node.
        /// </summary>
        public string GetSettingNode(string xpath)
        {
            XmlNode node = _Settings.SelectSingleNode(xpath);
            return node == null ? null : Environment.ExpandEnvironmentVariables(node.InnerText.Trim());
        }

        /// <summary>The settings element at xpath, for settings with several values.</summary>
        public XmlElement GetSettingElement(string xpath)
        {
            return _Settings.SelectSingleNode(xpath) as XmlElement;
        }

        public string PreferenceGet(string id)
        {
            Preference preference;
            return Preferences.TryGetValue(id, out preference) ? preference.Value : null;
        }

        public void PreferenceSet(string id, string value)
        {
            Preference preference;
            if (Preferences.TryGetValue(id, out preference))
            {
                preference.Value = value;
            }
        }
    }
}
