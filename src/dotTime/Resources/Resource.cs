using System.Drawing;
using System.IO;
using System.Xml.Linq;

namespace dotTime.Resources.Icons
{
    public enum Icon
    {
        ModFeedback16x16,
        NetBikiniBarchart32X32
    }
}

namespace dotTime.Resources
{
    public enum IconSizes
    {
        Size16,
        Size32
    }

    public static class Resource
    {
        /// <summary>
        /// The program's art is not here: each icon is a blank placeholder of its size.
        /// </summary>
        public static System.Drawing.Icon GetIcon(Icons.Icon icon, IconSizes size = IconSizes.Size32)
        {
            var pixels = size == IconSizes.Size16 ? 16 : 32;
            using (var bitmap = new Bitmap(pixels, pixels))
                return System.Drawing.Icon.FromHandle(bitmap.GetHicon());
        }
    }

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
