/*
 * Keeps named string settings in memory and writes them to an XML file as setting elements under a
 * settings root. The constructor loads the file, or its .backup copy when the file is missing. The
 * indexer works under a lock on the dictionary, and nothing reaches disk until Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace FenleVik.SignatureAgent.BusinessLogic
{
    /// <summary>
    /// The user's settings as names and values in an XML file. A start that finds no settings file
    /// reads the copy that BackupBeforeUpdate left.
    /// </summary>
    public class AppConfiguration
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        private readonly string filePath;

        public AppConfiguration(string filePath)
        {
            this.filePath = filePath;
            // When neither file exists, the settings start empty.
            string source = File.Exists(filePath) ? filePath : BackupFilePath;
            if (File.Exists(source))
            {
                // A repeated name keeps its last value.
                foreach (XElement setting in XElement.Load(source).Elements("setting"))
                    values[(string)setting.Attribute("name")] = setting.Value;
            }
        }

        public static AppConfiguration DefaultInstance { get; } = new AppConfiguration(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FenleVik", "SignatureAgent", "Settings.xml"));

        private string BackupFilePath => filePath + ".backup";

        public string this[string name]
        {
            get
            {
                // A name that was never set reads as null.
                lock (values)
                    return values.TryGetValue(name, out string value) ? value : null;
            }
            set
            {
                lock (values)
                    values[name] = value;
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            lock (values)
                new XElement("settings", values.Where(v => v.Value != null).Select(v => new XElement("setting", new XAttribute("name", v.Key), v.Value))).Save(filePath);
        }

        public void BackupBeforeUpdate()
        {
            if (File.Exists(filePath))
                File.Copy(filePath, BackupFilePath, true);
        }
    }
}
