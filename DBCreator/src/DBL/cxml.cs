using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DBCreator.DBL
{
    /// <summary>
    /// One settings file (.xm): plain XML with one database entry per application number.
    /// </summary>
    public class cxml
    {
        public string FilePath { get; set; }

        /// <summary>
        /// Returns the entry for cSingltone.AppNO, or null when the file has none for it.
        /// </summary>
        public database readJointFile()
        {
            XElement el = XDocument.Load(FilePath).Root.Elements("database")
                .FirstOrDefault(e => (int)e.Attribute("AppNO") == cSingltone.AppNO);
            if (el == null) return null;
            return new database
            {
                ConType = ((string)el.Element("ConType") + " ")[0],
                serverName = (string)el.Element("serverName"),
                databaseName = (string)el.Element("databaseName"),
                username = (string)el.Element("username"),
                password = (string)el.Element("password"),
                desc = (string)el.Element("desc")
            };
        }

        /// <summary>
        /// Writes the entry for cSingltone.AppNO, replacing the one the file had for it.
        /// </summary>
        public void writeJointFile(database db)
        {
            XDocument doc = File.Exists(FilePath) ? XDocument.Load(FilePath) : new XDocument(new XElement("databases"));
            doc.Root.Elements("database").Where(e => (int)e.Attribute("AppNO") == cSingltone.AppNO).Remove();
            doc.Root.Add(new XElement("database", new XAttribute("AppNO", cSingltone.AppNO),
                new XElement("ConType", db.ConType.ToString()),
                new XElement("serverName", db.serverName),
                new XElement("databaseName", db.databaseName),
                new XElement("username", db.username),
                new XElement("password", db.password),
                new XElement("desc", db.desc)));
            doc.Save(FilePath);
        }
    }
}
