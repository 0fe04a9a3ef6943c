using System.IO;
using System.Xml.Linq;

namespace dotTime.Resources
{
    public static class Initialize
    {
        /// <summary>
        /// Writes the default connection settings to Settings.xml in the folder when it is missing.
        /// </summary>
        public static void CreateXML(string path)
        {
            var file = Path.Combine(path, "Settings.xml");
            if (!File.Exists(file))
                new XElement("Settings",
                    new XElement("Server", "(local)"),
                    new XElement("Database", "TimeSummit"),
                    new XElement("SQLAuthentication", false),
                    new XElement("UserID", string.Empty),
                    new XElement("Password", string.Empty)).Save(file);
        }
    }
}
