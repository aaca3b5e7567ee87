// Stand-in for ASCOM.Tools.XMLProfile (ASCOM library, served by no registry here): a key/value
// store written at once to one XML file, whose folders it creates.
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ASCOM.Tools
{
    public class XMLProfile
    {
        private readonly object sync = new();
        private readonly string filePath;
        private readonly XDocument doc;

        public XMLProfile(string filePath)
        {
            this.filePath = filePath;
            doc = File.Exists(filePath) ? XDocument.Load(filePath) : new XDocument(new XElement("Profile"));
        }

        public string GetValue(string key, string defaultValue)
        {
            lock (sync)
                return Entry(key)?.Value ?? defaultValue;
        }

        public void WriteValue(string key, string value)
        {
            lock (sync)
            {
                var e = Entry(key);
                if (e == null) doc.Root.Add(new XElement("Value", new XAttribute("Key", key), value));
                else e.Value = value;
                Save();
            }
        }

        public void Clear()
        {
            lock (sync)
            {
                doc.Root.RemoveNodes();
                Save();
            }
        }

        private XElement Entry(string key) => doc.Root.Elements("Value").FirstOrDefault(e => (string)e.Attribute("Key") == key);

        private void Save()
        {
            var dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            doc.Save(filePath);
        }
    }
}
