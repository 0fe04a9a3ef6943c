/*
 * Reads and writes the connection settings in Settings.xml, keeping edits in memory until Save,
 * and writes the sync flags to the database's tb_Settings. The static properties share one cached
 * XElement. An instance opens its own connection when it is created, and Dispose closes it.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Xml.Linq;
using dotTime.DataLayer;

namespace dotTime
{
    /// <summary>
    /// The static members are the connection settings in Settings.xml of the application data
    /// folder; an instance writes the synchronisation state in the database's tb_Settings row.
    /// </summary>
    public class Settings : IDisposable
    {
        private static string _file;
        private static XElement _xml;
        private readonly DbConnection _connection = Connections.Open(Connections.CurrentConnection);

        private static XElement Xml
        {
            get
            {
                var file = Path.Combine(ApplicationSettings.ApplicationDataPath, "Settings.xml");
                // The file is reloaded only when the data folder path changes. Setters therefore
                // edit the cached tree, and Save writes it back to the file it came from. Changes
                // made to the file by anything else are not seen.
                if (file != _file)
                {
                    _xml = XElement.Load(file);
                    _file = file;
                }
                return _xml;
            }
        }

        public static string Server { get => Xml.Element("Server").Value; set => Xml.SetElementValue("Server", value); }
        public static string Database { get => Xml.Element("Database").Value; set => Xml.SetElementValue("Database", value); }
        /// <summary>
        /// The explicit bool conversion accepts true/false or 1/0 as the element's text. A missing
        /// element throws instead of giving false.
        /// </summary>
        public static bool SQLAuthentication { get => (bool)Xml.Element("SQLAuthentication"); set => Xml.SetElementValue("SQLAuthentication", value); }
        public static string UserID { get => Xml.Element("UserID").Value; set => Xml.SetElementValue("UserID", value); }
        public static string Password { get => Xml.Element("Password").Value; set => Xml.SetElementValue("Password", value); }

        public static void Save()
        {
            Xml.Save(_file);
        }

        public int SyncComplete
        {
            set => Connections.Query(_connection, "UPDATE tb_Settings SET SyncComplete = @p0", value);
        }

        public int SyncRunning
        {
            set => Connections.Query(_connection, "UPDATE tb_Settings SET SyncRunning = @p0", value);
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}
